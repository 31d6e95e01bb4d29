using System;

namespace OBTETEC
{
    /// <summary>
    /// Moving piece that rises one row per step it gathered during the turn.
    /// </summary>
    public class AirBalloon : MovingBlock
    {
        public override CollectGoal AsGoal()
        {
            return GoalNamed("AirBalloon");
        }

        public override BlockSpace FrontSpace()
        {
            return Space.Over;
        }

        /// <summary>
        /// Stops under an occupied space; the balloon above it had to move first.
        /// </summary>
        public override void Move()
        {
            for (int i = 0; i < MoveCount && FrontSpace() != null && FrontSpace().Content == null; i++)
            {
                MakeFallTo(FrontSpace(), false);
            }
            MoveCount = 0;
        }

        protected override BlockHandler GetHandler()
        {
            return new AirBalloonHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(AirBalloonHandler);
        }
    }
}
