using System;
using System.IO;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Each test gets a fresh profile (its own persistentDataPath), a clean engine and a fixed Random seed.
    public abstract class GameTestBase : IDisposable
    {
        protected readonly string DataPath;

        protected GameTestBase(int seed = 1234)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Engine.Reset();
            FacebookManager.Friends.Clear();
            UnityEngine.Random.InitState(seed);
            // The map's tutorial and the what's-new menu already seen; the tests of those two clear these.
            GameData.SetWorldTutDone(0);
            GameData.MarkNewAsSeen(1);
            PlayerPrefs.Save();
        }

        protected static MenuManager Menus => MenuManager.Instance;

        // A player who has won the levels before this one, with the day's reward taken; the map's offers closed.
        protected static void StartPast(int level, int lives = 5)
        {
            PlayerPrefs.SetInt("Lauched", 1);
            PlayerPrefs.SetInt("LifeCount", lives);
            PlayerPrefs.SetInt("Coins", 100);
            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, level);
            for (int i = 1; i < level; i++)
            {
                GameData.SetStars(i, 3);
            }
            PlayerPrefs.SetString("DailyReward.FirstCollectDate", DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.SetInt("DailyReward.LastCollectId", 0);
            PlayerPrefs.Save();
            Host.Start();
            for (int i = 0; i < 5 && Menus.IsMenuOpen(); i++)
            {
                Host.Run("click Close");
                Engine.RunSeconds(2);
            }
        }

        // Runs the game in half seconds until done() holds, failing with what the screen shows if it never does.
        protected static void Until(Func<bool> done, float seconds = 60f)
        {
            for (float t = 0f; t < seconds && !done(); t += 0.5f)
            {
                Engine.RunSeconds(0.5f);
            }
            Assert.True(done(), Host.Show());
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
