/*
 * Runs the game's top-level state machine through static members. Setting State resets the lives,
 * coins and star chest display layers and enables shop offers; for any state other than Map it
 * then deactivates those layers and turns offers off. After that it does the per-state work, such
 * as preparing the game field, changing time scale or raising the matching static event. Awake
 * publishes the instance and the injected charm services to statics and clears every event, and
 * Start subscribes the normal-level handlers and enters the map state.
 * ReplaceLevelsMapByChallengeOrViceVersa swaps that handler set for the challenge one, so the same
 * events drive either mode's menus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace OBTETEC
{
    public class GameLoop : MonoBehaviour
    {
        #region Inspector variable
        /// <summary>
        /// Filled by Zenject by id. The State setter resets these three on every change and
        /// deactivates them outside the map.
        /// </summary>
        [Inject(Id = "Lifes")]
        private CanvasLayerModifier i_LivesDisplayModifier = null;

        [Inject(Id = "Coins")]
        private CanvasLayerModifier i_CoinsDisplayModifier = null;

        [Inject(Id = "StarChest")]
        private CanvasLayerModifier i_StarChestDisplayModifier = null;
        #endregion

        #region private static variables 
        /// <summary>
        /// Set in Awake. The State setter dereferences it, so State must not change before a
        /// GameLoop has awoken.
        /// </summary>
        private static GameLoop m_Instance = null;
        /// <summary>
        /// Backing field of State. Because it is static it can still hold a value from an earlier
        /// instance, which is why Start passes through None before Map.
        /// </summary>
        private static GameState GameStatus = GameState.None;
        /// <summary>
        /// Reset to zero in Start; otherwise read and written through PassLevelCounter.
        /// </summary>
        private static int passLevelCounter = 0;
        private static bool m_BlockInput = false;
        #endregion

        #region Public static variables
        public static int PassLevelCounter
        {
            get { return passLevelCounter; }
            set { passLevelCounter = value; }
        }

        public static bool BlockInput
        {
            get { return m_BlockInput; }
            set { m_BlockInput = value; }
        }

        [Inject]
        UnlockCharmFlow i_charmsFlow;
        /// <summary>
        /// Static copies of the injected instances, assigned in Awake so that the static listener
        /// methods can subscribe them.
        /// </summary>
        static UnlockCharmFlow s_charmsFlow;

        [Inject]
        CharmsIngameFTUELauncher i_charmsFTUELauncher;
        static CharmsIngameFTUELauncher s_charmsFTUELauncher;

        #endregion
        
        #region Callbacks
		/// <summary>
		/// Awake clears all of these static events. Every event this class raises except OnPreWin
		/// is invoked without a null check, so each needs a handler before its state is entered or
		/// TryQuit succeeds.
		/// </summary>
		public static event Action OnEnterGame;
		public static event Action OnMenuPlay;
		public static event Action OnMenuComplete;
		public static event Action OnMapState;
		public static event Action OnPreLose;
		public static event Action OnLose;
		public static event Action OnPreWin;
		public static event Action OnWin;
		public static event Action OnTryQuit;
        #endregion
        
        [Inject] CatAnimController i_CatAnimController;
        
        /// <summary>
        /// Play Event
        /// </summary>
        public static void MenuPlayEvent()
        {
        }

        /// <summary>
        /// Succeeds only while playing with no tutorial running. It then plays the click sound,
        /// raises OnTryQuit and returns true; otherwise it returns false and does nothing.
        /// </summary>
        public static bool TryQuit()
        {
            if (State == GameState.Playing &&
                MonoBehaviourSingleton<TutorialUIManager>.Instance.IsRunning == false)
            {
                SFXManagerExtension.PlayClick(MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager);
                OnTryQuit();
                return true;
            }

            return false;
        }

        public static GameState State
        {
            get
            {
                return GameStatus;
            }
            set
            {
                // Assigning the current value is a no-op, so neither layer resets nor events
                // repeat.
                if (GameStatus != value)
                {
                    GameStatus = value;

                    // These resets run for every new state and are partly undone just below for
                    // all states except Map.
                    m_Instance.i_LivesDisplayModifier.ResetLayer();
                    m_Instance.i_CoinsDisplayModifier.ResetLayer();
                    m_Instance.i_StarChestDisplayModifier.ResetLayer();

                    ShopManager.Instance.ActiveShopOffers(true);

                    if (value != GameState.Map)
                    {
                        m_Instance.i_LivesDisplayModifier.DeactiveLayer();
                        m_Instance.i_CoinsDisplayModifier.DeactiveLayer();
                        m_Instance.i_StarChestDisplayModifier.DeactiveLayer();

                        ShopManager.Instance.ActiveShopOffers(false);
                    }

                    switch (value)
                    {
                        // OnEnterGame is raised only after the field is enabled and InitializeGame
                        // has returned, so its handlers, such as ElasticOnLevelStart, run after
                        // that setup.
                        case GameState.PrepareGame:
                            Camera.main.orthographicSize = 6.5f;
                            LevelManager.Instance.EnableGameField(true);
                            LevelManager.Instance.InitializeGame();
                            MusicManagerExtension.PlayGameMusic(MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.MusicManager);
                            OnEnterGame();
                            m_Instance.i_CatAnimController.StartLevel();
                            break;
                        // LaunchGame is not called here. It is handed to the first-time charms
                        // launcher as its callback.
                        case GameState.WaitForPopup:
                            s_charmsFTUELauncher.ShowIfFirstTime(LevelManager.Instance.LaunchGame);
                            break;
                        case GameState.PreFailed:
                            OnPreLose();
                            break;
                        case GameState.Map:
                            Camera.main.orthographicSize = 4.83f;

                            // A pending test level skips the map. State is set to PrepareGame from
                            // inside this setter, and that case runs in full because the status
                            // has just become Map. Only afterwards is the test flag cleared and
                            // the level type set back to Levels. Map music, hiding the field and
                            // OnMapState are skipped in this path.
                            if (GameData.GetOpenLevelTest() > 0)
                            {
                                State = GameState.PrepareGame;
                                GameData.SetOpenLevelTest(0);
                                GameData.SetOpenLevelType("Levels");
                            }
                            else
                            {
                                MusicManagerExtension.PlayWorldMusic(MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.MusicManager);
                                LevelManager.Instance.EnableGameField(false);
                                OnMapState();
                            }

                            break;
                        // A Unity time scale of 0 stops scaled time; entering Playing sets it back
                        // to 1.
                        case GameState.Pause:
                            Time.timeScale = 0;
                            break;
                        case GameState.Playing:
                            Time.timeScale = 1;
                            AI.Instance.StartHighlightCombo();
                            LevelManager.Instance.CheckPossibleMove(true);
                            break;
                        case GameState.GameOver:
                            OnLose();
                            break;
                        // OnPreWin is raised before the victory sounds, the remaining-moves report
                        // to Elastic and the pre-win process.
                        case GameState.PreWinAnimations:
                            if(OnPreWin != null)
                            {
                                OnPreWin();
                            }

							MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.goalCompleteAll);
							MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.victory);
							MonoBehaviourSingleton<Elastic>.Instance.SetMovesLeft(LevelManager.Instance.RemainingMoves);
                            LevelManager.Instance.LaunchPreWinProcess();
                            break;
                        case GameState.Win:
                            OnWin();
                            break;
                    }
                }
            }
        }
        
        #region Awake / Start
        /// <summary>
        /// Must run before Start and before any State change. It fills the statics that the setter
        /// and the listener methods read.
        /// </summary>
        private void Awake()
        {
            m_Instance = this;
            s_charmsFlow = i_charmsFlow;
            s_charmsFTUELauncher = i_charmsFTUELauncher;

            // Static events outlive any one GameLoop, so clearing them drops handlers left from an
            // earlier instance. Handlers added elsewhere before this Awake are dropped as well.
            OnEnterGame = null;
            OnMenuPlay = null;
            OnMenuComplete = null;
            OnMapState = null;
            OnPreLose = null;
            OnLose = null;
            OnPreWin = null;
            OnWin = null;
            OnTryQuit = null;

            // Subscribed first on OnMapState, so the daily reward check runs before the handlers
            // added in Start.
            OnMapState += () =>
            {
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<DailyRewardMenu>().OpenIfRewardCollectable(this);
            };

            // A pending test level keeps its stored level type; otherwise the game starts in
            // normal level mode.
            if (GameData.GetOpenLevelTest() == 0)
            {
                GameData.SetOpenLevelType("Levels");
            }

            GameDirector.CreateInstance();
        }

        /// <summary>
        /// Normal levels are the default mode, so their handlers are subscribed here. A later swap
        /// to challenges replaces them.
        /// </summary>
        private void Start()
        {
            SetLevelsMapListeners(true);

            OnEnterGame += LevelManager.Instance.progressBar.Reset;
            OnEnterGame += LevelManager.Instance.progressBarNoBonus.Reset;
            OnEnterGame += ElasticOnLevelStart;
            OnEnterGame += () => { InitScript.DateOfExit = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture); };

            // The challenge manager is optional. Without one, the running-challenge check is not
            // subscribed.
            var challengeManager = UnityEngine.Object.FindObjectOfType<ChallengeManager>();
            if (challengeManager != null)
            {
                OnMapState += challengeManager.CheckIfAChallengeIsRunning;
            }

            // Setting None first guarantees that Map differs from the stored status, so the Map
            // case runs even if the static status was already Map.
            State = GameState.None;
            State = GameState.Map;

            passLevelCounter = 0;
        }

        /// <summary>
        /// OnEnterGame handler. It reports the level start to Elastic with level number,
        /// difficulty, goal counts and level type, then adds mode-specific detail.
        /// </summary>
        void ElasticOnLevelStart()
        {
            string type = GameData.GetOpenLevelType();
            int levelNumber = LevelManager.m_Instance.CurrentLevelNumber;

            MonoBehaviourSingleton<Elastic>.Instance.OnLevelStart(
                              levelNumber, (int)GameDirector.Instance.Difficulty,
                              LevelManager.GoalManager.GetGoalsCounts(), type);


            if (type == "Challenge")
            {
                var challengeManager = UnityEngine.Object.FindObjectOfType<ChallengeManager>();
                if (challengeManager.CurrentChallenge != null)
                {
                    // True when the challenge's current level is below the stored maximum for its
                    // seed. For example, level 2 against a maximum of 5 gives true, and level 5
                    // gives false.
                    bool firstComplete = (challengeManager.CurrentLevel < GameData.GetMaxChallengeLevel(challengeManager.CurrentChallenge.GetSeed()));
                    MonoBehaviourSingleton<Elastic>.Instance.SetChallenge(
                        firstComplete, challengeManager.CurrentLevel, challengeManager.CurrentChallenge.GetSeed(),
                        challengeManager.CurrentChallenge.levelPositions.Length);
                }
            }
            else if (type == "Levels")
            {
                // The same comparison for normal levels, against the unclamped last unlocked
                // level: level 10 with 12 unlocked gives true. Other level types send no mode
                // detail.
                bool firstComplete = (levelNumber < GameData.GetLastUnlockedLevelUnclamped());
                MonoBehaviourSingleton<Elastic>.Instance.SetNormal(firstComplete);
            }
        }

        /// <summary>
        /// Passing true switches to the challenge handlers and level type, and false switches back
        /// to levels; either way the map cat is then reset and placed. Calls should alternate,
        /// since repeating true subscribes the challenge handlers a second time. Removing a handler
        /// that is not subscribed does nothing.
        /// </summary>
        public static void ReplaceLevelsMapByChallengeOrViceVersa(bool active)
        {
            SetLevelsMapListeners(!active);
            SetChallengeListeners(active);

            GameData.SetOpenLevelType(active ? "Challenge" : "Levels");

            UnityEngine.Object.FindObjectOfType<CatOnTheMap>().Reset();
            UnityEngine.Object.FindObjectOfType<CatOnTheMap>().PutCatOnMap();
        }

        /// <summary>
        /// Adds or removes the normal-level handlers as one set. Removal matches a delegate by
        /// target and method, so it only detaches a handler if GetMenu and the Instance properties
        /// return the same objects as when it was added.
        /// </summary>
        private static void SetLevelsMapListeners(bool active)
        {
            if (active)
            {
                OnWin += s_charmsFlow.OnWin;
                OnWin += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuComplete>().OnWin;
                OnWin += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<FriendPassed>().OnWin;
                OnWin += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<RateWindow>().OnWin;
                OnPreLose += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PreFailed>().OnPreLose;
                OnLose += LevelManager.Instance.OnLose;
                OnMapState += s_charmsFlow.OnMapState;
                OnMapState += LevelMap.Instance.ShowLevelsMap;
                OnEnterGame += LevelMap.Instance.HideLevelsMap;
                OnTryQuit += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPause>().OnPause;
            }
            else
            {
                OnWin -= s_charmsFlow.OnWin;
                OnWin -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuComplete>().OnWin;
                OnWin -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<FriendPassed>().OnWin;
                OnWin -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<RateWindow>().OnWin;
                OnPreLose -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PreFailed>().OnPreLose;
                OnLose -= LevelManager.Instance.OnLose;
                OnMapState -= s_charmsFlow.OnMapState;
                OnMapState -= LevelMap.Instance.ShowLevelsMap;
                OnEnterGame -= LevelMap.Instance.HideLevelsMap;
                OnTryQuit -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPause>().OnPause;
            }
        }

        /// <summary>
        /// A ChallengeManager must be in the scene, since the one found here is used directly in
        /// both branches.
        /// </summary>
        private static void SetChallengeListeners(bool active)
        {
            var challengeManager = UnityEngine.Object.FindObjectOfType<ChallengeManager>();
            if (active)
            {
                OnPreWin += challengeManager.OnPreWin;
                OnWin += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCompleteChallenge>().OnWin;
                OnPreLose += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PreFailedChallenge>().OnPreLose;
                OnLose += challengeManager.OnLose;
                OnMapState += challengeManager.OnMapState;
                OnEnterGame += challengeManager.OnEnterGame;
                OnTryQuit += MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPauseChallenge>().OnPause;
            }
            else
            {
                OnPreWin -= challengeManager.OnPreWin;
                OnWin -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCompleteChallenge>().OnWin;
                OnPreLose -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PreFailedChallenge>().OnPreLose;
                OnLose -= challengeManager.OnLose;
                OnMapState -= challengeManager.OnMapState;
                OnEnterGame -= challengeManager.OnEnterGame;
                OnTryQuit -= MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPauseChallenge>().OnPause;
            }
        }

        /// <summary>
        /// Only pausing, not resuming, makes the ComeBackToPlay call.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                NotificationManager.ComeBackToPlay();
            }
        }
        #endregion
    }
}
