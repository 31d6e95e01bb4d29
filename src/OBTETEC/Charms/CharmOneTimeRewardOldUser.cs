/*
 * Gives players who are past level 5 but have no equipped charm a one-time boost. Each unlocked
 * charm below level 2 is raised to 5 duplicates, and the AutoLaserCharm is equipped. After that a
 * charm is equipped, so later calls return false.
 */
using System.Collections.Generic;
using Zenject;

namespace OBTETEC.Charms
{
    public class CharmOneTimeRewardOldUser
    {
        [Inject] List<Charm> _charms;
        [Inject] CharmManager _charmManager;

        public bool TryReward()
        {
            if (ShouldReward())
            {
                Reward();
                return true;
            }
            return false;
        }

        private bool ShouldReward()
        {
            bool levelCondition = GameData.GetLastUnlockedLevelClamped() > 5;
            bool noOwnedCharm = _charmManager.Equipped == null;
            return levelCondition && noOwnedCharm;
        }

        private void Reward()
        {
            foreach (var c in _charms)
            {
                if (c.IsUnlockedIfPlayerReached(GameData.GetLastUnlockedLevelClamped()) && c.GetLevel() < 2)
                {
                    // Adds exactly enough duplicates to reach 5, which is level 2. For example, a
                    // count of 3 receives 2.
                    c.AddDuplicatesAndSave(5 - c.DuplicateCount);
                }
            }

            _charmManager.EquipCharm(_charms.Find(x => x is AutoLaserCharm));
        }
    }
}
