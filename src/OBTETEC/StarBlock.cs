using System;

namespace OBTETEC
{
    /// <summary>
    /// Shining star collected by any nearby match or hit.
    /// </summary>
    public class StarBlock : Block
    {
        public override CollectGoal AsGoal()
        {
            return GoalNamed("StarBlock");
        }

        protected override BlockHandler GetHandler()
        {
            return new StarBlockHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(StarBlockHandler);
        }
    }
}
