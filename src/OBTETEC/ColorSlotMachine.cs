using System;

namespace OBTETEC
{
    /// <summary>
    /// Slot machine of a colour: a nearby match spins it only in that colour.
    /// </summary>
    public class ColorSlotMachine : SlotMachine
    {
        public override CollectGoal AsGoal()
        {
            return GoalNamed("ColorSlotMachine");
        }

        public override CollectGoal AsSecondaryGoal()
        {
            return ColorGoalNamed("SlotMachine_");
        }

        protected override BlockHandler GetHandler()
        {
            return new ColorSlotMachineHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(ColorSlotMachineHandler);
        }
    }
}
