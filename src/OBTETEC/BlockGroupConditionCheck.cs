/*
 * Keeps per-type counts of blocks the player collected, blocks spawned from the group and blocks
 * now on the board, and tests the drop group's conditions against them and the moves left.
 * Collected and spawned counts add up across calls, but the on-board table is replaced on each
 * update. Initialize must set the group before HasAllConditionsBeenMet is called.
 */
using System.Collections.Generic;

namespace OBTETEC
{
    public class BlockGroupConditionCheck
    {
        public BlockGroup BlockGroupToUseForDrop;
        public bool HasBeenUpdated;
        private readonly Dictionary<BlockType, int> m_Collected = new Dictionary<BlockType, int>();
        private readonly Dictionary<BlockType, int> m_Spawned = new Dictionary<BlockType, int>();
        private Dictionary<BlockType, int> m_OnBoard = new Dictionary<BlockType, int>();

        public void Initialize(BlockGroup _Group)
        {
            BlockGroupToUseForDrop = _Group;
        }

        public void OnBlockCollectedByPlayer(BlockType _Type, int _Count)
        {
            m_Collected[_Type] = Count(m_Collected, _Type) + _Count;
        }

        public void OnBlockCountOnBoardUpdated(Dictionary<BlockType, int> _Counts)
        {
            // Keeps the caller's dictionary itself, so later changes the caller makes to it are
            // seen here.
            m_OnBoard = _Counts;
        }

        public void OnBlockGroupUsed(BlockType _Type)
        {
            m_Spawned[_Type] = Count(m_Spawned, _Type) + 1;
        }

        public bool HasAllConditionsBeenMet(int _MovesLeft)
        {
            // A group with no conditions passes; the first failing condition returns false.
            // Example: OnBoardAtMost with Value 2 fails once 3 blocks of that type are counted on
            // the board.
            foreach (BlockGroup.DropCondition c in BlockGroupToUseForDrop.Conditions)
            {
                switch (c.Type)
                {
                    case BlockGroup.ConditionType.MovesLeftAtMost: if (_MovesLeft > c.Value) return false; break;
                    case BlockGroup.ConditionType.CollectedAtLeast: if (Count(m_Collected, c.BlockType) < c.Value) return false; break;
                    case BlockGroup.ConditionType.OnBoardAtMost: if (Count(m_OnBoard, c.BlockType) > c.Value) return false; break;
                    case BlockGroup.ConditionType.SpawnedLessThan: if (Count(m_Spawned, c.BlockType) >= c.Value) return false; break;
                }
            }
            return true;
        }

        /// <summary>
        /// A type never counted reads as 0, so CollectedAtLeast with Value 1 fails for it while
        /// SpawnedLessThan with Value 1 passes.
        /// </summary>
        static int Count(Dictionary<BlockType, int> _Counts, BlockType _Type)
        {
            int n;
            return _Counts.TryGetValue(_Type, out n) ? n : 0;
        }
    }
}
