using Microsoft.Xna.Framework;
using SollaRio;

namespace Discovery
{
    public static class Program
    {
        /// <summary>
        /// Does what the game's first Android activity did, then creates the game.
        /// </summary>
        public static Game1 CreateGame()
        {
            AppLicense.mActivity = new AndroidGameActivity();
            AppLicense.DetermineIsTrial();
            AppLicense.DetermineAssemblyInfo();
            return new Game1();
        }

        static void Main()
        {
            using (Game1 game = CreateGame())
            {
                game.Run();
            }
        }
    }
}
