/*
 * Sends one charm trail from the charm icon to the first block in area as a one-second jump, waits
 * for it to land, then returns it to the pool; area must not be empty.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC.Charms
{
    public static class SingleTrail
    {
        public static IEnumerator Finalize(FXManager fxManager, CharmView view, TriggerChainLink chainLink, List<Block> area)
        {
            	Vector3 startPos = view.CharmIcon.transform.position;
                Vector3 endPos = area[0].transform.position;
                // Keeps the jump at the icon's depth.
                endPos.z = startPos.z;
                PooledObject fx = fxManager.Play(FX.charm_trail, startPos);
                var t = fx.transform.DOJump(endPos, 3f, 1, 1);
                yield return t.WaitForCompletion();
                fx.ReturnToPool();
        }
    }
}
