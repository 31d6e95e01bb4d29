/*
 * Drives the game through its host from a fresh start to check the settings menu and what it
 * controls: music and sound toggles saved as volumes, a language switch that changes texts and
 * culture, local notifications scheduled and cancelled around pause and resume, a promo code
 * redeemed once, and the analytics and tracker events of a won level. Every test calls Host.Start,
 * acts through Host clicks or commands, advances time with Engine.Run or RunSeconds, then inspects
 * singletons, GameData, PlayerPrefs and the recording servers. Every test ends by asserting that
 * no errors were logged. Dispose clears any staged purchase success and resets the servers before
 * the base cleanup, so one test's state does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.Unity;
using GameHost;
using GameServers;
using I2.Loc;
using Newtonsoft.Json.Linq;
using OBTETEC;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UTNotifications;
using Xunit;

namespace Game.Tests
{
    // The settings menu's toggles and language, the local notifications, promo codes and a won level's analytics, from the start.
    public class SettingsTests : GameTestBase
    {
        /// <summary>
        /// A live view of the notification manager's list, which persists between tests, so the
        /// notifications test clears it before starting.
        /// </summary>
        static List<ScheduledNotification> Scheduled => Manager.Instance.ScheduledNotifications;

        public override void Dispose()
        {
            StandardPurchasingModule.SucceedNextPurchase(null);
            Servers.Reset();
            base.Dispose();
        }

        static void OpenSettings()
        {
            // The click must succeed; two seconds are then run before the Settings menu is
            // required to be open.
            Assert.Equal("", Host.Click("SettingsButton"));
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<Settings>());
        }

        static bool Crossed(string toggle)
        {
            // An active Cross child marks the toggle as switched off, so true means the music or
            // sound is muted.
            return Menus.GetMenu<Settings>().transform.Find(toggle + "/Cross").gameObject.activeSelf;
        }

        static string LifeTimer()
        {
            return GameObject.Find("LifeTimer").GetComponent<Text>().text;
        }

        [Fact]
        public void ASoundOrMusicToggleIsSavedAndAppliedToItsVolume()
        {
            Host.Start();
            OpenSettings();
            Assert.False(Crossed("MusicToggle"));

            // Music is clicked once, which turns it off, while Sound is clicked twice, which must
            // bring it back to on rather than leave it off.
            Host.Click("MusicToggle");
            Host.Click("SoundToggle");
            Host.Click("SoundToggle");

            Assert.True(Crossed("MusicToggle"));
            Assert.False(Crossed("SoundToggle"));
            // The off state is stored as a music volume of 0, and the live managers follow it:
            // music at 0, sound effects still at 1.
            Assert.Equal(0, GameData.GetMusicVolume());
            Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<MusicManager>().Volume);
            Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<SFXManager>().Volume);

            // Reloading the game scene builds new managers, which must read the saved volumes back
            // and show the same toggle states.
            Engine.LoadScene("game");
            Engine.RunSeconds(3);
            Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<MusicManager>().Volume);
            Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<SFXManager>().Volume);
            OpenSettings();
            Assert.True(Crossed("MusicToggle"));
            Assert.False(Crossed("SoundToggle"));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ALanguageSwitchChangesTheShownTexts()
        {
            // Language and culture are process-wide and the switch changes them, so the finally
            // block restores English and the saved culture for later tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                Host.Start();
                // The life timer text is localised, which makes it a visible check of the active
                // language: "Full" in English, "Plein" in French.
                Assert.Equal("Full", LifeTimer());
                OpenSettings();
                Dropdown languages = GameObject.Find("Language").GetComponent<Dropdown>();
                Assert.Equal(new[] { "English", "French" }, languages.options.Select(o => o.text));

                // Setting the dropdown value fires its change handler; index 1 is French in the
                // asserted option order, and two frames let the switch apply.
                languages.value = 1;
                Engine.Run(2);

                Assert.Equal("French", LocalizationManager.CurrentLanguage);
                Assert.Equal("Plein", LifeTimer());
                Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);

                // A life spent in French keeps its timer running across the switch back (a button that reloads the scene).
                Host.Click("Settings/Close");
                Engine.RunSeconds(2);
                // Paw opens the level start menu; playing the level and then leaving it through
                // pause and return to map costs a life, which leaves 4 lives below.
                Host.Click("Paw");
                Engine.Run(60);
                Host.Run("click MenuPlay.Play");
                Engine.RunSeconds(6);
                Host.Run("click MenuPause.OnPause");
                Host.Run("click MenuPause.ReturnToMap");
                Engine.RunSeconds(4);
                OpenSettings();
                // Choosing English closes Settings, and the new culture and the lives must survive
                // that switch.
                Host.Click("English");
                Engine.RunSeconds(3);
                Assert.False(Menus.IsOpen<Settings>());
                Assert.Equal("en-US", CultureInfo.CurrentCulture.Name);
                Assert.Equal(4, InitScript.Lifes);
                // The pattern accepts 14:00 to 14:59, so the refill timer started while French was
                // active is still counting down after the switch.
                Assert.Matches("^14:[0-5][0-9]$", LifeTimer());
                Assert.Empty(Debug.Errors);
            }
            finally
            {
                LocalizationManager.CurrentLanguage = "English";
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NotificationsAreScheduledCancelledWithTheirReasonAndNoneWhenTurnedOff()
        {
            Scheduled.Clear();
            // With no player name, the name slot in the notification texts is filled with an empty
            // string, as the formatted text below expects.
            InitScript.playerName = null;
            Host.Start();
            // On start only ids 6 and 7 are scheduled, both at hour 12 with the same fixed text.
            Assert.Equal(new[] { 6, 7 }, Scheduled.Select(n => n.Id).OrderBy(i => i));
            Assert.All(Scheduled, n => Assert.Equal("\"Cat Tree Climb\" is waiting for you!", n.Text));
            Assert.All(Scheduled, n => Assert.Equal(12, n.TriggerTime.Hour));

            // A pause followed by a resume schedules ids 4 and 5, each checked within a one-minute
            // window ending 5 and 24 hours from now.
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
            ScheduledNotification in5Hours = Scheduled.Single(n => n.Id == 4), in24Hours = Scheduled.Single(n => n.Id == 5);
            Assert.InRange(in5Hours.TriggerTime, DateTime.Now.AddHours(5).AddMinutes(-1), DateTime.Now.AddHours(5));
            Assert.InRange(in24Hours.TriggerTime, DateTime.Now.AddHours(24).AddMinutes(-1), DateTime.Now.AddHours(24));
            Assert.Equal(string.Format(ScriptLocalization.NotifComeBackShort, ""), in5Hours.Text);
            // With two lives spent, pausing schedules ids 1 and 2 within windows 14 to 15 and 29
            // to 30 minutes ahead, one per missing life; resuming removes both.
            InitScript.Instance.SpendLife(2);
            Engine.ApplicationPause(true);
            Assert.InRange(Scheduled.Single(n => n.Id == 1).TriggerTime, DateTime.Now.AddMinutes(14), DateTime.Now.AddMinutes(15));
            Assert.InRange(Scheduled.Single(n => n.Id == 2).TriggerTime, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
            Engine.ApplicationPause(false);
            Assert.DoesNotContain(Scheduled, n => n.Id == 1 || n.Id == 2);

            OpenSettings();
            // Turning notifications off empties the list at once, and after a scene reload a pause
            // still schedules nothing, so the setting is both saved and honoured.
            Host.Click("NotifToggle");
            Assert.False(GameData.IsNotificationsActive());
            Assert.Empty(Scheduled);
            Engine.LoadScene("game");
            Engine.RunSeconds(3);
            Engine.ApplicationPause(true);
            Assert.Empty(Scheduled);
            OpenSettings();
            // Notifications are turned back on before the welcome offer checks, otherwise id 8
            // could not appear.
            Host.Click("NotifToggle");
            Host.Click("Settings/Close");

            // Unlocking level 18 makes the welcome offer available, which adds id 8 with the
            // promotion-end text alongside 6 and 7.
            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, 18);
            Engine.LoadScene("game");
            Engine.RunSeconds(3);
            Assert.Equal(new[] { 6, 7, 8 }, Scheduled.Select(n => n.Id).OrderBy(i => i));
            Assert.Equal(ScriptLocalization.PromotionEnd, Scheduled.Single(n => n.Id == 8).Text);
            // The welcome offer's buy button (the offer waits behind the day's reward).
            StandardPurchasingModule.SucceedNextPurchase(UnityInAppsIntegration.WelcomePackageInAppID);
            // Once the offer is bought, id 8 is removed and only 6 and 7 remain.
            UnityInAppsIntegration.Instance.BuyProduct(UnityInAppsIntegration.WelcomePackageInAppID);
            Engine.RunSeconds(2);
            Assert.True(GameData.WasWelcomePackageBought());
            Assert.Equal(new[] { 6, 7 }, Scheduled.Select(n => n.Id).OrderBy(i => i));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void APromoCodeOpensItsChestOnceAndIsRefusedTheSecondTime()
        {
            Host.Start();
            // The servers are reset after start so that PromoCodeServer.Redeemed counts only this
            // test's redemption.
            Servers.Reset();
            for (int i = 0; i < 2; i++)
            {
                OpenSettings();
                Host.Click("PromoCodeButton");
                Engine.RunSeconds(2);
                Assert.True(Menus.IsOpen<PromoCode>());
                Host.Run("click InputField.Type welcome-coins!?");
                // The typed "welcome-coins!?" is shown as "WELCOMECOINS": only letters are kept,
                // in upper case.
                Assert.Equal("WELCOMECOINS", UnityEngine.Object.FindObjectOfType<InputField>().text);
                Host.Click("SendButton");
                Engine.RunSeconds(2);
                // The second pass stops right after sending, so the refusal is checked below with
                // the promo code menu still open.
                if (i == 1)
                {
                    break;
                }
                Assert.False(Menus.IsOpen<PromoCode>());
                Host.Click("Settings/Close");
                Engine.RunSeconds(3);
                Assert.True(Menus.IsOpen<GenericChest>());
                Host.Click("GenericChest/Chest");
                Engine.RunSeconds(3);
                // The chest opened by the code leaves 600 coins, and that total must not change
                // when the same code is sent again.
                Assert.Equal(600, InitScript.Coins);
                Host.Click("GenericChest/Close");
                Engine.RunSeconds(3);
                Assert.False(Menus.IsMenuOpen());
            }

            Assert.True(Menus.IsOpen<PromoCode>());
            Assert.True(GameObject.Find("ErrorView").activeSelf);
            Assert.Equal("Error", GameObject.Find("ErrorView/Message").GetComponent<Text>().text);
            // The refusal must appear as the menu's own error view, not as the no-connection
            // popup.
            Assert.False(Menus.IsOpen<NoConnectionPopup>());
            Assert.Equal(600, InitScript.Coins);
            Assert.Single(PromoCodeServer.Redeemed);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AWonLevelPostsItsCompleteEventWithItsBoosterAndTellsTheTrackers()
        {
            // The tracker and Facebook event recordings are shared between tests, so they are
            // cleared before the level is played.
            AppsFlyer.Calls.Clear();
            FB.AppEvents.Clear();
            Servers.Reset();
            Host.Start();
            // One unlocked Mouse booster is selected on the level start menu through Boost1, so
            // the complete event must carry it as a child.
            GameData.UnlockBooster(BoostType.Mouse, true);
            GameData.SetBoosterCount(BoostType.Mouse, 1);
            Host.Click("Paw");
            Engine.Run(60);
            Host.Click("MenuPlay/Image/Anchor/Boosts/Boost1");
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);
            while (GameLoop.State == GameState.Playing)
            {
                // Each group is scored as 100 per red block plus its size, so a 3-block group with
                // 2 reds (203) beats a 5-block group with none (5); the group's first space is
                // tapped.
                BlockSpace tap = ComboManager.GetColorMatches().OrderByDescending(g => g.Count(s => s.Content.BlockType == BlockType.Red) * 100 + g.Count).First()[0];
                Host.Tap(tap.Column, tap.Row);
                Engine.RunSeconds(2);
            }
            // Fourteen more seconds let the win sequence run until MenuComplete opens.
            Engine.RunSeconds(14);
            Assert.True(Menus.IsOpen<MenuComplete>());

            // Single requires exactly one level_complete post among everything sent to the
            // analytics server.
            JObject complete = AnalyticsServer.Posted.Select(JObject.Parse).Single(e => (string)e["type"] == "level_complete");
            JObject data = (JObject)complete["data"];
            Assert.Equal(NetworkManager.UserID, (string)complete["user"]);
            Assert.Equal(1, (int)data["levelId"]);
            Assert.Equal("Levels", (string)data["type"]);
            Assert.Equal(GameData.GetScore(1), (int)data["score"]);
            Assert.Equal(GameData.GetStars(1), (int)data["stars"]);
            // alreadyWon is 0 because level 1 is won here for the first time.
            Assert.Equal(0, (int)data["alreadyWon"]);
            Assert.Equal(VersionManager.GetOnlyVersionNumber(), (string)data["version"]);
            JToken booster = complete["children"].Single();
            Assert.Equal("used_booster", (string)booster["type"]);
            Assert.Equal("Mouse", (string)booster["data"]["name"]);
            Assert.Equal(1, (int)booster["data"]["count"]);
            // The booster child is linked to its parent event through level_complete_id, which
            // must equal the parent's id.
            Assert.Equal((string)complete["id"], (string)booster["data"]["level_complete_id"]);
            Assert.Contains(AppsFlyer.Calls, c => c.StartsWith("trackRichEvent [\"af_level_achieved\""));
            Assert.Contains(FB.AppEvents, e => e.Name == "fb_mobile_level_achieved" && (int)e.Parameters["fb_level"] == 1);
            Assert.Empty(Debug.Errors);
        }
    }
}
