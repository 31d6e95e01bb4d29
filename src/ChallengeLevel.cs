/*
 * Drives one waypoint on the challenge map. ChallengeManager calls Setup with the waypoint's
 * numbers, state, difficulty and extra moves, and later calls SetLocked, SetCompleteCoroutine or
 * CollectExtraLifeCoroutine as progress changes. SetState is the single place that maps a state to
 * the paw sprite, the checkmark and the extra-life icon. Launch hands this instance to every
 * challenge menu before queueing the play menu, so those menus can refer back to it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class ChallengeLevel : MonoBehaviour, IPointerClickHandler
{
	public enum ProgressState
	{
		Locked,
		LockedExtraLife,
		Unlocked,
		Completed
	}

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private Image m_extraLifeRenderer;

	[SerializeField]
	private Image m_checkmarkRenderer;

	[SerializeField]
	private Image m_PawImage;

	public int DisplayedIndex { get; private set;}

	public int LevelsToGo { get; private set; }

	[Header("Waypoint sprites")]
	[SerializeField]
	private Sprite NormalSprite;

	[SerializeField]
	private Sprite NormalLockedSprite;

	[SerializeField]
	private Sprite GoldenSprite;

	[SerializeField]
	private Sprite GoldenLockedSprite;

	private int m_index;

	private int m_AdditionalMoves;

	private Sprite m_background;

	private ProgressState m_State;

	private GameDifficulty m_Difficulty;

	private Vector3 m_extraLifeInitialPos;

	void OnEnable()
	{
		// The position is saved here and restored in OnDisable, because Update overwrites
		// anchoredPosition every frame as an offset from it.
		m_extraLifeInitialPos = m_extraLifeRenderer.rectTransform.anchoredPosition;
	}

	void OnDisable()
	{
		m_extraLifeRenderer.rectTransform.anchoredPosition = m_extraLifeInitialPos;
	}

	private void Update()
	{
		if (m_extraLifeRenderer.gameObject.activeInHierarchy)
		{
			// t is the fraction of a 3.6-second cycle: 100 degrees per second in radians, wrapped
			// to 0..2π, then divided by 2π.
			float t = Mathf.Repeat(Time.time * 100f * Mathf.Deg2Rad, 2 * Mathf.PI) / (2 * Mathf.PI);
			// Blends a 40% cosine ease with 60% linear motion, so t still runs from 0 to 1 but
			// slows near both ends.
			t = -0.5f * (Mathf.Cos(Mathf.PI * t) - 1) * 0.4f + t * (1 - 0.4f);
			t *= 2 * Mathf.PI;
			// The shift makes Sin(t) equal -1 at the start, so each loop begins at the bottom of
			// the path.
			t -= Mathf.PI / 2;

			// The offset traces an ellipse scaled by 11.2: x spans ±6.72 and y runs from -5.6 to
			// 16.8.
			m_extraLifeRenderer.rectTransform.anchoredPosition = m_extraLifeInitialPos + new Vector3(Mathf.Cos(t) * 0.6f, 0.5f + Mathf.Sin(t), 0) * 0.04f * 280;
			// Squash and stretch of up to 10%: the icon is wider and shorter at the bottom, and
			// narrower and taller at the top.
			m_extraLifeRenderer.rectTransform.localScale = new Vector3(1f - Mathf.Sin(t) * 0.1f, 1f + Mathf.Sin(t) * 0.1f, 0f);
		}
	}

	public void Setup(int displayedIndex, int levelIndex, int levelCount, Sprite background, ProgressState state, GameDifficulty difficulty, int additionalMoves)
	{
		m_index = levelIndex;
		m_background = background;
		DisplayedIndex = displayedIndex;
		m_levelText.text = displayedIndex.ToString();
		// Counts this level and those after it. With 10 levels, displayed index 10 gives 1, which
		// makes SetState pick the golden sprites.
		LevelsToGo = levelCount - displayedIndex + 1;
		m_Difficulty = difficulty;
		m_AdditionalMoves = additionalMoves;
		SetState(state);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		bool isOpen = MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<MenuPlayChallenge>();
		// Only an unlocked waypoint launches, and only while the play menu is closed; otherwise
		// the paw flashes grey and back.
		if (m_State == ProgressState.Unlocked && !isOpen)
		{
			Launch();
			transform.DOPunchScale(Vector3.one * 1.1f, 0.5f, 0, 0.3f);
		}
		else
		{
			m_PawImage.DOComplete();
			m_PawImage.DOColor(Color.grey, 0.1f).SetLoops(2, LoopType.Yoyo);
		}
	}

	public void Launch()
	{
		if (MonoBehaviourSingleton<MenuManager>.Instance.IsMenuOpen())
		{
			return;
		}

		// Analytics
		OBTETEC.GameLoop.MenuPlayEvent();

		// Extra moves are added after LoadLevel, on top of the move count that the load produced.
		GameData.SetOpenLevel(m_index);
		LevelManager.Instance.LoadLevel(LevelManager.Mode.Normal, null, m_background);
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPlayChallenge>().ChallengeLevel = this;
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCompleteChallenge>().ChallengeLevel = this;
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuPauseChallenge>().ChallengeLevel = this;
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuFailedChallenge>().ChallengeLevel = this;
        PrePlayBannerMenu.Instance.ChallengeLevel = this;

		// Handling additional moves
		Debug.Log($"Base move count {LevelManager.Instance.RemainingMoves}");
		LevelManager.Instance.RemainingMoves += m_AdditionalMoves;
		Debug.Log($"New move count : {LevelManager.Instance.RemainingMoves}");
		
		OBTETEC.GameDirector.Instance.SetDifficulty(m_Difficulty);

		MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPlayChallenge>(false);
	}

	public void SetLocked(bool locked)
	{
		// Locking keeps a LockedExtraLife state so its icon stays shown. Unlocking always sets
		// Unlocked, even from Completed.
		if (locked)
		{
			// If the button is already at locked state we don't update anything
			if (m_State != ProgressState.Locked && m_State != ProgressState.LockedExtraLife)
			{
				SetState(ProgressState.Locked);
			}
		}
		else
		{
			SetState(ProgressState.Unlocked);
		}
	}

	public IEnumerator CollectExtraLifeCoroutine(Vector3 targetPos)
	{
		Transform tr = m_extraLifeRenderer.transform;
		yield return MonoBehaviourSingleton<FXDatabase>.Instance.PlayCollect(m_extraLifeRenderer.sprite, tr, targetPos);
		yield break;
	}

	public IEnumerator SetCompleteCoroutine()
	{
		SetState(ProgressState.Completed);
		// SetState has just activated the checkmark, so it is made transparent in the same frame
		// and then faded in over one second.
		Color transparent = m_checkmarkRenderer.color;
		transparent.a = 0;
		m_checkmarkRenderer.color = transparent;
		Sequence seq = DOTween.Sequence();
		seq.Join(m_checkmarkRenderer.DOFade(1f, 1f));
		seq.SetEase(Ease.InCirc);
		yield return seq.WaitForCompletion();
	}

	private void SetState(ProgressState value)
	{
		m_State = value;
		bool locked = value == ProgressState.Locked || value == ProgressState.LockedExtraLife;

		m_PawImage.sprite = LevelsToGo == 1 ?
			(locked ? GoldenLockedSprite : GoldenSprite) :
			(locked ? NormalLockedSprite : NormalSprite);

		m_checkmarkRenderer.gameObject.SetActive(value == ProgressState.Completed);

		bool extraLifeProgress = value == ProgressState.LockedExtraLife;
		m_extraLifeRenderer.gameObject.SetActive(extraLifeProgress);
	}

	public Transform GetPaw()
	{
		return m_PawImage.transform;
	}
}
