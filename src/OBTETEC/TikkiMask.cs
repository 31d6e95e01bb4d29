/*
 * Mask piece that counts toward the TikkiMask goal and uses TikkiMaskHandler, both for the handler
 * it creates and the handler type it reports.
 */
using System;

namespace OBTETEC
{
    /// <summary>
    /// Mask collected only by power-ups and boosters.
    /// </summary>
    public class TikkiMask : Block
    {
        public override CollectGoal AsGoal()
        {
            return GoalNamed("TikkiMask");
        }

        protected override BlockHandler GetHandler()
        {
            return new TikkiMaskHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(TikkiMaskHandler);
        }
    }
}
