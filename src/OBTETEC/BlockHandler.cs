using System.Collections;
using System.Collections.Generic;

namespace OBTETEC
{
    /// <summary>
    /// Rules of one kind of piece for a level: what each trigger does to it, plus hooks at the
    /// start, middle and end of a turn.
    /// </summary>
    public abstract class BlockHandler
    {
        public abstract bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions);

        public virtual void OnStartTurn(Board _Board)
        {
        }

        public virtual IEnumerator OnMidTurn(Board _Board, ETriggerContext _Context)
        {
            yield break;
        }

        public virtual IEnumerator OnEndTurn(Board _Board, bool _PlayerTap)
        {
            yield break;
        }

        public virtual int PriorityOrder()
        {
            return 0;
        }
    }
}
