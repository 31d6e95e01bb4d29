/*
 * Weighted pool of block types for a level, with drop conditions that BlockGroupConditionCheck
 * tests.
 */
using System.Collections.Generic;

namespace OBTETEC
{
    public class BlockGroup
    {
        /// <summary>
        /// Each type compares one counter with Value: moves left at most, collected at least, on
        /// board at most, spawned strictly fewer.
        /// </summary>
        public enum ConditionType { MovesLeftAtMost, CollectedAtLeast, OnBoardAtMost, SpawnedLessThan }

        public class DropCondition
        {
            public ConditionType Type;
            public BlockType BlockType;
            public int Value;
        }

        public List<BlockGroupElement> Elements = new List<BlockGroupElement>();
        public List<DropCondition> Conditions = new List<DropCondition>();
        public bool UseForDrop;
        public bool ModifyWeights;
        public bool OnlyTopRow;
    }
}
