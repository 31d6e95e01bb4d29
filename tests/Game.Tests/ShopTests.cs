/*
 * Exercises the in-game shop, the welcome offer and the star chest through the host. It covers
 * tiles built from the shop config, purchases that fail unless StandardPurchasingModule was told
 * to succeed, receipts sent to ReceiptServer, the config's version check with an offline fallback,
 * and the rewards of star chests. Helpers list the active shop tiles in screen order, buy a
 * product by appending its suffix to Pack, resolve services from the scene's Zenject container and
 * tap through chest cards. Dispose clears the staged purchase and the scheduled notifications,
 * then restarts and resets all servers, since some tests stop them.
 */
using System;
using System.IO;
using System.Linq;
using GameHost;
using GameServers;
using I2.Loc;
using Newtonsoft.Json.Linq;
using OBTETEC;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the host, stages server, PlayerPrefs or purchase state, advances time with
    /// Engine and asserts coins, boosters, open menus and TouchLock.
    /// </summary>
    public class ShopTests : GameTestBase
    {
        /// <summary>
        /// The product id prefix up to and including its last dot, for example "a.b." from an id
        /// "a.b.gagapack", to which suffixes such as "coinspack2" are appended.
        /// </summary>
        static readonly string Pack = UnityInAppsIntegration.GagaPackageInAppID.Substring(0, UnityInAppsIntegration.GagaPackageInAppID.LastIndexOf('.') + 1);

        public override void Dispose()
        {
            // A success staged by one test would let the next test's purchase through, so it is
            // cleared here.
            StandardPurchasingModule.SucceedNextPurchase(null);
            UTNotifications.Manager.Instance.ScheduledNotifications.Clear();
            // Servers stopped by a test are started again before the reset, so the next test finds
            // them all running.
            Servers.StartAll();
            Servers.Reset();
            base.Dispose();
        }

        static T Menu<T>() where T : Menu
        {
            return MenuManager.Instance.GetMenu<T>();
        }

        static T Resolve<T>()
        {
            // The service is resolved from the scene's SceneContext container, so a scene with a
            // SceneContext must be loaded.
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        static ShopBuyableTile[] Tiles()
        {
            // Only active tiles count, ordered by sibling index, so index 0 is the first tile on
            // screen.
            return UnityEngine.Object.FindObjectsOfType<ShopBuyableTile>().Where(t => t.isActiveAndEnabled).OrderBy(t => t.transform.GetSiblingIndex()).ToArray();
        }

        static string Text(Component c, string child)
        {
            // Inactive children are searched too; First throws if no Text carries the given name.
            return c.GetComponentsInChildren<Text>(true).First(t => t.name == child).text;
        }

        static void OpenShop()
        {
            Host.Click("ShopButton");
            Engine.RunSeconds(3);
            Assert.True(MenuManager.Instance.IsOpen<ShopMenu>());
        }

        static void Buy(string product)
        {
            // The tile's button handler is invoked directly, and First throws if the product has
            // no active tile.
            Tiles().First(t => t.Data.ProductId == Pack + product).MainActionButton.onClick.Invoke();
            Engine.RunSeconds(1);
        }

        // Taps through a chest: the open tap, one per card, then the closing tap.
        static void TapThroughChest(int cards)
        {
            // For 3 cards the loop makes 5 touches, each after 3 seconds, at the screen point 540,
            // 960.
            for (int i = 0; i < cards + 2; i++)
            {
                Engine.RunSeconds(3);
                Host.Touch(new Vector3(540f, 960f, 0f));
            }
            Engine.RunSeconds(2);
        }

        [Fact]
        public void AnUnpaidPurchaseShowsTheFailureAndGrantsNothing()
        {
            Host.Start();
            Assert.False(Resolve<TouchLock>().IsLocked);

            OpenShop();

            Assert.Equal(new[] { "gagapack", "mustachepack", "kittenpack", "furrypack", "fatcatpack", "coinspack2", "coinspack4" },
                Tiles().Select(t => t.Data.ProductId.Substring(Pack.Length)));
            Assert.Equal("$0.99", Text(Tiles()[0], "priceOnBuyButton"));

            // No success is staged, so the store reports a failure: BuyResult shows the fail text,
            // coins stay at 100 and no receipt is sent.
            Buy("coinspack2");

            Assert.True(MenuManager.Instance.IsOpen<BuyResult>());
            Assert.Equal(ScriptLocalization.PurchaseFail, Menu<BuyResult>().result.text);
            Assert.False(MenuManager.Instance.IsOpen<LoadingCat>());
            Assert.Equal(100, InitScript.Coins);
            Assert.Empty(ReceiptServer.Checked);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void APurchaseMarkedPaidGrantsItsTileAndSendsItsReceipt()
        {
            Host.Start();
            OpenShop();

            StandardPurchasingModule.SucceedNextPurchase(Pack + "coinspack2");
            Buy("coinspack2");

            Assert.False(MenuManager.Instance.IsOpen<BuyResult>());
            // The coins pack adds 250 to the starting 100, and its receipt, which names the
            // product, is checked as valid.
            Assert.Equal(350, InitScript.Coins);
            Assert.Single(ReceiptServer.Checked);
            Assert.Contains(Pack + "coinspack2", ReceiptServer.Checked[0].Data);
            Assert.True(ReceiptServer.Checked[0].Valid);

            StandardPurchasingModule.SucceedNextPurchase(Pack + "gagapack");
            Buy("gagapack");
            // The gaga pack opens a star chest of 3 cards, then adds 300 coins for 650, 3 Mouse
            // boosters and 2 boosters in total across the six types counted from Duster.
            Assert.True(MenuManager.Instance.IsOpen<StarChestView>());
            TapThroughChest(3);

            Assert.False(MenuManager.Instance.IsOpen<StarChestView>());
            Assert.Equal(650, InitScript.Coins);
            Assert.Equal(3, GameData.GetBoosterCount(BoostType.Mouse));
            Assert.Equal(2, Enumerable.Range((int)BoostType.Duster, 6).Sum(b => GameData.GetBoosterCount((BoostType)b)));
            Assert.Equal(2, ReceiptServer.Checked.Count);
            Assert.Empty(Debug.Errors);
        }

        [Theory]
        [InlineData("1.0.0", 1)]
        [InlineData("1.1.0", 10)]
        [InlineData("2.0.0", 10)]
        [InlineData(null, 10)]
        public void TheServedConfigAppliesUnlessItIsForANewerGameOrOutOfReach(string version, int tiles)
        {
            // The bundled config is copied, given the tested version and trimmed to its first
            // tile, so applying it shows as exactly one tile.
            JObject config = JObject.Parse(Resources.Load<TextAsset>("Shop/configs").text);
            config["versionNumber"] = version;
            var served = (JArray)config["tiles"];
            while (served.Count > 1)
            {
                served.RemoveAt(1);
            }
            ShopConfigServer.Json = config.ToString();
            Host.Start();
            // The null case stops the config server and deletes the stored copy, then reloads the
            // scene so the shop has to rebuild without either.
            if (version == null)
            {
                Servers.Stop("SHOP_CONFIG_URL");
                File.Delete(Path.Combine(DataPath, ShopHelper.m_localTestFileName));
                Engine.LoadScene("game");
                Engine.RunSeconds(3);
            }

            // For example "1.0.0" is applied, leaving 1 tile; "1.1.0", "2.0.0" and the offline
            // case leave 10, and the first tile's price is the same in every case.
            Assert.Equal(tiles, ShopManager.Instance.AllTileDatas.Count);
            Assert.Equal("$0.99", ShopManager.Instance.AllTileDatas[0].LocalizedPrice);
            Assert.False(Resolve<TouchLock>().IsLocked);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void OfflineWithNoStoredConfigTheTouchesAreFreed()
        {
            // Both the config server and the connection check are stopped and the stored config
            // deleted, so the shop gets no tile data at all.
            Host.Start();
            Servers.Stop("SHOP_CONFIG_URL");
            Servers.Stop("CONNECTION_CHECK_URL");
            File.Delete(Path.Combine(DataPath, ShopHelper.m_localTestFileName));
            Engine.LoadScene("game");
            Engine.RunSeconds(15);
            Assert.Null(ShopManager.Instance.AllTileDatas);
            // After 15 seconds the tile data is still null, yet the touch lock must have been
            // released rather than left on.
            Assert.False(Resolve<TouchLock>().IsLocked);
        }

        [Fact]
        public void TheWelcomeOfferOpensFromLevel18ForThreeDays()
        {
            // Level 17 is below the threshold, so starting must not record a start time for the
            // welcome offer.
            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, 17);
            PlayerPrefs.Save();
            Host.Start();
            Assert.False(PlayerPrefs.HasKey(GameData.c_WelcomePackageStart));

            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, 18);
            Engine.LoadScene("game");
            Engine.RunSeconds(3);

            Assert.True(MenuManager.Instance.IsOpen<WelcomePackageMenu>());
            // On the first day the timer reads "2 days!", and the imminent-expiry notification
            // falls within 2 to 2.1 hours before the 3 days are up.
            Assert.Equal("2 days!", Text(Menu<WelcomePackageMenu>(), "m_TimerText"));
            var expiry = UTNotifications.Manager.Instance.ScheduledNotifications.Single(n => n.Id == (int)ENotificationID.WelcomePackageImminentExpiry);
            Assert.InRange(expiry.TriggerTime, DateTime.Now.AddDays(3).AddHours(-2.1), DateTime.Now.AddDays(3).AddHours(-2));
            Assert.Equal(1, PremiumCatManager.GetTotalPremiumCats());

            // Moving the recorded start 3 days back expires the offer: it is unavailable, stays
            // closed and takes away the premium cat it granted.
            PlayerPrefs.SetString(GameData.c_WelcomePackageStart, DateTime.Now.AddDays(-3).Ticks.ToString());
            Engine.LoadScene("game");
            Engine.RunSeconds(3);

            Assert.False(GameData.WelcomePackageAvailable());
            Assert.False(MenuManager.Instance.IsOpen<WelcomePackageMenu>());
            Assert.Equal(0, PremiumCatManager.GetTotalPremiumCats());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TwentyStarsFillTheChestWhoseCardsAreGranted()
        {
            Host.Start();
            StarInventory stars = Resolve<StarInventory>();
            // Twenty stars fill the bar; running the star animation for 15 seconds brings the
            // inventory to full.
            stars.AddStar(20);
            UnityEngine.Object.FindObjectOfType<StarBarView>().ExecuteStarAnimationIfNeeded(true);
            Engine.RunSeconds(15);
            Assert.True(stars.IsFull());

            // The same seed is set before the prediction and again before opening, so the chest's
            // draw repeats the predicted loot that the coin and booster asserts depend on.
            UnityEngine.Random.InitState(7);
            Loot[] loot = Resolve<LootManager>().GetRewardsFromPool(2, 1);
            UnityEngine.Random.InitState(7);
            Host.Click("StarBar/OpenButton");
            Assert.True(MenuManager.Instance.IsOpen<StarChestView>());
            // Opening the chest empties the bar at once, and the bar later reads "0/20".
            Assert.Equal(0, stars.GetCurrentStars());
            TapThroughChest(loot.Length);

            // The loot is 3 distinct rewards, none of them lives; coins are added to the starting
            // 100 and each booster count equals its card's count.
            Assert.Equal(3, loot.Select(l => l.GetName()).Distinct().Count());
            Assert.DoesNotContain(loot, l => l is Lifes);
            Assert.Equal(100 + loot.OfType<Coins>().Sum(l => l.Count), InitScript.Coins);
            foreach (BoosterOrPowerup b in loot.OfType<BoosterOrPowerup>())
            {
                Assert.Equal(b.Count, GameData.GetBoosterCount(b.Type));
            }
            Assert.False(MenuManager.Instance.IsOpen<StarChestView>());
            Assert.Equal("0/20", UnityEngine.Object.FindObjectOfType<StarBarView>().ProgressText.text);
            Assert.Empty(Debug.Errors);
        }

        [Theory]
        [InlineData(100, true)]
        [InlineData(40, false)]
        public void ATapOnABarNotFullOffersTheChestFor50Coins(int coins, bool opens)
        {
            Host.Start();
            // With 100 coins nothing is spent and buying costs 50, leaving 50; with 40 coins, 60
            // are spent up front, so the buy falls short and opens the shop with the 40 untouched.
            InitScript.Instance.SpendCoins("test", 100 - coins);
            Host.Click("StarBar/BuyButton");
            Engine.RunSeconds(1);
            Assert.True(MenuManager.Instance.IsOpen<StarChestPopupView>());
            Assert.Equal("50", Text(Menu<StarChestPopupView>(), "_priceText"));

            Host.Click("StarChestPopupView/_buyButton");
            Engine.RunSeconds(3);

            Assert.Equal(opens, MenuManager.Instance.IsOpen<StarChestView>());
            Assert.Equal(!opens, MenuManager.Instance.IsOpen<ShopMenu>());
            Assert.Equal(opens ? 50 : 40, InitScript.Coins);
            Assert.Empty(Debug.Errors);
        }
    }
}
