/*
 * Exercises the life counter through the game host: lives spent by Play, regained over time in
 * play and across a simulated restart, refills bought with coins or a rewarded ad, coin ads in the
 * shop, and timed infinite lives. Helpers read the LifeTimer text as m:ss or Full and play then
 * leave level 1 through the pause menu. RestartAfter restarts with a backdated exit time, so time
 * away is simulated without waiting. Checks read both the HUD counters and the saved game data.
 */
using System;
using System.Linq;
using GameHost;
using OBTETEC;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Lives as a player meets them: spent on Play, regained with time (in play and across a restart), the life shop's
    // refill with coins and its rewarded ad, the shop's coin ad, and infinite lives.
    public class LivesTests : GameTestBase
    {

        /// <summary>
        /// Shows Full at the cap, otherwise minutes and seconds.
        /// </summary>
        static string Timer => GameObject.Find("LifeTimer").GetComponent<Text>().text;

        /// <summary>
        /// Converts m:ss to seconds, e.g. 14:32 gives 14*60+32 = 872; it throws on Full, so it is
        /// read only while a life is missing.
        /// </summary>
        static int TimerSeconds => int.Parse(Timer.Split(':')[0]) * 60 + int.Parse(Timer.Split(':')[1]);

        // Level 1 opened from the map's paw and started: Play spends the life unless lives are infinite.
        static void PlayLevel1()
        {
            Host.Run("click Paw");
            Engine.Run(60);
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        // Level 1 played and left through the pause menu: the life spent on Play is lost.
        static void PlayLevel1AndQuit()
        {
            // Play spends the life, and leaving through the pause menu keeps it spent.
            PlayLevel1();
            Host.Run("key Escape");
            Engine.RunSeconds(1);
            Host.Run("click MenuPause.ReturnToMap");
            Engine.RunSeconds(4);
            Assert.Equal(GameState.Map, GameLoop.State);
        }

        // The app sent away (its state saved on pause) and started again; the saved exit date is set that many minutes
        // back, as if the player had been away that long.
        static void RestartAfter(double minutes)
        {
            // The pause saves the timer state; the exit date is then overwritten with one that
            // many minutes back, keeping the remaining timer and the life count.
            Engine.ApplicationPause(true);
            GameData.SetLifeTimer(InitScript.RestLifeTimer, InitScript.Lifes, DateTime.Now.AddMinutes(-minutes).ToString(), false);
            Host.Start();
        }

        static void OpenLifeShop()
        {
            Host.Run("click LifeShopButton");
            Engine.RunSeconds(1);
        }

        [Fact]
        public void ALifeComesBackEachPeriodInPlayAndAcrossARestartAndNoneBeyondTheCap()
        {
            Host.Start();
            Assert.Equal("Full", Timer);
            PlayLevel1AndQuit();
            PlayLevel1AndQuit();
            PlayLevel1AndQuit();
            // Three quits take 5 lives to 2.
            Assert.Equal("2", Host.Counter("Lifes"));
            int left = TimerSeconds;
            // The next life is due between 14:00 and 14:59, play having taken some seconds off.
            Assert.InRange(left, 840, 899);
            Engine.RunSeconds(60);
            // One minute of play takes 60 seconds off the countdown, with a second of slack either
            // way.
            Assert.InRange(TimerSeconds, left - 61, left - 59);
            left = TimerSeconds;

            // The checks fit a 900-second period: the next life comes at left, another at left +
            // 900 and the third is due at left + 1800, so 2100 s away gain 2 lives and leave left
            // + 1800 - 2100 = left - 300.
            RestartAfter(35);
            Assert.Equal("4", Host.Counter("Lifes"));
            Assert.InRange(TimerSeconds, left - 300 - 10, left - 300 + 2);

            // Two hours away cover the last missing life, so lives stop at 5 and the timer reads
            // Full.
            RestartAfter(120);
            Assert.Equal("5", Host.Counter("Lifes"));
            Assert.Equal("Full", Timer);

            PlayLevel1AndQuit();
            Assert.Equal(4, InitScript.Lifes);
            // Away for the countdown less 20 seconds, so the life is still pending with 5 to 20
            // seconds left; 25 seconds of play then bring it in.
            RestartAfter((TimerSeconds - 20) / 60.0);
            Assert.Equal(4, InitScript.Lifes);
            Assert.InRange(TimerSeconds, 5, 20);
            Engine.RunSeconds(25);
            Assert.Equal("5", Host.Counter("Lifes"));
            Assert.Equal("Full", Timer);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ARefillWithEnoughCoinsFillsTheLivesAndWithTooFewOpensTheCoinShop()
        {
            Host.Start();
            PlayLevel1AndQuit();
            OpenLifeShop();
            Assert.True(Menus.IsOpen<LifeShop>());
            // The refill costs 60 of the starting 100 coins, leaving 40.
            Assert.Equal("60", Menus.GetMenu<LifeShop>().transform.Find("m_PriceText").GetComponent<Text>().text);

            Host.Run("click BuyButton");
            Engine.RunSeconds(2);
            Assert.False(Menus.IsOpen<LifeShop>());
            Assert.Equal("5", Host.Counter("Lifes"));
            Assert.Equal("40", Host.Counter("Coins"));
            Assert.Equal("Full", Timer);
            // With full lives the button no longer opens the shop.
            OpenLifeShop();
            Assert.False(Menus.IsOpen<LifeShop>());

            PlayLevel1AndQuit();
            OpenLifeShop();
            Host.Run("click BuyButton");
            Engine.RunSeconds(2);
            // 40 coins are short of 60, so the coin shop opens over the life shop and nothing is
            // spent.
            Assert.True(Menus.IsOpen<ShopMenu>());
            Assert.True(Menus.IsOpen<LifeShop>());
            Assert.Equal("4", Host.Counter("Lifes"));
            Assert.Equal(40, GameData.GetCoins());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void CoinsAreNeverSpentBelowZero()
        {
            Host.Start();
            // 101 exceeds the starting 100 and is refused without spending; exactly 100 succeeds,
            // leaving 0, after which even 1 is refused.
            Assert.False(InitScript.Instance.SpendCoins("life_refill", 101));
            Assert.True(InitScript.Instance.SpendCoins("life_refill", 100));
            Assert.False(InitScript.Instance.SpendCoins("life_refill", 1));
            Engine.Run(1);
            Assert.Equal("0", Host.Counter("Coins"));
            Assert.Equal(0, GameData.GetCoins());
        }

        [Fact]
        public void RewardedAdsGiveALifeOrACoinUpToTheirDailyCaps()
        {
            Host.Start();
            int shown = Advertisement.Shown.Count;
            // Three ad refills each bring lives back to 5; on the fourth visit the video button is
            // hidden, its daily cap reached.
            for (int i = 1; i <= 3; i++)
            {
                PlayLevel1AndQuit();
                OpenLifeShop();
                Host.Run("click VideoButton");
                Engine.RunSeconds(2);
                Assert.Equal(shown + i, Advertisement.Shown.Count);
                Assert.Equal("5", Host.Counter("Lifes"));
                Assert.False(Menus.IsOpen<LifeShop>());
            }
            PlayLevel1AndQuit();
            OpenLifeShop();
            Transform video = Menus.GetMenu<LifeShop>().transform.Find("VideoButton");
            Assert.False(video.gameObject.activeSelf);

            // A day after the first of them, the count starts again.
            GameData.SetFirstWatchedAds(DateTime.Now.AddHours(-24).Ticks.ToString(), RewardedAdsType.GetLifes);
            // Closing and reopening the shop makes it read the cap again, now with the first watch
            // dated 24 hours back.
            Host.Run("click LifeShop.OnCloseButtonOrOverlayClicked");
            Engine.RunSeconds(1);
            OpenLifeShop();
            Assert.True(video.gameObject.activeSelf);

            // The coin shop's ad tile gives a coin per ad, five times.
            Host.Run("click LifeShop.OnCloseButtonOrOverlayClicked");
            Engine.RunSeconds(1);
            Host.Run("click ShopButton");
            Engine.RunSeconds(1);
            // Each of five ads adds one coin, 101 to 105, and the tile is gone after the fifth.
            for (int i = 1; i <= 5; i++)
            {
                ShopVideoAdTile tile = UnityEngine.Object.FindObjectOfType<ShopVideoAdTile>();
                Assert.True(ExecuteEvents.Click(tile.MainActionButton.gameObject));
                Engine.RunSeconds(2);
                Assert.Equal((100 + i).ToString(), Host.Counter("Coins"));
            }
            Assert.Null(UnityEngine.Object.FindObjectOfType<ShopVideoAdTile>());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void WithNoLifePlayOpensTheLifeShopAndInfiniteLivesLetItStartUntilTheyRunOut()
        {
            // A profile saved with no life left.
            Host.Start();
            // Zero lives saved with a 900-second timer, then loaded by the restart.
            GameData.SetLifeTimer(900f, 0, DateTime.Now.ToString(), false);
            Host.Start();
            Assert.Equal("0", Host.Counter("Lifes"));
            Host.Run("click Paw");
            Engine.Run(60);
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(1);
            // Play with no life opens the life shop and stays on the map.
            Assert.True(Menus.IsOpen<LifeShop>());
            Assert.Equal(GameState.Map, GameLoop.State);
            Host.Run("click LifeShop.OnCloseButtonOrOverlayClicked");
            Engine.RunSeconds(1);

            // Opened directly to claim the first-time infinite-lives gift.
            Menus.StackMenu<InfiniteLifeMenu>();
            Engine.RunSeconds(1);
            Host.Run("click InfiniteLifeMenu.SetUnlimitedLife");
            Engine.RunSeconds(2);
            Assert.True(GameData.HasClaimFTUEInfiniteLife());
            Assert.Equal("∞", Host.Counter("Lifes"));
            // The timer now counts down the infinite period from 59 minutes.
            Assert.StartsWith("59:", Timer);
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
            // Play with infinite lives leaves the stored count at 0.
            Assert.Equal(0, InitScript.Lifes);

            Host.Run("key Escape");
            Engine.RunSeconds(1);
            Host.Run("click MenuPause.ReturnToMap");
            Engine.RunSeconds(4);
            Assert.Equal("∞", Host.Counter("Lifes"));
            // Ending the period a second ago brings back the stored 0, and Play opens the life
            // shop again.
            GameData.SetInfiniteLivesEndTime(DateTime.Now.AddSeconds(-1));
            Engine.RunSeconds(1);
            Assert.Equal("0", Host.Counter("Lifes"));
            Host.Run("click Paw");
            Engine.Run(60);
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(1);
            Assert.True(Menus.IsOpen<LifeShop>());
            Assert.Empty(Debug.Errors);
        }
    }
}
