/*
 * Checks each booster's unlock level against the saved last-unlocked level: at the given level the
 * booster is locked, the synced unlock flag opens it anyway, and one level more opens it by
 * progress alone.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoosterUnlockTests : GameTestBase
    {
        [Theory]
        [InlineData(BoostType.Mouse, 2)]
        [InlineData(BoostType.Dynamite, 3)]
        [InlineData(BoostType.YarnBall, 4)]
        [InlineData(BoostType.Laser, 7)]
        [InlineData(BoostType.Duster, 10)]
        [InlineData(BoostType.Scoop, 12)]
        [InlineData(BoostType.Paw, 19)]
        [InlineData(BoostType.Swap, 25)]
        public void ABoosterUnlocksPastItsLevelOrThroughASyncedUnlock(BoostType booster, int lastLockedLevel)
        {
            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, lastLockedLevel);
            Assert.False(GameData.IsBoosterUnlocked(booster));

            GameData.UnlockBooster(booster, true);
            Assert.True(GameData.IsBoosterUnlocked(booster));
            // The flag is cleared again, so only the progress decides the last check.
            GameData.UnlockBooster(booster, false);

            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, lastLockedLevel + 1);
            Assert.True(GameData.IsBoosterUnlocked(booster));
        }
    }
}
