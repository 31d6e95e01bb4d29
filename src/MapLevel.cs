/*
 * Drives one level waypoint on the world map: LevelsMap sets the index, lock, gold, star and chunk
 * fields, then UpdateAppearance turns them into star icons, paw sprite, gift and scale. Tapping
 * the paw goes through SelectLevel to LevelsMap.OnLevelSelected unless touch input is locked or
 * the map is scrolling.
 */
using System;
using UnityEngine;
using OBTETEC;
using UnityEngine.UI;
using ExtensionMethods;

public class MapLevel : PooledObject
{
  [SerializeField] private Sprite NormalSprite;
  [SerializeField] private Sprite NormalLockedSprite;
  [SerializeField] private Sprite GoldenSprite;
  [SerializeField] private Sprite GoldenLockedSprite;
  [SerializeField] private Sprite NostalgicSprite;
  [SerializeField] private GameObject Gift;
  [SerializeField] private Transform Star1;
  [SerializeField] private Transform Star2;
  [SerializeField] private Transform Star3;
  [SerializeField] private Text Text;
  [SerializeField] private Button Paw;

  [HideInInspector] public bool IsLocked;
  [HideInInspector] public bool IsGolden;
  [HideInInspector] public bool IsMemoryMode;
  [HideInInspector] public int StarCount;
  [HideInInspector] public float CatOnTheMapSizeMultiplier = 1f;
  [HideInInspector] public WorldChunk Chunk;

  private int m_Index;
  private Vector3 m_InitialScale;

  private void Awake()
  {
    // The base scale is cached so that each UpdateAppearance multiplies it afresh: a multiplier of
    // 1.5 applied twice stays 1.5, not 2.25.
    m_InitialScale = Paw.transform.localScale;
  }

  private void Start()
  {
    Paw.onClick.AddListener(HandleSelectLevel);
  }

  public int Index
  {
    set
    {
      m_Index = value;
      // The label shows the 1-based Number, refreshed whenever Index is set.
      Text.text = Number.ToString();
    }
    get => m_Index;
  }

  [HideInInspector]
  public int Number => m_Index + 1;

  public void UpdateAppearance()
  {
    // A StarCount of 0 or -1 shows no stars.
    Star1.gameObject.SetActive(StarCount >= 1);
    Star2.gameObject.SetActive(StarCount >= 2);
    Star3.gameObject.SetActive(StarCount >= 3);

    // Memory mode overrides the sprite; otherwise lock and gold pick one of four sprites, and the
    // gift appears only on locked golden levels.
    if (IsMemoryMode)
    {
      Paw.GetComponent<Image>().sprite = NostalgicSprite;
    }
    else
    {
      Paw.GetComponent<Image>().sprite = !IsLocked
        ? (!IsGolden ? NormalSprite : GoldenSprite)
        : (!IsGolden ? NormalLockedSprite : GoldenLockedSprite);
    }

    Gift.SetActive(IsLocked && IsGolden);
    Paw.transform.localScale = m_InitialScale * CatOnTheMapSizeMultiplier;
  }

  public Transform GetPaw()
  {
    return Paw.transform;
  }

  public void HideStars()
  {
    Star1.gameObject.SetActive(false);
    Star2.gameObject.SetActive(false);
    Star3.gameObject.SetActive(false);
  }

  /// <summary>
  /// ignoreScrolling lets code select a level while the map still scrolls, but the touch lock
  /// always blocks.
  /// </summary>
  public void SelectLevel(bool ignoreScrolling = false)
  {
    if (MonoBehaviourSingleton<TouchLockSingletonAdapter>.Instance.TouchLock.IsLocked)
      return;

    WorldMapScrolling scrollingCpt;
    if (!ignoreScrolling && (scrollingCpt = FindObjectOfType<WorldMapScrolling>()) && scrollingCpt.IsScrolling)
      return;

    LevelManager.Mode mode = IsMemoryMode ? LevelManager.Mode.Memory : LevelManager.Mode.Normal;
    LevelsMap.OnLevelSelected(Number, mode, Chunk);
  }

  private void HandleSelectLevel()
  {
    SelectLevel();
  }
}
