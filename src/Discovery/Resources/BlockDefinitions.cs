using Discovery.SpecialBlocks;

namespace Discovery.Resources
{
    /// <summary>
    /// The definition of each block id.
    /// </summary>
    public class BlockDefinitions
    {
        BlockInfo[] mBlockInfos = new BlockInfo[256];

        public BlockDefinitions()
        {
            for (int i = 0; i < mBlockInfos.Length; i++)
            {
                mBlockInfos[i] = new BlockInfo(i);
            }
        }

        /// <summary>
        /// Every type from 0 to 255 has its own BlockInfo; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public BlockInfo GetBlockInfo(int type)
        {
            return mBlockInfos[type];
        }
    }
}
