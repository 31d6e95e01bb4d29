/*
 * PrecalculateResult scans a trigger's chain for collected or bubble-popped blocks whose toy goal
 * matches and passes each to RecordProgress. RecordProgress counts down, queues a toy goal UI
 * update on the block and calls SetAchieved at zero.
 */
using System.Collections.Generic;

namespace OBTETEC
{
    /// <summary>
    /// Counts down the remaining items of one toy goal; the matching toy collected on the bottom
    /// row, or popped from its bubble, progresses it.
    /// </summary>
    public class ToyGoalHandler : GoalHandler
    {
        int m_Count;
        int m_Target;
        ToyGoal m_Goal;
        public ToyGoalHandler(ToyGoal _Goal, int _Target, GoalManager _Manager, int _Index) : base(_Manager, _Index)
        {
            m_Goal = _Goal;
            m_Target = _Target;
            m_Count = m_Target;
        }

        public override string GetGoalName()
        {
            return m_Goal.ToString();
        }

        public override int GetGoalCount()
        {
            return m_Count;
        }

        public override void PrecalculateResult(TriggerContext _Trigger)
        {
            foreach (TriggerChainLink chainLink in _Trigger.chainLinks)
            {
                foreach (System.Collections.Generic.KeyValuePair<Block, EFinalAction> resultingAction in chainLink.finalActions)
                {
                    // Only Collect and PopBubbleAndCollect count here; uncaging and all other
                    // actions are ignored.
                    switch (resultingAction.Value)
                    {
                        case EFinalAction.Collect:
                        case EFinalAction.PopBubbleAndCollect:
                            if ( m_Goal == resultingAction.Key.AsToyGoal())
                            {
                                RecordProgress(resultingAction.Key); 
                            }
                            break;  
                    }
                };
            }
            
        }

        public override void RecordProgress(Block _Block)
        {
            // With target 2, calls leave 1 and then 0, and the second call achieves. A third drops
            // to -1, queues no event, is reset to 0 and achieves again.
            m_Count--;
            if (m_Count >= 0)
            {
                _Block.AddCollectEvent(() =>
                {
                    LevelManager.Instance.UpdateToyGoalUI(m_Goal, m_Count, _Block.transform.position,_Block.transform.lossyScale.x);
                }, CollectGoal.None);
            }
            else
            {
                m_Count = 0;
            }

            if (m_Count == 0)
            {
                SetAchieved();
            }
        }
    }
}
