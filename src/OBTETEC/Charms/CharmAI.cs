/*
 * Picks blocks for charms to hit. GetBlocksFromObjectives walks the remaining goals in random
 * order. For each goal with a nonzero count it gathers matching blocks and takes random ones until
 * the quota is met. It can then top up from uncaged non-normal blocks and, after that, from any
 * swappable block. GetBlocksThatAreInPowerupCombos scans uncaged normal blocks and returns every
 * block in a same-goal group of five or more.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBTETEC.Charms
{
    public class CharmAI
    {
        public List<Block> GetBlocksFromObjectives(Board board, int numberOfBlocks = 1, bool reachQuotaWithNonObjectives = true)
        {
            // Fetch which goals remains of the LM and shuffle it
            Dictionary<string, int> goals = LevelManager.GoalManager.GetGoalsCounts();
            List<string> availableGoals = new List<string>(goals.Keys);
            availableGoals.Shuffle();

            // Will be returned
            HashSet<Block> blocks = new HashSet<Block>();

            // Stops as soon as the quota is met, so later goals are never searched.
            for(int i = 0; i < availableGoals.Count && blocks.Count < numberOfBlocks; i++)
            {
                string goalKey = availableGoals[i];
                if(goals[goalKey] == 0)
                    continue;

                List<Block> goalBlocks = board.FindBlocks(b => {
                    var normalGoal = b.AsGoal();
                    var toyGoal = b.AsToyGoal();
                    var secondaryGoal = b.AsSecondaryGoal();
                    var effectGoal = b.AsEffectGoal();
                    // A block counts if any of its four goal forms prints as the goal key.
                    return normalGoal.ToString() == goalKey 
                                || toyGoal.ToString() == goalKey 
                                || secondaryGoal.ToString() == goalKey 
                                || effectGoal.ToString() == goalKey;
                });

                // Each match is swapped for the block that must be hit to collect it; matches that
                // share that block collapse into one entry in the set.
                goalBlocks = goalBlocks.Select(x => x.GetBlockToTargetToCollectThis()).ToList();
                goalBlocks.Shuffle();

                for (int z = 0; z < goalBlocks.Count && blocks.Count < numberOfBlocks; z++)
                    blocks.Add(goalBlocks[z]);
            }

            // We didn't have enough blocks to target in the LM
            // Let's fill the rest with NonNormal Blocks
            // That are not under cages
            if(reachQuotaWithNonObjectives && blocks.Count < numberOfBlocks)
            {
                int remaining = numberOfBlocks - blocks.Count;
                var nonNormalBlocks = board
                    .GetAllBlocks()
                    .FindAll(b => !NormalBlock.IsNormalBlock(b.BlockType) && b.CanBeAffectedBySwap()).Shuffle();
                // Take may pick blocks that were already chosen, which the set ignores, so the
                // quota can still be short here.
                var nonNormalNonCaged = nonNormalBlocks.Take(remaining);
                foreach(var block in nonNormalNonCaged)
                    blocks.Add(block);
            }

            // If not enough,
            // add remaining even if they're caged
            if(reachQuotaWithNonObjectives && blocks.Count < numberOfBlocks)
            {
                int remaining = numberOfBlocks - blocks.Count;
                var swappableBlocks = board
                    .GetAllBlocks()
                    .FindAll(b => b.CanBeAffectedBySwap()).Shuffle();
                var toAdd = swappableBlocks.Take(remaining);
                foreach(var block in toAdd)
                    blocks.Add(block);
            }

            // Zero or negative numberOfBlocks yields an empty list, since no loop or top-up runs.
            return new List<Block>(blocks);
        }

        public HashSet<Block> GetBlocksThatAreInPowerupCombos()
        {
            var normalBlocks = LevelManager.Instance.Board.GetAllBlocks().Where(x => x.MustBeConsideredAsNormalBlock() && !x.IsUnderCageEffect());
            HashSet<Block> blocks = new HashSet<Block>();
            foreach (var block in normalBlocks)
            {
                // Blocks already placed in a group are skipped, so the same group is not searched
                // again.
                if (blocks.Contains(block))
                    continue;

                // Find powerup consiting of more than 4 blocks
                List<BlockSpace> matches = new List<BlockSpace>();
                block.Space.FindInNeighboors(ref matches, space => space.ContentIsMatchingGoal(block.AsGoal()) && space.Content.CanBeMatchedWithSameColor());

                // Groups of fewer than five add nothing, so their blocks may be searched again
                // from another member.
                if(matches.Count >= 5)
                {
                    foreach (var match in matches)
                        blocks.Add(match.Content);
                }
            }

            return blocks;
        }
    }
}
