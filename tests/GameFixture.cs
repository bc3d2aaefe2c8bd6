using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Discovery;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Discovery.Tests
{
    /// <summary>
    /// The game, created as the start creates it, on a thread of its own: its graphics device
    /// belongs to the thread that made it, so every call that draws runs there.
    /// </summary>
    public class GameFixture : IDisposable
    {
        BlockingCollection<Action> mWork = new BlockingCollection<Action>();
        Thread mThread;

        public Game1 Game;

        public GameFixture()
        {
            mThread = new Thread(() =>
            {
                foreach (Action action in mWork.GetConsumingEnumerable())
                    action();
            });
            mThread.Start();
            Run(() =>
            {
                Game = Program.CreateGame();
                Game.RunOneFrame();
            });
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                mWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        /// <summary>
        /// Runs frames of the game's own loop until condition holds, for a minute of frames at most.
        /// </summary>
        public void RunUntil(Func<bool> condition)
        {
            Run(() =>
            {
                for (int frame = 0; frame < 3600 && !condition(); frame++)
                    Game.RunOneFrame();
            });
            Assert.True(condition());
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            mWork.CompleteAdding();
            mThread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
