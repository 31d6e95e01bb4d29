/*
 * Base type for charms. A single duplicate counter, DuplicateCount, drives everything
 * level-related: the level is looked up in Thresholds, and the level then picks how many goal
 * blocks must be collected before the charm fires. The name derived from the concrete type keys
 * localization, PlayerPrefs flags, the save manager and the sprite cache. The unlock level comes
 * from the injected World for the subclass's chunk index. Subclasses supply Execute, which runs as
 * a coroutine on the board.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public abstract class Charm
    {
        [Inject] protected CharmView _view;
        [Inject] CharmSpritesCache _spritesCache;
        [Inject] CharmSaveManager _saveManager;
        [Inject] World _world;

        public abstract int WorldChunkIndex { get; }

        public int DuplicateCount;
        public const int LevelsCount = 5;

        public abstract IEnumerator Execute(LevelManager levelManager, Board board);
        /// <summary>
        /// Cumulative duplicate counts per level. The level is the first index whose value exceeds
        /// DuplicateCount, so 0–1 duplicates give level 0, 2–4 give level 1, 7 gives level 2, and
        /// 25 or more give level 4.
        /// </summary>
        protected int[] Thresholds = new int[] { 2, 5, 10, 25, int.MaxValue };
        /// <summary>
        /// Required goal blocks per level. Subclasses may replace this array in their constructor.
        /// </summary>
        protected int[] RequiredBlockCounts = new int[] { 20, 18, 16, 14, 12 };

        public virtual string GetName()
        {
            // Removes every occurrence of "Charm" from the runtime type name, so FatCatCharm
            // becomes FatCat.
            return this.GetType().Name.Replace("Charm", string.Empty);
        }

        public virtual string GetNameKey()
        {
            return "Charm_" + GetName();
        }

        public virtual string GetDescriptionKey()
        {
            return "Charm_" + GetName() + "_desc";
        }

        public virtual Sprite GetSprite(bool withFrame = true)
        {
            return _spritesCache.GetSpriteFor(this, withFrame);
        }

        public int GetLevel()
        {
            // Because the last threshold is int.MaxValue, any count below it maps to a level from
            // 0 to 4. FindIndex returns -1 only if nothing matches.
            return Array.FindIndex(Thresholds, x => x > DuplicateCount);
        }

        public int GetRequiredBlockCount()
        {
            return GetRequiredBlockCount(GetLevel());
        }
        public int GetRequiredBlockCount(int level)
        {
            // The clamp lets an out-of-range level, such as -1, still read the first or last
            // entry.
            return RequiredBlockCounts[Mathf.Clamp(level, 0, RequiredBlockCounts.Length - 1)];
        }

        public bool IsMaxLevel()
        {
            return GetLevel() >= LevelsCount - 1;
        }

        public int GetNextLevelsDuplicateRequirement()
        {
            // Returns int.MaxValue at the top level.
            return Thresholds[GetLevel()];
        }

        public bool IsUnlockedIfPlayerReached(int lastUnlockedLevelOnMapUnclamped)
        {
            // Premium charms never unlock this way. Otherwise the unlock level must be strictly
            // below the last reached level.
            return !IsPremium && GetLevelOfUnlock() < lastUnlockedLevelOnMapUnclamped;
        }

        public int GetCurrentLevelsDuplicateRequirement()
        {
            // Worked example with 7 duplicates: the level is 2, the current requirement is 5 and
            // the next is 10. That gives 2 relative duplicates out of a goal of 5.
            return GetLevel() == 0 ? 0 : Thresholds[GetLevel() - 1];
        }

        public int GetCurrentDuplicatesRelativeToCurrentLevel()
        {
            return DuplicateCount - GetCurrentLevelsDuplicateRequirement();
        }

        public int GetGoalRelativeToCurrentLevel()
        {
            return GetNextLevelsDuplicateRequirement() - GetCurrentLevelsDuplicateRequirement();
        }

        public virtual bool IsPremium
        {
            get { return false; }
        }

        public bool HasBeenShownToUser
        {
            // The flag is stored per name under "<name>:shown". A missing key reads as 0, which
            // means not shown.
            get { return PlayerPrefs.GetInt($"{GetName()}:shown") == 1; }
            set { PlayerPrefs.SetInt($"{GetName()}:shown", value ? 1 : 0); }
        }

        public int GetUpgradeCost()
        {
            int charmDuplicatesSpentForCurrentLevel = DuplicateCount - GetCurrentLevelsDuplicateRequirement();
            int charmDuplicatesReqForNextLevel = GetNextLevelsDuplicateRequirement() - GetCurrentLevelsDuplicateRequirement();
            // Converts the duplicates still missing for the next level into cost at 100 each. With
            // 7 duplicates this is (5 - 2) * 100 = 300.
            return (charmDuplicatesReqForNextLevel - charmDuplicatesSpentForCurrentLevel) * 100;
        }

        public bool AddDuplicatesAndSave(int n)
        {
            int prevLevel = GetLevel();
            DuplicateCount += n;
            int newLevel = GetLevel();
            // The new count is saved whether or not the level changed.
            _saveManager.SaveDuplicateCountFor(this);

            if (newLevel > prevLevel)
            {
                // A level-up clears the shown flag so the charm counts as unseen again. The method
                // returns true only in that case.
                HasBeenShownToUser = false;
                return true;
            }
            return false;
        }

        public int GetLevelOfUnlock()
        {
            return _world.GetGoldLevelIndex(WorldChunkIndex);
        }
    }
}
