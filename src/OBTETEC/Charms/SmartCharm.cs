/*
 * Chooses a charm's area of effect by building candidate areas and keeping the best-weighted one.
 * Subclasses supply the areas for each block and may override the candidate filter, a pre-build
 * hook and the weight. GetAreaOfEffect is sealed and runs the hook first. About three times in
 * four it tries every candidate and counts goals; otherwise, or when that builds nothing, it
 * samples up to five random candidates without goals.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBTETEC.Charms
{
    public abstract class SmartCharm : TriggerCharm
    {
        [Zenject.Inject] CharmAI _ai = null;
        protected abstract bool TryBuildAllPossibleAreasFromBlock(Board board, Block randomValidBlock, out List<List<Block>> output);

        protected sealed override List<Block> GetAreaOfEffect(Board board)
        {
            BeforeBuildingAreas(board);
            var randomValidBlocks = board
            .GetAllBlocks()
            .FindAll(CanBeIncludedToPossibleTargets);

            // Blocks in power-up combos are gathered once and used by both weighing passes.
            var comboBlocks = _ai.GetBlocksThatAreInPowerupCombos();
            var possibleTargetsAreas = new List<List<Block>>();

            const float PROBABILITY_OF_PICKING_GOALS = 0.75f;
            if (UnityEngine.Random.value <= PROBABILITY_OF_PICKING_GOALS)
            {
                // Each objective block is mapped to the block to target for collecting it, so goal
                // bonuses count those target blocks.
                var goals = new HashSet<Block>(
                    _ai.GetBlocksFromObjectives(board, int.MaxValue, false)
                    .Select(x => x.GetBlockToTargetToCollectThis())
                );
                foreach (var rvb in randomValidBlocks)
                {
                    List<List<Block>> allAreas;
                    if (TryBuildAllPossibleAreasFromBlock(board, rvb, out allAreas))
                    {
                        possibleTargetsAreas.AddRange(allAreas);
                    }
                }
                if (possibleTargetsAreas.Count > 0)
                {
                    // MaxIndex over the weights picks the returned area; because this returns
                    // early, the sampling below runs only when the goal path is skipped or built
                    // no areas.
                    var index = possibleTargetsAreas
                            .Select(x => ComputeWeight(x, comboBlocks, goals))
                            .MaxIndex();
                    return possibleTargetsAreas[index];
                }
            }

            const int NUMBER_OF_TESTS = 5;
            for (int i = 0; i < NUMBER_OF_TESTS && randomValidBlocks.Count > 0; i++)
            {
                int rvbIndex = Random.Range(0, randomValidBlocks.Count);
                Block rvb = randomValidBlocks[rvbIndex];
                // Removing the pick means the five tests use distinct blocks and stop early when
                // candidates run out.
                randomValidBlocks.Remove(rvb);
                List<List<Block>> allAreas;
                if (TryBuildAllPossibleAreasFromBlock(board, rvb, out allAreas))
                {
                    possibleTargetsAreas.AddRange(allAreas);
                }
            }
            // If no area was built here, an empty area is returned.
            if (possibleTargetsAreas.Count == 0)
            {
                return new List<Block>();
            }
            var finalIndex = possibleTargetsAreas
                    .Select(x => ComputeWeight(x, comboBlocks))
                    .MaxIndex();
            return possibleTargetsAreas[finalIndex];

        }

        protected SmartCharm() { }

        protected virtual bool CanBeIncludedToPossibleTargets(Block b)
        {
            return b.MustBeConsideredAsNormalBlock() && !b.IsUnderCageEffect();
        }

        protected virtual void BeforeBuildingAreas(Board board) { }

        /// <summary>
        /// Default weight is +10 per non-power-up block, -100 per power-up, -900 per combo block
        /// and +1000 per goal. For example, four blocks with one power-up, one goal and none in
        /// combos weigh 30 - 100 + 1000 = 930.
        /// </summary>
        protected virtual float ComputeWeight(List<Block> group, HashSet<Block> combos, HashSet<Block> goals = null)
        {
            float weight = 0;
            foreach (var b in group)
            {
                if (b.IsPowerUp())
                {
                    weight -= 100;
                }
                else
                {
                    weight += 10;
                }
            }
            weight += GetComboBreakMalus(group, combos);
            weight += GetGoalBonus(group, goals);
            return weight;
        }

        public static int GetGoalBonus(List<Block> group, HashSet<Block> goals)
        {
            if (goals == null)
            {
                return 0;
            }
            return group.Where(x => goals.Contains(x)).Count() * 1000;
        }

        public static int GetComboBreakMalus(List<Block> group, HashSet<Block> combos)
        {
            return group.Where(x => combos.Contains(x)).Count() * -900;
        }
    }
}
