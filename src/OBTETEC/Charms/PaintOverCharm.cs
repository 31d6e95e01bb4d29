/*
 * Repaints a horizontal run of blocks into one colour picked at random from those on the board.
 * Weights favour runs with many blocks not already of that colour, especially goals. The finalizer
 * sweeps a paint FX right and transforms each final-action block with a short stagger.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class PaintOverCharm : SmartCharm
    {
        const int RANGE = 5;

        [Inject] FXManager _fxManager = null;
        /// <summary>
        /// Set in BeforeBuildingAreas and read by ComputeWeight and Finalizer; the sealed
        /// SmartCharm.GetAreaOfEffect runs that hook before any area is weighed.
        /// </summary>
        BlockType _blockColor;

        public PaintOverCharm()
        {
            RequiredBlockCounts = new[] { 32, 31, 30, 29, 26 };
        }

        override public ETriggerContext GetTriggerType() { return ETriggerContext.Transform; }

        override public int WorldChunkIndex => 21;

        override protected float ComputeWeight(List<Block> group, HashSet<Block> combos, HashSet<Block> goals = null)
        {
            float weight = 0;
            foreach (var b in group)
            {
                // Blocks already of the target colour add nothing, and the goal bonus applies only
                // to blocks that would change. For example, three changing blocks, one a goal and
                // none in a combo, weigh 30 + 1000 = 1030. There is no power-up penalty here.
                if (b.MustBeConsideredAsNormalBlock() && b.BlockType != _blockColor)
                {
                    weight += 10;
                    if (goals != null && goals.Contains(b))
                    {
                        weight += 1000;
                    }
                }
            }
            weight += GetComboBreakMalus(group, combos);
            return weight;
        }

        override protected void BeforeBuildingAreas(Board board)
        {
            var availableColors = GetColorsPresentOnBoard(board);
            var color = availableColors[Random.Range(0, availableColors.Length)];
            _blockColor = color;
        }

        override protected bool TryBuildAllPossibleAreasFromBlock(Board board, Block randomValidBlock, out List<List<Block>> output)
        {
            output = new List<List<Block>>();
            var area = new List<Block>();
            // Takes the line to the right with RANGE as its length and keeps only blocks treated
            // as normal; the method reports success even if none remain.
            area = board.GetBlocksInLineInDirection(randomValidBlock, Vector2.right, RANGE)
                .Where(x => x.MustBeConsideredAsNormalBlock())
                .ToList();

            output.Add(area);
            return true;
        }

        BlockType[] GetColorsPresentOnBoard(Board board)
        {
            var differentColors = board
            .GetAllBlocks()
            .Where(x => x.MustBeConsideredAsNormalBlock())
            .Select(x => Block.ConvertToNormalBlockWithSameColor(x.BlockType))
            .Distinct();
            return differentColors.ToArray();
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));

            // Starting one column before the initiator makes the first wait 0.1 s when the first
            // block sits in the initiator's column.
            float previousCol = chainLink.initiatorSpace.Column - 1;
            var offset = Vector3.up * 0.5f;
            _fxManager.Play(FX.charm_paint_over_appear, chainLink.initiatorSpace.WorldPosition + offset);
            yield return new WaitForSeconds(1f);
            var trail = _fxManager.Play(FX.charm_paint_over_paint, chainLink.initiatorSpace.WorldPosition + offset);
            var drops = _fxManager.Play(FX.charm_paint_over_drops, chainLink.initiatorSpace.WorldPosition + offset);
            trail.transform.DOMoveX(3, 0.3f).SetRelative();
            drops.transform.DOMoveX(3, 0.3f).SetRelative();

            foreach (var pair in chainLink.finalActions)
            {
                var space = pair.Key.Space;
                var oldBlock = space.TransformInto(_blockColor);
                space.Content.transform.DOPunchScale(Vector3.one * 0.2f, 0.1f, 10, 1);
                oldBlock.Destroy();
                // Each wait scales with the column gap from the previous block; for example,
                // columns 3 then 5 wait 0.2 s between them.
                yield return new WaitForSeconds((space.Column - previousCol) * 0.1f);
                previousCol = space.Column;
            }
            _fxManager.Play(FX.charm_paint_over_disappear, trail.transform.position);
            trail.ReturnToPool();
            yield return new WaitForSeconds(1.5f);
        }
    }
}
