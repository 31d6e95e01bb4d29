/*
 * Tracks the waypoints of the world-map chunks that are currently loaded, keyed by zero-based
 * level index, and keeps their stars and lock state in step with GameData. WorldMap chunk-load and
 * chunk-unload callbacks fill and empty that dictionary and are passed on to OnDidLoadLevels and
 * OnWillUnloadLevels subscribers. On Start the map opens at the chunk of the last unlocked level
 * and the character is placed there. On a later re-enable the character may walk one waypoint
 * forward and auto-select that level. Taps on waypoints reach LevelSelected subscribers through
 * the static OnLevelSelected, and the coroutines here wait until their target waypoint is loaded.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExtensionMethods;
using OBTETEC;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

#endregion

public class LevelsMap : MonoBehaviour
{
  [Inject] private TouchLock _touchLock;
  [Inject] private StarBarView _starBarView;
  [Inject] private StarInventory _starInventory;
  [Inject] private FXManager _fxManager;
  [Inject] private SFXManager _sfxManager;
  [Inject] private World _world;

  public static LevelsMap Instance;
  public Transform Character;
  public int CharacterLevelIndex;
  public int Count = 10;
  private bool Initialized;

  private int m_MaxLevel;

  /// <summary>
  /// Only waypoints of loaded chunks are present, keyed by level number minus one.
  /// </summary>
  private Dictionary<int, MapLevel> m_LoadedLevels;
  private Action<int, int> _didLoadLevels;
  private Action<int, int> _willUnloadLevels;
  /// <summary>
  /// Friend markers by zero-based level index, kept so that chunks loaded later can reposition
  /// them.
  /// </summary>
  private Dictionary<int, GameObject> m_FriendMarkers;
  private Coroutine m_MoveCoroutine;
  private Coroutine m_ScrollCoroutine;
  private static Action<LevelReachedEventArgs> _levelSelected;
  /// <summary>
  /// Reset teleports instead of walking when this equals the index just before the last unlocked
  /// level.
  /// </summary>
  private int skipCatMovementOnLevelIndex = -1;
  private WorldMap m_WorldMap;

  /// <summary>
  /// Add and remove swap the delegate with Interlocked.CompareExchange and retry if another thread
  /// replaced it between the read and the swap, so concurrent subscriptions are not lost.
  /// </summary>
  public event Action<int, int> OnDidLoadLevels
  {
    add
    {
      Action<int, int> action = _didLoadLevels;
      Action<int, int> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _didLoadLevels, (Action<int, int>) Delegate.Combine(action2, value),
          action);
      } while (action != action2);
    }
    remove
    {
      Action<int, int> action = _didLoadLevels;
      Action<int, int> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _didLoadLevels, (Action<int, int>) Delegate.Remove(action2, value),
          action);
      } while (action != action2);
    }
  }

  public event Action<int, int> OnWillUnloadLevels
  {
    add
    {
      Action<int, int> action = _willUnloadLevels;
      Action<int, int> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _willUnloadLevels, (Action<int, int>) Delegate.Combine(action2, value),
          action);
      } while (action != action2);
    }
    remove
    {
      Action<int, int> action = _willUnloadLevels;
      Action<int, int> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _willUnloadLevels,
          (Action<int, int>) Delegate.Remove(action2, value), action);
      } while (action != action2);
    }
  }

  public int MaxLevel => m_MaxLevel;

  public bool IsCharacterMoving { get; private set; }

  public void Awake()
  {
    m_LoadedLevels = new Dictionary<int, MapLevel>();
    m_FriendMarkers = new Dictionary<int, GameObject>();
  }

  /// <summary>
  /// Runs after the first OnEnable, and the chunk is looked up with the zero-based index of the
  /// last unlocked level.
  /// </summary>
  private void Start()
  {
    m_MaxLevel = _world.GetTotalLevelCount();

    m_WorldMap = FindObjectOfType<WorldMap>();
    m_WorldMap.Init(_world, Camera.main.OrthoViewportRectInWorldUnits(),
      _world.GetChunkIndexForLevel(GetLastUnlockedLevelClamped() - 1));
    m_WorldMap.OnChunkDidLoad += OnChunkLoaded;
    m_WorldMap.OnChunkWillUnload += OnChunkUnloaded;

    InitializeMap();
  }

  public void OnDestroy()
  {
    Instance = null;
  }

  public void OnEnable()
  {
    Instance = this;

    // Reset happens only on re-enables, because the first enable precedes Start, where
    // InitializeMap sets Initialized.
    if (Initialized)
    {
      Reset();
    }
  }

  public void InitializeMap()
  {
    Initialized = true;

    int lastLevel = GetLastUnlockedLevelClamped();
    m_WorldMap.Jump(_world.GetChunkIndexForLevel(lastLevel - 1));

    UpdateMapLevels();
    // Only one move coroutine is kept, so a running walk or placement is stopped before a new
    // placement starts.
    if (m_MoveCoroutine != null)
    {
      StopCoroutine(m_MoveCoroutine);
      m_MoveCoroutine = null;
      IsCharacterMoving = false;
    }

    // Started on LevelManager.Instance rather than this component, so it does not stop when this
    // GameObject is deactivated.
    m_MoveCoroutine = LevelManager.Instance.StartCoroutine(PlaceCharacterAndCameraToLastUnlockedLevel());
  }

  public void Reset()
  {
    IsCharacterMoving = false;

    UpdateMapLevels();

    // Zero-based index of the last unlocked level; for example, last unlocked number 5 gives 4.
    int lastLevel = GameData.GetLastUnlockedLevelUnclamped() - 1;

    RewardItemManager.CheckAvailableMailBox(lastLevel);

    // Parenting to the map makes the character scroll with it.
    Character.parent = m_WorldMap.transform;
    // Acts only when the character stands one waypoint behind the last unlocked level: with
    // lastLevel 4 the character is at index 3 (level 4) and then walks to level 5.
    if (CharacterLevelIndex == lastLevel - 1)
    {
      SetCameraToCharacter();

      if (m_MoveCoroutine != null)
      {
        StopCoroutine(m_MoveCoroutine);
        m_MoveCoroutine = null;
      }

      // Walks unless skipCatMovementOnLevelIndex marks this step, in which case the character is
      // placed directly.
      m_MoveCoroutine = skipCatMovementOnLevelIndex != lastLevel - 1
        ? StartCoroutine(WalkToLevelInternal(GetLastUnlockedLevelClamped()))
        : StartCoroutine(PlaceCharacterAndCameraToLastUnlockedLevel());
    }
  }

  /// <summary>
  /// Markers for the last unlocked level, the one before it, or an unloaded level are moved to
  /// (100, 0, 0); OnChunkLoaded later moves stored markers onto their waypoint without that
  /// exclusion.
  /// </summary>
  public void SetFriendMarker(int levelNumber, GameObject go)
  {
    m_FriendMarkers[levelNumber - 1] = go;

    MapLevel mapLevel = GetLevelIfLoaded(levelNumber);

    if (mapLevel != null &&
        levelNumber != GameData.GetLastUnlockedLevelUnclamped() &&
        levelNumber != GameData.GetLastUnlockedLevelUnclamped() - 1)
    {
      go.transform.position = mapLevel.transform.position;
    }
    else
    {
      go.transform.position = Vector3.right * 100;
    }
  }

  public void UpdateMapLevel(MapLevel mapLevel)
  {
    mapLevel.StarCount = GameData.GetStars(mapLevel.Number);
    mapLevel.IsLocked = IsLevelLocked(mapLevel.Number);
    mapLevel.UpdateAppearance();
  }

  public MapLevel GetLevelIfLoaded(int number)
  {
    // Clamps to the last level first, so with 300 levels number 305 looks up index 299; numbers
    // below 1 give negative keys and null.
    int i = Mathf.Min(number, m_MaxLevel) - 1;

    return !m_LoadedLevels.ContainsKey(i) ? null : m_LoadedLevels[i];
  }

  public void ScrollOrJumpToLevel(int levelIndex, bool openLevel)
  {
    // Only one scroll runs at a time, and starting another cancels the previous one.
    if (m_ScrollCoroutine != null)
    {
      StopCoroutine(m_ScrollCoroutine);
    }

    m_ScrollCoroutine = StartCoroutine(ScrollOrJumpToLevelCoroutine(levelIndex, openLevel));
  }

  /// <summary>
  /// levelIndex is zero-based, so the waypoint is looked up with levelIndex + 1.
  /// </summary>
  public IEnumerator ScrollOrJumpToLevelCoroutine(int levelIndex, bool openLevel)
  {
    // Clears IsCharacterMoving so that an ongoing walk stops at its next step.
    StopMoveCharacterAndResetPos();

    WorldMapScrolling scrollingCpt = FindObjectOfType<WorldMapScrolling>();

    MapLevel waypoint = GetLevelIfLoaded(levelIndex + 1);
    // A loaded waypoint is scrolled to directly, and smoothly when a WorldMapScrolling component
    // exists.
    if (waypoint)
    {
      if (scrollingCpt)
      {
        scrollingCpt.SmoothScroll(waypoint.transform.position.y);
      }
      else
      {
        m_WorldMap.Scroll(waypoint.transform.position.y);
      }
    }
    else
    {
      // Otherwise the map jumps to the chunk holding the level and waits frame by frame until
      // OnChunkLoaded has registered its waypoints.
      float delta = m_WorldMap.Jump(_world.GetChunkIndexForLevel(levelIndex));

      while (!(waypoint = GetLevelIfLoaded(levelIndex + 1)))
      {
        yield return null;
      }

      m_WorldMap.Scroll(waypoint.transform.position.y);
      // Only the sign of delta is used below, and Mathf.Sign treats 0 as positive.
      delta += waypoint.transform.position.y;

      if (scrollingCpt)
      {
        // Shifts the map 8 units against delta's sign and smooth-scrolls the same 8 units back, so
        // a jump still ends with a short visible scroll.
        m_WorldMap.Scroll(-8f * Mathf.Sign(delta));
        scrollingCpt.SmoothScroll(8f * Mathf.Sign(delta), true);
      }

    }

    if (openLevel)
    {
      // Waits at most 120 frames for the touch lock; SelectLevel still refuses while it is locked,
      // so a longer lock drops the selection.
      int framesLimit = 120;
      while (_touchLock.IsLocked && framesLimit-- > 0)
      {
        yield return null;
      }

      // true skips SelectLevel's scrolling check, since a smooth scroll may still be running here.
      waypoint.SelectLevel(true);
    }

    m_ScrollCoroutine = null;
  }

  /// <summary>
  /// Static, so handlers stay subscribed across LevelsMap instances and can be added before one
  /// exists.
  /// </summary>
  public static event Action<LevelReachedEventArgs> LevelSelected
  {
    add
    {
      Action<LevelReachedEventArgs> action = _levelSelected;
      Action<LevelReachedEventArgs> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _levelSelected,
          (Action<LevelReachedEventArgs>) Delegate.Combine(action2, value), action);
      } while (action != action2);
    }
    remove
    {
      Action<LevelReachedEventArgs> action = _levelSelected;
      Action<LevelReachedEventArgs> action2;
      do
      {
        action2 = action;
        action = Interlocked.CompareExchange(ref _levelSelected,
          (Action<LevelReachedEventArgs>) Delegate.Remove(action2, value), action);
      } while (action != action2);
    }
  }

  /// <summary>
  /// Keeps the best result: a record of 2 and a new 1 leaves 2, and a record of -1 completed with 1
  /// stores 1. Locked levels and counts outside 1..3 are only logged.
  /// </summary>
  public static void CompleteLevel(int number, int starsCount = 1)
  {
    if (IsLevelLocked(number))
    {
      Debug.Log(string.Format("Can't complete locked level {0}.", number));
      return;
    }

    if (starsCount < 1 || starsCount > 3)
    {
      Debug.Log(string.Format("Can't complete level {0}. Invalid stars count {1}.", number, starsCount));
      return;
    }

    int starsCountOnRecord = GameData.GetStars(number);
    int newStarsCount = Mathf.Max(starsCountOnRecord, starsCount);

    GameData.SetStars(number, newStarsCount);

    // Static entry point, so the visible map is refreshed only while an instance is live.
    if (Instance != null)
    {
      Instance.UpdateMapLevels();
    }
  }

  internal static void OnLevelSelected(int number, LevelManager.Mode mode, WorldChunk chunk)
  {
    // Nothing is raised without subscribers or for a locked level, whatever mode is passed.
    if (_levelSelected == null || IsLevelLocked(number))
    {
      return;
    }

    _levelSelected(new LevelReachedEventArgs(number, mode, chunk));
  }

  /// <summary>
  /// Level 1 and below are never locked; any other level stays locked while the previous level's
  /// stars read -1, so level 7 opens once level 6 has a star count.
  /// </summary>
  public static bool IsLevelLocked(int number)
  {
    if (number <= 1)
    {
      return false;
    }

    if (GameData.GetStars(number - 1) == -1)
    {
      return true;
    }

    return false;
  }

  private void UpdateMapLevels()
  {
    foreach (KeyValuePair<int, MapLevel> mapLevel in m_LoadedLevels)
    {
      UpdateMapLevel(mapLevel.Value);
    }
  }

  private IEnumerator PlaceCharacterAndCameraToLastUnlockedLevel()
  {
    // trigger next level unlocking
    int lastUnlockedLevel = GetLastUnlockedLevelClamped();
    // Advances the unlock pointer when the last unlocked level already has stars; reading the
    // clamped value again keeps the final level in range.
    if (GameData.GetStars(lastUnlockedLevel) != -1)
    {
      GameData.SetLastUnlockedLevel(lastUnlockedLevel + 1, false);
    }

    lastUnlockedLevel = GetLastUnlockedLevelClamped();
    // Teleport waits for the waypoint's chunk to load, so the camera follows only after the
    // character is placed.
    yield return TeleportToLevelInternal(lastUnlockedLevel);

    SetCameraToCharacter();

    // The star animation is held back until no menu is open and then runs behind the block panel.
    while (MenuManager.Instance.IsMenuOpen())
    {
      yield return null;
    }

    Coroutine starAnimation = _starBarView.ExecuteStarAnimationIfNeeded(true);
    if (starAnimation != null)
    {
      MenuManager.Instance.DisplayBlockPanel();
      yield return starAnimation;
      MenuManager.Instance.HideBlockPanel();
    }
  }

  private void SetCameraToCharacter()
  {
    // Does nothing when no WorldMap is in the scene.
    WorldMap worldMap = FindObjectOfType<WorldMap>();
    if (worldMap != null)
    {
      worldMap.Scroll(Character.position.y);
    }
  }

  private int GetLastUnlockedLevelClamped() =>
    Mathf.Clamp(GameData.GetLastUnlockedLevelUnclamped(), 1, _world.GetTotalLevelCount());

  private IEnumerator TeleportToLevelInternal(int number)
  {
    int level = number;
    yield return new WaitUntil(() => GetLevelIfLoaded(level) != null);
    MapLevel mapLevel = GetLevelIfLoaded(level);

    // A locked target makes the character step back one level at a time, waiting for each waypoint
    // to load, until an unlocked one is found; UpdateMapLevel never marks level 1 locked.
    while (mapLevel.IsLocked)
    {
      level--;
      yield return new WaitUntil(() => GetLevelIfLoaded(level) != null);
      mapLevel = GetLevelIfLoaded(level);
    }

    MonoBehaviourSingleton<FXDatabase>.Instance.PlaceCurrentLevelHalo(FindObjectOfType<WorldMap>().ScrollArea,
      mapLevel.transform.position, -1);

    Character.position = mapLevel.transform.position;
    CharacterLevelIndex = mapLevel.Index;

    // Clears the handle so that no move appears to be in progress.
    m_MoveCoroutine = null;
  }

  private IEnumerator WalkToLevelInternal(int number)
  {
    // IsCharacterMoving doubles as a cancel flag: StopMoveCharacterAndResetPos clears it to cut
    // the walk short and suppress the automatic selection below.
    IsCharacterMoving = true;
    MonoBehaviourSingleton<FXDatabase>.Instance.HideCurrentLevelHalo();

    yield return new WaitUntil(() => GetLevelIfLoaded(number) != null);
    MapLevel mapLevel = GetLevelIfLoaded(number);

    // A locked target is only logged, and the character stays where it is.
    if (mapLevel.IsLocked)
    {
      Debug.Log(string.Format("Can't go to locked level number {0}.", number));
    }
    else
    {
      // When the character is already at the target, it snaps there and the halo is restored
      // without animation.
      if (CharacterLevelIndex == mapLevel.Index)
      {
        Character.position = mapLevel.transform.position;

        MonoBehaviourSingleton<FXDatabase>.Instance.PlaceCurrentLevelHalo(FindObjectOfType<WorldMap>().ScrollArea,
          mapLevel.transform.position, -1);
      }
      else
      {
        while (MenuManager.Instance.IsMenuOpen())
        {
          yield return null;
        }

        MenuManager.Instance.DisplayBlockPanel();

        Coroutine starAnimation = _starBarView.ExecuteStarAnimationIfNeeded(true);
        if (starAnimation != null)
        {
          yield return starAnimation;
        }

        // MoveCharacter animates only from the current waypoint to the next one, and Reset calls
        // this with the target exactly one ahead.
        yield return MoveCharacter(CharacterLevelIndex);
        CharacterLevelIndex = mapLevel.Index;

        _sfxManager.Play(SFX.levelUnlock);
        _fxManager.Play(FX.activeLevel, mapLevel.transform.position);

        MonoBehaviourSingleton<FXDatabase>.Instance.PlaceCurrentLevelHalo(FindObjectOfType<WorldMap>().ScrollArea,
          mapLevel.transform.position, -1);

        yield return new WaitForSeconds(0.5f);

        MenuManager.Instance.HideBlockPanel();

        // Still set only if nothing interrupted the walk; the reached level then opens
        // automatically, unless current stars equal the maximum, once any charm unlock has
        // finished.
        if (IsCharacterMoving)
        {
          IsCharacterMoving = false;

          if (_starInventory.GetCurrentStars() != _starInventory.GetMaxStars())
          {
            yield return new WaitUntil(() => !UnlockCharmFlow.NewCharmUnlocked);
            OnLevelSelected(number, LevelManager.Mode.Normal, mapLevel.Chunk);
          }
        }
      }
    }

    m_MoveCoroutine = null;
    IsCharacterMoving = false;
  }

  private IEnumerator MoveCharacter(int fromWaypointIndex)
  {
    // Catmull-Rom through the waypoints before, at, after and two after the current one, clamped
    // to 0..MaxLevel-1, so at index 0 they are 0, 0, 1, 2. All four must be loaded or the
    // dictionary indexer throws.
    SplineCurve spline = new SplineCurve();

    int cnt = MaxLevel;
    int cur = fromWaypointIndex;
    int nxt = Mathf.Clamp(cur + 1, 0, cnt - 1);
    // Positions are passed as Vector2, so the character's z becomes 0 while it walks.
    spline.ApplyPoints(m_LoadedLevels[Mathf.Clamp(cur - 1, 0, cnt - 1)].transform.position,
      m_LoadedLevels[cur].transform.position,
      m_LoadedLevels[nxt].transform.position,
      m_LoadedLevels[Mathf.Clamp(cur + 2, 0, cnt - 1)].transform.position);

    // len/speed is handed to Utils.ZeroToOne for the t values; at the last level cur and nxt
    // coincide and len is 0.
    float len = Vector3.Distance(m_LoadedLevels[nxt].transform.position, m_LoadedLevels[cur].transform.position);
    float speed = 1f;
    foreach (float t in Utils.ZeroToOne(len / speed))
    {
      Character.transform.position = spline.GetPoint(t);

      // Each step waits at least one frame and pauses while any menu is open.
      do
      {
        yield return null;
      } while (MenuManager.Instance.IsMenuOpen());

      if (!IsCharacterMoving)
      {
        break;
      }
    }

    // Whether the walk finished or was interrupted, the character ends exactly on the next
    // waypoint.
    Character.transform.position = spline.GetPoint(1f);

    RewardItemManager.CheckAvailableChest(GameData.GetLastUnlockedLevelUnclamped());
  }

  /// <summary>
  /// Only clears the flag; the running walk notices at its next step, snaps to the segment end and
  /// skips auto-selection.
  /// </summary>
  public void StopMoveCharacterAndResetPos()
  {
    IsCharacterMoving = false;
  }

  private void OnChunkLoaded(object sender, WorldMap.ChunkDidLoadArgs args)
  {
    // Waypoints get consecutive indices from the chunk's level offset in enumeration order, so
    // offset 40 gives 40, 41, 42 and so on; gold and memory flags are reset on every load.
    int offset = args.World.GetLevelOffset(args.ChunkIndex);
    int count = args.World.Chunks[args.ChunkIndex].LevelCount;
    int i = 0;
    foreach (GameObject mapLevelGO in args.Waypoints)
    {
      MapLevel mapLevel = mapLevelGO.GetComponent<MapLevel>();
      mapLevel.Index = offset + i;
      mapLevel.IsGolden = mapLevel.Index == args.World.GetGoldLevelIndex(args.ChunkIndex);
      mapLevel.IsMemoryMode = false;
      mapLevel.Chunk = args.Chunk;

      m_LoadedLevels[mapLevel.Index] = mapLevel;

      if (m_FriendMarkers.TryGetValue(mapLevel.Index, out GameObject friendMarker))
      {
        friendMarker.transform.position = mapLevelGO.transform.position;
      }

      i++;
    }

    UpdateMapLevels();

    // Listeners get the offset and the chunk's declared level count after all stars and locks are
    // refreshed.
    _didLoadLevels?.Invoke(offset, count);
  }

  private void OnChunkUnloaded(object sender, WorldMap.ChunkWillUnloadArgs args)
  {
    // Raised before removal, so listeners can still look up the waypoints with GetLevelIfLoaded.
    _willUnloadLevels?.Invoke(args.LevelOffset, args.LevelCount);

    foreach (GameObject mapLevelGO in args.Waypoints)
    {
      MapLevel mapLevel = mapLevelGO.GetComponent<MapLevel>();
      m_LoadedLevels.Remove(mapLevel.Index);
    }
  }
}

/// <summary>
/// Immutable payload of LevelSelected: the 1-based level number, the play mode and the waypoint's
/// chunk.
/// </summary>
public class LevelReachedEventArgs : EventArgs
{
  public readonly int Number;
  public readonly WorldChunk Chunk;
  public readonly LevelManager.Mode Mode;

  public LevelReachedEventArgs(int number, LevelManager.Mode mode, WorldChunk chunk)
  {
    Number = number;
    Chunk = chunk;
    Mode = mode;
  }
}
