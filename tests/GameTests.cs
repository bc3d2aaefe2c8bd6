using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discovery.GameEvents;
using SollaRio;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// xUnit runs every test in the Game collection one after another, and they all share the
    /// fixture's single running game.
    /// </summary>
    [Collection("Game")]
    public class GameTests
    {
        GameFixture mFixture;

        public GameTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void StartLoadsContentBehindTheTrialCheck()
        {
            Game1 game = mFixture.Game;

            Assert.Same(game, Game1.Instance);
            Assert.NotNull(game.MainFont);
            Assert.NotNull(game.Fizz);
            Assert.NotNull(game.ExplosionSound);
            Assert.True(AppLicense.IsTrial);
        }

        [Fact]
        public void UserInfoShowsItsTextForThreeSeconds()
        {
            Game1 game = mFixture.Game;
            UserInfo info = new UserInfo("Hello");
            int bright = 0;

            mFixture.Run(() => game.Events.Add(info));
            // Waiting one second makes sure the text has been drawn before the back buffer is
            // read.
            mFixture.RunUntil(() => info.MSec >= 1);
            mFixture.Run(() =>
            {
                Color[] pixels = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
                game.GraphicsDevice.GetBackBufferData(pixels);
                // Pixels with red and green both above 128 count as text, and more than 20 of them
                // means the text showed.
                bright = pixels.Count(c => c.R > 128 && c.G > 128);
            });
            Assert.True(bright > 20);

            // The event is still listed at 2.9 seconds and is removed only once MSec reaches 3.
            mFixture.RunUntil(() => info.MSec >= 2.9f);
            Assert.Contains(info, game.Events);
            mFixture.RunUntil(() => !game.Events.Contains(info));
            Assert.True(info.MSec >= 3);
        }

        [Fact]
        public void ExplosionClearsItsSphereAndChainsTheNextOne()
        {
            Game1 game = mFixture.Game;
            Terrain terrain = game.Terrain;
            Vector3 centre = new Vector3(40, 20, 40);
            Vector3 second = centre + new Vector3(2, 0, 0);
            Explosion blast = new Explosion(centre);

            mFixture.Run(() =>
            {
                // This fills a 13-block cube with type 1 around the centre, so the blast has solid
                // blocks to clear and an edge to check against.
                for (int x = -6; x <= 6; x++)
                    for (int y = -6; y <= 6; y++)
                        for (int z = -6; z <= 6; z++)
                            terrain.SetTerrainType(centre + new Vector3(x, y, z), 1, Vector3.Zero, new Ray(), false);
                terrain.SetTerrainType(centre, 46, Vector3.Zero, new Ray(), false);
                // This second type 46 block lies two blocks east of the centre. The first blast
                // leaves it standing and queues another explosion on it.
                terrain.SetTerrainType(second, 46, Vector3.Zero, new Ray(), false);
                // Clearing the list leaves only the chunks the blast touched in it afterwards.
                game.ChunksForRebuild.Clear();
                game.Events.Add(blast);
            });

            mFixture.RunUntil(() => blast.MSec >= 1);
            Assert.Contains(game.Particles.InstanceArray, p => p.Active);

            mFixture.RunUntil(() => !game.Events.Contains(blast));
            Explosion chained = Assert.IsType<Explosion>(Assert.Single(game.Events));
            Assert.Equal(second, chained.Position);
            Assert.Equal(3f, chained.MSec);
            // Blocks at distance 3 are cleared, such as (40,23,40) and (38,18,41), where 4+4+1
            // gives 9. The block at (40,24,40), at distance 4, stays type 1.
            Assert.Equal(0, terrain.GetTerrainType(40, 20, 40));
            Assert.Equal(0, terrain.GetTerrainType(40, 23, 40));
            Assert.Equal(0, terrain.GetTerrainType(38, 18, 41));
            Assert.Equal(1, terrain.GetTerrainType(40, 24, 40));
            Assert.Equal(46, terrain.GetTerrainType(42, 20, 40));
            // The whole 3 by 3 ring of chunks around chunk (2,2) is queued for rebuild.
            for (int x = 1; x <= 3; x++)
                for (int z = 1; z <= 3; z++)
                    Assert.Contains(terrain.ChunkIndexMap[terrain.GetIndexByChunkCoord(x, z)], game.ChunksForRebuild);
            Chunk middle = terrain.ChunkIndexMap[terrain.GetIndexByChunkCoord(2, 2)];
            // The north-east neighbour of (2,2) is (3,1), so north means a lower z chunk
            // coordinate.
            Assert.Same(terrain.ChunkIndexMap[terrain.GetIndexByChunkCoord(3, 1)], middle.mNorthEast);
            Assert.Same(middle, middle.mNorthEast.mSouthWest);
            Assert.Same(middle.mWest, middle.mNorthWest.mSouth);

            // The chained blast finds itself among the events and queues no second one.
            mFixture.RunUntil(() => !game.Events.Contains(chained));
            Assert.Empty(game.Events);
            // The pending list is empty too, so nothing waits to be added on the next frame.
            Assert.Empty(game.NewAddedEvents);
            Assert.Equal(0, terrain.GetTerrainType(42, 20, 40));
        }

        [Fact]
        public void AnimatedTextureCrossFadesItsSources()
        {
            Color[] pixel = new Color[1];

            mFixture.Run(() =>
            {
                GraphicsDevice device = mFixture.Game.GraphicsDevice;
                AnimatedTexture animated = new AnimatedTexture(4, 4, device);
                animated.AddSourceTex(Solid(device, Color.Red), 0, 0, 1, 1);
                animated.AddSourceTex(Solid(device, Color.Blue), 0, 0, 1, 1);
                // A quarter of the way from the first source to the second.
                animated.Update(0.5f);
                animated.Texture.GetData(0, new Rectangle(1, 1, 1, 1), pixel, 0, 1);
            });

            // Additive blending of each source weighted by its share and the alpha of 0.5.
            Assert.InRange(pixel[0].R, 90, 100);
            Assert.InRange(pixel[0].G, 0, 4);
            Assert.InRange(pixel[0].B, 28, 36);
        }

        static Texture2D Solid(GraphicsDevice device, Color color)
        {
            // The source rectangle 0,0,1,1 reads one pixel of this 2 by 2 texture.
            Texture2D texture = new Texture2D(device, 2, 2);
            texture.SetData(Enumerable.Repeat(color, 4).ToArray());
            return texture;
        }

        [Fact]
        public void ResourceManagerLoadsByAssetNameAndCachesSounds()
        {
            mFixture.Run(() =>
            {
                GameResourceManager resources = new GameResourceManager(mFixture.Game.Content);

                Assert.NotNull(resources.GetSoundEffect("fizz"));
                // The short name and the full asset path resolve to the same cached instance.
                Assert.Same(resources.GetSoundEffect("fizz"), resources.GetSoundEffect("Sounds/fizz.wav"));
                // A missing asset gives null instead of throwing.
                Assert.Null(resources.GetSoundEffect("missing"));
                Assert.Equal(2, resources.GetTexture("Textures/tiny.png").Width);
            });
        }
    }
}
