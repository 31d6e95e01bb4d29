/*
 * Plays level 1 through the game host and checks the rules a player sees: goals, moves, score,
 * stars, the fail flow with paid extra moves, lone taps, power-ups from big groups, and the
 * reshuffle of a board with no move. OpenLevel1 clicks the level's paw on the map, and PlayLevel1
 * starts the level and waits through the loading screen. Tap taps a cell then runs two seconds, so
 * pops and refills settle before the next check. Paint changes pieces in place to build the boards
 * the later checks need.
 */
using System.Collections.Generic;
using System.Linq;
using GameHost;
using OBTETEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Level 1 played from the map as a player would: taps on the board, the menus' buttons, the back key.
    public class PlayLevelTests : GameTestBase
    {
        /// <summary>
        /// The four plain colours allowed on level 1's board, also used to paint a board with no
        /// move.
        /// </summary>
        static readonly BlockType[] s_Colors = { BlockType.Yellow, BlockType.Red, BlockType.Blue, BlockType.Green };

        static LevelManager Level => LevelManager.Instance;

        // From the start: level 1's paw on the map opens MenuPlay.
        static MenuPlay OpenLevel1()
        {
            Host.Start();
            // Clicks the paw of map level 1 through the event system; the click must be handled.
            Assert.True(ExecuteEvents.Click(Object.FindObjectsOfType<MapLevel>().First(l => l.Number == 1).GetPaw().gameObject));
            Engine.Run(60);
            Assert.True(Menus.IsOpen<MenuPlay>());
            return Menus.GetMenu<MenuPlay>();
        }

        // MenuPlay's Play, the loading screen and the board's slide-in.
        static void PlayLevel1(bool open = true)
        {
            if (open)
            {
                OpenLevel1();
            }
            Host.Run("click MenuPlay.Play");
            Engine.Run(10);
            // The fake loading screen is open ten frames after Play.
            Assert.True(Menus.IsOpen<FakeLoadingScreenManager>());
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        static List<List<BlockSpace>> Groups()
        {
            return ComboManager.GetColorMatches();
        }

        static void Tap(BlockSpace space)
        {
            Host.Tap(space.Column, space.Row);
            Engine.RunSeconds(2f);
        }

        static int RedLeft()
        {
            // Level 1 has a single goal, so Single gives the reds left and throws otherwise.
            return LevelManager.GoalManager.GetGoalsCounts().Values.Single();
        }

        // Lays another piece on a cell, as the game's own transforms do.
        static void Paint(int column, int row, BlockType type)
        {
            Level.Board.GetSpace(column, row, out BlockSpace space);
            Object.Destroy(space.TransformInto(type).gameObject);
        }

        [Fact]
        public void ALevelWonByTapsSavesStarsAndScoreUnlocksTheNextLevelAndKeepsALife()
        {
            MenuPlay play = OpenLevel1();
            Assert.Equal("Level 1", play.LevelText.text);
            // Ten reds to collect, and no star yet.
            Assert.Equal("10", play.ObjectivesPanelOptional.transform.Find("Red").GetComponentInChildren<Text>().text);
            Assert.All(play.Stars, s => Assert.False(s.gameObject.activeSelf));
            // Three pre-level boost icons on MenuPlay.
            Assert.Equal(3, play.GetComponentsInChildren<BoostIcon>().Length);

            PlayLevel1(false);
            // Play spends one of the five lives.
            Assert.Equal(4, InitScript.Lifes);
            Assert.True(Level.gameField.localPosition.x < 0f);
            Text redCounter = Level.FrameObjectives.transform.Find("Red").GetComponentInChildren<Text>();
            Image bar = Level.progressBar.GetComponent<Image>();
            while (GameLoop.State == GameState.Playing)
            {
                // Prefers the group with the most reds, size breaking ties: each red weighs 100,
                // so 3 reds in a group of 3 (303) beat 2 reds in a group of 8 (208).
                List<BlockSpace> group = Groups().OrderByDescending(g => g.Count(s => s.Content.BlockType == BlockType.Red) * 100 + g.Count).First();
                int red = group.Count(s => s.Content.BlockType == BlockType.Red), moves = Level.RemainingMoves, score = LevelManager.Score, left = RedLeft();
                Tap(group[0]);
                // The goal falls by the reds popped, floored at 0: 2 left and 3 popped give 0.
                Assert.Equal(System.Math.Max(0, left - red), RedLeft());
                // At least 10 points per popped block.
                Assert.True(LevelManager.Score >= score + 10 * group.Count);
                // Checked only while still Playing, since the winning tap moves to the end
                // sequence.
                if (GameLoop.State == GameState.Playing)
                {
                    Assert.Equal(moves - 1, Level.RemainingMoves);
                    Assert.Equal(RedLeft().ToString(), redCounter.text);
                    // The bar is score / Star3 / 1.1, so a full bar needs 110% of Star3; Star3
                    // 1000 and score 550 give 0.5.
                    Assert.Equal(LevelManager.Score / (float)Level.Star3 / 1.1f, bar.fillAmount, 3);
                }
            }
            // After the win only power-ups and the four colours remain.
            Assert.All(Level.Board.GetAllBlocks(), b => Assert.True(b.IsPowerUp() || s_Colors.Contains(b.BlockType)));
            int movesLeft = Level.RemainingMoves, scoreAtGoal = LevelManager.Score;
            Assert.True(movesLeft > 0);
            // The end sequence spends the leftover moves, each worth at least 60 points, so 5
            // moves add at least 300.
            Engine.RunSeconds(14);

            MenuComplete complete = Menus.GetMenu<MenuComplete>();
            Assert.True(Menus.IsOpen<MenuComplete>());
            Assert.Equal(0, Level.RemainingMoves);
            Assert.True(LevelManager.Score >= scoreAtGoal + 60 * movesLeft);
            Assert.Equal(Level.ScoreManager.StarCount, GameData.GetStars(1));
            Assert.Equal(GameData.GetStars(1), complete.Stars.Count(s => s.gameObject.activeSelf));
            Assert.Equal(LevelManager.Score, GameData.GetScore(1));
            Assert.False(LevelsMap.IsLevelLocked(2));
            // The life spent on Play comes back with the win, 4 to 5.
            Assert.Equal(5, InitScript.Lifes);

            Host.Run("click MenuComplete.GoToNextLevel");
            Engine.RunSeconds(8);
            Assert.Equal(GameState.Map, GameLoop.State);
            // The cat moves to index 1, shown beside level 2.
            Assert.Equal(1, LevelsMap.Instance.CharacterLevelIndex);
            Assert.Contains("1(open," + GameData.GetStars(1) + "*) 2(open)<cat", Host.Show());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ALevelLostOffersMovesForCoinsThenFailsAndCostsALife()
        {
            PlayLevel1();
            Text price = Menus.GetMenu<PreFailed>().transform.Find("m_BuyPrice").GetComponent<Text>();
            // One move left, and a non-red group leaves the goal unmet, so this tap runs out of
            // moves.
            Level.RemainingMoves = 1;
            Tap(Groups().First(g => g[0].Content.BlockType != BlockType.Red)[0]);
            Assert.Equal(GameState.PreFailed, GameLoop.State);
            Assert.True(Menus.IsOpen<PreFailed>());
            Assert.Equal("25", price.text);

            Host.Run("click PreFailed.BuyExtraMoves");
            Engine.RunSeconds(2);
            Assert.Equal(GameState.Playing, GameLoop.State);
            // 100 - 25 = 75 coins, and the purchase sets the moves to 5.
            Assert.Equal(75, InitScript.Coins);
            Assert.Equal(5, Level.RemainingMoves);

            Level.RemainingMoves = 1;
            Tap(Groups().First(g => g[0].Content.BlockType != BlockType.Red)[0]);
            Assert.True(Menus.IsOpen<PreFailed>());
            // The second offer costs 100, more than the 75 held, so the coin shop opens and
            // nothing changes.
            Assert.Equal("100", price.text);
            Host.Run("click PreFailed.BuyExtraMoves");
            Engine.RunSeconds(2);
            Assert.Equal(75, InitScript.Coins);
            Assert.Equal(0, Level.RemainingMoves);
            Assert.True(Menus.IsOpen<ShopMenu>());
            Host.Run("click ShopMenu.OnCloseButtonOrOverlayClicked");
            Engine.RunSeconds(2);
            Host.Run("click PreFailed.GiveUp");
            Engine.RunSeconds(2);
            Assert.Equal(GameState.GameOver, GameLoop.State);
            Assert.True(Menus.IsOpen<MenuFailed>());
            // Failing keeps the life spent on Play, 5 to 4, with no star and level 2 still locked.
            Assert.Equal(4, InitScript.Lifes);
            Assert.True(GameData.GetStars(1) <= 0);
            Assert.True(LevelsMap.IsLevelLocked(2));

            Host.Run("click MenuFailed.RetryLevel");
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<MenuPlay>());
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
            // Retry spends another life, 3 left, and the moves reset to 25.
            Assert.Equal(3, InitScript.Lifes);
            Assert.Equal(25, Level.RemainingMoves);

            // Escape during play opens pause; Resume closes every menu.
            Input.SetKeyDown(KeyCode.Escape);
            Engine.RunSeconds(2);
            Assert.True(Menus.IsOpen<MenuPause>());
            Host.Run("click MenuPause.ResumeGame");
            Engine.RunSeconds(2);
            Assert.False(Menus.IsMenuOpen());
            Assert.Equal(GameState.Playing, GameLoop.State);
            Input.SetKeyDown(KeyCode.Escape);
            Engine.RunSeconds(2);
            Host.Run("click MenuPause.ReturnToMap");
            Engine.RunSeconds(4);
            Assert.Equal(GameState.Map, GameLoop.State);
            // Leaving mid-level keeps the life spent, still 3.
            Assert.Equal(3, InitScript.Lifes);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheHudsPauseButtonOpensThePauseMenu()
        {
            PlayLevel1();
            Assert.Equal("", Host.Click("PauseButton"));
            Engine.Run(30);
            Assert.True(Menus.IsOpen<MenuPause>());
        }

        [Fact]
        public void ALoneBlocksTapPopsNothingAndCostsNoMove()
        {
            PlayLevel1();
            List<List<BlockSpace>> groups = Groups();
            // The first occupied cell that belongs to no colour group.
            BlockSpace lone = Level.Board.AllSpaces.First(s => s.Content != null && !groups.Any(g => g.Contains(s)));
            Block block = lone.Content;

            Tap(lone);

            Assert.Same(block, lone.Content);
            // 25 is level 1's full move count.
            Assert.Equal(25, Level.RemainingMoves);
            Assert.Equal(0, LevelManager.Score);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        [Fact]
        public void AGroupOfFiveOrMoreMakesItsPowerUpAndFiringItClearsItsLineOrArea()
        {
            PlayLevel1();
            // Five purples in the top row make a mouse (its row or column); seven in the third row a dynamite (its 3x3 area).
            foreach (var (cells, made) in new[] { (5, PowerupType.Mouse), (7, PowerupType.Dynamite) })
            {
                int row = made == PowerupType.Mouse ? 0 : 2;
                // Cells fill row by row, six wide: 5 cells take columns 0 to 4 of row 0, and 7
                // take all of row 2 plus column 0 of row 3.
                var painted = Enumerable.Range(0, cells).Select(i => (column: i % 6, row: row + i / 6)).ToList();
                painted.ForEach(c => Paint(c.column, c.row, BlockType.Purple));
                // Recomputes the potential boosters after painting, so each purple shows the
                // power-up its group will make.
                ComboManager.CheckComboBooster();
                // Column 2 lies inside both painted groups.
                Level.Board.GetSpace(2, row, out BlockSpace tapped);
                Assert.All(Level.Board.GetAllBlocks().Where(b => b.BlockType == BlockType.Purple), b => Assert.Equal(made, b.PotentialBooster));
                int moves = Level.RemainingMoves;

                Tap(tapped);

                // The group becomes exactly one power-up, no purple remains, and one move is
                // spent.
                Block powerUp = Level.Board.GetAllBlocks().Single(b => b.IsPowerUp());
                Assert.DoesNotContain(Level.Board.GetAllBlocks(), b => b.BlockType == BlockType.Purple);
                Assert.Equal(moves - 1, Level.RemainingMoves);
                BlockSpace at = powerUp.Space;
                // A horizontal mouse hits its row, a vertical one its column, and a dynamite the
                // radius-1 area around it; the expected counts are a full line of 6 or a 3x3 area
                // of 9.
                List<BlockSpace> hit = powerUp.BlockType == BlockType.Mouse ? Level.Board.GetRow(at.Row)
                    : powerUp.BlockType == BlockType.MouseVertical ? Level.Board.GetColumn(at.Column) : Level.Board.GetArea(at.Column, at.Row, 1);
                Assert.Equal(made == PowerupType.Mouse ? 6 : 9, hit.Count);
                List<Block> cleared = hit.Select(s => s.Content).ToList();

                Tap(powerUp.Space);

                // Every block hit is destroyed, each cell is refilled, and firing costs another
                // move.
                Assert.All(cleared, b => Assert.True(b == null));
                Assert.All(hit, s => Assert.NotNull(s.Content));
                Assert.Equal(moves - 2, Level.RemainingMoves);
            }
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ABoardWithNoMoveReshuffles()
        {
            PlayLevel1();
            foreach (BlockSpace s in Level.Board.AllSpaces)
            {
                // Colour index (column + 2*row) mod 4: a step right adds 1 and a step down adds 2,
                // so no two neighbours match; (0,0) is yellow, (1,0) red and (0,1) blue.
                Paint(s.Column, s.Row, s_Colors[(s.Column + 2 * s.Row) % 4]);
            }
            Assert.True(Level.NoPossibleMove());
            // The sorted colours before the reshuffle, to check that it only moves pieces.
            var colours = Level.Board.GetAllBlocks().Select(b => b.BlockType).OrderBy(t => t).ToList();

            Level.CheckPossibleMove();
            Engine.Run(5);
            // Five frames after the check the game is in RegenLevel.
            Assert.Equal(GameState.RegenLevel, GameLoop.State);
            Engine.RunSeconds(4);

            Assert.Equal(GameState.Playing, GameLoop.State);
            Assert.False(Level.NoPossibleMove());
            Assert.NotEmpty(Groups());
            Assert.Equal(colours, Level.Board.GetAllBlocks().Select(b => b.BlockType).OrderBy(t => t).ToList());
            Assert.Empty(Debug.Errors);
        }
    }
}
