/*
 * Builds saved player profiles, each in a fresh folder, launches the game on them and checks the
 * daily reward track, the weekly challenge with its waypoints and the memory-level quest. Profile
 * must come before Start: it points the persistent data path at a new folder, resets the engine
 * and a static scan index, marks first-time flags as set and writes progress, lives and coins to
 * PlayerPrefs, and Start then launches and lets two seconds pass. Other helpers close the menus
 * queued at launch, tap the largest group (optionally favouring a colour), win by clearing the
 * goal handlers and read private waypoint fields by reflection. Each test ends by checking that no
 * error was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The daily reward, the weekly challenge and the memory quest, from saved profiles.
    public class DailyChallengeQuestTests : GameTestBase
    {
        static ChallengeManager Challenges => Object.FindObjectOfType<ChallengeManager>();

        /// <summary>
        /// Counts the profiles made, so each call writes into its own folder, player0, player1 and
        /// so on, even within one test.
        /// </summary>
        int m_Players;

        // A new player's saved profile in its own folder: the levels below `level` played, three stars each but `imperfect`.
        void Profile(int level, int lives = 5, params int[] imperfect)
        {
            string dir = Path.Combine(DataPath, "player" + m_Players++);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            Engine.Reset();
            // A new launch: the quest condition's scan of the levels, kept in a static, starts again.
            typeof(OBTETEC.ConditionManagers.LevelCompletionConditionManager).GetNestedType("HasLessThanPerfectLevelCondition", BindingFlags.NonPublic)
                .GetField("s_FirstLTPLevelIdx", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
            // Each flag is set to 1, so the launch finds it already set.
            foreach (string key in new[] { "Lauched", "FTUECharmsMenuPlay", "FTUECharmsIngame", "FTUECharmsDupes", "FTUECharmsCollection", "WorldTut0", "News_1" })
            {
                PlayerPrefs.SetInt(key, 1);
            }
            PlayerPrefs.SetInt("LifeCount", lives);
            PlayerPrefs.SetInt("Coins", 500);
            PlayerPrefs.SetInt("Level", level);
            // Stars are saved per level under a zero-padded key: level 7 is
            // "Level.007.StarsCount". Profile(62, 5, 3, 7, 20) gives levels 1 to 61 three stars
            // each, except 3, 7 and 20, which get two.
            for (int i = 1; i < level; i++)
            {
                PlayerPrefs.SetInt(string.Format("Level.{0:000}.StarsCount", i), imperfect.Contains(i) ? 2 : 3);
            }
            PlayerPrefs.Save();
        }

        static void Start()
        {
            Host.Start();
            Engine.RunSeconds(2);
        }

        // Closes the menus the map queues on launch (daily reward, offers).
        static void CloseLaunchMenus()
        {
            // A touch at the centre point first, then up to five closes of whichever menu is on
            // top, by its name plus "/Close"; the assert fails if any menu is still open.
            Host.Touch(new Vector3(540f, 960f, 0f));
            for (int i = 0; i < 5 && Menus.IsMenuOpen(); i++)
            {
                Host.Click(Menus.GetOnTopMenu().name + "/Close");
                Engine.RunSeconds(2);
            }
            Assert.False(Menus.IsMenuOpen());
        }

        static void Play<T>() where T : Menu
        {
            Assert.True(Menus.IsOpen<T>());
            Host.Run("click " + typeof(T).Name + ".Play");
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        static void TapLargestGroup(BlockType? goal = null)
        {
            // A group scores its size, plus 100 when its first block has the goal type, so with
            // Red as the goal a red group of 3 (103) beats a blue one of 8 (8). With no goal the
            // comparison with null is false for every group, leaving size alone.
            List<BlockSpace> g = ComboManager.GetColorMatches().OrderByDescending(m => (m[0].Content.BlockType == goal ? 100 : 0) + m.Count).First();
            Host.Tap(g[0].Column, g[0].Row);
            Engine.RunSeconds(2);
        }

        // The level's next tap meets every goal (a level without goals is won). The moves left are cashed out first, which
        // takes longer on the levels that some weeks draw.
        static void WinWithNextTap()
        {
            LevelManager.GoalManager.m_Handlers.Clear();
            TapLargestGroup();
            // Waits for the challenge's complete menu, so this helper fits challenge levels only.
            Until(() => Menus.IsOpen<MenuCompleteChallenge>());
            Engine.RunSeconds(2);
        }

        static IEnumerable<string> Waypoints(string field)
        {
            // Only waypoints with a DisplayedIndex above 0 are kept, in that order; the named
            // field is private, so it is read by reflection and turned into a string.
            return Object.FindObjectsOfType<ChallengeLevel>().Where(l => l.DisplayedIndex > 0).OrderBy(l => l.DisplayedIndex)
                .Select(l => typeof(ChallengeLevel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(l).ToString());
        }

        [Fact]
        public void TheDailyRewardGivesTheStreaksNextSlotEachDayAndAMissedDayRestartsIt()
        {
            Profile(1);
            Start();
            // A profile at level 1 gets no daily reward menu; the one at level 2 below does.
            Assert.False(Menus.IsOpen<DailyRewardMenu>());

            Profile(2);
            Start();
            DailyRewardMenu menu = Menus.GetMenu<DailyRewardMenu>();
            Assert.True(Menus.IsOpen<DailyRewardMenu>());
            // The first slot, one star, has been collected on opening.
            Assert.Equal(1, Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<StarInventory>().GetCurrentStarsUnclamped());
            Assert.Equal(new[] { "1 Stars", "3 Stars", "5 Stars", "7 Stars", "9 Stars", "11 Stars", "1 Chest" },
                menu.GetComponentsInChildren<DailyRewardCell>().Select(c => c.transform.Find("_starCount").GetComponent<Text>().text));
            // A star chest given while this menu shows waits behind it: taps open nothing until the menu is closed.
            int coins = GameData.GetCoins();
            menu.GiveReward(new DailyReward.DailyRewardData(7, 0));
            Host.Touch(new Vector3(540f, 960f, 0f));
            Engine.RunSeconds(3);
            Host.Touch(new Vector3(540f, 960f, 0f));
            Engine.RunSeconds(3);
            // The unchanged coins and the absent StarChestCard show that neither touch reached the
            // chest while the menu was open.
            Assert.Equal(coins, GameData.GetCoins());
            Assert.False(Object.FindObjectOfType<StarChestCard>());
            Host.Touch(Camera.main.WorldToScreenPoint(menu.transform.Find("Close").position));
            Engine.RunSeconds(2);
            Assert.False(Menus.IsOpen<DailyRewardMenu>());
            Assert.True(Menus.IsOpen<StarChestView>());

            // The next launches, as the menu asks: nothing more within a day, the next slot the day after.
            DailyReward track = menu.GetComponentInChildren<DailyReward>(true);
            DateTime first = DateTime.UtcNow;
            // With the first slot taken on day 0, days 1 to 8 give 3, 5, 7, 9, 11, then 0 for the
            // chest slot, then 1 and 3: the seven slots repeating. Half a day into each, there is
            // nothing.
            int[] slots = { 3, 5, 7, 9, 11, 0, 1, 3 };
            for (int day = 1; day <= slots.Length; day++)
            {
                Assert.Null(track.GetTodayReward(first.AddDays(day - 0.5)));
                Assert.Equal(slots[day - 1], track.GetTodayReward(first.AddDays(day)).NumberOfStars);
            }
            // Day 10 skips day 9, and the track gives its first slot again, one star.
            Assert.Equal(1, track.GetTodayReward(first.AddDays(slots.Length + 2)).NumberOfStars);
            // The rewards were only asked for, never collected, so the stored collect id stays 0.
            Assert.Equal(0, PlayerPrefs.GetInt("DailyReward.LastCollectId"));

            // The seventh slot is the star chest.
            menu.GiveReward(new DailyReward.DailyRewardData(7, 0));
            Engine.RunSeconds(1);
            Assert.True(Menus.IsOpen<StarChestView>());
            Assert.Empty(Debug.Errors);
        }

        // Past level 46 the map's button counts down the week's challenge; opening it lays out its waypoints.
        string[] OpenChallenge(int level, int lives = 5, int waypointsDone = 0, int lastChallengeMax = 0)
        {
            Profile(level, lives);
            if (lastChallengeMax > 0)
            {
                // Progress of an earlier challenge is saved under hash 1, to check that it does
                // not carry over to the current one.
                PlayerPrefs.SetInt(GameData.c_ChallengeHash, 1);
                PlayerPrefs.SetInt(GameData.c_ChallengeCurrentLevel, lastChallengeMax);
                PlayerPrefs.SetInt(GameData.c_ChallengeMaxLevel, lastChallengeMax);
                PlayerPrefs.Save();
            }
            Start();
            CloseLaunchMenus();
            if (waypointsDone > 0)
            {
                // The waypoints done are saved under the current challenge's seed, which is only
                // known once the game has launched.
                GameData.SetCurrentChallengeLevel(Challenges.CurrentChallenge.GetSeed(), waypointsDone);
                GameData.SetMaxChallengeLevel(Challenges.CurrentChallenge.GetSeed(), waypointsDone);
            }
            Host.Run("click CatTreeButton");
            Engine.RunSeconds(4);
            // Being on the challenge map shows as the levels map being inactive.
            Assert.True(Challenges.IsPlayerOnChallengeMap());
            Assert.False(LevelsMap.Instance.isActiveAndEnabled);
            return Waypoints("m_index").ToArray();
        }

        [Fact]
        public void TheWeeksChallengeCountsDownOnTheMapAndDrawsTheSameWaypointsForEveryPlayer()
        {
            Profile(46);
            Start();
            Assert.False(Challenges.HasActiveChallenge());
            Assert.False(Object.FindObjectOfType<CatTreeButton>());

            string[] drawn = OpenChallenge(47);
            Challenge challenge = Challenges.CurrentChallenge;
            TimeSpan left = challenge.GetRemainingTime();
            Assert.InRange(left.TotalHours, 0, challenge.durationHours);
            string shown = string.Concat(Object.FindObjectOfType<CatTreeButton>().GetComponentsInChildren<Text>().Select(t => t.text));
            // The text is accepted when it matches the remaining time as read now or with two
            // seconds more, since it may have been formatted a little earlier.
            Assert.Contains(shown, new[] { 0, 2 }.Select(s =>
            {
                Utils.FormatDurationFancy(left + TimeSpan.FromSeconds(s), out int amount, out string unit);
                return amount + unit;
            }));
            // Two notifications with id 6 or 7 are scheduled for the challenge.
            Assert.Equal(2, UTNotifications.Manager.Instance.ScheduledNotifications.Count(n => n.Id == 6 || n.Id == 7));
            // Every waypoint gets a different level number, each between 1 and the count read from
            // the ChallengeCount resource.
            Assert.Equal(challenge.levelPositions.Length, drawn.Distinct().Count());
            Assert.All(drawn, n => Assert.InRange(int.Parse(n), 1, int.Parse(Resources.Load<TextAsset>("ChallengeCount").text)));
            // The first drawn waypoint is the level saved as open.
            Assert.Equal(drawn[0], GameData.GetOpenLevel().ToString());

            // Another player, further on, the same week: the same draw.
            Assert.Equal(drawn, OpenChallenge(60));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AWonWaypointMovesTheCatOnWithALifeAndALossRestartsTheChallengeAfterOneRetryByVideo()
        {
            // An earlier challenge's progress (five waypoints) is not this one's.
            OpenChallenge(47, 3, 0, 5);
            Challenge challenge = Challenges.CurrentChallenge;
            Play<MenuPlayChallenge>();
            // The first waypoint's moves are the level's Limit plus the challenge's extra moves
            // for index 0; its difficulty comes from difficultyByLevel[0].
            Assert.Equal(LevelManager.Instance.CurrentLevel.Limit + challenge.additionalMovesByLevel[0], LevelManager.Instance.RemainingMoves);
            Assert.Equal(challenge.difficultyByLevel[0], GameDirector.Instance.Difficulty);
            // The profile held 3 lives; starting the level leaves 2.
            Assert.Equal(2, InitScript.Lifes);
            WinWithNextTap();
            Assert.True(Menus.IsOpen<MenuCompleteChallenge>());
            Host.Run("click MenuCompleteChallenge.GoToNextLevel");
            Engine.RunSeconds(6);
            // The first waypoint is completed, the second unlocked, the third still locked with
            // its extra life.
            Assert.Equal(new[] { "Completed", "Unlocked", "LockedExtraLife" }, Waypoints("m_State").Take(3));
            Assert.Equal(1, Challenges.CurrentLevel);
            Assert.Equal(Challenges.GetChallengeLevel(1).transform.position, Object.FindObjectOfType<CatOnTheMap>().transform.position);
            // Lives went from 2 to 4 with the win.
            Assert.Equal(4, InitScript.Lifes);

            // Waypoint 2 lost: one retry after a video this week, then the challenge starts again from the first waypoint.
            GameObject restart = Menus.GetMenu<MenuFailedChallenge>().transform.Find("m_RestartButton").gameObject;
            // The restart button is read once and checked on each attempt: it is shown after the
            // first loss but not the second.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                Play<MenuPlayChallenge>();
                // One move left, so the next tap ends the level in a loss.
                LevelManager.Instance.RemainingMoves = 1;
                TapLargestGroup();
                Assert.True(Menus.IsOpen<PreFailedChallenge>());
                Host.Run("click PreFailedChallenge.GiveUp");
                Engine.RunSeconds(4);
                Assert.True(Menus.IsOpen<MenuFailedChallenge>());
                Assert.Equal(attempt == 0, restart.activeSelf);
                Host.Run(attempt == 0 ? "click MenuFailedChallenge.WatchAds" : "click MenuFailedChallenge.OnCloseButtonOrOverlayClicked");
                Engine.RunSeconds(8);
            }
            // After the second loss the challenge is back at waypoint 0, with only the first
            // waypoint unlocked and its play menu open.
            Assert.Equal(0, Challenges.CurrentLevel);
            Assert.Equal(new[] { "Unlocked", "Locked", "LockedExtraLife" }, Waypoints("m_State").Take(3));
            Assert.True(Menus.IsOpen<MenuPlayChallenge>());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheLastWaypointWonOpensTheChallengeChestAndEndsTheWeeksChallenge()
        {
            OpenChallenge(47, 5, 4);
            Challenge challenge = Challenges.CurrentChallenge;
            // The week's notification id depends on the starting day: 6 for Monday, 7 otherwise.
            int id = challenge.startingDay == DayOfWeek.Monday ? 6 : 7;
            // Four waypoints done leaves the last one, shown as "1 to go".
            Assert.Equal("1 to go", Menus.GetMenu<MenuPlayChallenge>().LevelText.text);
            Play<MenuPlayChallenge>();
            WinWithNextTap();
            int coins = InitScript.Coins;
            Host.Run("click MenuCompleteChallenge.GoToNextLevel");
            Engine.RunSeconds(8);
            Assert.True(Menus.IsOpen<GenericChest>());
            Assert.Null(Challenges.CurrentChallenge);
            Assert.True(LevelsMap.Instance.isActiveAndEnabled);
            Assert.False(Object.FindObjectOfType<CatTreeButton>());

            Host.Run("click GenericChest.OpenChest");
            Engine.RunSeconds(2);
            // The chest adds the challenge's rewardCoinCount to the coins read before it opened,
            // and grants infinite lives.
            Assert.Equal(coins + challenge.rewardCoinCount, InitScript.Coins);
            Assert.True(InitScript.Instance.HasInfiniteLives());
            // The notification for this id is moved to the next week: 12 hours into the starting
            // day, seven days on.
            Assert.Equal(challenge.GetStartingDay().AddHours(12).AddDays(7),
                UTNotifications.Manager.Instance.ScheduledNotifications.Single(n => n.Id == id).TriggerTime);
            Assert.Empty(Debug.Errors);
        }

        static QuestMenuItem OpenQuests()
        {
            CloseLaunchMenus();
            Host.Run("click QuestsButton");
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<MenuQuests>());
            return Menus.GetMenu<MenuQuests>().GetComponentInChildren<QuestMenuItem>();
        }

        static string Text(QuestMenuItem item, string name)
        {
            Text t = item.transform.Find(name).GetComponent<Text>();
            return t.isActiveAndEnabled ? t.text : null;
        }

        static bool Shown(QuestMenuItem item, string name)
        {
            return item.transform.Find(name).gameObject.activeSelf;
        }

        [Fact]
        public void TheMemoryLevelIsDrawnWithTheDaysSeedMarkedOnTheMapAndWonOnlyWithThreeStars()
        {
            var chosen = new List<int>();
            for (int player = 0; player < 2; player++)
            {
                Profile(62, 5, 3, 7, 20);
                Start();
                // The saved memory level is a zero-based index, so adding 1 gives the level
                // number.
                chosen.Add(GameData.GetCurrentMemoryLevel(DateTime.Today) + 1);
            }
            // Both players share the profile with levels 3, 7 and 20 under three stars; the pick
            // falls among them and is the same for both.
            Assert.Contains(chosen[0], new[] { 3, 7, 20 });
            Assert.Equal(chosen[0], chosen[1]);

            // The only level under three stars: level 1, opened from the quest.
            Profile(62, 5, 1);
            Start();
            QuestMenuItem quest = OpenQuests();
            Assert.Equal("Get 3 stars on level 1", Text(quest, "desc"));
            Host.Run("click startButton");
            Engine.RunSeconds(4);
            // The quest's start button marks level 1 on the map as the memory level and opens its
            // play menu.
            Assert.True(LevelsMap.Instance.GetLevelIfLoaded(1).IsMemoryMode);
            Assert.Equal("Level 1", Menus.GetMenu<MenuPlayMemoryMode>().LevelText.text);

            // The goal met on the last move, with fewer than three stars, loses.
            Play<MenuPlayMemoryMode>();
            LevelManager.Instance.RemainingMoves = 1;
            CollectGoalHandler red = LevelManager.GoalManager.m_Handlers.OfType<CollectGoalHandler>().Single();
            // The red goal gets 1 minus its current count added, so 20 left become 20 - 19 = 1,
            // and the favoured red tap meets it on the last move.
            red.AddGoal(1 - red.GetGoalCount());
            TapLargestGroup(BlockType.Red);
            Engine.RunSeconds(8);
            Assert.True(Menus.IsOpen<MenuFailedMemoryMode>());
            // Check3 stays off and the saved stars stay at 2, since the goal was met with fewer
            // than three stars.
            Assert.False(Menus.GetMenu<MenuFailedMemoryMode>().transform.Find("Check3").GetComponent<Image>().enabled);
            Assert.Equal(2, GameData.GetStars(1));

            Host.Run("click MenuFailedMemoryMode.RetryLevel");
            Engine.RunSeconds(4);
            Play<MenuPlayMemoryMode>();
            // Up to 25 taps, favouring red, while the level is still being played.
            for (int i = 0; i < 25 && GameLoop.State == GameState.Playing; i++)
            {
                TapLargestGroup(BlockType.Red);
            }
            Engine.RunSeconds(12);
            Assert.True(Menus.IsOpen<MenuComplete>());
            Assert.Equal(3, GameData.GetStars(1));
            Host.Run("click MenuComplete.GoToNextLevel");
            Engine.RunSeconds(4);
            Assert.True(Menus.IsOpen<MenuQuests>());
            Assert.True(Shown(quest, "claimButton"));
            // Winning with three stars clears the memory level, and no map level stays marked.
            Assert.Null(Object.FindObjectOfType<MemoryModeManager>().CurrentLevelIndex);
            Assert.DoesNotContain(Object.FindObjectsOfType<MapLevel>(), l => l.IsMemoryMode);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheQuestMenuShowsWhyTheQuestIsLockedAndAQuestDoneIsClaimedInAChest()
        {
            Profile(30);
            Start();
            QuestMenuItem quest = OpenQuests();
            Assert.False(Shown(quest, "startButton"));
            // At level 30 the quest is locked, and its start button hidden.
            Assert.Equal("Unlocks at level 61", Text(quest, "disabledText"));

            // Done earlier today, its rewards not claimed yet.
            Profile(62, 5, 1, 2);
            // The win time is saved as ticks, five minutes ago, so it falls within the same day as
            // the launch.
            PlayerPrefs.SetString("questWonAtDay::MemoryMode", DateTime.Now.AddMinutes(-5).Ticks.ToString());
            PlayerPrefs.SetInt("questRewardsClaimed::MemoryMode", 0);
            PlayerPrefs.Save();
            Start();
            // The unclaimed reward shows as the quest manager's notification status.
            Assert.Equal(QuestManager.ENotifStatus.Unclaimed, QuestManager.Instance.NotifStatus);
            quest = OpenQuests();
            Assert.Equal("Complete", Text(quest, "title"));
            Assert.True(Shown(quest, "claimButton"));
            // Sums the held count of every BoostType value, so the chest's grant shows as a rise
            // of 2.
            Func<int> items = () => Enum.GetValues(typeof(BoostType)).Cast<BoostType>().Sum(GameData.GetBoosterCount);
            int held = items();
            Host.Run("click claimButton");
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<GenericChest>());
            Host.Run("click GenericChest.OpenChest");
            Engine.RunSeconds(2);
            Assert.Equal(held + 2, items());
            Assert.False(Shown(quest, "claimButton"));
            // Once claimed, the quest shows how long until it is available again, and the
            // notification status returns to None.
            Assert.StartsWith("Available in ", Text(quest, "disabledText"));
            Assert.Equal(QuestManager.ENotifStatus.None, QuestManager.Instance.NotifStatus);
            Assert.Empty(Debug.Errors);
        }
    }
}
