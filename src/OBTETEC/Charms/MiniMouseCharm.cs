/*
 * Gives SmartCharm up to four straight-line areas from a candidate block, one per direction, each
 * fetched with RANGE as its length. The finalizer runs the single trail and aims a mouse FX along
 * the line set by the first two unprocessed blocks. It moves the FX three units while final
 * actions are erased around the initiator space, then shrinks it and returns it to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;
namespace OBTETEC.Charms
{
    public class MiniMouseCharm : SmartCharm
    {
        [Inject] FXManager _fxManager = null;
        [Inject] SFXManager _sfxManager = null;
        [Inject] CharmAI _ai;

        const int RANGE = 5;


        public MiniMouseCharm()
        {
            RequiredBlockCounts = new[] { 25, 24, 23, 22, 20 };
        }

        override public int WorldChunkIndex => 9;

        override protected bool TryBuildAllPossibleAreasFromBlock(Board board, Block validBlock, out List<List<Block>> output)
        {
            // output stays null until a non-empty line is found, so the method returns false only
            // when all four directions give no blocks.
            output = null;
            var directions = new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down };
            foreach (var d in directions)
            {
                var area = board.GetBlocksInLineInDirection(validBlock, d, RANGE);
                if (area.Count > 0)
                {
                    if (output == null)
                    {
                        output = new List<List<Block>>();
                    }
                    output.Add(area);
                }
            }
            return output != null;
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));

            var nextMoveVector = Vector3.right;
            if (chainLink.unprocessedBlocks.Count >= 2)
            {
                var diffPosX = chainLink.unprocessedBlocks[1].Space.Column - chainLink.unprocessedBlocks[0].Space.Column;
                var diffPosY = chainLink.unprocessedBlocks[1].Space.Row - chainLink.unprocessedBlocks[0].Space.Row;
                // The column difference sets x, and the negated row difference sets y. For
                // example, blocks at column 2, row 3 and then column 2, row 4 give (0, -1). With
                // fewer than two unprocessed blocks, the FX heads right.
                nextMoveVector = new Vector2(diffPosX != 0 ? Mathf.Sign(diffPosX) : 0, diffPosY != 0 ? -Mathf.Sign(diffPosY) : 0);
            }

            _sfxManager.Play(SFX.mouse);
            var mouseFX = _fxManager.Play(FX.charm_mini_mouse, chainLink.initiatorSpace.WorldPosition);
            mouseFX.transform.up = nextMoveVector.normalized;

            var coroutine = TriggerChainLink
                .EraseAround(chainLink.initiatorSpace, chainLink.finalActions, 0.1f);
            var tween = mouseFX.transform
                .DOMove(nextMoveVector * 3f, 0.3f)
                .SetRelative();

            yield return coroutine;
            yield return tween.WaitForCompletion();
            yield return mouseFX.transform.DOScale(Vector3.zero, 0.2f).WaitForCompletion();
            mouseFX.ReturnToPool();
            // Scale is restored after pooling so a reused instance does not start at zero size.
            mouseFX.transform.localScale = Vector3.one;
        }
    }
}
