using System;

namespace OBTETEC
{
    /// <summary>
    /// Catnip of a colour: a nearby match of that colour collects it.
    /// </summary>
    public class ColorCatnip : Catnip
    {
        public override CollectGoal AsSecondaryGoal()
        {
            return ColorGoalNamed("Catnip_");
        }

        protected override BlockHandler GetHandler()
        {
            return new ColorCatnipHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(ColorCatnipHandler);
        }
    }
}
