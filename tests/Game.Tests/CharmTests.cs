/*
 * Plays the charm feature end to end through the game host, with a Zenject container taken from
 * the scene. It covers the charm unlocked after a gold level, the in-level meter and each charm's
 * effect, the collection menu and its upgrade, the duplicate-card reward, and saving to prefs and
 * the server. Helpers resolve CharmManager and the charm list from the SceneContext's container on
 * each use, so they follow the scene of whichever Host.Start ran last. Play drives a level from
 * the map to Playing, closing the tips met on the way, and Until waits on menus and states rather
 * than on fixed delays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using OBTETEC;
using OBTETEC.Charms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    // Charms as a player meets them: the unlock after a gold level, the meter in a level, the collection menu, the saves.
    public class CharmTests : GameTestBase
    {
        /// <summary>
        /// Looked up on each access, so after a restart the new scene's container is the one used.
        /// </summary>
        static DiContainer Container => UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        static CharmManager Charms => Container.Resolve<CharmManager>();
        /// <summary>
        /// Single throws unless exactly one charm has that name.
        /// </summary>
        static Charm Find(string name) => Container.Resolve<List<Charm>>().Single(c => c.GetName() == name);
        /// <summary>
        /// Searches inactive objects too, so the meter is found while it is hidden; the first one
        /// found is taken.
        /// </summary>
        static CharmView Meter => UnityEngine.Object.FindObjectsOfType<CharmView>(true)[0];

        // MenuPlay of the level from the map, then Play; the charm's first-time tips (on MenuPlay, on the meter) closed.
        static void Play(int level)
        {
            Host.Run("click LevelsMap.ScrollOrJumpToLevel " + (level - 1) + " true");
            Until(() => Menus.IsOpen<MenuPlay>());
            Engine.RunSeconds(2);
            // The first-time tip on MenuPlay is closed before Play.
            Host.Run("click MenuTutorial/Close");
            Engine.RunSeconds(1);
            Host.Run("click MenuPlay.Play");
            // A tip over the meter can hold the game in WaitForPopup, so either state ends this
            // wait; the close that follows returns it to Playing.
            Until(() => GameLoop.State == GameState.Playing || GameLoop.State == GameState.WaitForPopup);
            Engine.RunSeconds(2);
            Host.Run("click MenuTutorial/Close");
            Until(() => GameLoop.State == GameState.Playing);
            Engine.RunSeconds(2);
        }

        static void Tap(List<BlockSpace> group)
        {
            // Tapping the group's first cell pops the whole group.
            Host.Tap(group[0].Column, group[0].Row);
            Engine.RunSeconds(3);
        }

        /// <summary>
        /// Lists each cell's block type row by row, empty where there is no space or no block; on a
        /// 6-wide board index 7 is column 1, row 1.
        /// </summary>
        static string Cells()
        {
            Board board = LevelManager.Instance.Board;
            return string.Join(" ", Enumerable.Range(0, board.ColumnCount * board.RowCount)
                .Select(i => board.GetSpace(i % board.ColumnCount, i / board.ColumnCount, out BlockSpace s) ? s.Content?.BlockType.ToString() : ""));
        }

        static object Field(object o, string name)
        {
            // Reads a private instance field by reflection; here it gives the charm manager's goal
            // colour.
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void WinningTheFirstGoldLevelUnlocksEquipsAndShowsItsCharmThenTheBadgeOpensTheCollection()
        {
            // Progress at 4, with levels 1 to 3 given three stars.
            StartPast(4);
            Assert.Null(Charms.Equipped);
            Play(4);
            // With no charm equipped yet, the meter stays hidden.
            Assert.False(Meter.gameObject.activeSelf);
            while (GameLoop.State == GameState.Playing)
            {
                // Picks the group with the most bubble cells, size breaking ties: each bubble
                // weighs 100, so 2 bubbles in a group of 3 (203) beat 1 bubble in a group of 9
                // (109).
                Tap(ComboManager.GetColorMatches().OrderByDescending(g => g.Count(s => s.Effect == BlockEffect.Bubble) * 100 + g.Count).First());
            }
            Until(() => Menus.IsOpen<MenuComplete>());
            Engine.RunSeconds(1);
            Host.Run("click MenuComplete.GoToNextLevel");

            Until(() => Menus.IsOpen<CatSelectorMenu>());
            Charm laser = Find("AutoLaser");
            // Winning level 4 equips AutoLaser and saves its name under EquippedCharm.
            Assert.Same(laser, Charms.Equipped);
            Assert.Equal("AutoLaser", PlayerPrefs.GetString("EquippedCharm"));
            Engine.RunSeconds(3);
            Host.Run("click CatUnlockedBehaviour/Continue");
            Engine.RunSeconds(2);
            Host.Run("click CatSelectorMenu/Close");
            Until(() => Menus.IsOpen<MenuCharmsCollection>());
            Engine.RunSeconds(2);
            Assert.Equal("Auto Laser", GameObject.Find("Charm_AutoLaser").transform.Find("m_name").GetComponent<Text>().text);
            Assert.True(laser.HasBeenShownToUser);
            // Once the collection has shown it, no charm is left to show as new.
            Assert.Empty(Menus.GetMenu<MenuCharmsCollection>().ListCharmsToShow());

            Host.Run("click MenuCharmsCollection/Close");
            Until(() => Menus.IsOpen<MenuPlay>());
            Engine.RunSeconds(2);
            // The HUD badge on MenuPlay names the equipped charm; clicking it reopens the
            // collection.
            Text badge = GameObject.Find("HudCharm").transform.Find("cardBhv/m_name").GetComponent<Text>();
            Assert.True(badge.isActiveAndEnabled);
            Assert.Equal("Auto Laser", badge.text);
            Host.Run("click MenuTutorial/Close");
            Engine.RunSeconds(1);
            Host.Run("click HudCharm");
            Until(() => Menus.IsOpen<MenuCharmsCollection>());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AGoldLevelWithoutACharmFlipsThreeDuplicateCardsAndGrantsThem()
        {
            StartPast(24);
            Charm[] owned = { Find("AutoLaser"), Find("BonusMove") };
            // Duplicates of the two charms summed before the level, so the three reward cards can
            // be counted as an increase.
            int dupes = owned.Sum(c => c.DuplicateCount);
            Play(24);
            // Setting PreWinAnimations moves to the win without a move being played.
            GameLoop.State = GameState.PreWinAnimations;
            Until(() => Menus.IsOpen<MenuComplete>());
            Engine.RunSeconds(1);
            Host.Run("click MenuComplete.GoToNextLevel");
            Until(() => Menus.IsOpen<CatSelectorMenu>());
            Engine.RunSeconds(3);
            Host.Run("click CatUnlockedBehaviour/Continue");
            Engine.RunSeconds(2);
            Host.Run("click CatSelectorMenu/Close");

            Until(() => Menus.IsOpen<MenuCharmsDupesReward>());
            // Three flipped cards add three duplicates across the two charms, split in any way.
            Until(() => owned.Sum(c => c.DuplicateCount) == dupes + 3);
            Engine.RunSeconds(2);
            Assert.Equal(3, Menus.GetMenu<MenuCharmsDupesReward>().GetComponentsInChildren<StarChestCard>().Length);
            // Each count is saved under Charms. plus the charm's name.
            Assert.Equal(owned.Select(c => c.DuplicateCount), owned.Select(c => PlayerPrefs.GetInt("Charms." + c.GetName())));
            Host.Run("click MenuCharmsDupesReward/Close");
            Until(() => Menus.IsOpen<MenuCharmsCollection>());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void GoalColouredBlocksFillTheMeterAndEachCharmFiresItsEffectWhenItIsFull()
        {
            StartPast(14);
            Play(14);
            Charm equipped = Charms.Equipped;
            // _goalType is the colour the meter counts.
            BlockType colour = (BlockType)Field(Charms, "_goalType");
            Assert.Equal("0/" + equipped.GetRequiredBlockCount(), Meter.Progression.text);
            // The largest group of the goal colour; a group of 6 must show 6/N, where N is the
            // charm's required count.
            List<BlockSpace> group = ComboManager.GetColorMatches().Where(g => g[0].Content.BlockType == colour).OrderByDescending(g => g.Count).First();
            Tap(group);
            Assert.Equal(group.Count + "/" + equipped.GetRequiredBlockCount(), Meter.Progression.text);

            // CurrentBlockCount is a private property; setting it to the required count fills the
            // meter without playing moves.
            PropertyInfo meter = typeof(CharmManager).GetProperty("CurrentBlockCount", BindingFlags.Instance | BindingFlags.NonPublic);
            // Every charm in turn, ordered by WorldChunkIndex, is equipped on the same board and
            // fired.
            foreach (Charm charm in Container.Resolve<List<Charm>>().OrderBy(c => c.WorldChunkIndex))
            {
                Charms.EquipCharm(charm);
                meter.SetValue(Charms, charm.GetRequiredBlockCount());
                string before = Cells();
                int moves = LevelManager.Instance.RemainingMoves;
                // TryExecute is a coroutine started on the LevelManager; six seconds let its
                // effect play out.
                LevelManager.Instance.StartCoroutine(Charms.TryExecute());
                Engine.RunSeconds(6);
                Assert.Equal("0/" + charm.GetRequiredBlockCount(), Meter.Progression.text);
                // BonusMove changes no cell but adds one move, while every other charm must change
                // some cell.
                if (charm is BonusMoveCharm)
                {
                    Assert.Equal(moves + 1, LevelManager.Instance.RemainingMoves);
                }
                else
                {
                    Assert.NotEqual(before, Cells());
                }
                Assert.Equal(GameState.Playing, GameLoop.State);
            }
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheCollectionShowsNewCharmsOnceEquipsTheCharmItsCarouselStopsOnAndUpgradesForCoins()
        {
            GameData.SetHasDoneCollectionCharmsFTUE();
            StartPast(14);
            Charm laser = Find("AutoLaser"), bonus = Find("BonusMove");
            // BonusMove starts with 5 duplicates at this progress.
            Assert.Equal(5, bonus.DuplicateCount);
            Host.Run("click HudCharm");
            Until(() => Menus.IsOpen<MenuCharmsCollection>());
            Engine.RunSeconds(4);
            Assert.True(laser.HasBeenShownToUser && bonus.HasBeenShownToUser);
            // Opening the collection equips the charm its carousel stops on, BonusMove here; right
            // then equips AutoLaser and left equips BonusMove again.
            Assert.Same(bonus, Charms.Equipped);
            Host.Run("click MenuCharmsCollection/m_arrowRight");
            Engine.RunSeconds(3);
            Assert.Same(laser, Charms.Equipped);
            Assert.Equal("AutoLaser", PlayerPrefs.GetString("EquippedCharm"));
            Host.Run("click MenuCharmsCollection/m_arrowLeft");
            Engine.RunSeconds(3);
            Assert.Same(bonus, Charms.Equipped);
            Assert.Equal("500", GameObject.Find("m_upgradeCost").GetComponent<Text>().text);

            // With 100 coins the 500 upgrade opens the coin shop and changes nothing.
            Host.Run("click m_upgradeButton");
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<ShopMenu>());
            Assert.Equal(100, GameData.GetCoins());
            Assert.Equal(5, bonus.DuplicateCount);
            Host.Run("click ShopMenu/Close");
            Engine.RunSeconds(2);

            // 100 + 500 = 600; the upgrade spends 500, leaving 100, and raises duplicates from 5
            // to 10, which is level 3 with 15 to the next.
            InitScript.Instance.AddCoins(ItemSource.coinShop, 500);
            Host.Run("click m_upgradeButton");
            Engine.RunSeconds(3);
            Assert.Equal(100, GameData.GetCoins());
            Assert.Equal(10, bonus.DuplicateCount);
            Assert.Equal(3, bonus.GetLevel());
            Assert.Equal(10, PlayerPrefs.GetInt("Charms.BonusMove"));
            Assert.Equal("15 to next level", GameObject.Find("m_upgradeText").GetComponent<Text>().text);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheCharmStateIsSavedReadBackAndMirroredToTheServer()
        {
            // Logged in, so the charm state goes to the server as well as to prefs.
            StartPast(14);
            Assert.True(NetworkManager.Instance.IsLoggedIn);
            Charms.EquipCharm(Find("BonusMove"));
            // 5 + 4 = 9 duplicates.
            Find("BonusMove").AddDuplicatesAndSave(4);
            Engine.Run(5);
            Assert.Equal("BonusMove", PlayerPrefs.GetString("EquippedCharm"));
            Assert.Equal(9, PlayerPrefs.GetInt("Charms.BonusMove"));

            PlayerPrefs.Save();
            // A restart reads the equipped charm and the counts back from the saved prefs.
            Host.Start();
            Assert.Same(Find("BonusMove"), Charms.Equipped);
            Assert.Equal(9, Find("BonusMove").DuplicateCount);
            Assert.Equal(5, Find("AutoLaser").DuplicateCount);

            // Another device of the same account: nothing saved locally, the server's copy is read back.
            File.Delete(Path.Combine(DataPath, "PlayerPrefs.json"));
            // The restored values match those set before, including the unclamped progress of 14.
            Host.Start();
            Assert.Same(Find("BonusMove"), Charms.Equipped);
            Assert.Equal(9, Find("BonusMove").DuplicateCount);
            Assert.Equal(14, GameData.GetLastUnlockedLevelUnclamped());
            Assert.Empty(Debug.Errors);
        }
    }
}
