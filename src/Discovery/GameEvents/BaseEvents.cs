/*
 * Runs timed world events, each with a position and an elapsed-time counter that Update advances
 * by the value passed in. Destroy tells when an event is over, and an explosion does its work
 * inside that property read. An explosion plays its sound and sends up particles while MSec is at
 * most 3. Once MSec reaches 4, Trigger clears a sphere of blocks, starts chained explosions at any
 * block of type 46 inside it, and queues the nearby chunks for rebuild. PreCalcSphereOffsets must
 * run before the first Trigger, because Trigger walks the static offset array it fills.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Discovery.SpecialBlocks;
using Discovery.Resources;
using Discovery.Objects;
using SollaRio.container;
using SollaRio;

namespace Discovery.GameEvents
{
    /// <summary>
    /// With Destroy fixed at false and an empty Draw, a plain BaseEvent never ends on its own and
    /// draws nothing.
    /// </summary>
    public class BaseEvent
    {
        protected Vector3 mPosition;
        /// <summary>
        /// This is the sum of every value passed to Update; the MSec setter lets a caller start an
        /// event part way through, as Trigger does.
        /// </summary>
        protected float mMSec = 0;
        public float MSec
        {
            get { return mMSec; }
            set { mMSec = value; }
        }

        public virtual void Update(float msec)
        {
            mMSec += msec;
        }
        public virtual bool Destroy
        {
            get
            {
                return false;
            }
        }

        public virtual void Draw(GraphicsDevice g, BasicEffect eff)
        {

        }
        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }
    }

    public class Explosion : BaseEvent
    {
        /// <summary>
        /// Filled once by PreCalcSphereOffsets and shared by every explosion.
        /// </summary>
        static Vector3[] mSphereOffsets;
        /// <summary>
        /// Takes every integer offset in the cube from -4 to 4 on each axis (729 points) and keeps
        /// those strictly shorter than 4, keyed by their length; (2,2,2), about 3.46 long, is kept
        /// and (4,0,0) is not. The order of ValueArray comes from BinaryArray.Build.
        /// </summary>
        public static void PreCalcSphereOffsets()
        {
            BinaryArray<float, Vector3> vecMap = new BinaryArray<float, Vector3>();
            int searchSphereSize = 4;
            for (int x = -searchSphereSize; x <= searchSphereSize; x++)
            {
                for (int y = -searchSphereSize; y <= searchSphereSize; y++)
                {
                    for (int z = -searchSphereSize; z <= searchSphereSize; z++)
                    {
                        Vector3 tvec = new Vector3(x, y, z);
                        float length = tvec.Length();
                        if (length < searchSphereSize)
                        {
                            vecMap.Add(length, tvec);
                        }
                    }
                }
            }
            vecMap.Build();
            mSphereOffsets = vecMap.ValueArray;
        }

        float mLastParticleTime;
        /// <summary>
        /// The first read plays the fizz sound once. Reads return false until MSec reaches 4, then
        /// detonate through Trigger and return true. Chained explosions start at MSec 3 with the
        /// sound flag already cleared, so they detonate silently after one more unit.
        /// </summary>
        public override bool Destroy
        {
            get
            {
                if (mFirstUpdate)
                {
                    mFirstUpdate = false;
                    Game1.Instance.Fizz.Play();
                }
                if (mMSec < 4)
                    return false;
                Trigger();
                return true;
            }
        }
        bool mFirstUpdate = true;
        public Explosion(Vector3 pos)
        {
            mPosition = pos;
        }

        /// <summary>
        /// Up to MSec 3, adds at most one particle per call and only when 0.07 has built up. It
        /// starts at the block offset by (0.5, 1, 0.5), moves sideways between -0.15 and 0.15 on X
        /// and Z, and rises at 1.5 to 2.0.
        /// </summary>
        public override void Update(float msec)
        {
            base.Update(msec);
            if (mMSec > 3)
                return;
            mLastParticleTime += msec;
            if (mLastParticleTime < 0.07f)
                return;
            // Setting the counter to zero instead of subtracting 0.07 drops the leftover time.
            mLastParticleTime = 0;

            Particle p = Game1.Instance.Particles.Get();
            
            Vector3 pos = mPosition + new Vector3(0.5f,1f,0.5f);
            float size = 0.3f;
            var r = Game1.Instance.Terrain.NonDetermRand;
           p.Init(Particle.ParticleType.Fizzle, pos, new Vector3(size * (float)(r.NextDouble() - 0.5f), 1.5f + 0.5f * (float)r.NextDouble(), size * (float)(r.NextDouble() - 0.5f)),

           3.0f, 0.2f);

        }

        /// <summary>
        /// Sends out 12 particles placed within plus or minus half the radius on each axis. Each
        /// moves outward along its offset at radius divided by the squared offset length, floored
        /// at 1. With radius 4, an offset of length 2 gives speed 1, and one of length 0.5 is
        /// clamped to speed 4.
        /// </summary>
        void DoExplosion(Vector3 center, float expansionRadius)
        {
            int numParticles = 12;
            for (int i = 0; i < numParticles; i++)
            {
                Particle p = Game1.Instance.Particles.Get();

                Vector3 pos = center + new Vector3(0.5f, 1f, 0.5f);

                var r = Game1.Instance.Terrain.NonDetermRand;
                Vector3 createOffset = new Vector3(expansionRadius * (float)(r.NextDouble() - 0.5f), expansionRadius * (float)(r.NextDouble() - 0.5f), expansionRadius * (float)(r.NextDouble() - 0.5f));
                Vector3 velVec = createOffset;
                float lSq = Math.Max(velVec.LengthSquared(), 1);
                velVec.Normalize();
                velVec *= expansionRadius * (1f / lSq);
                p.Init(Particle.ParticleType.Fizzle, pos + createOffset, velVec,
                   (float)r.NextDouble() * 0.6f + 0.7f,
                    (float)r.NextDouble() * 2 + 0.5f);
            }
        }

        /// <summary>
        /// Loads the 3 by 3 chunks around the explosion before any block is read or changed.
        /// </summary>
        public void Trigger()
        {
            Vector2 v = Game1.Instance.Terrain.GetChunkXZ(mPosition);
            int chunkX = (int)v.X;
            int chunkY = (int)v.Y;

            for (int i = chunkY - 1; i <= chunkY + 1; i++)
            {
                for (int j = chunkX - 1; j <= chunkX + 1; j++)
                {
                    Game1.Instance.Terrain.LoadChunkInstantly(j, i, true);
                }
            }

            // This centre chunk and its eight neighbours are queued for rebuild after the blocks
            // change.
            int idx = Game1.Instance.Terrain.GetIndexByChunkCoord(chunkX, chunkY);
            Chunk chunk = Game1.Instance.Terrain.ChunkIndexMap[idx];

            for (int j = 0; j < mSphereOffsets.Length; j++)
            {
                // The offset is added to the unrounded position and then floored, so the block hit
                // depends on the fractional part of mPosition.
                Vector3 offVec = mSphereOffsets[j] + mPosition;
                int x = (int)Math.Floor(offVec.X);
                int y = (int)Math.Floor(offVec.Y);
                int z = (int)Math.Floor(offVec.Z);
                // Only rows strictly between 0 and MapHeight are touched, so row 0 is never read
                // or cleared.
                if (y > 0 && y < Terrain.MapHeight)
                {
                    int tType = Game1.Instance.Terrain.GetTerrainType(x, y, z);
                    // A type 46 block is left standing and gets its own explosion instead. The
                    // only exception is offset index 0, which falls through to the delete below.
                    if (tType == 46)
                    {
                        bool alreadyExplodes = false;
                        // Positions are compared exactly, so a duplicate is found only when the
                        // floats match. Explosions queued this frame count too.
                        foreach (BaseEvent be in Game1.Instance.Events.Concat(Game1.Instance.NewAddedEvents))
                        {
                            if (be.Position == offVec)
                            {
                                alreadyExplodes = true;
                                break;
                            }
                        }
                        if (!alreadyExplodes)
                        {
                            // The chained explosion starts at MSec 3, so it detonates one unit
                            // later.
                            Explosion e = new Explosion(offVec);
                            e.mFirstUpdate = false;
                            e.MSec = 3f;
                            Game1.Instance.NewAddedEvents.Add(e);
                        }
                        if (j != 0)
                            continue;
                    }
                    // PreDelete can refuse the removal. Only when it returns true are PostDelete
                    // and the reset to type 0 done.
                    var blockInfo = Game1.Instance.mBlockDefinitions.GetBlockInfo(tType);
                    if (blockInfo.PreDelete(offVec))
                    {
                        blockInfo.PostDelete(offVec);
                        Game1.Instance.Terrain.SetTerrainType(new Vector3(x, y, z), 0, Vector3.Zero, new Ray(), false);

                        // Debris is spawned only for every 40th offset index, which keeps the
                        // number of broken parts low.
                        if (j % 40 == 0)
                            Game1.Instance.Terrain.CreateBrokenParts(tType, offVec, 6.0f, 3.0f, 0.2f);
                    }
                }
            }
            Game1.Instance.AddChunkForRebuild(chunk);
            Game1.Instance.AddChunkForRebuild(chunk.mNorth);
            Game1.Instance.AddChunkForRebuild(chunk.mSouth);
            Game1.Instance.AddChunkForRebuild(chunk.mEast);
            Game1.Instance.AddChunkForRebuild(chunk.mWest);
            Game1.Instance.AddChunkForRebuild(chunk.mNorthEast);
            Game1.Instance.AddChunkForRebuild(chunk.mNorthWest);
            Game1.Instance.AddChunkForRebuild(chunk.mSouthEast);
            Game1.Instance.AddChunkForRebuild(chunk.mSouthWest);
            Game1.Instance.ExplosionSound.Play();
            // The particle spread uses radius 4, the same radius as the offset sphere.
            DoExplosion(mPosition, 4);
        }
    }

    /// <summary>
    /// Shows a line of text that stays up until MSec reaches 3.
    /// </summary>
    public class UserInfo : BaseEvent
    {
        string mText = "TestUserInfo";
        public UserInfo(string text)
        {
            mText = text;
        }
        public override void Update(float msec)
        {
            base.Update(msec);
        }

        public override bool Destroy
        {
            get
            {
                if (mMSec < 3)
                    return false;
                return true;
            }
        }
        public override void Draw(GraphicsDevice g, BasicEffect eff)
        {
            var col = Color.AntiqueWhite;
            // The remaining time is capped at 1, so the text stays opaque and then fades over the
            // last unit. At MSec 0.5 the factor is 1; at MSec 2.5 it is 0.5.
            float ttime = 3 - mMSec;

            if (ttime > 1) ttime = 1;
            // Multiplying an XNA Color by a float scales all four channels, alpha included.
            col *= ttime;
            Game1.DrawStringInternal(mText, new Vector3(0,-0.2f,0), 1, 1.5f, Game1.Instance.MainFont, col);
            // Sets the shared effect's alpha back to 1 so that later drawing is not faded.
            eff.Alpha = 1;
        }
    }
}
