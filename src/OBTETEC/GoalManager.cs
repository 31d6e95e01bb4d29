/*
 * Owns the goal handlers for the current level and routes results to them. Setup rebuilds the
 * list, PrecalculateResult passes a trigger's chain results to every handler, and Collect passes a
 * single block; each raises its event before the handlers run. Handlers report back through
 * OnObjectiveAchieved, which forwards to OnGoalAchieved. GetGoalsCounts, AllGoalAchieved and
 * GoalStatus read handler state in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
    public class GoalManager
    {
        public event Action<TriggerContext> OnCollect;
        public event Action<Block> OnManualCollect;
        public event Action<GoalHandler> OnGoalAchieved;
        public List<GoalHandler> m_Handlers = new List<GoalHandler>();

        /// <summary>
        /// Output a summary of all the goals and their current counts.
        /// </summary>
        /// <returns>
        /// A dictionary with the keys corresponding to goals and values corresponding to the current counts for their respective
        /// goals.
        /// </returns>
        public Dictionary<string, int> GetGoalsCounts()
        {
            // Keys are goal names, so when two handlers share a name only the later one's count
            // remains.
            Dictionary<string, int> _goalCounts = new Dictionary<string, int>();
            foreach (GoalHandler goalHandler in m_Handlers)
            {
                _goalCounts[goalHandler.GetGoalName()] = goalHandler.GetGoalCount();
            }
            return _goalCounts;
        }

        /// <summary>
        /// Also true when there are no handlers.
        /// </summary>
        public bool AllGoalAchieved
        {
            get
            {
                foreach (GoalHandler handler in m_Handlers)
                {
                    if (handler.Achieved == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Builds a new list on each read, with one entry per handler in Setup order.
        /// </summary>
        public List<bool> GoalStatus { get { return m_Handlers.ConvertAll(T => T.Achieved); } }

        public void OnObjectiveAchieved(GoalHandler _GoalHandler)
        {
            if (OnGoalAchieved != null)
            {
                OnGoalAchieved.Invoke(_GoalHandler);
            }
        }

        public void PrecalculateResult(TriggerContext _Trigger)
        {
            if (OnCollect != null)
            {
                OnCollect.Invoke(_Trigger);
            }
            foreach (GoalHandler Handler in m_Handlers)
            {
                Handler.PrecalculateResult(_Trigger);
            }
        }

        /// <summary>
        /// Collect goals are added before toy goals, and indices run across both kinds. For
        /// example, two collect goals and one toy goal get 0, 1 and 2.
        /// </summary>
        public void Setup(LevelData _Level)
        {
            m_Handlers.Clear();
            int index = 0;
            foreach (var goal in _Level.CollectGoals)
            {
                m_Handlers.Add(new CollectGoalHandler(goal.Key, goal.Value, this, index++));
            }
            foreach (var goal in _Level.ToyGoals)
            {
                m_Handlers.Add(new ToyGoalHandler(goal.Key, goal.Value, this, index++));
            }
        }

        public void Collect(Block block)
        {
            if (OnManualCollect != null)
            {
                OnManualCollect.Invoke(block);
            }
            foreach (GoalHandler Handler in m_Handlers)
            {
                // Matching compares name strings against the block's goal, secondary goal and
                // effect goal. A handler matching any of them records one progress.
                if (Handler.GetGoalName() != block.AsGoal().ToString()
                    && Handler.GetGoalName() != block.AsSecondaryGoal().ToString()
                    && Handler.GetGoalName() != block.AsEffectGoal().ToString())
                {
                    continue;
                }

                Handler.RecordProgress(block);
            }
            // The uncage and destroy steps run whether or not any handler matched.
            if (block.IsUnderCageEffect())
            {
                block.UnCage();
            }
            block.Destroy();
        }

        /// <summary>
        /// Only collect handlers for that goal grow. Toy handlers, and goals with no handler, are
        /// left unchanged.
        /// </summary>
        public void AddGoalObjective(CollectGoal _Goal, int _Count)
        {
            foreach (GoalHandler Handler in m_Handlers)
            {
                CollectGoalHandler CollectHandler = Handler as CollectGoalHandler;
                if (CollectHandler != null && CollectHandler.Goal == _Goal)
                {
                    CollectHandler.AddGoal(_Count);
                }
            }
        }
    }
}
