/*
 * Base for per-goal counters. Subclasses report their name, remaining count and progress, and call
 * SetAchieved, which sets Achieved and notifies the owning GoalManager when one was given.
 */
using UnityEngine;

namespace OBTETEC
{
    public abstract class GoalHandler
    {
        public abstract string GetGoalName();
        public abstract int GetGoalCount();
        public abstract void PrecalculateResult(TriggerContext _Trigger);
        public abstract void RecordProgress(Block block);
        public bool Achieved { get; private set; }
        public GoalManager Manager { get; private set; }
        public int Index { get; private set; }        

        public GoalHandler(GoalManager _Manager, int _Index)
        {
            Manager = _Manager;
            Index = _Index;
        }

        /// <summary>
        /// Achieved is never cleared here. Each later call notifies the manager again.
        /// </summary>
        protected void SetAchieved()
        {
            Achieved = true;
            if (Manager != null)
            {
                Manager.OnObjectiveAchieved(this);
            }
        }
    }
}
