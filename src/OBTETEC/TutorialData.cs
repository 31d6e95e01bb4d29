/*
 * A tutorial: its ordered steps, plus the boosts to unlock when it starts and when it ends.
 */
using System.Collections.Generic;

namespace OBTETEC
{
    public class TutorialData
    {
        public List<TutorialElement> Elements = new List<TutorialElement>();
        public List<BoostType> BoostsToUnlockAtStart = new List<BoostType>();
        public List<BoostType> BoostsToUnlockAtEnd = new List<BoostType>();
    }
}
