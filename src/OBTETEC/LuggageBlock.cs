/*
 * Luggage piece whose processing marks up to three random blocks from its LuggageHandler as under
 * action, plays a spread effect from itself to each, then runs an EndAction trigger from itself
 * and clears both processing flags. PreActivate draws it above other blocks and lifts it. The
 * spread runs on LevelManager as a coroutine, and the flags stay set until the trigger has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC
{
    /// <summary>
    /// Luggage: a hit lifts it off the board; at the end of the turn it spreads catnip on a few
    /// normal blocks, then is collected.
    /// </summary>
    public class LuggageBlock : Block
    {
        /// <summary>
        /// Most targets per processing; fewer are used when the handler returns null first.
        /// </summary>
        const int c_SpreadCount = 3;

        public bool m_NeedProcessing;
        public bool m_IsProcessing;

        public override CollectGoal AsGoal()
        {
            return GoalNamed("Luggage");
        }

        public void PreActivate()
        {
            DisplayAtopOtherBlocks();
            // SetRelative makes 0.5 an offset: the block rises half a unit over 0.5 seconds.
            transform.DOMoveY(0.5f, 0.5f).SetRelative();
        }

        public void Process()
        {
            LuggageHandler handler = FindHandler() as LuggageHandler;
            List<Block> targets = new List<Block>();
            Block target;
            // Stops at three targets or at the first null pick; each pick is flagged IsUnderAction
            // at once.
            while (targets.Count < c_SpreadCount && (target = handler.GetRandomBlock()) != null)
            {
                target.IsUnderAction = true;
                targets.Add(target);
            }
            Spread(targets);
        }

        public void Spread(List<Block> _Targets)
        {
            // Runs on LevelManager, so in Unity the coroutine goes on even if this block's
            // GameObject is disabled or destroyed meanwhile.
            LevelManager.Instance.StartCoroutine(SpreadCoroutine(_Targets));
        }

        IEnumerator SpreadCoroutine(List<Block> _Targets)
        {
            // Counts unfinished spread effects; each completion callback lowers it, and with no
            // targets the wait ends at once.
            int pending = _Targets.Count;
            foreach (Block target in _Targets)
            {
                MonoBehaviourSingleton<FXDatabase>.Instance.PlayLuggageSpreading(transform.position, target, () => pending--);
            }
            yield return new WaitUntil(() => pending <= 0);
            // The trigger starts only after every effect has finished, and the flags are cleared
            // only after it completes.
            yield return LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.EndAction, this));
            m_IsProcessing = false;
            m_NeedProcessing = false;
        }

        protected override BlockHandler GetHandler()
        {
            return new LuggageHandler();
        }

        protected override System.Type GetHandlerType()
        {
            return typeof(LuggageHandler);
        }
    }
}
