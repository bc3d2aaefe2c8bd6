namespace Discovery
{
    /// <summary>
    /// A column of Size x Size x Terrain.MapHeight blocks, kept as block ids, with links to the
    /// eight loaded chunks around it (null where none is loaded).
    /// </summary>
    public class Chunk
    {
        public const int Size = 16;

        byte[] mBlocks = new byte[Size * Size * Terrain.MapHeight];

        public Chunk mNorth;
        public Chunk mSouth;
        public Chunk mEast;
        public Chunk mWest;
        public Chunk mNorthEast;
        public Chunk mNorthWest;
        public Chunk mSouthEast;
        public Chunk mSouthWest;

        /// <summary>
        /// x and z are local to the chunk.
        /// </summary>
        public int GetBlock(int x, int y, int z)
        {
            return mBlocks[(y * Size + z) * Size + x];
        }

        public void SetBlock(int x, int y, int z, int type)
        {
            mBlocks[(y * Size + z) * Size + x] = (byte)type;
        }

        /// <summary>
        /// North is towards -z and east towards +x.
        /// </summary>
        public void SetNeighbour(int dx, int dz, Chunk chunk)
        {
            if (dz < 0)
            {
                if (dx < 0) mNorthWest = chunk;
                else if (dx > 0) mNorthEast = chunk;
                else mNorth = chunk;
            }
            else if (dz > 0)
            {
                if (dx < 0) mSouthWest = chunk;
                else if (dx > 0) mSouthEast = chunk;
                else mSouth = chunk;
            }
            else if (dx < 0) mWest = chunk;
            else mEast = chunk;
        }
    }
}
