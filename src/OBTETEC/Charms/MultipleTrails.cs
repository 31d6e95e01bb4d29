/*
 * Sends a charm trail from the charm icon to each block in area. All trails launch together as
 * one-second jumps of height 3, and then every trail is returned to the pool. An empty area
 * launches nothing and waits on nothing.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC.Charms
{
    public static class MultipleTrails
    {
        public static IEnumerator Finalize(FXManager fxManager, CharmView view, TriggerChainLink chainLink, List<Block> area)
        {
            List<PooledObject> fxs = new List<PooledObject>();
            for (int i = 0; i < area.Count; i++)
            {
                Vector3 startPos = view.CharmIcon.transform.position;
                Vector3 endPos = area[i].transform.position;
                endPos.z = startPos.z;
                PooledObject fx = fxManager.Play(FX.charm_trail, startPos);
                fxs.Add(fx);

                var t = fx.transform.DOJump(endPos, 3f, 1, 1);
                // All tweens share one duration, so waiting on the last one covers them all.
                if(i == area.Count -1)
                    yield return t.WaitForCompletion();
            }

            foreach (var fx in fxs)
                fx.ReturnToPool();
        }
    }
}
