/*
 * Asks the AI for objective blocks, shuffles them and keeps at most three as the area. The
 * finalizer sends one trail per block, plays a sound and a paw FX on each block, erases every
 * final action at once, then waits half a second.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class HelpingPawsCharm : TriggerCharm
    {
        [Inject] FXManager _fxManager = null;
        [Inject] SFXManager _sfxManager = null;
        [Inject] CharmAI _ai;


        public HelpingPawsCharm()
        {
            RequiredBlockCounts = new[] { 32, 31, 30, 29, 26 };
        }

        override public int WorldChunkIndex => 6;

        override protected List<Block> GetAreaOfEffect(Board board)
        {
            var area = _ai
                .GetBlocksFromObjectives(board, 3, true)
                .OrderBy(x => Random.value)
                .Take(3)
                .ToList();

            return area;
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(MultipleTrails.Finalize(_fxManager, _view, chainLink, area));
            _sfxManager.Play(SFX.dynamite);

            foreach (var b in area)
            {
                _fxManager.Play(FX.charm_helping_paws, b.transform.position);
            }
            TriggerChainLink.EraseInstant(chainLink.finalActions);
            yield return new WaitForSeconds(0.5f);
        }
    }
}
