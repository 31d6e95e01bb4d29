/*
 * Picks one block at random from the AI's objective blocks as the whole area of effect. The
 * finalizer then plays the shared single-trail sequence and a laser FX on every area block, and
 * erases all of the chain link's final actions one second later.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;


namespace OBTETEC.Charms
{
    public class AutoLaserCharm : TriggerCharm
    {
        [Inject] FXManager _fxManager = null;
        [Inject] CharmAI _ai;

        public AutoLaserCharm()
        {
            RequiredBlockCounts = new[] { 20, 19, 18, 17, 14 };
        }

        override public int WorldChunkIndex => 0;

        override protected List<Block> GetAreaOfEffect(Board board)
        {
            Block b = null;
            // Asks the AI for one objective block; with none, the area is empty and no turn is spent.
            var blocks = _ai.GetBlocksFromObjectives(board, 1, true);
            if (blocks.Count != 0)
            {
                // Random.Range with int bounds excludes the maximum, so the index stays within
                // 0..Count-1 even when the AI returns more than the one block asked for.
                int index = UnityEngine.Random.Range(0, blocks.Count);
                b = blocks[index];
            }
            return b == null ? new List<Block>() : new List<Block>() { b };
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));
            foreach (var b in area)
            {
                _fxManager.Play(FX.charm_auto_laser, b.transform.position);
            }
            yield return new WaitForSeconds(1.0f);
            TriggerChainLink.EraseInstant(chainLink.finalActions);
        }
    }
}
