/*
 * Base for charms that act through the level's trigger pipeline. A subclass supplies the affected
 * blocks and a finalizer coroutine. Execute wraps the blocks in a TriggerContext, whose type is
 * Duster unless overridden. It sets the chain's source at the first block's space and runs the
 * level manager's turn update until it completes. An empty or null area makes Execute do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC.Charms
{
    public abstract class TriggerCharm : Charm
    {
        protected abstract List<Block> GetAreaOfEffect(Board board);
        protected abstract IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area);

        public override IEnumerator Execute(LevelManager levelManager, Board board)
        {
            var area = GetAreaOfEffect(board);
            if (area != null && area.Count > 0)
            {
                var trigger = new TriggerContext(GetTriggerType(), area);
                // The lambda captures the same area list, so the finalizer sees the blocks that
                // were passed in here.
                trigger.chainLinks[0].Finalizer = chainlink => BuildFinalizer(chainlink, area);
                // The source uses the Empty block type at the first block's space, so area[0] sets
                // where the chain starts.
                trigger.chainLinks[0].SetSource(BlockType.Empty, area[0].Space);
                yield return levelManager.StartCoroutine(levelManager.TurnUpdateProcess(trigger));
            }
        }

        public virtual ETriggerContext GetTriggerType()
        {
            return ETriggerContext.Duster;
        }

        IEnumerator BuildFinalizer(TriggerChainLink chainLink, List<Block> area)
        {
            // The finalizer runs as its own coroutine on the LevelManager instance, and the chain
            // waits for it to finish.
            yield return LevelManager.Instance.StartCoroutine(Finalizer(chainLink, area));
        }
    }
}
