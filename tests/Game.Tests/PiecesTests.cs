/*
 * Drives real levels through the game host to check how each kind of special piece reacts to taps,
 * matches and power-ups. Open starts the host, marks the level before as won and enters the level
 * through the map's private selection handler. Piece, Beside and Away then pick blocks from the
 * live Board, and TapAndCount or ColourMatch compare goal counters with the pieces that left.
 * Several tests call Open more than once, so each level begins from a fresh Host.Start on the same
 * profile. Dispose fails the test if anything reached Debug.Errors during it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameHost;
using OBTETEC;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Each family of piece in a level that holds it, played through LevelManager's turn: a tap, the handlers' final
    // actions, the board and the goal counters. Levels 901 and 902 are small boards kept for these tests.
    public class PiecesTests : GameTestBase
    {
        static Board Board { get { return LevelManager.Instance.Board; } }

        public override void Dispose()
        {
            // The errors are copied before base.Dispose resets the engine and asserted only
            // afterwards, so the temp profile is deleted even when this check fails.
            List<string> errors = Debug.Errors.ToList();
            base.Dispose();
            Assert.Empty(errors);
        }

        /// <summary>
        /// Distinct makes a block that GetAllBlocks lists more than once count once in every tally
        /// these tests take.
        /// </summary>
        static List<Block> Blocks { get { return Board.GetAllBlocks().Distinct().ToList(); } }

        // A profile that has won the level before picks this one on the map and plays it.
        static void Open(int level)
        {
            Host.Start();
            // One star on the previous level is what lets the map accept this one.
            GameData.SetStars(level - 1, 1);
            // The handler is private and static, so it is reached by reflection with the level,
            // Normal mode and a null third argument.
            typeof(LevelsMap).GetMethod("OnLevelSelected", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { level, LevelManager.Mode.Normal, null });
            Engine.Run(30);
            // Play on the level's start menu begins the level; the six seconds let it reach
            // Playing, which is checked before any tap.
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);
            Assert.Equal(GameState.Playing, GameLoop.State);
        }

        static void Tap(Block b)
        {
            // Host.Tap takes the column then the row, the same order as Board.Grid's indices in
            // the combo test.
            Host.Tap(b.Space.Column, b.Space.Row);
            // Four seconds lets the whole turn settle before the caller reads the board or the
            // goals.
            Engine.RunSeconds(4);
        }

        static int Moves { get { return LevelManager.Instance.RemainingMoves; } }

        static int Goal(string name)
        {
            // The indexer throws if the level has no goal of that name, so a wrong name fails
            // loudly rather than reading zero.
            return LevelManager.GoalManager.GetGoalsCounts()[name];
        }

        static T Piece<T>(Func<T, bool> match = null) where T : Block
        {
            // First throws when nothing matches, so a level without the wanted piece fails here; a
            // null match takes the first block of the type.
            return Blocks.OfType<T>().First(b => match == null || match(b));
        }

        static bool InMatch(Block b)
        {
            // Two touching normal blocks of one type that can both be matched by colour already
            // count as a match here.
            return b is NormalBlock && b.CanBeMatchedWithSameColor()
                && b.Space.GetNeighboors().Any(n => n.Content != null && n.Content.BlockType == b.BlockType && n.Content.CanBeMatchedWithSameColor());
        }

        // A block beside the piece in a match: of the piece's colour (if it has one), or of another when sameColour is false.
        static Block Beside(Block piece, bool sameColour = true)
        {
            // For a coloured piece this gives the normal block of its colour; for a piece with no
            // colour the colour test below is skipped and any matched neighbour will do.
            BlockType colour = Block.ConvertToNormalBlockWithSameColor(piece.BlockType);
            // FindSpace can return several spaces for a piece that fills more than one cell, so
            // the neighbours of each are searched; the result is null when none qualifies.
            return Board.FindSpace(s => s.Content == piece).SelectMany(s => s.GetNeighboors()).Select(s => s.Content)
                .FirstOrDefault(b => b != piece && InMatch(b) && (!NormalBlock.IsNormalBlock(colour) || (b.BlockType == colour) == sameColour));
        }

        // The goal falls by the number of such pieces that left the board.
        static void TapAndCount(Block tap, string goal, Func<Block, bool> piece)
        {
            // Example: a goal of 10 with 3 such pieces, of which 1 remains after the tap, gives
            // gone 2 and an expected goal of 8.
            int start = Goal(goal), before = Blocks.Count(piece);
            Tap(tap);
            int gone = before - Blocks.Count(piece);
            Assert.True(gone > 0, goal);
            Assert.Equal(start - gone, Goal(goal));
        }

        // A match of the piece's colour beside it lowers its colour goal.
        static void ColourMatch(Block piece)
        {
            string goal = piece.AsSecondaryGoal().ToString();
            // Only pieces whose secondary goal names the same colour goal are counted, so pieces
            // of the family in other colours do not move the tally.
            TapAndCount(Beside(piece), goal, b => b.AsSecondaryGoal().ToString() == goal);
        }

        static void Cleared(List<Block> hit)
        {
            // A held reference that compares equal to null is how these tests see a block that
            // left the board.
            Assert.All(hit, b => Assert.True(b == null));
        }

        // A block in a match whose group touches no such piece.
        static Block Away(Func<Block, bool> piece)
        {
            return Blocks.First(b =>
            {
                var group = new List<BlockSpace>();
                // group gathers the spaces of b's same-type, matchable region, so the whole
                // region, not just b, is checked for a neighbouring piece.
                b.Space.FindInNeighboors(ref group, s => s.Content != null && s.Content.BlockType == b.BlockType && s.Content.CanBeMatchedWithSameColor());
                return InMatch(b) && !group.SelectMany(s => s.GetNeighboors()).Any(n => n.Content != null && piece(n.Content));
            });
        }

        [Fact]
        public void BubblesCagesAndPumpkinsComeOffAndCountForTheirGoals()
        {
            Open(4);
            Block bubbled = Blocks.First(b => b.Space.HasBubble() && InMatch(b));
            // Bubbles are counted on spaces, since HasBubble is asked of a space rather than of a
            // block.
            int bubbles = Board.FindSpace(s => s.HasBubble()).Count, goal = Goal("Bubble");
            Tap(bubbled);
            int popped = bubbles - Board.FindSpace(s => s.HasBubble()).Count;
            Assert.True(popped > 0 && bubbled == null);
            Assert.Equal(goal - popped, Goal("Bubble"));

            Open(6);
            Block caged = Blocks.First(b => b.IsCaged() && Beside(b) != null);
            TapAndCount(Beside(caged), "Cage", b => b.IsCaged());
            // The caged block itself stays on the board with no effect left; only the cage counts
            // for the goal.
            Assert.True(caged != null && caged.Effect == BlockEffect.None);

            Open(42);
            // Beside with false picks a block of another colour, so the pumpkin must react to any
            // match beside it.
            Block pumpkin = Blocks.First(b => b.Effect == BlockEffect.Pumpkin && Beside(b, false) != null);
            TapAndCount(Beside(pumpkin, false), "Pumpkin", b => b.Effect == BlockEffect.Pumpkin);
            Assert.True(pumpkin != null && !pumpkin.IsPumpkined());
        }

        [Fact]
        public void CatnipAndStarBlocksLeaveOnAnyMatchBesideThemAndColourCatnipOnAMatchOfItsColour()
        {
            Open(26);
            Catnip plain = Piece<Catnip>(b => !(b is ColorCatnip));
            // Tapping the catnip itself must not spend a move.
            int moves = Moves;
            Tap(plain);
            Assert.Equal(moves, Moves);
            TapAndCount(Beside(plain), "Catnip", b => b is Catnip);
            Assert.True(plain == null);

            ColorCatnip coloured = Piece<ColorCatnip>(b => Beside(b) != null);
            ColourMatch(coloured);
            Assert.True(coloured == null);

            Open(21);
            TapAndCount(Beside(Piece<StarBlock>(b => Beside(b) != null)), "StarBlock", b => b is StarBlock);
        }

        [Fact]
        public void ColourSlotMachinesSpinAndStayOnAMatchOfTheirColour()
        {
            Open(38);
            ColorSlotMachine slot = Piece<ColorSlotMachine>(b => Beside(b) != null);
            string goal = slot.AsSecondaryGoal().ToString();
            int spins = Goal(goal), all = Goal("ColorSlotMachine");
            Tap(Beside(slot));
            // The slot machine stays after the spin while both its colour goal and the overall
            // slot goal fall by one, and the objective text that Host.Show prints must agree.
            Assert.True(slot != null);
            Assert.Equal(spins - 1, Goal(goal));
            Assert.Equal(all - 1, Goal("ColorSlotMachine"));
            Assert.Contains("m_FrameObjectives/" + goal + "/m_Count: " + (spins - 1), Host.Show());
            Assert.Contains("m_FrameObjectives/ColorSlotMachine/m_Count: " + (all - 1), Host.Show());
        }

        [Fact]
        public void ColourBowlsCannistersAndBalloonsAnswerAMatchOfTheirColour()
        {
            Open(27);
            ColourMatch(Piece<ColorBowl>(b => b.PieceCount == 1 && Beside(b) != null));
            Open(29);
            ColourMatch(Piece<ColorCannister>(b => b.PieceCount == 1 && Beside(b) != null));
            ColorCannister can = Piece<ColorCannister>(b => b.PieceCount == 2 && Beside(b) != null);
            string goal = can.AsSecondaryGoal().ToString();
            Func<Block, bool> same = b => b.AsSecondaryGoal().ToString() == goal;
            // rest is the part of the goal not held by pieces still on the board; keeping it equal
            // means the goal moved only with pieces that left, while the two-piece cannister drops
            // to one piece and stays.
            int rest = Goal(goal) - Blocks.Count(same);
            Tap(Beside(can));
            Assert.True(can != null && can.PieceCount == 1 && Goal(goal) - Blocks.Count(same) == rest);
            // That match left a dynamite beside it: its blast is the second hit.
            TapAndCount(Piece<Block>(b => b.BlockType == BlockType.Dynamite), goal, same);
            Assert.True(can == null);
            Open(33);
            ColorAirBalloon balloon = Piece<ColorAirBalloon>(b => Beside(b) != null);
            int row = balloon.Space.Row;
            Tap(Beside(balloon));
            // The balloon's row index falls by one after a match beside it.
            Assert.Equal(row - 1, balloon.Space.Row);
        }

        [Fact]
        public void BowlsAndCardDecksLoseALayerPerHitAndLeaveWithTheLast()
        {
            Open(9);
            Bowl bowl = Piece<Bowl>(b => b.PieceCount == 2 && Beside(b) != null);
            int goal = Goal("Bowl");
            Tap(Beside(bowl));
            // A two-layer bowl loses one layer and stays, so its goal does not move yet.
            Assert.True(bowl != null && bowl.PieceCount == 1);
            Assert.Equal(goal, Goal("Bowl"));
            bowl = Piece<Bowl>(b => b.PieceCount == 1 && Beside(b) != null);
            TapAndCount(Beside(bowl), "Bowl", b => b is Bowl);
            Assert.True(bowl == null);

            // Power-ups of one pass that all hit a bowl hand it on twice in one list: each hit takes a layer.
            bowl = Piece<Bowl>(b => b.PieceCount == 2);
            goal = Goal("Bowl");
            bool ended = false;
            System.Collections.IEnumerator Pass()
            {
                yield return LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.PowerUp, new List<Block> { bowl, bowl }));
                // ended is set only after the trigger's yield completes, so the assert shows the
                // pass ran to its end within four seconds with no logged errors.
                ended = true;
            }
            LevelManager.Instance.StartCoroutine(Pass());
            Engine.RunSeconds(4);
            Assert.True(ended && bowl == null && Debug.Errors.Count == 0);
            Assert.Equal(goal - 1, Goal("Bowl"));

            Open(54);
            CardDeck deck = Piece<CardDeck>(b => Beside(b) != null);
            goal = Goal("CardDeck");
            Tap(Beside(deck));
            // The hit takes cards but leaves the deck on the board, so its goal stays as it was.
            Assert.InRange(deck.CardCount, 1, 9);
            Assert.Equal(goal, Goal("CardDeck"));
        }

        [Fact]
        public void MouseVerticalMouseDynamiteAndYarnBallClearTheirRowColumnSquareAndColour()
        {
            Open(13);
            Block mouse = Piece<Mouse>(b => b.BlockType == BlockType.Mouse);
            // The row's blocks are captured before the tap, since the assert needs the very
            // references the mouse should remove.
            List<Block> row = Board.GetRow(mouse.Space.Row).ToBlocks();
            Tap(mouse);
            Cleared(row);

            Block vertical = Piece<Mouse>(b => b.BlockType == BlockType.MouseVertical);
            List<Block> column = Board.GetColumn(vertical.Space.Column).ToBlocks();
            Tap(vertical);
            Cleared(column);

            Block dynamite = Piece<Dynamite>();
            // The square is captured before the blast, and the Tin goal must fall by the tins the
            // blast takes.
            List<Block> square = Board.GetArea(dynamite.Space.Column, dynamite.Space.Row, 1).ToBlocks();
            TapAndCount(dynamite, "Tin", b => b is Tin);
            Cleared(square);
            // A second shake that starts during the first leaves the camera where it rested.
            Vector3 rest = Camera.main.transform.position;
            MonoBehaviourSingleton<FXDatabase>.Instance.CamShake();
            Engine.RunSeconds(0.1f);
            MonoBehaviourSingleton<FXDatabase>.Instance.CamShake();
            Engine.RunSeconds(1);
            Assert.Equal(rest, Camera.main.transform.position);

            Open(10);
            Block yarn = Piece<YarnBall>(b => b.BlockType == BlockType.YarnBall_Orange);
            // The yarn ball's offset from YarnBall_Yellow is cast straight to a CollectGoal, so
            // this relies on both enums listing the colours in the same order.
            CollectGoal colour = (CollectGoal)(yarn.BlockType - BlockType.YarnBall_Yellow);
            List<Block> same = Blocks.Where(b => b.AsGoal() == colour).ToList();
            Block kept = Blocks.First(b => b is NormalBlock && b.AsGoal() != colour);
            int goal = Goal(colour.ToString());
            Tap(yarn);
            Cleared(same);
            Assert.True(kept != null);
            // The colour goal falls by one for each block of that colour removed.
            Assert.Equal(goal - same.Count, Goal(colour.ToString()));
        }

        [Fact]
        public void PowerUpCombosAndANineMatchOnTheComboBoard()
        {
            Open(902);
            Tap(Board.Grid[2, 0].Content);
            // The tap on this cell must leave exactly one purple yarn ball on the board.
            Assert.Single(Blocks, b => b.BlockType == BlockType.YarnBall_Purple);

            // Each call's area and kept block are evaluated as arguments before Combo taps, so
            // they describe the board just before that power-up goes off.
            Combo(0, 0, Board.GetCrossArea(0, 0, 0), Board.Grid[8, 8].Content);
            Combo(8, 4, Board.GetCrossArea(8, 4, 1), Board.Grid[0, 8].Content);
            Combo(2, 8, Board.GetArea(2, 8, 3), Board.Grid[8, 8].Content);
            Combo(6, 8, Board.AllSpaces, null);
        }

        // Taps the power-up at (column, row) beside its partner: every block of the area leaves, the kept one stays.
        static void Combo(int column, int row, List<BlockSpace> area, Block kept)
        {
            List<Block> hit = area.ToBlocks();
            Tap(Board.Grid[column, row].Content);
            Cleared(hit);
            // is null tests the reference itself, so a null kept passes at once, while a real
            // block must still compare as present after the tap.
            Assert.True(kept is null || kept != null);
        }

        [Fact]
        public void TikkiMasksIgnoreAMatchBesideThemAndLeaveToAPowerUp()
        {
            Open(23);
            TikkiMask mask = Piece<TikkiMask>(b => Beside(b) != null);
            int goal = Goal("TikkiMask");
            Tap(Beside(mask));
            // A match beside the mask leaves both it and its goal as they were; only the
            // dynamite's blast counts.
            Assert.True(mask != null);
            Assert.Equal(goal, Goal("TikkiMask"));
            TapAndCount(Piece<Dynamite>(), "TikkiMask", b => b is TikkiMask);
        }

        [Fact]
        public void IceSpreadsOnATurnWhereNoneBrokeAndLuggageScattersCatnip()
        {
            Open(8);
            int ice = Blocks.Count(b => b is IceBlock), goal = Goal("Ice");
            // A turn whose match touches no ice makes the ice spread: one more ice block on the
            // board and one more in the goal.
            Tap(Away(b => b is IceBlock));
            Assert.Equal(ice + 1, Blocks.Count(b => b is IceBlock));
            Assert.Equal(goal + 1, Goal("Ice"));
            TapAndCount(Beside(Piece<IceBlock>(b => Beside(b) != null)), "Ice", b => b is IceBlock);

            Open(17);
            int catnip = Blocks.Count(b => b is Catnip);
            TapAndCount(Beside(Piece<LuggageBlock>(b => Beside(b) != null)), "Luggage", b => b is LuggageBlock);
            // The luggage that leaves puts exactly three more catnip on the board.
            Assert.Equal(catnip + 3, Blocks.Count(b => b is Catnip));
        }

        [Fact]
        public void CartsPushIntoTheCellAheadAndBalloonsRiseUntilTheyLeaveAtTheEdge()
        {
            Open(58);
            CartBlock cart = Piece<CartBlock>(b => !b.GoRight);
            Block ahead = cart.FrontSpace().Content;
            Tap(Beside(cart));
            Assert.True(ahead == null);
            // The cart not facing right ends in column 0, and the block that was ahead of it is
            // gone.
            Assert.Equal(0, cart.Space.Column);
            TapAndCount(Beside(cart), "Cart", b => b is CartBlock);

            AirBalloon balloon = Piece<AirBalloon>();
            // Each match beside the balloon must lift it exactly one row, checked on every pass,
            // until it leaves and compares equal to null.
            for (int row = balloon.Space.Row; balloon != null; row--)
            {
                Assert.Equal(row, balloon.Space.Row);
                Tap(Beside(balloon));
            }
            Assert.Equal(0, Goal("AirBalloon"));
        }

        [Fact]
        public void AToyLeavesOnTheBottomRowForItsGoalAndAnAlarmCountsDownOnEachTapToEndTheGameAtZero()
        {
            Open(901);
            Block toy = Piece<ToyBlock>();
            Alarm alarm = Piece<Alarm>();
            // This one tap must take the toy off the board, finish its goal and bring the alarm's
            // count to one.
            Tap(Board.Grid[1, 2].Content);
            Assert.True(toy == null);
            Assert.Equal(0, Goal("Toy1"));
            Assert.Equal(1, alarm.MoveCountToExplode);
            // A match of a colour other than the alarm's still counts as a turn, so the alarm
            // reaches zero, leaves and ends the game.
            Tap(Blocks.First(b => InMatch(b) && b.AsGoal() != alarm.AsGoal()));
            Assert.True(alarm == null);
            Assert.Equal(GameState.GameOver, GameLoop.State);
        }

        [Fact]
        public void AirplanesHoverOnTheFirstHitJumpOntoABlockAndLeaveOnTheNext()
        {
            Open(35);
            AirPlane plane = Piece<AirPlane>(b => Beside(b) != null);
            BlockSpace from = plane.Space;
            // Host.Tap without Tap's four-second wait lets the test see the plane mid-flight: off
            // its old cell and not yet activated.
            Host.Tap(Beside(plane).Space.Column, Beside(plane).Space.Row);
            Assert.True(from.Content != plane && !plane.Activated);
            Engine.RunSeconds(4);
            Assert.True(plane.Activated && plane.Space != from && plane.Space.Content == plane);
            // Up to ten matches away from the plane are played until a block it can match with
            // lies beside it.
            for (int i = 0; Beside(plane) == null; i++)
            {
                Assert.True(i < 10);
                Tap(Away(b => b == plane));
            }
            ColourMatch(plane);
        }

        [Fact]
        public void StonesTakeTheNextColourOnTheBoardAfterEachTapAndLeaveOnAMatchOfTheirs()
        {
            Open(15);
            List<StoneBlock> stones = Blocks.OfType<StoneBlock>().ToList();
            List<BlockType> before = stones.Select(b => b.BlockType).ToList();
            Tap(Away(b => b is StoneBlock));
            // Each stone moves on by one of four stone colours counted from Stone_Yellow,
            // wrapping: an offset of 3 becomes (3 + 1) % 4 = 0, Stone_Yellow again.
            Assert.Equal(before.Select(t => BlockType.Stone_Yellow + (t - BlockType.Stone_Yellow + 1) % 4), stones.Select(b => b.BlockType));
            StoneBlock stone = stones.First(b => Beside(b) != null);
            Tap(Beside(stone));
            Assert.True(stone == null);
        }

        [Fact]
        public void SurpriseGiftsOpenOnAMatchOfTheirColourAndTurnABlockIntoABonusPiece()
        {
            Open(39);
            string[] bonus = { "Mouse", "MouseVertical", "Dynamite", "Catnip", "Tin", "Cannister", "Alarm", "Stone", "YarnBall" };
            for (int i = 0; i < 2; i++)
            {
                SurpriseGift gift = Piece<SurpriseGift>(b => Beside(b) != null);
                string goal = gift.AsSecondaryGoal().ToString();
                // Every non-plain block before the tap is kept, so the single new one after it is
                // the bonus piece the gift made.
                List<Block> pieces = Blocks.Where(b => b.GetType() != typeof(NormalBlock)).ToList();
                Tap(Beside(gift));
                Assert.True(gift == null);
                Assert.Equal(0, Goal(goal));
                Block added = Blocks.Single(b => b.GetType() != typeof(NormalBlock) && !pieces.Contains(b));
                Assert.Contains(added.BlockType.ToString().Split('_')[0], bonus);
                // After the gift opens, no cell of the board may be left empty.
                Assert.All(Board.AllSpaces, s => Assert.True(s.Content != null));
            }
        }

        [Fact]
        public void TapsThatCannotPlaySpendNoMoveAndAMatchOfAnotherColourLeavesACage()
        {
            Open(6);
            int moves = Moves, cages = Goal("Cage");
            Block lone = Blocks.First(b => b is NormalBlock && !b.IsCaged() && !InMatch(b));
            Block caged = Blocks.First(b => b.IsCaged() && Beside(b, false) != null);
            // A block with no match and a caged block are both taps that cannot play, so neither
            // leaves nor spends a move.
            Tap(lone);
            Tap(caged);
            Assert.True(lone != null && caged != null && caged.IsCaged());
            Assert.Equal(moves, Moves);
            // A match of another colour beside the cage spends one move but leaves the cage and
            // its goal unchanged.
            Tap(Beside(caged, false));
            Assert.True(caged.IsCaged());
            Assert.Equal(cages, Goal("Cage"));
            Assert.Equal(moves - 1, Moves);
        }
    }
}
