/*
 * Runs a tap-to-match block level in a Unity scene. It loads level data, builds the board and goal
 * UI, turns screen taps into board coordinates, and plays each turn as a coroutine chain:
 * triggers, block falling, refills, grounded-toy collection and charm effects. One injected
 * TouchLock is held across every tap and every shuffle, and GameLoop.State is the shared switch
 * that gates input and moves the level between playing, regenerating, pre-win, pre-failed, game
 * over and win. LoadLevel must run before InitializeGame and LaunchGame, because both read the
 * LevelData it creates. At the end, the mode picks a win path that turns leftover moves into mice
 * and fires the remaining power-ups before stars, score and unlocks are recorded.
 */
using DG.Tweening;
using OBTETEC;
using OBTETEC.Charms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TapticPlugin;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Random = UnityEngine.Random;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Shared input lock. ManageTap and Shuffle take disposable locks on it for their whole
    /// duration, and Update and CheckPossibleMove refuse to start new work while IsLocked is true.
    /// </summary>
    [Inject] private TouchLock _lock;

    [Inject] private StarInventory _starChest;
    [Inject] private BoosterManager _boostManager;
    [Inject] private CharmManager _charmManager;

    [Inject] private RealtimeCatLightController _CatLightController;
    [Inject] private CatAnimController          _CatAnimController;
    [Inject] private SFXManager                 _sfxManager;
    [Inject] private MusicManager               _musicManager;
    [Inject] private World                      _world;


    #region Unity object

    /// <summary>
    /// Static handle assigned in Awake; the static Score, AllGoalAchieved, GoalStatus and
    /// GoalManager properties all read through it.
    /// </summary>
    public static LevelManager m_Instance;

    public Canvas        gameCanvas;
    public GameObject    gameSettings;
    public GameObject    preCompleteBanner;
    public GameObject    completeLabel;
    public GameObject    preplay;
    public Transform     gameField;
    public TutorialUIManager tutorialUI;

    [SerializeField] private GameObject m_FrameObjectives;
    [SerializeField] private GameObject m_ObjectivePrefab;

    public GameObject[] gratzWords;

    public GameObject moveCountObject;
    public GameObject gameView;

    public BoostIcon[]    InGameBoosts;
    public ProgressBarScript progressBar;
    public ProgressBarScript progressBarNoBonus;

    /// <summary>
    /// Public serialized list, so the two default entries can be replaced from the inspector.
    /// </summary>
    public List<int> LevelWithWinEventRecord = new List<int> { 105, 135 };

    [SerializeField] private Image GameBackground;
    [SerializeField] private Image GameBackgroundPatch;

    #endregion

    #region Game State

    /// <summary>
    /// The mode selects the end-of-level path in LaunchPreWinProcess. Normal always goes to the win
    /// sequence, while Memory and Hardos need three stars after leftover moves resolve. Memory also
    /// starts with a bonus score and uses its own failed menu.
    /// </summary>
    public enum Mode
    {
        Normal = 0,
        Memory = 1,
        Hardos = 2
    }

    public  LevelManager.Mode CurrentMode { get { return m_Mode; } }

    public static event Action OnLevelLoaded;

    /// <summary>
    /// When true, TurnUpdateProcess does not move to PreFailed even if moves have reached zero, so
    /// a win that resolves later in the turn can still happen.
    /// </summary>
    [HideInInspector]
    public bool m_PotentialDelayedWin = false;

    public static LevelManager Instance
    {
        get { return m_Instance; }
    }

    public GameObject FrameObjectives
    {
        get { return m_FrameObjectives; }
    }

    public int LoseStreak
    {
        get { return m_LoseStreak; }
        set { m_LoseStreak = value; }
    }

    public int CurrentLevelNumber
    {
        get { return m_CurrentLevelNumber; }
        set { m_CurrentLevelNumber = value; }
    }
    public LevelData CurrentLevel
    {
        get { return m_CurrentLevel; }
    }

    public int MaxColumn
    {
        get { return m_CurrentLevel.MaxColumn; }
    }

    public int MaxRow
    {
        get { return m_CurrentLevel.MaxRow; }
    }

    public int ColorLimit
    {
        get { return m_CurrentLevel.ColorLimit; }
    }

    public int Star1
    {
        get { return m_CurrentLevel.Star1; }
    }

    public int Star2
    {
        get { return m_CurrentLevel.Star2; }
    }

    public int Star3
    {
        get { return m_CurrentLevel.Star3; }
    }

    public int[] IngredientCountTargets
    {
        get { return m_CurrentLevel.IngredientCountTargets; }
    }

    /// <summary>
    /// Setting the move count switches music only when the value crosses the low threshold. For
    /// example, 4 to 3 starts the out-of-moves music, 3 to 5 restores game music, and 2 to 1 or 8
    /// to 7 changes nothing. TurnUpdateProcess decrements through this setter, but
    /// ResolveAllRemainingMoves and LoadLevel write the field directly, so no music change fires
    /// there.
    /// </summary>
    public int RemainingMoves
    {
        get
        {
            return m_remainingMoves;
        }
        set
        {
            bool wasLowBefore = RemainingMovesLow;
            m_remainingMoves = value;

            if (RemainingMovesLow && !wasLowBefore)
            {
                //play out of moves music
                _musicManager.Play(Music.outOfMoves, true, false);
            }
            else if(!RemainingMovesLow)
            {
                if (wasLowBefore)
                {
                    //play Game music
                    _musicManager.PlayGameMusic();
                }
            }
        }
    }

    /// <summary>
    /// Three or fewer moves count as low. Zero and negative values are low too.
    /// </summary>
    public bool RemainingMovesLow
    {
        get
        {
            return m_remainingMoves <= 3;
        }
    }

    public Board Board { get; private set; }

    /// <summary>
    /// Per-type block handlers, recreated empty in InitializeGame. TurnUpdateProcess calls their
    /// start, mid and end turn hooks.
    /// </summary>
    public Dictionary<Type, BlockHandler> Handlers { get; set; }

    public ScoreManager ScoreManager
    {
        get { return m_ScoreManager; }
    }

    private LevelSquare[,] GridData
    {
        get { return m_CurrentLevel.GridData; }
    }

    /// <summary>
    /// Backing store for RemainingMoves. LoadLevel seeds it from LevelData.Limit.
    /// </summary>
    private int m_remainingMoves;

    private int m_LoseStreak = 0;

    /// <summary>
    /// Match list shared with ComboManager-driven checks; InitializeGame does not reset it.
    /// </summary>
    private List<List<BlockSpace>> m_CurrentMatches;
    private ScoreManager m_ScoreManager;
    /// <summary>
    /// Created once with the manager and reused across levels. InitTargets re-runs Setup on it for
    /// each level, and the charm manager receives this same instance in Awake.
    /// </summary>
    private GoalManager m_GoalManager = new GoalManager();
    private ItemDropManager m_DropManager;

    private LevelData m_CurrentLevel;

    /// <summary>
    /// Non-null only while a first-time tutorial applies to the loaded level. It can veto board
    /// taps and boost selection until IsOver returns true, and it is cleared after OnLevelEnd on
    /// both win and loss.
    /// </summary>
    private OBTETECTutorialManager m_TutorialManager = null;

    /// <summary>
    /// Mutual-exclusion flag for ExecuteFallingProcess. A second caller waits until it clears, so
    /// two falling and refill passes never interleave.
    /// </summary>
    private bool m_LockExecuteBlocksFalling = false;

    public int m_CurrentLevelNumber = 1;

    private Mode m_Mode;

    #endregion

    /// <summary>
    /// Publishes this object as the static instance and hands the charm manager both this manager
    /// and the shared goal manager before any level is initialized.
    /// </summary>
    private void Awake()
    {
        m_Instance = this;
        _charmManager.InitializeReferences(this, m_GoalManager);
    }

    /// <summary>
    /// Optional pause inserted by TurnUpdateProcess before blocks fall. It is reset to zero after
    /// each use, so a value set during one turn delays only that turn.
    /// </summary>
    private float timeToFreezeBeforeBlocksFalling;

    private CatAnimController m_CatAnimCtrl;

    /// <summary>
    /// Best star count stored for the level before this win, as read in RecordGameOnWin. It feeds
    /// the star chest difference and the level-won music choice.
    /// </summary>
    public int lastStarCount = 0;

    [SerializeField] private Customization customization;

    /// <summary>
    /// Escape handling runs every frame. A board tap counts only on mouse-button release, and only
    /// when input is not locked and no blocking panel is shown.
    /// </summary>
    private void Update()
    {
        ManageDesktopShortcuts();

        if (Input.GetMouseButtonUp(0) && !_lock.IsLocked && !MonoBehaviourSingleton<MenuManager>.Instance.BlockPanelEnabled)
        {
            // Any accepted release, even outside the board or outside play, counts as activity for
            // the cat idle timer.
            _CatAnimController.ResetLastActivityTime();

            if (GameLoop.State == GameState.Playing)
            { 
                // The screen point goes to world space, then into the gameField's local space,
                // then to board coordinates, so the tap still maps correctly after the board
                // slides or scales.
                Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                var localPos = gameField.InverseTransformPoint(worldPos);
                var coords = BlockSpace.LocalPosToBoardCoords(localPos);

                BlockSpace space;
                // GetSpace returns false for coordinates off the grid. Empty spaces and taps while
                // a menu is open are ignored.
                if(Board.GetSpace(coords.First, coords.Second, out space) && space.Content != null && !MonoBehaviourSingleton<MenuManager>.Instance.IsMenuOpen())
                {
                    var block = space.Content;

                    // While a tutorial is running, only the block position it expects is accepted;
                    // any other tap is dropped silently.
                    if (m_TutorialManager != null && !m_TutorialManager.IsOver() && !m_TutorialManager.CheckTapOnBlock(block.Space.Row, block.Space.Column))
                        return;

                    // A falling block cannot be tapped, which keeps a turn from starting on a
                    // block that has not settled.
                    if (!block.IsFalling)
                        StartCoroutine(ManageTap(block));
                }
            }
        }
    }

    /// <summary>
    /// Builds the board, shows the field and raises OnLevelLoaded. The cat controller is looked up
    /// last, so TurnUpdateProcess skips cat reactions until this has run.
    /// </summary>
    public void LaunchGame()
    {
        GenerateLevel();
        gameField.gameObject.SetActive(true);

        if (OnLevelLoaded != null)
            OnLevelLoaded();

        m_CatAnimCtrl = FindObjectOfType<CatAnimController>();
    }

    /// <summary>
    /// Prepares scoring, charms, handler registry, boost counters and goals for the level that
    /// LoadLevel already set. When no quick level is queued, the pre-play banner is shown;
    /// otherwise the loop state becomes WaitForPopup.
    /// </summary>
    public void InitializeGame()
    {
        if (GameData.GetQuickLevelToLoad() == -1)
        {
            PrePlayBannerMenu.Show();
        }

        //Debug pourpouse
        if (GameData.GetOpenLevelTest() > 0)
        {
            // With a positive open-level test value, the level is reloaded in Normal mode with no
            // chunk or background sprite. This replaces any mode chosen earlier.
            LoadLevel(Mode.Normal, null, null);
        }

        if (m_ScoreManager == null)
            m_ScoreManager = new ScoreManager();

        int defaultScore = 0;

        //memory mode 
        if (m_Mode == Mode.Memory)
        {
            Elastic.Instance.OnFeatureStatusChanged(Elastic.Feature.memory, 1, -1);
            // The starting bonus grows 5 percent of the three-star threshold per try after the
            // first. With Star3 = 1000 and a try count of 3, the value is 2, giving 1000 × 0.25 =
            // 250; a first try gives 150.
            int hackyElasticComputedTryCount = GameData.GetCurrentMemoryLevelTryCount_AssumeDayMatches() - 1;
            defaultScore = (int)(m_CurrentLevel.Star3 * (0.15f + 0.05f * hackyElasticComputedTryCount));
        }

        m_ScoreManager.Setup(m_CurrentLevel, defaultScore);

        _charmManager.InitializeForLevel(m_CurrentLevel);

        if(_charmManager.Equipped != null)
        {
            MonoBehaviourSingleton<AppsFlyerManager>.Instance.SendCharmUse(_charmManager.Equipped.GetName(), CurrentLevelNumber);
        }

        Handlers = new Dictionary<Type, BlockHandler>();

        // Setting ActivatedBoost to null goes through its setter, which also unlocks every in-game
        // boost icon and hides the booster selection effect.
        ActivatedBoost = null;
        usedLaser = 0;
        usedDuster = 0;
        usedScoop = 0;
        usedPaw = 0;
        usedSwap = 0;
        m_LoseStreak = 0;

        InitTargets();

        if(GameData.GetQuickLevelToLoad() != -1)
        {
            GameLoop.State = GameState.WaitForPopup;
        }
    }

    /// <summary>
    /// Replaces any previous board, seeds the drop manager with the level's block groups and goals,
    /// applies pre-boosts, then slides the field in. Play only becomes possible when the one-second
    /// tween finishes and sets the Playing state.
    /// </summary>
    private void GenerateLevel()
    {
        if (Board != null)
            Board.Clear();

        Board = new Board(gameField);
        Board.Initialize(m_CurrentLevel);

        if (m_DropManager == null)
            m_DropManager = new ItemDropManager();

        m_DropManager.Initialize(m_CurrentLevel.BlockGroups, m_CurrentLevel.CollectGoals, m_CurrentLevel.ToyGoals);

        SetPreBoosts();

        ComboManager.CheckComboBooster();

        // The centering offsets scale with grid size. For 9 columns, 10 rows and unit scale: x =
        // -9/2.75 ≈ -3.27 and y = 10/3.25 - 1.1 ≈ 1.98; z keeps the field's current world depth.
        float offsetX = -MaxColumn/2.75f*gameField.localScale.x;
        float offsetY = MaxRow/3.25f*gameField.localScale.x-1.1f;
        float offsetZ = gameField.transform.position.z;

        var transformPosition = new Vector3 (offsetX, offsetY, offsetZ);

        // The field starts 15 units to the right of its final position so the DOTween move slides
        // it in from off-screen.
        gameField.transform.localPosition = transformPosition + 15*Vector3.right;

        _sfxManager.Play(SFX.gameBoardSlideIn);

        gameField.transform.DOLocalMove(transformPosition, 1, false).OnComplete(()=>
        {
            // The tutorial UI starts only after the slide-in, so its prompts line up with the
            // board's final position.
            GameLoop.State = GameState.Playing;

            if (m_TutorialManager != null)
                tutorialUI.OnTutorialStart(m_TutorialManager);
        });
            
    }

    /// <summary>
    /// Goal logic is set up before its UI; both read the current level's collect and toy goals.
    /// </summary>
    private void InitTargets()
    {
        m_GoalManager.Setup(m_CurrentLevel);
        InitTargetsUI();
    }

    /// <summary>
    /// Old objective icons are destroyed first, then one icon is created per collect goal and per
    /// toy goal. Each icon is named after its goal key, because UpdateGoalUI finds the icon by that
    /// name.
    /// </summary>
    private void InitTargetsUI()
    {
        foreach(Transform t in m_FrameObjectives.transform)
        {
            Destroy(t.gameObject);
        }

        int iter = 0;

        foreach (var item in m_CurrentLevel.CollectGoals)
        {
            var goalUI = Instantiate(m_ObjectivePrefab, m_FrameObjectives.transform);
            var goalProperties = goalUI.GetComponent<TopObjectivePrefabController>();

            Sprite blockSprite = null;

            // Bubble goals use a dedicated objective sprite; every other collect goal uses the
            // sprite named "Block_" plus the goal key.
            if(item.Key == CollectGoal.Bubble)
            {
                blockSprite = BlockManager.Instance.Manager.GetBlockSprite("Block_BubbleObjective");
            }
            else
            {
                blockSprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + item.Key.ToString());
            }

            // iter gives each icon its slot index across both loops, so toy goal icons continue
            // numbering after the collect goal icons.
            goalProperties.Init(iter, Block.GetGradientIndex(item.Key), item.Value, blockSprite);
            goalUI.name = item.Key.ToString();

            ++iter;
        }

        foreach (var item in m_CurrentLevel.ToyGoals)
        {
            var goalUI = Instantiate(m_ObjectivePrefab, m_FrameObjectives.transform);
            var goalProperties = goalUI.GetComponent<TopObjectivePrefabController>();

            Sprite blockSprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + item.Key.ToString());

            goalProperties.Init(iter, Block.GetGradientIndex(item.Key), item.Value, blockSprite);
            goalUI.name = item.Key.ToString();

            ++iter;
        }
    }

    /// <summary>
    /// Ignores goals the level does not track, so a collected block that is not an objective plays
    /// no flying effect.
    /// </summary>
    public void UpdateCollectGoalUI(CollectGoal collectGoal, int count, Vector3 pos, float blockScale)
    {
        if (m_CurrentLevel.CollectGoals.ContainsKey(collectGoal))
        {
            UpdateGoalUI(collectGoal.ToString(), count, GetCollectGoalSprite(collectGoal), pos, blockScale);
        }
    }

    public void UpdateCollectGoalUI(CollectGoal collectGoal, int diff)
    {
        if (m_CurrentLevel.CollectGoals.ContainsKey(collectGoal))
        {
            UpdateGoalUI(collectGoal.ToString(), diff);
        }
    }

    private Sprite GetCollectGoalSprite(CollectGoal _Goal)
    {
        return Block.GetCollectSprite(_Goal);
    }

    public void UpdateToyGoalUI(ToyGoal toyGoal, int count, Vector3 pos, float blockScale)
    {
        if (m_CurrentLevel.ToyGoals.ContainsKey(toyGoal))
        {
            UpdateGoalUI(toyGoal.ToString(), count, GetToyGoalSprite(toyGoal), pos, blockScale);
        }
    }

    private Sprite GetToyGoalSprite(ToyGoal _Goal)
    {
        return Block.GetToySprite(_Goal);
    }

    /// <summary>
    /// Plays the collect effect from the block's board position to the goal icon, and only lowers
    /// the icon's counter by one when the effect finishes. The flag passed to the effect is true
    /// only when _Count is zero.
    /// </summary>
    public void UpdateGoalUI(string _GoalName, int _Count, Sprite _BlockSprite, Vector3 _BlockPosition, float blockScale)
    {
        var goalFrame = m_FrameObjectives.transform;
        var targetTransform = goalFrame.Find(_GoalName);
        var targetCount = targetTransform.GetComponentInChildren<Text>();

        MonoBehaviourSingleton<FXDatabase>.Instance.PlayCollectGoal(_BlockSprite, _BlockPosition, blockScale, targetTransform.position, _Count != 0 ? false : true, () => 
        {
            UpdateGoalCount(targetTransform, -1, targetCount);
        });
    }

    /// <summary>
    /// Applies a counter change immediately, with no flying effect. Used by the diff overload of
    /// UpdateCollectGoalUI.
    /// </summary>
    public void UpdateGoalUI(string _GoalName, int diff)
    {
        var goalFrame = m_FrameObjectives.transform;
        var targetTransform = goalFrame.Find(_GoalName);
        var targetCount = targetTransform.GetComponentInChildren<Text>();

        UpdateGoalCount(targetTransform, diff, targetCount);
    }

    /// <summary>
    /// The displayed text is itself the count: it is parsed, adjusted and written back. When the
    /// result is exactly 0, the number is hidden and the child named "Complete Mark" is shown. For
    /// example, "2" with diff -1 becomes "1", and "1" with diff -1 shows the mark.
    /// </summary>
    public void UpdateGoalCount(Transform _TargetTransform, int diff, Text _TargetCount)
    {
        if(_TargetCount == null)
        {
            return;
        }

        int count = int.Parse(_TargetCount.text);
        count += diff;

        if (count == 0)
        {
            _TargetTransform.Find("Complete Mark").gameObject.SetActive(true);
            _TargetCount.gameObject.SetActive(false);
        }
        else
        {
            _TargetCount.text = count.ToString();
        }
    }

    /// <summary>
    /// Holds the input lock and the RegenLevel state for the whole shuffle, so taps and nested
    /// shuffles are refused. A forced shuffle waits one frame and always shuffles at least once; an
    /// unforced one waits one second and shuffles only while no color match exists.
    /// </summary>
    private IEnumerator Shuffle(bool _Force = false)
    {
        using (this._lock.GetDisposableLock("LevelManager.Shuffle"))
        {
            GameLoop.State = GameState.RegenLevel;

            if(_Force)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(1);
            }

            while (_Force || ComboManager.GetColorMatches().Count == 0)
            {
                // Clearing the flag makes later passes depend only on whether a color match
                // exists.
                _Force = false;
                yield return StartCoroutine(Board.TryShuffle());

				while (!IsAllItemsFallDown())
					yield return new WaitForSeconds(0.1f);

                // Ends early when the game is over. The using block still releases the lock when
                // the iterator finishes, and the state stays GameOver instead of being set back to
                // Playing.
                if (GameLoop.State == GameState.GameOver)
                    yield break;
            }

            ComboManager.CheckComboBooster();

            GameLoop.State = GameState.Playing;
        }
    }

    /// <summary>
    /// Spawns new items into empty spaces, waits one physics step so falling can start, then polls
    /// every 0.1 s until nothing is falling before updating the combo booster.
    /// </summary>
    private IEnumerator FillBoardHoles()
    {
        Board.GenerateNewItems(true);

        yield return new WaitForFixedUpdate();

        while (!IsAllItemsFallDown())
            yield return new WaitForSeconds(0.1f);

        ComboManager.CheckComboBooster();
    }

    /// <summary>
    /// Normal-mode win path: a life may be refunded, the complete label shows for one second,
    /// leftover moves become power-ups and fire, then the win sequence plays.
    /// </summary>
    private IEnumerator PreWinProcess()
    {
        if(!InitScript.Instance.losingLifeEveryGame)
        {
            InitScript.Instance.AddLife(1);
        }

        completeLabel.SetActive(true);

        yield return new WaitForSeconds(1);

        yield return ResolveAllRemainingMoves();
        yield return PlayWinAnimations();
    }

    /// <summary>
    /// Memory and Hardos path. The label and a success haptic appear up front only if three stars
    /// are already earned. After leftover moves resolve, three stars leads to the win sequence;
    /// fewer ends in GameOver, and no life refund or recording happens.
    /// </summary>
    private IEnumerator PreWinOrNotProcess()
    {
        if(m_ScoreManager.StarCount >= 3)
        {
            completeLabel.SetActive(true);

            yield return new WaitForSeconds(1);

            TapticManager.Notification(NotificationFeedback.Success);
        }

        yield return ResolveAllRemainingMoves();

        if (m_ScoreManager.StarCount >= 3)
        {
            if (!InitScript.Instance.losingLifeEveryGame)
            {
                InitScript.Instance.AddLife(1);
            }

            yield return PlayWinAnimations();
        }
        else
        {
            GameLoop.State = GameState.GameOver;

            yield break;
        }
    }

    /// <summary>
    /// Each leftover move becomes a random mouse on a distinct random space, skipping spaces whose
    /// block cannot be replaced before the win. Then power-ups are fired one at a time from the top
    /// left until none remain or the game is won, and the board settles.
    /// </summary>
    private IEnumerator ResolveAllRemainingMoves()
    {
        // The list returned by AllSpaces is filtered in place here. RemoveAt further down keeps
        // the same space from being chosen twice while the list lasts.
        var allspaces = this.Board.AllSpaces;

        allspaces.RemoveAll(
            delegate (BlockSpace T)
            {
                return T.ContainsPreWinNotReplaceableBlock();
            }
        );

        Block oldBlock = null;

        while (!IsAllItemsFallDown())
            yield return null;

        while (m_remainingMoves > 0)
        {
            // there is no space available to spawn anything but mouses
            if (allspaces.Count == 0)
            {
                // Once every eligible space has been used, the pool is refilled with only the
                // spaces that already hold a power-up, so extra moves turn existing power-ups into
                // mice.
                allspaces = this.Board.AllSpaces;

                allspaces.RemoveAll(
                    delegate (BlockSpace T)
                    {
                        return !T.ContainsPowerUp();
                    }
                );
            }

            var id = Random.Range(0, allspaces.Count);
            // The counter goes down through the field rather than the property, so no out-of-moves
            // music change fires during this conversion.
            m_remainingMoves--;

            var type = ItemDropManager.Instance.GetRandomMouseType();
            oldBlock = allspaces[id].TransformInto(type);

            if (oldBlock != null)
            {
                // The new block borrows the old block's sprite and sorting order, so it keeps its
                // previous look until the end-game power-up effect reveals it.
                allspaces[id].Content.Renderer.sprite = oldBlock.Renderer.sprite;
                allspaces[id].Content.Renderer.sortingOrder = oldBlock.Renderer.sortingOrder;

                MonoBehaviourSingleton<FXDatabase>.Instance.PlayEndgamePowerup(moveCountObject.transform.position, allspaces[id].Content, oldBlock.BlockType);

                // Each converted block is scored in the PreWin context, and its bonus is shown as
                // a popup at the old block's position before the old block is destroyed.
                int BonusScore = m_ScoreManager.OnSubmit(new TriggerContext(ETriggerContext.PreWin, oldBlock));
                MonoBehaviourSingleton<FXDatabase>.Instance.PlayPopupScore(BonusScore, oldBlock.transform.position, 1f);

                oldBlock.Destroy();
            }

            allspaces.RemoveAt(id);

            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1);

        int currentRow = -1;
        var lastPowerUp = Board.FindFirstFromTopLeft(delegate (BlockSpace T)
                                                            {
                                                                return T.ContainsPowerUp();
                                                            }
                                                    );

        // Fires whichever power-up is first from the top left, then searches again. Chains can
        // remove or create power-ups, so the search is repeated rather than a list being iterated.
        // The loop stops once a chain causes the Win state.
        while (lastPowerUp != null && (GameLoop.State != GameState.Win))
        {
            //!! can block a game if when last block is not powerup it is the one casting chain
            //might occur for specific level config in editor
            if (lastPowerUp.Row != currentRow)
                currentRow = lastPowerUp.Row;

            var powerUp = lastPowerUp.Content;

            yield return StartCoroutine(TurnUpdateProcess(new TriggerContext(ETriggerContext.PreWin, powerUp)));

            lastPowerUp = Board.FindFirstFromTopLeft(delegate (BlockSpace T)
                                                {
                                                    return T.ContainsPowerUp();
                                                }
                                        );
        }
        
        yield return ExecuteFallingProcess();
        yield return new WaitForSeconds(1);

        // Time scale is reset to normal speed after leftover moves are resolved, whatever earlier
        // effects changed it to.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Stats are recorded only for regular "Levels" play. The pre-complete banner shows for three
    /// seconds before Win is set and the next level is unlocked, then it hides one second later.
    /// </summary>
    private IEnumerator PlayWinAnimations()
    {
        if (GameData.GetOpenLevelType() == "Levels")
        {
            RecordGameOnWin();
        }

        Time.timeScale = 1;

        completeLabel.SetActive(false);

        _sfxManager.Play(SFX.gameCompleteSFX);

        preCompleteBanner.SetActive(true);

        yield return new WaitForSeconds(3);
        GameLoop.State = GameState.Win;

        UpdateLastUnlockedLevel();

        yield return new WaitForSeconds(1);

        preCompleteBanner.SetActive(false);
    }

    /// <summary>
    /// Plays one full turn from a root trigger. Triggers are processed first in, first out; each
    /// successful one may append an output trigger, so chains resolve in order. After that come
    /// handler mid-turn hooks, an optional freeze, falling, grounded toys, charms and the win or
    /// lose decision, then end-turn hooks for taps and boosters.
    /// </summary>
    public IEnumerator TurnUpdateProcess(TriggerContext _Trigger)
    {
        // A root trigger with no source block ends the turn before anything runs.
        if (_Trigger.chainLinks[0].unprocessedBlocks[0] == null)
            yield break;

        bool playerTap = _Trigger.Context == ETriggerContext.PlayerTap;

        StartTurnProcess();

        if (playerTap)
        {
            foreach (BlockHandler handler in Handlers.Values)
            {
                handler.OnStartTurn(Board);
            }
        }

        List<TriggerContext> toTrigger = new List<TriggerContext>() { _Trigger };
        int scoreOfTheTurn = 0;

        // The source position is captured before execution, because the block may be destroyed;
        // the total score popup for the turn appears there.
        var sourceBlockPos = _Trigger.chainLinks[0].unprocessedBlocks[0].transform.position;

        bool containOnlyMatch = true;

        while (toTrigger.Count > 0)
        {
            TriggerContext currentTrigger = toTrigger[0];
            toTrigger.RemoveAt(0);

            if (currentTrigger.TryExecute())
            {
                // Only a direct player tap costs a move; chained effects, booster triggers and
                // PreWin triggers do not.
                if(currentTrigger.Context == ETriggerContext.PlayerTap)
                {
                    RemainingMoves--;
                }

                if (currentTrigger.OutputTrigger != null)
                {
                    toTrigger.Add(currentTrigger.OutputTrigger);
                }

                // Score, goal precalculation and drop bookkeeping all see the trigger before
                // FinalizeTrigger plays it out, so their counts reflect the trigger's effect
                // before any blocks fall.
                scoreOfTheTurn += m_ScoreManager.OnSubmit(currentTrigger);
                m_GoalManager.PrecalculateResult(currentTrigger);
                m_DropManager.OnSubmit(currentTrigger);

                yield return StartCoroutine(currentTrigger.FinalizeTrigger());

                if(m_CatAnimCtrl)
                    m_CatAnimCtrl.OnSubmit(currentTrigger);
            }

            if(containOnlyMatch)
                containOnlyMatch = currentTrigger.Context == ETriggerContext.PlayerTap || currentTrigger.Context == ETriggerContext.MatchNear;
        }

		if (scoreOfTheTurn > 0) {
			MonoBehaviourSingleton<FXDatabase>.Instance.PlayPopupScore(scoreOfTheTurn, sourceBlockPos, 0f);
		} 

        // Iterates a snapshot of the handlers, so a handler can add or remove handlers during its
        // own coroutine without breaking the loop.
        foreach (BlockHandler handler in Handlers.Values.ToArray())
        {
            yield return StartCoroutine(handler.OnMidTurn(Board, _Trigger.Context));
        }

        if(TimeToFreezeBeforeBlocksFalling != 0)
        {
            yield return new WaitForSeconds(TimeToFreezeBeforeBlocksFalling);
            TimeToFreezeBeforeBlocksFalling = 0;
        }

        yield return StartCoroutine(ExecuteFallingProcess());

        yield return StartCoroutine(CheckGroundedBlocks());

        // Charms, goal checks and the out-of-moves loss are evaluated only while still Playing.
        // Goals take priority, so achieving the last goal with the final move wins.
        if (GameLoop.State == GameState.Playing)
        {
            yield return StartCoroutine(_charmManager.TryExecute());

            if (LevelManager.AllGoalAchieved)
            {
                GameLoop.State = GameState.PreWinAnimations;
            }
            else if (m_remainingMoves <= 0 && !m_PotentialDelayedWin)
            {
                RecordGameOnLoseOrQuit();
                GameLoop.State = GameState.PreFailed;
            }
        }

        // Snaps any settled block back to its space after the animations of the turn.
        EnsureBlockArePlaced();

        // Checked once right after the turn resolves and again after end-turn hooks, because
        // handlers can change the board and remove or create the last available move.
        CheckPossibleMove();

        //ensure stopped falling but should be removed if event system not desychro anymore
        yield return new WaitUntil(IsAllItemsFallDown);

        // End-turn hooks fire only for player taps and booster contexts, so PreWin and
        // charm-started chains do not advance per-turn handler state.
        if (playerTap || AbstractBooster.IsBooster(_Trigger.Context))
        {
            yield return StartCoroutine(FireEndTurnEvent(playerTap));
        }

        CheckPossibleMove();
    }

    /// <summary>
    /// Runs each handler's end-turn coroutine in sequence over a snapshot of the handler
    /// collection, telling it whether the turn came from a player tap.
    /// </summary>
    private IEnumerator FireEndTurnEvent(bool playerTap = false)
    {
        foreach (BlockHandler handler in Handlers.Values.ToArray())
        {
            yield return StartCoroutine(handler.OnEndTurn(Board, playerTap));
        }
    }

    /// <summary>
    /// Moves existing blocks down, updates the drop manager's count of blocks on the board, then
    /// refills and waits for everything to land, all under the falling flag.
    /// </summary>
    private IEnumerator ExecuteFallingProcess()
    {
        yield return new WaitUntil(() => !m_LockExecuteBlocksFalling);

        m_LockExecuteBlocksFalling = true;

        TriggerBlockFalling();

        m_DropManager.UpdateBlockCountOnBoard(m_CurrentLevel);

        yield return ResolveBoardProcess();

        m_LockExecuteBlocksFalling = false;
    }

    /// <summary>
    /// Only settled blocks are repositioned: 0.2 units toward the camera from their space, and card
    /// decks are moved an extra 0.41 right and 0.41 down.
    /// </summary>
    private void EnsureBlockArePlaced()
    {
        var currentBlocks = Board.GetAllBlocks();

        foreach (var block in currentBlocks)
        {
            if (!block.IsFalling)
            {
                block.transform.localPosition = block.Space.Position + Vector3.back * 0.2f;

                if (block.BlockType == BlockType.CardDeck)
                {
                    block.transform.localPosition += new Vector3(0.41f, -0.41f, 0);
                }
            }
        }
    }

    /// <summary>
    /// Stops block animations before a turn so that idle or hint animations do not play during the
    /// resolution.
    /// </summary>
    private void StartTurnProcess()
    {
        var allBlocks = Board.GetAllBlocks();

        foreach (var block in allBlocks)
        {
            block.StopAnimations();
        }
    }

    /// <summary>
    /// Sweeps every column from the bottom row upward up to 20 times, letting each block drop if it
    /// can. Repeating the sweep lets blocks that were blocked on an earlier pass move once the
    /// space below them has cleared.
    /// </summary>
    private void TriggerBlockFalling()
    {
        for (int k = 0; k < 20; ++k)
        {
            for (int i = 0; i < MaxColumn; ++i)
            {
                for (int j = MaxRow - 1; j >= 0; --j)
                {
                    if (Board.Grid[i, j].Content != null)
                    {
                        Board.Grid[i, j].MakeBlockFallIfPossible();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Generates new items, starts FillBoardHoles without waiting on its coroutine, and waits until
    /// nothing is falling before the combo booster check.
    /// </summary>
    private IEnumerator ResolveBoardProcess()
    {
        //remplir le tableau avec des items
        Board.GenerateNewItems(true);

        StartCoroutine(FillBoardHoles());
        yield return new WaitUntil(IsAllItemsFallDown);

        ComboManager.CheckComboBooster();
    }

    /// <summary>
    /// True if any space has a space under it that holds no content, meaning a block could still
    /// fall there.
    /// </summary>
    private bool IsStillEmptySpaceForFalling()
    {
        for (int i = 0; i < MaxColumn; ++i)
        {
            for (int j = MaxRow - 1; j >= 0; --j)
            {
                if(Board.Grid[i,j].Under != null && Board.Grid[i,j].Under.Content == null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A board with no blocks also counts as settled.
    /// </summary>
    public bool IsAllItemsFallDown()
    {
        foreach (var block in Board.GetAllBlocks())
        {
            if (block.IsFalling)
                return false;
        }

        return true;
    }

    /// <summary>
    /// The check relies on Toy1 through Toy4 being consecutive values in the BlockType enum.
    /// </summary>
    private bool IsToy(Block block)
    {
        // BlockType values Toy1 to Toy4 inclusive count as toys.
        return block != null && (block.BlockType >= BlockType.Toy1 && block.BlockType <= BlockType.Toy4);
    }

    private bool IsCollectableToy(Block _Block)
    {
        return _Block != null && IsToy(_Block) && !_Block.IsUnderCageEffect();
    }

    /// <summary>
    /// Collects uncaged toys that reach a column's bottom line. If the bottom space holds a toy, it
    /// is triggered and the same column is rechecked after falling. Otherwise the column is scanned
    /// upward to its lowest block: a toy there is collected and the same row is rechecked, and any
    /// other block ends the column.
    /// </summary>
    public IEnumerator CheckGroundedBlocks()
    {
        for (int col = 0; col < MaxColumn; ++col)
        {
            Block currentBlock = Board.Grid[col, MaxRow - 1].Content;

            if (currentBlock != null
                && IsCollectableToy(currentBlock))
            {
                TriggerContext context = new TriggerContext(ETriggerContext.WentBottomLine, currentBlock);

                if (context.TryExecute())
                {
                    m_ScoreManager.OnSubmit(context);
                    m_GoalManager.PrecalculateResult(context);
                    m_DropManager.OnSubmit(context);
                    yield return StartCoroutine(FinalizeAndExecuteFalling(context));
                }

                // The loop increment undoes this decrement, so the same column is examined again
                // after the board has moved.
                --col; //on redémarre
                continue;
            }
            else
            {
                for (int row = MaxRow - 1; row >= 0; --row)
                {
                    currentBlock = Board.Grid[col, row].Content;

                    if (currentBlock != null)
                    {
                        if (IsCollectableToy(currentBlock))
                        {
                            TriggerContext context = new TriggerContext(ETriggerContext.WentBottomLine, currentBlock);

                            if (context.TryExecute())
                            {
                                m_ScoreManager.OnSubmit(context);
                                m_GoalManager.PrecalculateResult(context);
                                m_DropManager.OnSubmit(context);
                                yield return StartCoroutine(FinalizeAndExecuteFalling(context));
                            }

                            // The loop decrement undoes this, so the same row is checked again
                            // after falling refills it.
                            ++row; //on redémarre
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tests whether CheckGroundedBlocks would find a collectable toy, without triggering it.
    /// Unlike that method, a non-toy block on the bottom line ends the search for its column
    /// immediately.
    /// </summary>
    private bool WillCollectToy()
    {
        for (int col = 0; col < MaxColumn; ++col)
        {
            Block currentBlock = Board.Grid[col, MaxRow - 1].Content;

            if (currentBlock != null)
            {
                if (IsCollectableToy(currentBlock))
                    return true;
            }
            else
            {
                for (int row = MaxRow - 1; row >= 0; --row)
                {
                    currentBlock = Board.Grid[col, row].Content;

                    if (currentBlock != null)
                    {
                        if (IsCollectableToy(currentBlock))
                        {
                            return true;
                        }

                        break;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Plays out the trigger and then lets blocks fall before the grounded-toy scan continues.
    /// </summary>
    private IEnumerator FinalizeAndExecuteFalling(TriggerContext _Context)
    {
        yield return StartCoroutine(_Context.FinalizeTrigger());
        yield return StartCoroutine(ExecuteFallingProcess());
    }

    /// <summary>
    /// Without an active tutorial, no block is reserved. With one, the tutorial decides by column
    /// and row.
    /// </summary>
    private bool IsBlockUsedInTutorial(Block _Block)
    {
        if (m_TutorialManager == null)
            return false;

        return m_TutorialManager.IsBlockUsedInTutorial(_Block.Space.Column, _Block.Space.Row);
    }

    /// <summary>
    /// Turns random normal blocks on normal spaces into the requested power-ups, one per entry and
    /// never the same space twice. When no candidate is left, the power-up is queued to spawn
    /// instead. Each replaced block is counted toward goals.
    /// </summary>
    public void ReplaceRandomNormalBlock(BoostType[] _PowerUps)
    {
        var allNormalBlocks = Board.AllSpaces;

        allNormalBlocks.RemoveAll(
            delegate (BlockSpace T)
            {
                return T.Type != BlockSpaceType.Normal || T.Content == null || !NormalBlock.IsNormalBlock(T.Content.BlockType);
            }
        );

        foreach (var powerUp in _PowerUps)
        {
            // Ghost is what remains when a boost type has no mapping, after the error is logged.
            BlockType type = BlockType.Ghost;

            switch (powerUp)
            {
                case BoostType.Mouse:
                    type = ItemDropManager.Instance.GetRandomMouseType();
                    break;
                case BoostType.Dynamite:
                    type = BlockType.Dynamite;
                    break;
                case BoostType.YarnBall:
                    {
                        var defaultTypes = ItemDropManager.Instance.GetDefaultBlockTypes();
                        int defaultBlockToSpawn = Random.Range(0, defaultTypes.Count);
                        // Maps a color to its yarn ball by enum offset. Color blocks and yarn
                        // balls must be declared in the same order, starting from Yellow and
                        // YarnBall_Yellow; a color two after Yellow gives the yarn ball two after
                        // YarnBall_Yellow.
                        type = BlockType.YarnBall_Yellow + (defaultTypes[defaultBlockToSpawn] - BlockType.Yellow);
                    }
                    break;
                default:
                    Debug.LogError("Not implemented powerup");
                    break;
            }

            if (allNormalBlocks.Count <= 0)
            {
                ItemDropManager.Instance.AddBlockToSpawn(type);
            }
            else
            {
                int id = Random.Range(0, allNormalBlocks.Count);

                var replacedBlock = allNormalBlocks[id].TransformInto(type);
                allNormalBlocks.RemoveAt(id);

				if (replacedBlock != null) {
					m_GoalManager.Collect(replacedBlock);
				} 
            }
        }
    }

    /// <summary>
    /// The array is indexed by the enum's integer value, so gratzWords must follow the GratzWord
    /// order. Words without a matching case here still show, just without a sound.
    /// </summary>
    public void DisplayGrazyWord(GratzWord _Word)
    {
        switch (_Word)
        {
            case GratzWord.Awesome:
                _sfxManager.Play(SFX.awesome);
                break;
            case GratzWord.Nice:
                _sfxManager.Play(SFX.nice);
                break;
            case GratzWord.Wonderful:
                _sfxManager.Play(SFX.wonderful);
                break;
        }

        gratzWords[(int)_Word].SetActive(true);
    }

    /// <summary>
    /// Returns 0 when no instance or score manager exists yet. The other static properties below
    /// read the instance with no such check.
    /// </summary>
    public static int Score
    {
        get { return Instance != null && Instance.m_ScoreManager != null ? Instance.m_ScoreManager.CurrentScore : 0; }
    }

    public static bool AllGoalAchieved
    {
        get { return Instance.m_GoalManager.AllGoalAchieved; }
    }

    public static List<bool> GoalStatus
    {
        get { return Instance.m_GoalManager.GoalStatus; }
    }

    public static GoalManager GoalManager
    {
        get { return Instance.m_GoalManager; }
    }

    /// <summary>
    /// Records a regular-level win. It may flag a new cat for a gold level in a locked world,
    /// stores the best stars, adds the star gain to the chest, ends the tutorial, reports
    /// analytics, updates the complete menu, music and saved score, and pushes score and stars to
    /// the network data.
    /// </summary>
    private void RecordGameOnWin()
    {
        int chunkIndex = _world.GetChunkIndexForLevel(CurrentLevelNumber);

        if (!GameData.IsWorldUnlocked(chunkIndex) && _world.IsGoldLevel(CurrentLevelNumber))
        {
            GameData.SetNewCatAvailable(chunkIndex, true);
        }

        lastStarCount = GameData.GetStars(CurrentLevelNumber); //récupère les stars antérieures du niveau

        if (lastStarCount < m_ScoreManager.StarCount) //on récupère le meilleur score d'étoile
        {
            UpdateStars(CurrentLevelNumber, lastStarCount, m_ScoreManager.StarCount);
            // The chest receives only the improvement. With 1 previous star and 3 now, it gains 2;
            // with -1, meaning none recorded, and 2 now, it gains 2.
            _starChest.AddStar(m_ScoreManager.StarCount - (lastStarCount <= 0 ? 0 : lastStarCount));

            if(lastStarCount != -1) //toutes les étoiles sauf la première
            {
                _starChest.OnNewHighScoreOnLevel();
            }
        }

        RecordFunnelEvent(CurrentLevelNumber);

        if (m_TutorialManager != null)
        {
            m_TutorialManager.OnLevelEnd(true, CurrentLevelNumber);
            m_TutorialManager = null;
        }

        Elastic.Instance.OnWin(m_GoalManager.GetGoalsCounts(), m_ScoreManager.CurrentScore, m_ScoreManager.StarCount);

        FacebookAnalyticsEvents.LogAchievedLevelEvent(CurrentLevelNumber);

        MonoBehaviourSingleton<AppsFlyerManager>.Instance.SendEndLevelEvent(CurrentLevelNumber, m_ScoreManager.StarCount);

        MenuComplete completePanel = MenuManager.Instance.GetMenu<MenuComplete>();
        if (completePanel)
        {
            completePanel.ActiveStars(m_ScoreManager.StarCount);
        }

        // The flag passed is whether the level already had three stars before this win.
        _musicManager.PlayLevelWon(lastStarCount == 3);

        // The old score is read before it may be overwritten, because the leaderboard check below
        // compares the new score against it.
        var oldScore = GameData.GetScore(CurrentLevelNumber);

        if (m_ScoreManager.CurrentScore > oldScore)
        {
            GameData.SetScore(CurrentLevelNumber, m_ScoreManager.CurrentScore);
        }

        NetworkManager.dataManager.SetPlayerScore(CurrentLevelNumber, m_ScoreManager.CurrentScore);
        NetworkManager.dataManager.SetStars();

		//Check if the player has been catched
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<FriendPassed>().CheckProgressionInLeaderboard(CurrentLevelNumber, m_ScoreManager.CurrentScore, oldScore);

    }

    /// <summary>
    /// Unlocks only forward. Winning level 12 with level 12 as the last unlocked level sets 13,
    /// while a player already at 20 keeps 20.
    /// </summary>
    private void UpdateLastUnlockedLevel()
    {
        int NextLevelIndex = CurrentLevelNumber + 1;

        if (GameData.GetLastUnlockedLevelUnclamped() < NextLevelIndex)
        {
            GameData.SetLastUnlockedLevel(NextLevelIndex, true);
        }
    }

    public void RecordGameOnLoseOrQuit()
    {
        if (m_TutorialManager != null)
        {
            m_TutorialManager.OnLevelEnd(false, CurrentLevelNumber);
            m_TutorialManager = null;
        }
    }

    /// <summary>
    /// Measures elapsed local time since the start and returns it as a count of days, including the
    /// fractional part, in text form.
    /// </summary>
    private string ComputeTotalSessionPlayTime(DateTime _StartTime)
    {
        var elapsedTime = DateTime.Now.Subtract(_StartTime);

        return elapsedTime.TotalDays.ToString();
    }

    /// <summary>
    /// Pre-boost use is reported as 0 or 1 from the flags captured in SetPreBoosts, and on-screen
    /// boosts as counts since InitializeGame.
    /// </summary>
    public Dictionary<string, object> GetCurrentLevelInfo()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();

        result.Add("Mouse", useMouse ? 1 : 0);
        result.Add("Dynamite", useDynamite ? 1 : 0);
        result.Add("Yarnball", useYarnball ? 1 : 0);

        result.Add("Laser", usedLaser);
        result.Add("Duster", usedDuster);
        result.Add("Scoop", usedScoop);
        result.Add("Paw", usedPaw);
        result.Add("Swap", usedSwap);

        result.Add("Current difficulty", OBTETEC.GameDirector.Instance.GetCurrentDifficulty());
        result.Add("Level number", CurrentLevelNumber);
        result.Add("Score", Score);

        return result;
    }

    /// <summary>
    /// Only levels 50 and below are reported, each as a unique event named like "EndLevel7".
    /// </summary>
    private void RecordFunnelEvent(int _LevelIndex)
    {
        if (_LevelIndex > 50)
            return;

        string stringifiedEvent = string.Format("EndLevel{0}", _LevelIndex);

        EventsListener.RegisterUniqueUnityEvent(stringifiedEvent);
    }

    /// <summary>
    /// Adds the star difference to the saved total. A previous value of -1 is treated as 0, so a
    /// first win with 2 stars adds 2. The level's stars are then saved from the score manager.
    /// </summary>
    private void UpdateStars(int _Level, int _CurrentStarCount, int _NewStarCount)
    {
        int totalStars = GameData.GetTotalStars();

        if (_NewStarCount > _CurrentStarCount || totalStars == 0) //update totalstars si on fait + d'étoile ou si on vient de prendre la première étoile
        {
            if (_CurrentStarCount == -1)
                _CurrentStarCount = 0; //s'il n'y avait pas d'étoile mais qu'il y en a de faites alors currestarcount passe de -1 à 0

            int newTotalStars = totalStars + (_NewStarCount - _CurrentStarCount);
            GameData.SetTotalStars(newTotalStars);
        }

        GameData.SetStars(CurrentLevelNumber, m_ScoreManager.StarCount);
    }

    /// <summary>
    /// Starts a shuffle only while Playing, with input unlocked and no blocking panel shown.
    /// Passing true makes that shuffle run at least once even if a match exists.
    /// </summary>
    public void CheckPossibleMove(bool _ForceShuffle = false)
    {
        //!!! lorsqu'on check on ne sait pas si la table est stable donc on peut avoir des faux positif
        //on risque un deadlock pour le currentBlocks[i].UnderCagetContent>CanMove

        if (NoPossibleMove() && !_lock.IsLocked && !MonoBehaviourSingleton<MenuManager>.Instance.BlockPanelEnabled
			&& GameLoop.State == GameState.Playing)
        {
            // shuffle
            StartCoroutine(Shuffle(_ForceShuffle));
        }
    }

    /// <summary>
    /// A move counts as available if any color match exists or any power-up outside a cage is on
    /// the board. Before a board exists, it reports that moves are available.
    /// </summary>
    public bool NoPossibleMove()
    {
        if (Board == null)
            return false;

        List<List<BlockSpace>> possibleMatches = ComboManager.GetColorMatches();

        bool result = Board.GetAllBlocks().Find((T) =>
        {
            return T.IsPowerUp() && !T.IsUnderCageEffect();
        });

        return !result && possibleMatches.Count < 1;
    }

    public void Collect(Block block)
    {
        m_GoalManager.Collect(block);
    }

    /// <summary>
    /// Lets outside code, such as charms or boosters, start a full turn and wait on the returned
    /// coroutine.
    /// </summary>
    public Coroutine ExecuteTrigger(TriggerContext _Trigger)
    {
        return StartCoroutine(TurnUpdateProcess(_Trigger));
    }

    #region GameMode

    /// <summary>
    /// Normal, Memory and Hardos are the only handled modes; any other value throws.
    /// </summary>
    public void LaunchPreWinProcess()
    {
        if (m_Mode == Mode.Normal)
        {
            StartCoroutine(PreWinProcess());
        }
        else if(m_Mode == Mode.Memory || m_Mode == Mode.Hardos)
        {
            StartCoroutine(PreWinOrNotProcess());
        }
        else
        {
            throw new System.Exception("UNKNOWN GAMEMODE");
        }
    }

    #endregion

    /// <summary>
    /// Reads the open level number and type from saved data, with 0 mapped to level 1 and an empty
    /// type mapped to "Levels". It picks the chunk background, then the given sprite. It loads the
    /// level from the type folder, sets moves from its limit and creates a tutorial manager when
    /// one applies.
    /// </summary>
    public void LoadLevel(Mode levelmode, WorldChunk chunk = null, Sprite sprite = null)
    {
        m_Mode = levelmode;
        string levelType = GameData.GetOpenLevelType();
        CurrentLevelNumber = GameData.GetOpenLevel();

        gameSettings.SetActive(GameData.GetQuickLevelToLoad() == -1);

        if (CurrentLevelNumber == 0)
        {
            CurrentLevelNumber = 1;
        }

        if (String.IsNullOrEmpty(levelType))
        {
            levelType = "Levels";
        }

        // The chunk's background wins over the sprite argument. If neither is given, the previous
        // background stays.
        if (chunk && chunk.InGameBackgroundImage)
        {
            GameBackground.sprite = chunk.InGameBackgroundImage;
        }
        else if (sprite)
        {
            GameBackground.sprite = sprite;
        }

        // The patch is hidden by default and shown only for a chunk that supplies one, so no patch
        // from an earlier level carries over.
        GameBackgroundPatch.gameObject.SetActive(false);

        if (chunk && chunk.InGameBackgroundPatch)
        {
            GameBackgroundPatch.gameObject.SetActive(true);
            GameBackgroundPatch.sprite = chunk.InGameBackgroundPatch;
        }

        m_CurrentLevel = new LevelData(CurrentLevelNumber, levelType + "/");
        m_CurrentLevel.Load();
        m_remainingMoves = m_CurrentLevel.Limit;

        // The tutorial runs only for levels that have one, that have not been completed as
        // tutorials, and that are at or beyond the last unlocked level, so replaying an older
        // level skips it.
        if (m_CurrentLevel.HasTutorial && !GameData.HasDoneTutorial(CurrentLevelNumber) && GameData.GetLastUnlockedLevelUnclamped() <= m_CurrentLevel.Level)
        {
            m_TutorialManager = new OBTETECTutorialManager();
            m_TutorialManager.Initialize(m_CurrentLevel.TutorialData);
        }
        else
        {
            m_TutorialManager = null;
        }

        OBTETEC.GameDirector.Instance.OnLevelDataLoaded(m_CurrentLevel);

        _CatLightController.SetChunk(chunk);
    }

    /// <summary>
    /// Whether the field is enabled or disabled, every child of the gameField is destroyed, so any
    /// board objects left from a previous level are cleared.
    /// </summary>
    public void EnableGameField(bool _Enable)
    {
        gameField.gameObject.SetActive(_Enable);
        gameView.SetActive(_Enable);

        if (_Enable)
        {
            //Force un refresh pour que les clics se désactivent
            gameCanvas.GetComponent<GraphicRaycaster>().enabled = false;
            gameCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        }

        foreach (Transform t in gameField.transform)
        {
            Destroy(t.gameObject);
        }
    }

    public void SetSkin(int i, SkinType _Type = SkinType.Normal)
    {
        customization.SetSkin(i, false, _Type);
    }

    /// <summary>
    /// Escape closes the top menu unless that menu refuses or is still animating. On the map it
    /// queues the exit panel. During play it queues the challenge or regular pause menu, unless the
    /// state cannot be interrupted. Each queue is skipped while that menu is playing animation 1.
    /// </summary>
    private void ManageDesktopShortcuts()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (MonoBehaviourSingleton<MenuManager>.Instance.IsMenuOpen())
            {
                if (!MonoBehaviourSingleton<MenuManager>.Instance.GetOnTopMenu().CanBeCloseByReturn() // can't be closed 
                    || MonoBehaviourSingleton<MenuManager>.Instance.GetOnTopMenu().IsPlayingAnimation(0) // openin
                    || MonoBehaviourSingleton<MenuManager>.Instance.GetOnTopMenu().IsPlayingAnimation(1))// closing
                {
                    return;
                }

                MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(MonoBehaviourSingleton<MenuManager>.Instance.GetOnTopMenu());
            }
            else if (GameLoop.State == GameState.Map)
            {
                if (!MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<ExitPanel>().IsPlayingAnimation(1))
                {
                    MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<ExitPanel>();
                }
            }
            else if (!UncancellableState())
            {
                if (GameData.GetOpenLevelType() == "Challenge")
                {
                    if (!MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPauseChallenge>().IsPlayingAnimation(1))
                    {
                        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPauseChallenge>();
                    }
                }
                else
                {
                    if (!MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPause>().IsPlayingAnimation(1))
                    {
                        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPause>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pausing is blocked while the game is preparing, waiting for a popup, playing win animations,
    /// already won, or while the tutorial UI is running.
    /// </summary>
    private bool UncancellableState()
    {
        return (GameLoop.State == GameState.PrepareGame
            || GameLoop.State == GameState.WaitForPopup
            || GameLoop.State == GameState.PreWinAnimations
            || GameLoop.State == GameState.Win
            || MonoBehaviourSingleton<TutorialUIManager>.Instance.IsRunning);
    }

    #region BoostRelated

    /// <summary>
    /// Handles one accepted tap under the input lock. An armed boost gets the tap; otherwise the
    /// block must be an uncaged power-up or a tappable block with a matching neighbor to start a
    /// turn. Combo highlighting is stopped during the tap and restarted afterwards.
    /// </summary>
    private IEnumerator ManageTap(Block _Block)
    {
        if (_Block == null || _Block.Space == null || GameLoop.State == GameState.RegenLevel)
        {
            yield break;
        }

        AI.Instance.StopHighlightCombo();

        using (_lock.GetDisposableLock("LevelManager.ManageTap"))
        {
            //if a boost is actived
            AbstractBooster boost = null;
            
            // ActivatedBoost never returns null, because it falls back to emptyBoostIcon, so the
            // type lookup always has an icon to read.
            if (_boostManager.GetBoost(ActivatedBoost.Type, out boost))
            {
                TapticManager.Impact(ImpactFeedback.Light);

                var trigger = boost.TryExecute(_Block, this);

                // A boost may return no trigger, for example when it does not apply to the tapped
                // block; then no turn runs and no move is spent.
                if (trigger != null)
                {
                    yield return StartCoroutine(TurnUpdateProcess(trigger));
                }
            }
            else //if no active boost, then we try to check that (clicked) block has match
            {
                var matchfill = new List<BlockSpace>();

                if (_Block.IsPowerUp() && !_Block.IsUnderCageEffect()
                    || (_Block.CanBeTappedToDestroy() 
                        && _Block.Space.FindInNeighboors(ref matchfill, 
                                                        delegate(BlockSpace T)
                                                        {
                                                            // The neighbor search keeps only uncaged blocks that
                                                            // match the tapped block's goal; the tap is valid
                                                            // when the search reports a match.
                                                            return T.Content && !T.Content.IsUnderCageEffect() && T.ContentIsMatchingGoal(_Block.Space.Content.AsGoal());
                                                        })))
                //with new match rule, a block can be tapped if 
                //  - is a power up
                //  - or find a match using next to next rule
                {
                    MonoBehaviourSingleton<FXDatabase>.Instance.PlayTap(_Block);

                    yield return StartCoroutine(TurnUpdateProcess(new TriggerContext(_Block)));
                }
                else
                {
                    MonoBehaviourSingleton<FXDatabase>.Instance.PlayInvalidTap(_Block);
                }
            }
        }

        // Runs after the lock is released, so a needed shuffle is not refused because of this
        // tap's own lock.
        CheckPossibleMove();

        AI.Instance.StartHighlightCombo();
    }

    public BoostIcon emptyBoostIcon;

    /// <summary>
    /// Backing field; it may be null while the property reports emptyBoostIcon.
    /// </summary>
    BoostIcon activatedBoost;
    public BoostIcon ActivatedBoost
    {
        get
        {
            if (activatedBoost == null)
            {
                return emptyBoostIcon;
            }
            return activatedBoost;
        }
        // Arming a boost locks every other in-game boost icon. Clearing it re-initializes all
        // icons and hides the booster selection effect.
        set
        {
            activatedBoost = value;
            if (value == null)
            {
                UnLockBoosts();
                MonoBehaviourSingleton<FXDatabase>.Instance.HideBoosterSelection();
            }
            else
            {
                LockBoosts();
            }
        }
    }

    /// <summary>
    /// Compares through the property, so with nothing armed the comparison is against
    /// emptyBoostIcon.
    /// </summary>
    void LockBoosts() {
        foreach (BoostIcon boostIcon in InGameBoosts)
        {
            if (boostIcon != ActivatedBoost)
            {
                boostIcon.LockBoost();
            }
        }
    }

    public void UnLockBoosts()
    {
        foreach (BoostIcon boostIcon in InGameBoosts)
        {
            if (boostIcon != null)
            {
                boostIcon.InitBoost();
            }
        }
    }

    #endregion

    #region PreBoost

    private bool useMouse;
    private bool useDynamite;
    private bool useYarnball;

    public bool BoostMouse
    {
        get
        {
            return boostMouse;
        }
        set
        {
            boostMouse = value; 
        }
    }
    public bool BoostDynamite
    {
        get
        {
            return boostDynamite;
        }
        set
        {
            boostDynamite = value;
        }
    }
    public bool BoostYarnBall
    {
        get
        {
            return boostYarnBall;
        }
        set
        {
            boostYarnBall = value;
        }
    }
    public float TimeToFreezeBeforeBlocksFalling
    {
        get
        {
            return timeToFreezeBeforeBlocksFalling;
        }
        set
        {
            timeToFreezeBeforeBlocksFalling = value;
        }
    }

    private bool boostMouse;
    private bool boostDynamite;
    private bool boostYarnBall;

    /// <summary>
    /// Copies the pre-boost choices into the analytics flags and then, for each chosen boost,
    /// spends it and places it on a random eligible normal block, or queues it when none is left.
    /// Each flag is cleared afterwards so the boost is not applied again on the next level.
    /// </summary>
    private void SetPreBoosts()
    {
        useMouse = BoostMouse;
        useDynamite = BoostDynamite;
        useYarnball = BoostYarnBall;

        if (!BoostMouse && !BoostDynamite && !BoostYarnBall)
        {
            return;
        }

        var boardMatch = Board.GetAllBlocks();

        boardMatch.RemoveAll(
            delegate (Block T)
            { //We don't use the tutorial blocks and normal blocks under the cage
                // Eligible blocks are normal blocks that are not reserved by the tutorial and not
                // pumpkined, so pre-boosts never land on a tutorial block.
                return !NormalBlock.IsNormalBlock(T.BlockType) || IsBlockUsedInTutorial(T) || T.IsPumpkined();
            }
        );

        if (BoostMouse)
        {
            InitScript.Instance.SpendBoost(BoostType.Mouse);

            if (boardMatch.Count == 0)
                ItemDropManager.Instance.AddBlockToSpawn(BlockType.Mouse);
            else
            {
                int id = Random.Range(0, boardMatch.Count);
                var replacedBlock = boardMatch[id].Space.TransformInto(ItemDropManager.Instance.GetRandomMouseType());
                m_GoalManager.Collect(replacedBlock);
                boardMatch.RemoveAt(id);
            }
            BoostMouse = false;
        }

        if (BoostDynamite)
        {
            InitScript.Instance.SpendBoost(BoostType.Dynamite);

            if (boardMatch.Count == 0)
                ItemDropManager.Instance.AddBlockToSpawn(BlockType.Dynamite);
            else
            {
                int id = Random.Range(0, boardMatch.Count);
                Block replacedBlock = boardMatch[id].Space.TransformInto((BlockType.Dynamite));
                m_GoalManager.Collect(replacedBlock);

                boardMatch.RemoveAt(id);
            }
            BoostDynamite = false;
        }

        if (BoostYarnBall)
        {
            InitScript.Instance.SpendBoost(BoostType.YarnBall);

            if (boardMatch.Count == 0)
                ItemDropManager.Instance.AddBlockToSpawn(BlockType.YarnBall_Yellow);
            else
            {
                int id = Random.Range(0, boardMatch.Count);

                List<BlockType> defaultTypes = ItemDropManager.Instance.GetDefaultBlockTypes();

                if (defaultTypes.Count > 0)
                {
                    int defaultBlockToSpawn = Random.Range(0, defaultTypes.Count);

                    BlockType defaultType = BlockType.YarnBall_Yellow + (defaultTypes[defaultBlockToSpawn] - BlockType.Yellow);

                    Block replacedBlock = boardMatch[id].Space.TransformInto((defaultType));
                    m_GoalManager.Collect(replacedBlock);
                }
                else
                {
                    // With no default block types known, a random offset from 0 to 5 above
                    // YarnBall_Yellow is used, because Random.Range excludes the upper bound for
                    // integers.
                    Block replacedBlock = boardMatch[id].Space.TransformInto((BlockType.YarnBall_Yellow + Random.Range(0, 6)));
                    m_GoalManager.Collect(replacedBlock);
                }
                boardMatch.RemoveAt(id);
            }
            BoostYarnBall = false;
        }
    }

    #endregion

    #region OnScreenBoost
    private int usedLaser;
    private int usedDuster;
    private int usedScoop;
    private int usedPaw;
    private int usedSwap;

    /// <summary>
    /// Counts one use of the armed boost type for analytics, then clears the backing field
    /// directly. That skips the ActivatedBoost setter, so the icons are not unlocked here.
    /// </summary>
    public void OnBoostUsed()
    {
        switch (ActivatedBoost.Type)
        {
            case BoostType.Laser:
                usedLaser++;
                break;
            case BoostType.Duster:
                usedDuster++;
                break;
            case BoostType.Scoop:
                usedScoop++;
                break;
            case BoostType.Paw:
                usedPaw++;
                break;
            case BoostType.Swap:
                usedSwap++;
                break;
        }

        activatedBoost = null;
    }

    /// <summary>
    /// During a running tutorial, only the boost the tutorial expects can be armed.
    /// </summary>
    public void SetActivatedBoost(BoostIcon _BoostIcon)
    {
        if (m_TutorialManager != null && !m_TutorialManager.IsOver() && !m_TutorialManager.CheckTapOnBoost(_BoostIcon.Type))
            return;

        ActivatedBoost = _BoostIcon;
    }

    #endregion

    #region Lose

    /// <summary>
    /// Memory mode passes the earned star count to its own failed menu; other modes use the
    /// standard failed menu.
    /// </summary>
    public void OnLose()
    {
        if(m_Mode == Mode.Memory)
        {
            MenuFailedMemoryMode failedMemory = MenuManager.Instance.GetMenu<MenuFailedMemoryMode>();
            failedMemory.GoalStarCount = m_ScoreManager.StarCount;
            failedMemory.OnLose();
        }
        else
        {
            MenuFailed failed = MenuManager.Instance.GetMenu<MenuFailed>();
            failed.OnLose();
        }
    }

    #endregion
}
