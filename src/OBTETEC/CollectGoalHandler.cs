/*
 * Tracks how many items of one collect goal remain. The count starts at the level's target, and
 * each matching block lowers it by one, whether it comes from a trigger chain or from a direct
 * collect. PrecalculateResult sorts blocks by their final action and passes matches to
 * RecordProgress. RecordProgress queues a goal UI update on the block, marks the objective row
 * complete at zero and reports the goal achieved through the base class.
 */
namespace OBTETEC
{
    public class CollectGoalHandler : GoalHandler
    {
        /// <summary>
        /// Remaining amount. It starts equal to m_Target, and RecordProgress clamps it back to zero
        /// whenever it would go negative.
        /// </summary>
        int m_Count;
        CollectGoal m_Goal;
        int m_Target;

        public CollectGoalHandler(CollectGoal _Goal, int _Target, GoalManager _Manager, int _Index) : base(_Manager, _Index)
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

        public CollectGoal Goal { get { return m_Goal; } }

        /// <summary>
        /// Raises the remaining amount. The UI is given the amount added, not the new total.
        /// </summary>
        public void AddGoal(int _Count)
        {
            m_Count += _Count;
            LevelManager.Instance.UpdateCollectGoalUI(m_Goal, _Count);
        }

        public override void PrecalculateResult(TriggerContext _Trigger)
        {
            if (_Trigger.chainLinks != null)
            {
                for (int i = 0; i < _Trigger.chainLinks.Count; ++i)
                {
                    TriggerChainLink chainLink = _Trigger.chainLinks[i];
                    foreach (var resultingAction in chainLink.finalActions)
                    {
                        // A block counts at most once per final action, even if both its goal and
                        // secondary goal match. A Bubble goal counts every popped bubble, whatever
                        // the block inside. Uncaging is tested against the block's effect goal,
                        // and Collect and Active against its goal and secondary goal. Other
                        // actions add nothing.
                        switch (resultingAction.Value)
                        {
                            case EFinalAction.PopBubbleAndCollect:
                                if (m_Goal == CollectGoal.Bubble || m_Goal == resultingAction.Key.AsGoal() || m_Goal == resultingAction.Key.AsSecondaryGoal())
                                {
                                    RecordProgress(resultingAction.Key);
                                }
                                break;
                            case EFinalAction.UnCage:
                            case EFinalAction.UnCageAndCollect:
                                if (m_Goal == resultingAction.Key.AsEffectGoal())
                                {
                                    RecordProgress(resultingAction.Key);
                                }
                                break;
                            case EFinalAction.Collect:
                            case EFinalAction.Active:
                                if (m_Goal == resultingAction.Key.AsGoal() || m_Goal == resultingAction.Key.AsSecondaryGoal())
                                {
                                    RecordProgress(resultingAction.Key);
                                }
                                break;
                        }
                    }
                }
            }
        }

        public override void RecordProgress(Block _Block)
        {
            // Example with target 3: calls leave 2, 1, 0, so only the third marks the row complete
            // and achieves. A fourth call drops to -1, queues no UI event, is clamped back to 0
            // and achieves again.
            m_Count--;
            if (m_Count >= 0)
            {
                _Block.AddCollectEvent(() =>
                {
                    LevelManager.Instance.UpdateCollectGoalUI(m_Goal, m_Count,_Block.transform.position, _Block.transform.lossyScale.x);
                }, m_Goal);
            }

            if (m_Count <= 0)
            {
                m_Count = 0;
                // The objective row is found by the goal's name under FrameObjectives and must
                // have a Complete Mark child. Its count text is hidden only if one is found.
                UnityEngine.Transform RulesUIItem = LevelManager.Instance.FrameObjectives.transform.Find(m_Goal.ToString());
                RulesUIItem.Find("Complete Mark").gameObject.SetActive(true);
                UnityEngine.UI.Text countText = RulesUIItem.GetComponentInChildren<UnityEngine.UI.Text>();
                if (countText != null)
                {
                    countText.gameObject.SetActive(false);
                }
            }

            if (m_Count == 0)
            {
                SetAchieved();
            }
        }
    }
}
