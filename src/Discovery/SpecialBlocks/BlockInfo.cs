using Microsoft.Xna.Framework;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// What a block does when it is removed.
    /// </summary>
    public class BlockInfo
    {
        int mType;

        public BlockInfo(int type)
        {
            mType = type;
        }

        /// <summary>
        /// Whether the block at pos may be removed; air has nothing to remove.
        /// </summary>
        public virtual bool PreDelete(Vector3 pos)
        {
            return mType != 0;
        }

        /// <summary>
        /// Runs once the block at pos is removed; a plain block leaves nothing behind.
        /// </summary>
        public virtual void PostDelete(Vector3 pos)
        {
        }
    }
}
