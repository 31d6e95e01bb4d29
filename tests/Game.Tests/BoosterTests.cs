/*
 * Drives the in-level boosters through the game host as a player would: each owned booster armed
 * from its HUD button and fired by a tap, the booster shop for boosters not owned, and the
 * pre-level boosts picked on MenuPlay. OpenLevel writes progress and booster counts after
 * Host.Start and before jumping to the level. Play then starts the level and waits for the Playing
 * state. Each test reads the board, the counts and the menus back through the game's static
 * singletons.
 */
using System.Collections.Generic;
using System.Linq;
using GameHost;
using OBTETEC;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoosterTests : GameTestBase
    {
        // The map with the levels before `level` done and the progress at `unlockedUpTo` (which unlocks the boosters), then that level's MenuPlay.
        static void OpenLevel(int level, int unlockedUpTo, params BoostType[] owned)
        {
            // A fresh start of the game; every value set below goes into the running profile.
            Host.Start();
            // Completes every level below `level` with one star, so for level 22 that is levels 1
            // to 21.
            for (int i = 1; i < level; i++)
            {
                LevelsMap.CompleteLevel(i, 1);
            }
            // Written after the completions, so this value is the one left under the key; 26 is
            // past the unlock levels of all five tap boosters (Laser 7, Duster 10, Scoop 12, Paw
            // 19, Swap 25).
            PlayerPrefs.SetInt(GameData.c_LastUnlockedLevel, unlockedUpTo);
            foreach (BoostType b in owned)
            {
                // One of each owned booster, so a single use must bring each count to 0.
                GameData.SetBoosterCount(b, 1);
            }
            // The map command is given level - 1, so level 22 is sent as 21.
            Host.Run("click LevelsMap.ScrollOrJumpToLevel " + (level - 1) + " true");
            Engine.Run(60);
        }

        static void Play()
        {
            Host.Run("click MenuPlay.Play");
            // Six seconds cover the loading screen and the board's entry; the level must be
            // Playing by then or the check fails here.
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        /// <summary>
        /// Filters to the blocks NormalBlock.IsNormalBlock accepts, the set each booster's expected
        /// hits are drawn from.
        /// </summary>
        static List<Block> Normal(IEnumerable<Block> blocks)
        {
            return blocks.Where(b => NormalBlock.IsNormalBlock(b.BlockType)).ToList();
        }

        [Fact]
        public void EachBoosterFiresOnTheTappedBlockSpendsOneAndCostsNoMove()
        {
            var boosters = new[] { BoostType.Laser, BoostType.Scoop, BoostType.Duster, BoostType.Paw, BoostType.Swap };
            // Level 22 with progress 26 and one of each of the five boosters owned; they are then
            // used one after another on the same board.
            OpenLevel(22, 26, boosters);
            Play();
            LevelManager level = LevelManager.Instance;
            foreach (BoostType type in boosters)
            {
                Board board = level.Board;
                // Takes the first normal block at row 2 or more and column 2 or more.
                BlockSpace space = board.AllSpaces.First(s => s.Content != null && NormalBlock.IsNormalBlock(s.Content.BlockType) && s.Row >= 2 && s.Column >= 2);
                Block tapped = space.Content;
                // Expected hits, taken before the tap: Laser only the tapped block, Scoop the
                // normal blocks of its column, Duster those of its row, Paw the normal blocks with
                // the tapped one's goal, and Swap every normal block.
                List<Block> hit = type == BoostType.Laser ? new List<Block> { tapped }
                    : type == BoostType.Scoop ? Normal(board.GetColumn(space.Column).ToBlocks())
                    : type == BoostType.Duster ? Normal(board.GetRow(space.Row).ToBlocks())
                    : type == BoostType.Paw ? Normal(board.GetAllBlocks()).Where(b => b.AsGoal() == tapped.AsGoal()).ToList()
                    : Normal(board.GetAllBlocks());
                // Moves and score before the booster, for the no-move and score-gain checks.
                int moves = level.RemainingMoves, score = LevelManager.Score;

                // Click must return an empty string, and the booster must then be armed as the
                // level's ActivatedBoost.
                Assert.Equal("", Host.Click("Boost_" + type));
                Assert.Equal(type, level.ActivatedBoost.Type);
                // The tap is given by column and row while the booster is armed, so the booster
                // fires on that cell.
                Host.Tap(space.Column, space.Row);
                Engine.RunSeconds(6);

                // Hit blocks compare equal to null once destroyed, as Unity objects do; Count > 0
                // keeps an empty expected list from passing.
                Assert.True(hit.Count > 0 && hit.All(b => b == null), type + " left a block it hits");
                // Each booster started at one, so one use leaves zero both in saved data and on
                // the button's count text.
                Assert.Equal(0, GameData.GetBoosterCount(type));
                Assert.Contains("Boost_" + type + "/m_Count: 0", Host.Show());
                // A booster costs no move, yet the cleared blocks still raise the score.
                Assert.Equal(moves, level.RemainingMoves);
                Assert.True(LevelManager.Score > score);
                // Firing disarms the booster, so the next pass arms one afresh.
                Assert.Equal(BoostType.None, level.ActivatedBoost.Type);
                Assert.Equal(GameState.Playing, GameLoop.State);
            }
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AnUnownedBoosterOpensTheBoostShopWhichSellsItForCoinsAndSendsToTheCoinShopWhenTooFew()
        {
            // Level 8 with progress 11: Laser (past 7) and Duster (past 10) are unlocked but not
            // owned, while Paw (past 19) stays locked, so its button opens nothing below.
            OpenLevel(8, 11);
            // Host.Start leaves 100 coins, so this makes 200; the Mouse pack bought from MenuPlay
            // brings it to 100 and the Laser pack to 0.
            InitScript.Instance.AddCoins(ItemSource.none, 100);
            BoostShop shop = MenuManager.Instance.GetMenu<BoostShop>();

            // From MenuPlay: the shop opens on top of it, and buying returns to it with nothing queued.
            Host.Click("MenuPlay/Image/Anchor/Boosts/Boost1");
            Engine.Run(10);
            Assert.True(shop.isActiveAndEnabled);
            Host.Click("BuyButton");
            Engine.Run(30);
            // A purchase adds three of the booster, matching the shop's x3 label.
            Assert.Equal(3, GameData.GetBoosterCount(BoostType.Mouse));
            // Host.Show's summary must list MenuPlay as the only open menu, with nothing queued,
            // once the shop closes.
            Assert.Contains("menus open: MenuPlay  queued: none", Host.Show());
            Play();
            Assert.Equal(100, InitScript.Coins);
            Host.Click("Boost_Paw");
            Engine.Run(10);
            Assert.False(shop.isActiveAndEnabled);

            // Laser is unlocked but none is owned, so its button opens the shop instead of arming
            // it.
            Host.Click("Boost_Laser");
            Engine.Run(10);
            Assert.True(shop.isActiveAndEnabled);
            Assert.Equal("Laser", shop.nameText.text);
            Assert.Equal("x3", shop.countText.text);
            // Opening the shop leaves no booster armed.
            Assert.Equal(BoostType.None, LevelManager.Instance.ActivatedBoost.Type);

            Host.Click("BuyButton");
            Engine.Run(30);
            Assert.Equal(3, GameData.GetBoosterCount(BoostType.Laser));
            // The 100 coins left pay for the Laser pack exactly.
            Assert.Equal(0, InitScript.Coins);
            Assert.False(shop.isActiveAndEnabled);

            // None owned of another booster: the shop again, and now its price is more than the coins.
            Host.Click("Boost_Duster");
            Engine.Run(10);
            Assert.Equal("Duster", shop.nameText.text);
            // With 0 coins the buy adds nothing and sends the player to the coin shop.
            Host.Click("BuyButton");
            Engine.Run(30);
            Assert.Equal(0, GameData.GetBoosterCount(BoostType.Duster));
            Assert.Equal(0, InitScript.Coins);
            Assert.True(MenuManager.Instance.GetMenu<ShopMenu>().isActiveAndEnabled);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void PreLevelBoostsAreSpentOnLaunchTurningBlocksAndOneWithNoBlockIsNotSpentAgain()
        {
            // Level 5 with one each of the three pre-level boosts; Mouse is then raised to two so
            // that one is left after launch.
            OpenLevel(5, 5, BoostType.Mouse, BoostType.Dynamite, BoostType.YarnBall);
            GameData.SetBoosterCount(BoostType.Mouse, 2);
            // Boost1 is the Mouse icon, as the shop purchase in the other test shows; each click
            // must return an empty string.
            foreach (string icon in new[] { "Boost1", "Boost2", "Boost3" })
            {
                Assert.Equal("", Host.Click("MenuPlay/Image/Anchor/Boosts/" + icon));
            }
            Play();

            List<Block> blocks = LevelManager.Instance.Board.GetAllBlocks();
            // Each selected boost appears as its block: a mouse in either orientation, a dynamite,
            // and a yarn ball whose type lies in the enum range YarnBall_Yellow to
            // YarnBall_Orange.
            Assert.Contains(blocks, b => b.BlockType == BlockType.Mouse || b.BlockType == BlockType.MouseVertical);
            Assert.Contains(blocks, b => b.BlockType == BlockType.Dynamite);
            Assert.Contains(blocks, b => b.BlockType >= BlockType.YarnBall_Yellow && b.BlockType <= BlockType.YarnBall_Orange);
            // Launch spends one of each: Mouse 2 to 1, Dynamite and YarnBall 1 to 0.
            Assert.Equal(new[] { 1, 0, 0 }, new[] { BoostType.Mouse, BoostType.Dynamite, BoostType.YarnBall }.Select(GameData.GetBoosterCount));

            // A board with no normal block: the mouse is spent and queued to drop, and the next launch doesn't spend it again.
            Host.Run("click MenuPause.OnPause");
            Host.Run("click MenuPause.ReturnToMap");
            Engine.RunSeconds(4);
            // Index 3 is level 4, reopened after returning to the map.
            Host.Run("click LevelsMap.ScrollOrJumpToLevel 3 true");
            Engine.Run(60);
            Host.Click("MenuPlay/Image/Anchor/Boosts/Boost1");
            // Every cell of the loaded level data becomes a dynamite before Play, so the mouse has
            // no normal block to turn.
            foreach (LevelSquare square in LevelManager.Instance.CurrentLevel.GridData)
            {
                square.BlockType = BlockType.Dynamite;
            }
            Play();
            // The selected mouse is spent anyway, 1 to 0.
            Assert.Equal(0, GameData.GetBoosterCount(BoostType.Mouse));
            Host.Run("click MenuPause.OnPause");
            Host.Run("click MenuPause.ReturnToMap");
            Engine.RunSeconds(4);
            // One mouse given back without being selected; the next launch must leave it at 1.
            GameData.SetBoosterCount(BoostType.Mouse, 1);
            Host.Run("click LevelsMap.ScrollOrJumpToLevel 3 true");
            Engine.Run(60);
            Play();
            Assert.Equal(1, GameData.GetBoosterCount(BoostType.Mouse));
            Assert.Empty(Debug.Errors);
        }
    }
}
