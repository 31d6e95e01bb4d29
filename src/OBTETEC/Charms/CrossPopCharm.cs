/*
 * Targets a random objective block plus whichever of its four diagonal neighbours hold a block,
 * forming an X shape. The finalizer runs the single trail, plays the cross FX on the centre,
 * erases the centre first and then the diagonals 0.2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class CrossPopCharm : TriggerCharm
    {
        [Inject] FXManager _fxManager = null;
        [Inject] CharmAI _ai;

        public CrossPopCharm()
        {
            RequiredBlockCounts = new[] { 30, 28, 26, 24, 20 };
        }

        override public int WorldChunkIndex => 3;

        override protected List<Block> GetAreaOfEffect(Board board)
        {
            Block b;
            var blocks = _ai.GetBlocksFromObjectives(board, 1, true);
            if (blocks.Count != 0)
            {
                int index = UnityEngine.Random.Range(0, blocks.Count);
                b = blocks[index];
                // The centre goes in first; the finalizer treats the area's first element as this
                // block when it splits the erase into two waves.
                var area = new List<Block>() { b };
                AddIfNotNull(area, b.Space.GetSpaceWithOffset(-1, 1));
                AddIfNotNull(area, b.Space.GetSpaceWithOffset(1, 1));
                AddIfNotNull(area, b.Space.GetSpaceWithOffset(1, -1));
                AddIfNotNull(area, b.Space.GetSpaceWithOffset(-1, -1));
                return area;
            }

            return new List<Block>();
        }

        /// <summary>
        /// Skips a null space and a space without content, so the area can hold fewer than five
        /// blocks.
        /// </summary>
        void AddIfNotNull(List<Block> area, BlockSpace space)
        {
            if (space != null && space.Content != null)
            {
                area.Add(space.Content);
            }

        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));
            var first = area.FirstOrDefault();
            _fxManager.Play(FX.charm_cross_pop, first.transform.position);
            yield return new WaitForSeconds(0.1f);

            // This first wave erases only the final action keyed by the centre block; the
            // ToDictionary copies keep each wave to its own subset.
            TriggerChainLink.EraseInstant(chainLink.finalActions
                .Where(pair => pair.Key == first)
                .ToDictionary(pair => pair.Key, pair => pair.Value));

            yield return new WaitForSeconds(0.2f);
            TriggerChainLink.EraseInstant(chainLink.finalActions
                .Where(pair => pair.Key != first)
                .ToDictionary(pair => pair.Key, pair => pair.Value));

            yield return new WaitForSeconds(0.4f);
        }
    }
}
