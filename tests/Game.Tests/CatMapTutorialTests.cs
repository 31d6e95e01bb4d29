/*
 * Drives the game through its host as a player would, with clicks on named buttons, touches and
 * drags at screen points and time run forward, and checks six areas: the cat selector's tutorial
 * and skin choice, the map tutorial, a level tutorial's locked steps, map scrolling with chunk
 * streaming, the journey menu and a map chest. Static helpers read state back, such as the board
 * as a string, the level nearest world y = 0 and the text a component shows, so a test can compare
 * a snapshot before and after an input. Each test ends by checking that no error was logged.
 */
using System;
using System.Linq;
using GameHost;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    // The cat selector, a level's tutorial and the world map (scrolling, the journey, the chests) as a player meets them.
    public class CatMapTutorialTests : GameTestBase
    {
        static CatSelectorMenu Selector => Menus.GetMenu<CatSelectorMenu>();
        /// <summary>
        /// The preview cat nearest world x = 0, which the tests treat as the one in the middle of
        /// the selector.
        /// </summary>
        static SelectableCat Middle => Selector.m_PreviewCatWrappers.OrderBy(c => Mathf.Abs(c.transform.position.x)).First();
        /// <summary>
        /// Sums the held count of every BoostType value, so a grant of any booster kind shows up as
        /// a rise of one.
        /// </summary>
        static int Boosts => Enum.GetValues(typeof(BoostType)).Cast<BoostType>().Sum(GameData.GetBoosterCount);

        // The level's MenuPlay from the map, then Play; the charm's first-time tips closed as they come.
        static void Play(int level)
        {
            // The map's click takes a zero-based index, so Play(11) sends "10 true".
            Host.Run("click LevelsMap.ScrollOrJumpToLevel " + (level - 1) + " true");
            Until(() => Menus.IsOpen<MenuPlay>());
            Engine.RunSeconds(1);
            Host.Run("click MenuPlay.Play");
            // A tutorial popup can open at any point while the level starts, so it is closed on
            // each check until the loop sees GameState.Playing.
            Until(() =>
            {
                if (Menus.IsOpen<MenuTutorial>())
                {
                    Host.Run("click MenuTutorial/Close");
                }
                return GameLoop.State == GameState.Playing;
            });
            Engine.RunSeconds(1);
        }

        static void Win()
        {
            // The state is set directly instead of being played out, so a win needs no moves; the
            // test then waits for the complete menu and moves on to the next level.
            GameLoop.State = GameState.PreWinAnimations;
            Until(() => Menus.IsOpen<MenuComplete>());
            Engine.RunSeconds(1);
            Host.Run("click MenuComplete.GoToNextLevel");
        }

        static void TouchAt(Transform t, float seconds)
        {
            // Touches land in screen space, so the transform's world position is projected through
            // the main camera first.
            Host.Touch(Camera.main.WorldToScreenPoint(t.position));
            Engine.RunSeconds(seconds);
        }

        static string Skin(Component cat)
        {
            // Reads the first skinned mesh, inactive ones included, and returns its texture name;
            // the tests expect that name to read as the skin index, such as "0" or "-1".
            return cat.GetComponentInChildren<SkinnedMeshRenderer>(true).material.mainTexture.name;
        }

        static string Term(string term)
        {
            return I2.Loc.ScriptLocalization.Get(term);
        }

        static string Message(Component c)
        {
            // GetComponentInChildren skips inactive children by default, so a hidden message gives
            // null, as the selector's second opening expects.
            return c.GetComponentInChildren<Text>()?.text;
        }

        static string Board()
        {
            Board board = LevelManager.Instance.Board;
            // One entry per space, "." for an empty one, otherwise the block type's enum name; the
            // tests only compare two snapshots for equality to show that a tap changed nothing.
            return string.Concat(board.AllSpaces.Select(s => s.Content == null ? "." : s.Content.BlockType.ToString()));
        }

        static int Centre()
        {
            // The number of the loaded map level whose world y is nearest 0, used as the level the
            // map is centred on.
            return UnityEngine.Object.FindObjectsOfType<MapLevel>().OrderBy(l => Mathf.Abs(l.transform.position.y)).First().Number;
        }

        [Fact]
        public void ASkinTappedInTheSelectorIsSavedAndWornByTheMapAndLevelCats()
        {
            StartPast(11);
            CatSelectorTuto tuto = UnityEngine.Object.FindObjectOfType<CatSelectorTuto>();
            Host.Run("click CatSelectorButton/Button");
            Engine.RunSeconds(3);
            // Past level 5 the first opening runs the tutorial: the default cat (-1) is the selected one, the first world's in the middle.
            Assert.Equal(Term("CatSelector0"), Message(tuto));
            // -1 is the default cat's index; the first world's cat (skin 0) starts in the middle.
            Assert.Equal(-1, Selector.m_SelectedCatIndex);
            Assert.Equal(0, Middle.SkinIndex);

            // A tap on the middle cat selects it: the saved skin, the selector's index and both
            // the map cat and the booster cat switch to "0".
            TouchAt(Middle.transform, 4);
            Assert.Equal(0, GameData.GetSkin());
            Assert.Equal(0, Selector.m_SelectedCatIndex);
            Assert.Equal("0", Skin(UnityEngine.Object.FindObjectOfType<CatOnTheMap>()));
            Assert.Equal("0", Skin(UnityEngine.Object.FindObjectOfType<CatBoosterAnimator>()));
            // Then it points at the nearest other cat: a press held there a second, then stroked, fills its petting gauge.
            Assert.Equal(Term("CatSelector2"), Message(tuto));
            SelectableCat other = Selector.GetUnselectedCat();
            Vector3 at = Camera.main.WorldToScreenPoint(other.transform.position);
            Host.Drag(at, at + new Vector3(1000, 1000), 150, 70);
            // A gauge of 1 or more counts as filled; petting is checked separately from selecting,
            // which is why the saved skin stays 0 afterwards.
            Assert.True(other.m_PettingGauge >= 1f);
            Engine.RunSeconds(1);
            Assert.Equal(0, GameData.GetSkin());
            // Its last step: a tap on the close button ends it and closes the selector.
            Assert.Equal(Term("CatSelector4"), Message(tuto));
            TouchAt(Selector.transform.Find("Close"), 2);
            Assert.False(Menus.IsOpen<CatSelectorMenu>());
            Assert.True(GameData.HasDoneCatSelectorTutorial());

            // Opened again, without the tutorial: a drag to the right scrolls one skin back and snaps; a tap selects it; a locked one is refused.
            Host.Run("click CatSelectorButton/Button");
            Engine.RunSeconds(3);
            Assert.Null(Message(tuto));
            // From x 300 to 800 on the same row, the drag moves the preview one skin back, to -1.
            Host.Run("drag 300 960 800 960");
            Engine.RunSeconds(1);
            Assert.Equal(-1, Middle.SkinIndex);
            // Snapping puts the container on a multiple of 0.5 in x, which is checked to three
            // decimals.
            Assert.Equal(0f, Selector.m_CatContainer.transform.position.x % 0.5f, 3);
            TouchAt(Middle.transform, 4);
            Assert.Equal(-1, GameData.GetSkin());
            Assert.Equal("-1", Skin(UnityEngine.Object.FindObjectOfType<CatOnTheMap>()));
            // Skin 1 is locked here, so the tap leaves the saved skin at -1.
            TouchAt(Selector.m_PreviewCatWrappers.First(c => c.SkinIndex == 1).transform, 4);
            Assert.Equal(-1, GameData.GetSkin());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheMapTutorialRunsOnTheFirstMapUntilSkippedAndNeverAgain()
        {
            // Removing the key makes the launch run the first map's tutorial again.
            PlayerPrefs.DeleteKey("WorldTut0");
            PlayerPrefs.Save();
            Host.Start();
            WorldTut tut = UnityEngine.Object.FindObjectOfType<WorldTut>();
            Assert.Equal(Term("TutPostcards0"), tut.MessageText.text);
            // While the message shows, the scene's TouchLock is held, so map input is blocked.
            Assert.True(tut.MessageBox.activeSelf && UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<TouchLock>().IsLocked);

            // Next: the right menu opens and the second message points at its journey button; Skip ends the chapter.
            Host.Run("click NextButton");
            Engine.RunSeconds(2);
            Assert.Equal(Term("TutPostcards1"), tut.MessageText.text);
            Host.Run("click SkipButton");
            Engine.RunSeconds(1);
            Assert.False(tut.MessageBox.activeSelf || tut.GetComponent<Canvas>().enabled);
            Assert.True(GameData.HasDoneWorldTut(0));

            // A reload of the scene after Skip: since HasDoneWorldTut(0) now holds, the tutorial's
            // canvas stays disabled.
            Engine.LoadScene("game");
            Engine.Run(61);
            Assert.False(UnityEngine.Object.FindObjectOfType<WorldTut>().GetComponent<Canvas>().enabled);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheLevelTutorialTakesOnlyItsStepsTapAndGrantsTheDustersItLentOnceWon()
        {
            StartPast(11);
            Play(11);
            LevelManager level = LevelManager.Instance;
            TutorialUIManager ui = MonoBehaviourSingleton<TutorialUIManager>.Instance;
            // The tutorial lends three Dusters for the level before any is used.
            Assert.Equal(3, GameData.GetBoosterCount(BoostType.Duster));
            Assert.Equal(Term("Tutorial11Step0"), Message(ui));

            // A continue step: taps on the board and on a booster are refused until Continue.
            string board = Board();
            // Tap takes a column and a row, the same order as the Column and Row of a BlockSpace.
            Host.Tap(0, 0);
            Host.Run("click Boost_Duster");
            Engine.RunSeconds(2);
            // The board snapshot and the inactive boost show that the continue step dropped both
            // inputs; the pause menu stays shut as well.
            Assert.Equal(board, Board());
            Assert.Equal(BoostType.None, level.ActivatedBoost.Type);
            Host.Run("click PauseButton");
            Engine.Run(30);
            Assert.False(Menus.IsOpen<MenuPause>());
            Host.Run("click ContinueButton");
            Engine.RunSeconds(1);

            // Only the shown red group, then only the Duster, then only the shown block of the bottom row.
            Assert.Equal(Term("Tutorial11Step1"), Message(ui));
            Host.Tap(0, 0);
            Engine.RunSeconds(2);
            Assert.Equal(board, Board());
            Host.Tap(2, 2);
            Engine.RunSeconds(3);
            // Only the tap on the shown group at (2, 2) counts as a move, leaving 24.
            Assert.Equal(24, level.RemainingMoves);
            Assert.Equal(Term("Tutorial11Step2"), Message(ui));
            board = Board();
            Host.Tap(0, 0);
            Engine.RunSeconds(2);
            Assert.Equal(board, Board());
            Host.Run("click Boost_Duster");
            Engine.RunSeconds(1);
            Assert.Equal(Term("Tutorial11Step3"), Message(ui));
            Host.Tap(4, 6);
            Engine.RunSeconds(3);
            // The Duster used on the shown block spends one of the three, but no move:
            // RemainingMoves is still 24.
            Assert.Equal(2, GameData.GetBoosterCount(BoostType.Duster));
            Assert.Equal(24, level.RemainingMoves);
            Assert.False(ui.IsRunning);
            Assert.Null(Message(ui));

            // Won: the Dusters are granted for good (3, plus the none held before) and the tutorial is done.
            Win();
            Engine.RunSeconds(3);
            // After the win the count is 3 again, the lent Dusters now held for good.
            Assert.Equal(3, GameData.GetBoosterCount(BoostType.Duster));
            Assert.True(GameData.HasDoneTutorial(11));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void DraggingTheMapScrollsItOnAfterTheFingerAndStreamsTheChunks()
        {
            Host.Start();
            LevelsMap map = LevelsMap.Instance;
            // At launch the map holds levels up to 24; level 25 lies in a chunk that is not
            // loaded.
            Assert.NotNull(map.GetLevelIfLoaded(24));
            Assert.Null(map.GetLevelIfLoaded(25));

            Host.Run("drag 540 1500 540 400");
            // The position is read right after the drag, so a further drop one second later shows
            // that the map kept moving after the finger lifted.
            float y = map.GetLevelIfLoaded(12).transform.position.y;
            Engine.RunSeconds(1);
            Assert.True(map.GetLevelIfLoaded(12).transform.position.y < y - 0.5f);
            Host.Run("drag 540 1500 540 400");
            Engine.RunSeconds(1);
            // Two upward drags bring in the chunk with level 25 while level 1 is still loaded.
            Assert.NotNull(map.GetLevelIfLoaded(25));
            Assert.NotNull(map.GetLevelIfLoaded(1));

            // Further up, the world's last chunk loads and the first one, out of sight, is unloaded.
            for (int i = 0; i < 8 && map.GetLevelIfLoaded(61) == null; i++)
            {
                Host.Run("drag 540 1500 540 400");
                Engine.RunSeconds(1);
            }
            // At most eight more drags are made; the world's last chunk, with level 61, must load
            // by then, and level 1's chunk must be unloaded with the centre past level 40.
            Assert.NotNull(map.GetLevelIfLoaded(61));
            Assert.Null(map.GetLevelIfLoaded(1));
            Assert.True(Centre() > 40);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheJourneyListsTheWorldsWithTheirStarsAndATapJumpsTheMapThereAndTheTargetButtonBack()
        {
            StartPast(11);
            Host.Run("click JourneyButton");
            Engine.RunSeconds(3);
            JourneyWorld[] worlds = UnityEngine.Object.FindObjectsOfType<JourneyWorld>();
            // Distinct keeps the check to the set of names, so five worlds are listed whatever the
            // count of objects with each name.
            Assert.Equal(new[] { "World1", "World2", "World3", "World4", "World5" }, worlds.Select(w => w.name).Distinct().OrderBy(n => n));
            // The first world shows 30 of its 36 stars and the second none.
            Assert.Equal("30/36", worlds.First(w => w.name == "World1").transform.Find("starCount").GetComponent<Text>().text);
            Assert.Equal("0/36", worlds.First(w => w.name == "World2").transform.Find("starCount").GetComponent<Text>().text);

            Host.Run("click World3/worldImage");
            Engine.RunSeconds(2);
            Assert.False(Menus.IsOpen<JourneyMenu>());
            Assert.InRange(Centre(), 25, 36);
            // The jump lands among levels 25 to 36, far enough that level 11's chunk is unloaded.
            Assert.Null(LevelsMap.Instance.GetLevelIfLoaded(11));

            // The map's target button scrolls back to the cat's level.
            Host.Run("click ScrollToTargetButton");
            Engine.RunSeconds(3);
            // The button brings the map back until level 11 is nearest the centre.
            Assert.Equal(11, Centre());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AMapChestOpensWhenTheCatReachesItsLevelAndGrantsLivesAndABoosterOnce()
        {
            // A fresh launch: no chest listed yet.
            ChestItem.ChestList.Clear();
            ChestItem.ChestsLevels.Clear();
            StartPast(5, 2);
            // The chest lists are static, so they are cleared first to rebuild them as a fresh
            // launch would; one chest waits at level 6.
            Assert.Contains(6, ChestItem.ChestsLevels);
            Play(5);
            Win();
            Until(() => Menus.IsOpen<GenericChest>());
            Assert.Equal(5, LevelsMap.Instance.CharacterLevelIndex);
            int boosts = Boosts;
            // Lives are read before opening so the chest's grant can be measured: 2 becomes 5.
            Assert.Equal(2, InitScript.Lifes);

            Host.Run("click GenericChest.OpenChest");
            Engine.RunSeconds(2);
            Assert.Equal(5, InitScript.Lifes);
            Assert.Equal(boosts + 1, Boosts);
            // A second open adds nothing; the booster total stays at boosts + 1 and level 6 leaves
            // the chest list.
            Host.Run("click GenericChest.OpenChest");
            Host.Run("click GenericChest/Close");
            Engine.RunSeconds(2);
            Assert.False(Menus.IsOpen<GenericChest>());
            Assert.Equal(boosts + 1, Boosts);
            Assert.DoesNotContain(6, ChestItem.ChestsLevels);
            Assert.Empty(Debug.Errors);
        }
    }
}
