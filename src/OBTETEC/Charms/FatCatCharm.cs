/*
 * A charm whose effect is built on an area around one block. It defines the area as that block
 * plus every block a scoop can affect within grid distance 2. Its finalizer marks the chain's
 * target blocks and plays the cat swap animation. It then erases those blocks at once, plays an
 * effect, returns the markers to their pool and plays the post-swap animation. Its required block
 * counts are higher than the base defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class FatCatCharm : SmartCharm
    {
        [Inject] FXManager _fxManager;
        [Inject] SFXManager _sfxManager;

        public FatCatCharm()
        {
            // Replaces the base requirements, so level 0 needs 55 goal blocks.
            RequiredBlockCounts = new int[] { 55, 53, 52, 51, 46 };
        }

        /// <summary>
        /// Unlock timing comes from world chunk 27.
        /// </summary>
        public override int WorldChunkIndex => 27;

        protected override IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            _sfxManager.Play(SFX.yawn1);

            List<PooledObject> targets = new List<PooledObject>();
            _sfxManager.Play(SFX.tapToDestroy);
            foreach (Block b in chainLink.finalActions.Keys)
            {
                // The markers are kept so they can be returned to their pool after erasing.
                targets.Add(_fxManager.Play(FX.superKittyTarget, b.transform.position));
            }

            yield return LevelManager.Instance.StartCoroutine(SceneRef.Get<CatBoosterAnimator>().DoSwap(chainLink.finalActions.Keys));

            // The blocks are erased only after the swap animation has finished.
            TriggerChainLink.EraseInstant(chainLink.finalActions);
            // The effect position is taken from the first unprocessed block, so that block must
            // exist and not be null.
            if (chainLink.unprocessedBlocks.Count > 0 && chainLink.unprocessedBlocks[0] != null)
            {
                _fxManager.Play(FX.charm_fat_cat, chainLink.unprocessedBlocks[0].transform.position);
            }
            foreach (PooledObject obj in targets)
            {
                obj.ReturnToPool();
            }

            yield return LevelManager.Instance.StartCoroutine(SceneRef.Get<CatBoosterAnimator>().DoPostSwap(null));
        }

        protected override bool CanBeIncludedToPossibleTargets(Block b)
        {
            return b.CanBeAffectedByScoop();
        }

        protected override bool TryBuildAllPossibleAreasFromBlock(Board board, Block randomValidBlock, out List<List<Block>> output)
        {
            output = new List<List<Block>>();
            var area = new List<Block>();
            output.Add(area);

            var allNormalBlocks = board.GetAllBlocks()
                .FindAll(b => CanBeIncludedToPossibleTargets(b));

            // The chosen block goes first in the area.
            area.Add(randomValidBlock);

            // Uses Euclidean column and row distance. Offsets (2,0) at 2 and (1,1) at about 1.41
            // are included, while (2,1) at about 2.24 is not, which gives at most 12 neighbours.
            area.AddRange(
                allNormalBlocks
                    .FindAll(b => (b != randomValidBlock) && Vector2.Distance(new Vector2(randomValidBlock.Space.Column, randomValidBlock.Space.Row), new Vector2(b.Space.Column, b.Space.Row)) <= 2f)
                );

            // Always succeeds with a single area.
            return true;
        }
    }
}
