using Microsoft.Xna.Framework;
using SollaRio.container;

namespace Discovery.Objects
{
    /// <summary>
    /// A pooled particle that moves with its velocity until its life runs out.
    /// </summary>
    public class Particle : ICachedInstance
    {
        public enum ParticleType
        {
            Fizzle
        }

        public bool Active { get; set; }
        public ParticleType Type;
        public Vector3 Position;
        public Vector3 Velocity;
        public float Life;
        public float Size;

        /// <summary>
        /// Life left is over, so the particle can go back to the pool.
        /// </summary>
        public bool IsSpent
        {
            get { return Life <= 0; }
        }

        public void Reset()
        {
            Position = Vector3.Zero;
            Velocity = Vector3.Zero;
            Life = 0;
            Size = 0;
        }

        public void Init(ParticleType type, Vector3 position, Vector3 velocity, float life, float size)
        {
            Type = type;
            Position = position;
            Velocity = velocity;
            Life = life;
            Size = size;
        }

        public void Update(float msec)
        {
            Position += Velocity * msec;
            Life -= msec;
        }
    }
}
