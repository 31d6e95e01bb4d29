using System;

namespace OBTETEC
{
    /// <summary>
    /// Stays on the board; every hit spins it, counts once toward its goal and runs its queued collect events.
    /// </summary>
    public class SlotMachine : Block
    {
        public override CollectGoal AsGoal()
        {
            return GoalNamed("SlotMachine");
        }

        public override void Active()
        {
            MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.wheelTick);
            MonoBehaviourSingleton<FXDatabase>.Instance.Shake(this);
            OnCollected();
        }

        protected override BlockHandler GetHandler()
        {
            return new SlotMahcineHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(SlotMahcineHandler);
        }
    }
}
