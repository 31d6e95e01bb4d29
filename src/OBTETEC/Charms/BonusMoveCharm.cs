/*
 * Grants one extra move. A trail FX jumps from the charm icon to the move-count anchor; only after
 * the jump completes does RemainingMoves go up, the bonus FX play at the anchor and the trail FX
 * return to its pool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class BonusMoveCharm : Charm
    {
        [Inject] FXManager _fxManager = null;
        [Inject(Id = "MoveCountAnchor")] RectTransform _moveCountAnchor = null;

        public BonusMoveCharm()
        {
            RequiredBlockCounts = new[] { 45, 43, 41, 39, 35 };
        }

        override public int WorldChunkIndex => 1;

        override public IEnumerator Execute(LevelManager levelManager, Board board)
        {
            var startPos = _view.CharmIcon.transform.position;
            var endPos = _moveCountAnchor.transform.position;
            // The target takes the start's z, so the jump stays in the icon's depth plane.
            endPos.z = startPos.z;


            var fx = _fxManager.Play(FX.charm_trail, startPos);

            var t = fx.transform
                .DOJump(endPos, 1f, 1, 1)
                ;

            yield return t.WaitForCompletion();
            LevelManager.Instance.RemainingMoves++;
            _fxManager.Play(FX.charm_bonus_move, _moveCountAnchor.transform.position);
            fx.ReturnToPool();
        }
    }
}
