using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Discovery.GameEvents;
using Discovery.Objects;
using Discovery.Resources;
using SollaRio.container;

namespace Discovery
{
    /// <summary>
    /// The game: holds the world, the timed events and the particles, and runs them each frame.
    /// Update times are handed on in seconds.
    /// </summary>
    public class Game1 : Game
    {
        public static Game1 Instance;

        GraphicsDeviceManager mGraphics;
        SpriteBatch mSpriteBatch;
        BasicEffect mEffect;
        List<Chunk> mChunksForRebuild = new List<Chunk>();

        public DebugLog DebugLog;
        public SoundEffect Fizz;
        public SoundEffect ExplosionSound;
        public SpriteFont MainFont;
        public CachedInstanceManager<Particle> Particles;
        public Terrain Terrain;
        public BlockDefinitions mBlockDefinitions;
        public List<BaseEvent> Events;
        /// <summary>
        /// Events added while Events is walked; they join Events at the end of the frame.
        /// </summary>
        public List<BaseEvent> NewAddedEvents;

        /// <summary>
        /// Chunks whose mesh is due to be rebuilt, each once.
        /// </summary>
        public List<Chunk> ChunksForRebuild
        {
            get { return mChunksForRebuild; }
        }

        public Game1()
        {
            Instance = this;
            mGraphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            DebugLog = new DebugLog();
            Terrain = new Terrain();
            mBlockDefinitions = new BlockDefinitions();
            Particles = new CachedInstanceManager<Particle>(256);
            Events = new List<BaseEvent>();
            NewAddedEvents = new List<BaseEvent>();
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mEffect = new BasicEffect(GraphicsDevice);
            GameResourceManager resources = new GameResourceManager(Content);

            Fizz = resources.GetSoundEffect("fizz");
            ExplosionSound = resources.GetSoundEffect("explosion");
            MainFont = Content.Load<SpriteFont>("MainFont");

            Explosion.PreCalcSphereOffsets();
        }

        protected override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (BaseEvent e in Events)
            {
                e.Update(seconds);
            }

            // Destroy is polled before anything is removed, since a blast walks Events to find
            // the explosions already under way.
            List<BaseEvent> destroyed = new List<BaseEvent>();
            foreach (BaseEvent e in Events)
            {
                if (e.Destroy)
                {
                    destroyed.Add(e);
                }
            }
            foreach (BaseEvent e in destroyed)
            {
                Events.Remove(e);
            }
            Events.AddRange(NewAddedEvents);
            NewAddedEvents.Clear();

            foreach (Particle p in Particles.InstanceArray)
            {
                if (!p.Active)
                    continue;
                p.Update(seconds);
                if (p.IsSpent)
                {
                    Particles.Free(p);
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            foreach (BaseEvent e in Events)
            {
                e.Draw(GraphicsDevice, mEffect);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Queues a chunk for a mesh rebuild once; a missing neighbour (null) is skipped.
        /// </summary>
        public void AddChunkForRebuild(Chunk chunk)
        {
            if (chunk == null || mChunksForRebuild.Contains(chunk))
                return;
            mChunksForRebuild.Add(chunk);
        }

        /// <summary>
        /// Draws text centred on pos, given in screen units from the centre (-1..1, y up), with
        /// the colour faded by alpha.
        /// </summary>
        public static void DrawStringInternal(string text, Vector3 pos, float alpha, float scale, SpriteFont font, Color col)
        {
            Viewport viewport = Instance.GraphicsDevice.Viewport;
            Vector2 screenPos = new Vector2((pos.X + 1) * 0.5f * viewport.Width, (1 - pos.Y) * 0.5f * viewport.Height);
            Vector2 origin = font.MeasureString(text) * 0.5f;

            Instance.mSpriteBatch.Begin();
            Instance.mSpriteBatch.DrawString(font, text, screenPos, col * alpha, 0, origin, scale, SpriteEffects.None, 0);
            Instance.mSpriteBatch.End();
        }
    }
}
