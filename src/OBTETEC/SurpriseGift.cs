using System;

namespace OBTETEC
{
    /// <summary>
    /// Gift of a colour, opened by a nearby match of that colour or by a hit; at the end of the turn
    /// its handler turns a block into a random bonus piece.
    /// </summary>
    public class SurpriseGift : Block
    {
        bool m_Opened;

        public override CollectGoal AsGoal()
        {
            return GoalNamed("SurpriseGift");
        }

        public override CollectGoal AsSecondaryGoal()
        {
            return ColorGoalNamed("SurpriseGift_");
        }

        /// <summary>
        /// Opens the gift; false when it was already opened.
        /// </summary>
        public bool TryRemove()
        {
            bool opened = !m_Opened;
            m_Opened = true;
            return opened;
        }

        protected override BlockHandler GetHandler()
        {
            return new SurpriseGiftHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(SurpriseGiftHandler);
        }
    }
}
