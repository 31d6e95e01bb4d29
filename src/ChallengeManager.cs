/*
 * Runs a timed challenge as a separate map. On each data sync it looks for the first pooled
 * challenge whose time window is open and whose saved progress is short of its level count, then
 * shows the entry button and counts down. Opening hides the levels map and builds one waypoint per
 * stored position, with level numbers drawn from the seed. It then jumps the character to the
 * current waypoint and launches it. The state methods act as a sequence: OnEnterGame stores
 * progress and zeroes it, OnPreWin or OnRetry rewrite it, and OnMapState compares the result with
 * CurrentLevelSaved to run the win or lose coroutine. Progress is kept per seed in GameData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChallengeManager : MonoBehaviour
{
	private int m_challengeCount;

	[Header("Configuration")]
	[SerializeField]
	private Challenge[] m_challengePool;

	[Header("External")]
	[SerializeField]
	private LevelsMap m_levelsMap;

	[SerializeField]
	private Transform m_character;
	
	[SerializeField]
	private CatTreeButton m_button;

	[Zenject.Inject]
	private RightMenu m_RightMenu;

	[Header("Internal")]
	[SerializeField]
	private ChallengeLevel m_challengeLevelPrefab;

	[SerializeField]
	private GameObject m_view;

	[SerializeField]
	private Transform m_levelsRoot;

	[SerializeField]
	private Image m_background;

	[SerializeField]
	private Transform m_livesUI;

	[SerializeField]
	private CatTreeTimer m_timerUI;

	[SerializeField]
	private Sprite m_ingameBackground;
	
	private bool m_loaded;

	private bool m_ChallengeIsOver;

	Coroutine m_KillApplicationTimer;

	Coroutine m_OnWinLoseCoroutine;

	[Zenject.Inject]
	private FXManager i_fxManager;

	public event Action OnChallengeIsOver;

	private void Start()
	{
		TextAsset text = Resources.Load<TextAsset>("ChallengeCount");
		// The resource holds the number of playable challenge levels, which is the upper bound for
		// the seeded draw in CreateLevels. A missing or non-numeric file throws here.
		m_challengeCount = Int32.Parse(text.text);

		m_button.gameObject.SetActive(false);
		m_RightMenu.UpdateMenu();

		m_view.SetActive(false);
		DestroyLevels();
		{
			// Detection runs on every data sync; OnDestroy unsubscribes this handler.
			NetworkManager.dataManager.OnDataSynched += CheckIfAChallengeIsRunning;
		}
		ResetNotifs();
	}

	public void Open()
	{
		if (!MonoBehaviourSingleton<MenuManager>.Instance.ShouldBlockAction())
		{
			SetChallengeActive(true);
		}
	}

	public void Close()
	{
		SetChallengeActive(false);
	}

	private void OnDestroy()
	{
		NetworkManager.dataManager.OnDataSynched -= CheckIfAChallengeIsRunning;
	}

	public void CheckIfAChallengeIsRunning()
	{
		Challenge challenge = FindRunningChallenge();

		// First time we load a level and aleady doing the challenge
		if (CurrentChallenge == null && challenge != null)
		{
			CurrentChallenge = challenge;
			m_currentLevel = -1;

			if (GameData.GetOpenLevelTest() == 0 && !alreadyShowedPopup)
			{
				StartCoroutine(WaitAndShowPopup());
				alreadyShowedPopup = true;
			}
			StartCoroutine(CountDownChallengeTime());
		}
	}
	/// <summary>
	/// Static, so the info popup is shown at most once per run of the app, across instances.
	/// </summary>
	private static bool alreadyShowedPopup = false;

	IEnumerator WaitAndShowPopup()
	{
		// The info menu is only queued once the shop menu is open.
		yield return new WaitUntil(() => MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<ShopMenu>());
		MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuInfoChallenge>(false);

		yield break;
	}

	Challenge FindRunningChallenge()
	{
		// With the default m_levelOfUnlock of 46, the unclamped last unlocked level must be at
		// least 47.
		bool allowedToStartChallenges = GameData.GetLastUnlockedLevelUnclamped() - 1 >= m_levelOfUnlock;
		if (allowedToStartChallenges)
		{
			foreach (Challenge it in m_challengePool)
			{
				bool inChallengeTimeframe = it.GetRemainingTime().TotalSeconds > 0;
				{
					// A challenge counts as finished when its saved level for this seed equals its
					// number of positions.
					bool challengeNotFinished = GameData.GetCurrentChallengeLevel(it.GetSeed()) != it.levelPositions.Length;
					// Pool order decides which challenge wins: the first match is returned.
					if (inChallengeTimeframe && challengeNotFinished)
					{
						MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.catTree, 0);
						return it;
					}
				}
			}
		}
		return null;
	}

	public bool HasActiveChallenge()
	{
		return CurrentChallenge != null;
	}

	public bool IsPlayerOnChallengeMap()
	{
		return m_loaded;
	}

	private void ResetNotifs()
	{
		NotificationManager.CancelNotification(ENotificationID.CatTreeAvailable1);
		NotificationManager.CancelNotification(ENotificationID.CatTreeAvailable2);

		int index = 0;
		foreach (Challenge challenge in m_challengePool)
		{
			// Notifications fire at noon on the starting day. If that time has passed or the
			// challenge is done, the date moves a week ahead. Only two ids exist, so the third
			// challenge and beyond log an error and get none.
			DateTime date = challenge.GetStartingDay().AddHours(12);
			bool isChallengeCompleted = GameData.GetCurrentChallengeLevel(challenge.GetSeed()) == challenge.levelPositions.Length;
			if (date < DateTime.Now || isChallengeCompleted)
			{
				date += TimeSpan.FromDays(7);
			}

			switch (index)
			{
				case 0:
					NotificationManager.CatTreeChallengeAvailable(date, ENotificationID.CatTreeAvailable1);
					break;

				case 1:
					NotificationManager.CatTreeChallengeAvailable(date, ENotificationID.CatTreeAvailable2);
					break;

				default:
					Debug.LogError("No notifications set for the 3rd challenge and upwards !");
					break;
			}

			index++;
		}
	}

	private WaitForSeconds waitOneSec = new WaitForSeconds(1);

	private IEnumerator CountDownChallengeTime()
	{
		m_button.gameObject.SetActive(true);
		m_RightMenu.UpdateMenu();
		
		TimeSpan remainingTime;
		// The loop runs at least once and ends when at most one second remains. After it, the
		// button hides, the over flag is set and a quit timer starts, which
		// SetChallengeActive(false) can stop.
		do
		{
			remainingTime = CurrentChallenge.GetRemainingTime();
			m_button.SetTimer(remainingTime);
			m_timerUI.SetTimer(remainingTime);
			yield return waitOneSec;
		}
		while (remainingTime.TotalSeconds > 1);

		m_button.gameObject.SetActive(false);
		m_RightMenu.UpdateMenu();
		m_ChallengeIsOver = true;

		m_KillApplicationTimer = StartCoroutine(KillApplicationCoroutine());
	}

	private IEnumerator KillApplicationCoroutine()
	{
		// 12 × 3600 = 43200 seconds, or 12 hours.
		yield return new WaitForSeconds(12 * 3600);
		UnityEngine.Application.Quit();
	}

	private void CompleteChallenge()
	{
		MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.catTree, 3);

        ResetNotifs();
        InitScript.Instance.ItemSourceContext = ItemSource.challengeChest;
        MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<GenericChest>().SetSkin(1);
        GenericChest menu = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<GenericChest>();
        // The third reward is a booster or a powerup with even odds; the booster can include the
        // special reward when couldRewardSuperKitty is set.
        menu.SetRewards(new RewardStack[]
        {
            RewardStack.MakeCoins(CurrentChallenge.rewardCoinCount),
            RewardStack.MakeInfiniteLives(CurrentChallenge.minutesOfUnlimitedLives),
            (UnityEngine.Random.value > 0.5f)? RewardStack.MakeRandomBooster(CurrentChallenge.rewardPowerupOrBoosterCount, CurrentChallenge.couldRewardSuperKitty) : RewardStack.MakeRandomPowerup(CurrentChallenge.rewardPowerupOrBoosterCount)
        });

		MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<GenericChest>(true);
	}

	[SerializeField]
	private int m_levelOfUnlock = 46;

	private int m_currentLevel = -1;

	public int CurrentLevel
	{
		get
		{
			// -1 means not loaded. The getter reads progress for the current seed once and caches
			// it, while the setter writes through to GameData. Both need CurrentChallenge to be
			// set.
			if (m_currentLevel == -1)
			{
				m_currentLevel = GameData.GetCurrentChallengeLevel(CurrentChallenge.GetSeed());
				Debug.Log($"loading progress {CurrentChallenge.GetSeed()} : {m_currentLevel}");
			}
			return m_currentLevel;
		}
		set
		{
			GameData.SetCurrentChallengeLevel(CurrentChallenge.GetSeed(), value);
			m_currentLevel = value;
		}
	}
	
	/// <summary>
	/// Holds the progress from before the level, since OnEnterGame zeroes the stored value during
	/// play.
	/// </summary>
	public int CurrentLevelSaved;

	public Challenge CurrentChallenge;

	public void OnEnterGame()
	{
		m_view.SetActive(false);
		CurrentLevelSaved = CurrentLevel;
		// While playing, the stored progress is 0, so a loss or a quit is recorded as CurrentLevel
		// still being 0.
		CurrentLevel = 0;

		MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.catTree, 1);
	}

	public void OnMapState()
	{
		m_view.SetActive(true);

		// Example: with 3 levels completed, OnEnterGame saves 3 and stores 0. A win sets 4, which
		// takes the win branch. If the value is still 0, the lose branch runs. With a saved value
		// of 0, a value of 0 takes neither branch.
		if (CurrentLevel == 0 && CurrentLevelSaved > 0)
		{
			m_OnWinLoseCoroutine = StartCoroutine(OnLoseOrQuitCoroutine());
		}

		if (CurrentLevel == CurrentLevelSaved + 1)
		{
			m_OnWinLoseCoroutine = StartCoroutine(OnWinCoroutine());
		}
	}

	public void OnPreWin()
	{
		CurrentLevel = CurrentLevelSaved + 1;
	}

	public void OnRetry()
	{
		// Restores the zeroed progress, so OnMapState afterwards takes neither branch.
		CurrentLevel = CurrentLevelSaved;
		GameData.SetLastWatchedVideoCtcSeed(CurrentChallenge.GetSeed());
	}

	private IEnumerator OnWinCoroutine()
	{
		MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.catTree, 2);
		
		yield return WaitMapState();

		MonoBehaviourSingleton<FXDatabase>.Instance.HideCurrentLevelHalo();
		
		// The level just won is CurrentLevel - 1, because OnPreWin already advanced CurrentLevel.
		ChallengeLevel level = m_levelsRoot.GetChild(CurrentLevel - 1).GetComponent<ChallengeLevel>();
		yield return level.SetCompleteCoroutine();
		
		// If levels remain, the character jumps to the next one and launches it. Otherwise the
		// chest is granted, every coroutine on this component stops, including the countdown, and
		// the map closes.
		if (CurrentLevel < CurrentChallenge.levelPositions.Length)
		{
			yield return GotoLevelCoroutine(CurrentLevel, true);
		}
		else
		{
			CompleteChallenge();

			StopAllCoroutines();
			CurrentChallenge = null;
			SetChallengeActive(false);

			if (OnChallengeIsOver != null)
			{
				OnChallengeIsOver();
			}
		}
	}

	public void OnLose()
	{
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuFailedChallenge>().OnLose();
	}

	private IEnumerator OnLoseOrQuitCoroutine()
	{
		yield return WaitMapState();

		MonoBehaviourSingleton<FXDatabase>.Instance.HideCurrentLevelHalo();

		ChallengeLevel[] levels = m_levelsRoot.GetComponentsInChildren<ChallengeLevel>();
		// A loss resets the map: only displayed level 1 is unlocked, and every other level is
		// locked, with LockedExtraLife ones kept as they are.
		foreach (ChallengeLevel level in levels)
		{
			if (level.DisplayedIndex == 1)
			{
				level.SetLocked(false);
			}
			else
			{
				level.SetLocked(true);
			}
		}

		// If the countdown ended during the level, the challenge closes on return instead of
		// jumping back to the first level.
		if (m_ChallengeIsOver)
		{
			m_ChallengeIsOver = false;
			CurrentChallenge = null;
			SetChallengeActive(false);

			if (OnChallengeIsOver != null)
			{
				OnChallengeIsOver();
			}
		}
		else
		{
			yield return GotoLevelCoroutine(CurrentLevel, true);
		}
	}

	private IEnumerator WaitMapState()
	{
		// WaitUntil is itself an IEnumerator, so callers yield on it to wait for the map state.
		return new WaitUntil(() => OBTETEC.GameLoop.State == GameState.Map);
	}

	private void SetChallengeActive(bool active)
	{
		m_loaded = active;
		m_levelsMap.gameObject.SetActive(!active);
		m_view.SetActive(active);

		// Analytics
		OBTETEC.GameLoop.ReplaceLevelsMapByChallengeOrViceVersa(active);

		if (active)
		{
			CreateLevels();
			StartCoroutine(GotoLevelCoroutine(CurrentLevel, true));
		}
		else
		{
			DestroyLevels();
			if (m_KillApplicationTimer != null)
			{
				StopCoroutine(m_KillApplicationTimer);
			}
			if (m_OnWinLoseCoroutine != null)
			{
				StopCoroutine(m_OnWinLoseCoroutine);
			}

			// CurrentChallenge is a ScriptableObject, so it converts to bool through Unity's null
			// check. The button shows only while a challenge is set and its time has not run out.
			m_button.gameObject.SetActive(CurrentChallenge && !m_ChallengeIsOver);
			m_RightMenu.UpdateMenu();
			MonoBehaviourSingleton<FXDatabase>.Instance.ResetHalo();
		}
	}

	private void CreateLevels()
	{
		foreach (Transform child in m_levelsRoot.transform)
		{
			Destroy(child.gameObject);
		}

		int challengeHash = CurrentChallenge.GetSeed();

		// The same seed always draws the same distinct level numbers, from 0 up to but not
		// including m_challengeCount.
		int[] drawn = GetRandomWithoutDuplicate(challengeHash, m_challengeCount, CurrentChallenge.levelPositions.Length);

		for (int i = 0; i < CurrentChallenge.levelPositions.Length; i++)
		{
			// A level beyond the highest one reached still holds an extra life. For example, with
			// a maximum of 2, index 3 and up show LockedExtraLife unless they are the current
			// level.
			int maxReachedLevel = GameData.GetMaxChallengeLevel(challengeHash);
			bool extraLifeUnlocked = i > maxReachedLevel;

			ChallengeLevel level = Instantiate(m_challengeLevelPrefab);
			ChallengeLevel.ProgressState state = (i == CurrentLevel) ? ChallengeLevel.ProgressState.Unlocked :
				(i < CurrentLevel) ? ChallengeLevel.ProgressState.Completed : extraLifeUnlocked ? ChallengeLevel.ProgressState.LockedExtraLife : ChallengeLevel.ProgressState.Locked;

			level.transform.SetParent(m_levelsRoot.transform, false);

			level.transform.position = CurrentChallenge.levelPositions[i];

			// Displayed numbers start at 1, and the played level is the drawn value plus 1.
			// difficultyByLevel and additionalMovesByLevel must be at least as long as
			// levelPositions.
			level.Setup(i + 1, drawn[i] + 1, CurrentChallenge.levelPositions.Length, m_ingameBackground, state, CurrentChallenge.difficultyByLevel[i], CurrentChallenge.additionalMovesByLevel[i]);

			if (state == ChallengeLevel.ProgressState.Unlocked)
			{
				m_character.position = level.transform.position;
				MonoBehaviourSingleton<FXDatabase>.Instance.PlaceCurrentLevelHalo(m_view.transform, level.transform.position);
			}
		}
	}

	private void DestroyLevels()
	{
		foreach (Transform child in m_levelsRoot.transform)
		{
			Destroy(child.gameObject);
		}
	}

	private IEnumerator GotoLevelCoroutine(int levelIndex, bool openLevelAtEnd = false)
	{
		ChallengeLevel level = GetChallengeLevel(levelIndex);

		m_character.DOComplete();
		yield return m_character.DOJump(level.transform.position, 1.5f, 1, 0.7f).SetEase(Ease.Linear).WaitForCompletion();

		// The map may have closed during the jump; returning here keeps the FX and the launch off
		// the normal map.
		if (!m_loaded)
		{
			yield break;
		}

		i_fxManager.Play(FX.activeLevel, level.transform.position);

		MonoBehaviourSingleton<FXDatabase>.Instance.PlaceCurrentLevelHalo(m_view.transform, level.transform.position);
        
		level.SetLocked(false);

		int challengeHash = CurrentChallenge.GetSeed();
		// Reaching a level beyond the recorded maximum flies its extra life to the lives UI,
		// records the new maximum and adds one life. Revisiting a level skips this.
		if (CurrentLevel > GameData.GetMaxChallengeLevel(challengeHash))
		{
			// COLLECT EXTRALIVE
			yield return level.CollectExtraLifeCoroutine(m_livesUI.position);
			GameData.SetMaxChallengeLevel(challengeHash, CurrentLevel);

			InitScript.Instance.AddLife(1);
			yield return m_livesUI.transform.DOPunchScale(m_livesUI.transform.localScale, 0.2f, 10, 1f).WaitForCompletion();
		}

		yield return new WaitForSeconds(0.6f);

		if (!m_loaded)
		{
			yield break;
		}

		if (openLevelAtEnd)
		{
			level.Launch();
		}
	}

	public ChallengeLevel GetChallengeLevel(int challengeLevelIndex)
	{
		// Negative indices clamp to the first level. Waypoints match by displayed index, which is
		// one more than the zero-based index, and the result is null if none matches.
		if (challengeLevelIndex <= 0)
		{
			challengeLevelIndex = 0;
		}

		foreach (Transform child in m_levelsRoot.transform)
		{
			ChallengeLevel level = child.GetComponent<ChallengeLevel>();

			if (level.DisplayedIndex == challengeLevelIndex + 1)
			{
				return level;
			}
		}
		return null;
	}

	public Vector3 GetLevelScale()
	{
		return m_challengeLevelPrefab.transform.localScale;
	}

	private static int[] GetRandomWithoutDuplicate(int seed, int maxValue, int length)
	{
		// Draws length distinct values in [0, maxValue) by redrawing duplicates, and the same seed
		// gives the same values. If length exceeded maxValue, the loop could never finish, hence
		// the throw.
		var randoms = new int[length];
		var hashSet = new HashSet<int>();
		var random = new System.Random(seed);
		if (length > maxValue)
			throw new ArgumentOutOfRangeException("Length cannot exceed maxValue");

		for (int i = 0; i < length; i++)
		{
			do
			{
				randoms[i] = random.Next(0, maxValue);
			}
			while (!hashSet.Add(randoms[i]));
		}
		return randoms;
	}
}
