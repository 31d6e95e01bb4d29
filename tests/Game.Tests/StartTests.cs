/*
 * Drives the game's start-up through a test host. It covers a fresh profile reaching the map, the
 * what's-new menu appearing only once, and a console-scripted run of Program.Main whose saved
 * PlayerPrefs are checked on a later start. The tests assert on HUD counters, menu state and
 * logged errors, and each scene reload runs 61 frames before asserting.
 */
using System;
using System.IO;
using GameHost;
using OBTETEC;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTestBase
    {
        [Fact]
        public void AFreshProfileReachesTheMapWithItsLivesAndCoinsOnTheHud()
        {
            Host.Start();

            Assert.Empty(Debug.Errors);
            Assert.Equal(GameState.Map, GameLoop.State);
            // Checking the HUD against both GameData and fixed strings ties a fresh profile's
            // defaults to 5 lives and 100 coins.
            Assert.Equal(GameData.GetLives().ToString(), Host.Counter("Lifes"));
            Assert.Equal(GameData.GetCoins().ToString(), Host.Counter("Coins"));
            Assert.Equal("5", Host.Counter("Lifes"));
            Assert.Equal("100", Host.Counter("Coins"));
            Assert.False(LevelsMap.IsLevelLocked(1));
            Assert.True(LevelsMap.IsLevelLocked(2));
            Assert.Equal(0, LevelsMap.Instance.CharacterLevelIndex);
            Assert.Contains("near the cat: 1(open)<cat 2(locked)", Host.Show());

            // The old instance is kept so the later NotSame check proves that reloading "game"
            // replaced the LevelManager.
            LevelManager before = LevelManager.Instance;
            Engine.LoadScene("game");
            Engine.Run(61);

            Assert.Empty(Debug.Errors);
            Assert.NotSame(before, LevelManager.Instance);
            Assert.Equal(GameState.Map, GameLoop.State);
            Assert.Equal("5", Host.Counter("Lifes"));

            // The shop queues itself at start only past level 13, once its config and prices have arrived.
            foreach (int level in new[] { 13, 14 })
            {
                // This runs before each load, so the shop must still be closed after the level-13
                // load and may only open after the level-14 one.
                Assert.False(MenuManager.Instance.IsOpen<ShopMenu>());
                PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, level);
                Engine.LoadScene("game");
                Engine.Run(61);
            }
            Assert.True(MenuManager.Instance.IsOpen<ShopMenu>());
        }

        [Fact]
        public void TheWhatsNewMenuOpensOnTheFirstMapAndNotOnTheNextStart()
        {
            PlayerPrefs.DeleteKey("News_1");
            PlayerPrefs.Save();
            Host.Start();
            Assert.Contains("menus open: WhatsNewMenu  queued: none", Host.Show());
            Assert.Equal("", Host.Click("WhatsNewMenu/Close"));
            Engine.Run(30);
            Assert.False(MenuManager.Instance.IsMenuOpen());

            Engine.LoadScene("game");
            Engine.Run(61);
            Assert.False(MenuManager.Instance.IsMenuOpen());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheEndOfTheInputPausesAndQuitsTheGameSoTheNextRunKeepsTheSkippedTutorialClosedNewsAndLifeTimer()
        {
            StartPast(1, lives: 4);
            PlayerPrefs.DeleteKey("WorldTut0");
            PlayerPrefs.DeleteKey("News_1");
            PlayerPrefs.Save();
            TextWriter output = Console.Out;
            // The script skips the tutorial, runs one frame, closes the news and runs 30 frames
            // before the input runs out.
            Console.SetIn(new StringReader("click SkipButton\nframes 1\nclick WhatsNewMenu/Close\nframes 30\n"));
            Console.SetOut(TextWriter.Null);
            try
            {
                Program.Main();
            }
            finally
            {
                // Restoring stdout in finally keeps later test output visible even if Main throws.
                Console.SetOut(output);
            }
            Assert.Equal(InitScript.RestLifeTimer, GameData.GetRestLifeTime());

            Host.Start();
            // A single assert covers both cases: neither a menu nor the tutorial canvas may show
            // on the second start.
            Assert.False(MenuManager.Instance.IsMenuOpen() || UnityEngine.Object.FindObjectOfType<WorldTut>().GetComponent<Canvas>().enabled);
            Assert.Empty(Debug.Errors);
        }
    }
}
