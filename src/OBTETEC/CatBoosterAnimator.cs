using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace OBTETEC
{
    /// <summary>
    /// The cat's part in the paw and swap boosters and charms.
    /// </summary>
    public class CatBoosterAnimator : MonoBehaviour
    {
        const float c_PawWaveSpeed = 0.05f;
        const float c_SwapDuration = 1f;
        const float c_PostSwapDuration = 0.5f;

        [Inject] CatAnimController i_Cat;

        /// <summary>
        /// Sweeps the blocks away in a wave from the first one: the paw booster brushes them aside,
        /// a charm's slash makes them fall.
        /// </summary>
        public IEnumerator DoPaw(Dictionary<Block, EFinalAction> _Actions, bool _FromCharm)
        {
            if (_Actions.Count == 0)
            {
                yield break;
            }
            FXDatabase fx = MonoBehaviourSingleton<FXDatabase>.Instance;
            if (!_FromCharm)
            {
                i_Cat.PlayAnim("Paw");
            }
            Func<KeyValuePair<Block, EFinalAction>, float, IEnumerator> finalizer = fx.FinalizeWithBrushingAside;
            if (_FromCharm)
            {
                finalizer = fx.FinalizeWithFall;
            }
            yield return TriggerChainLink.EraseAround(_Actions.Keys.First().Space, _Actions, c_PawWaveSpeed, finalizer);
        }

        public IEnumerator DoSwap(IEnumerable<Block> _Blocks)
        {
            i_Cat.Jump();
            foreach (Block block in _Blocks)
            {
                MonoBehaviourSingleton<FXDatabase>.Instance.Shake(block);
            }
            yield return new WaitForSeconds(c_SwapDuration);
        }

        public IEnumerator DoPostSwap(Action _OnDone)
        {
            i_Cat.PlayDefaultIdle();
            yield return new WaitForSeconds(c_PostSwapDuration);
            if (_OnDone != null)
            {
                _OnDone();
            }
        }
    }
}
