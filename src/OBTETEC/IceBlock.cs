using System;

namespace OBTETEC
{
    /// <summary>
    /// Ice piece: collected by hits and nearby matches, and spreads on turns where none breaks.
    /// </summary>
    public class IceBlock : Block
    {
        public override CollectGoal AsGoal()
        {
            return CollectGoal.Ice;
        }

        protected override BlockHandler GetHandler()
        {
            return new IceHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(IceHandler);
        }
    }
}
