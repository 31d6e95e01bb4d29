/*
 * Drives a horizontal carousel of cat skin previews: opening slides the panel up, gives the
 * preview wrappers consecutive skin indices in screen order, then scrolls to a target cat. Drags
 * move one shared container in world space, and after release an inertia glide ends on a 0.5-unit
 * slot, one slot per cat. Skin indices from -1 upward are normal skins, and indices below -1 are
 * premium skins. m_MiddleSkinIndex holds the carousel's centre; GetNextLeftIndex/GetNextRightIndex
 * move it by one. The pop, scroll and petting flags gate dragging and closing, and the class also
 * hands out pillow sprites from used and unused pools.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using System;
using System.Collections;

public class CatSelectorMenu : Menu, IDragHandler, IEndDragHandler, IBeginDragHandler
{
	[Inject]
	private OBTETEC.TouchLock i_touchLock;

	[Inject]
	private CatUnlockedBehaviour i_catUnlockedBhv;

	[Header("Sprite ref")]
	[SerializeField]
	private List<Sprite> m_Pillows;
	[SerializeField]
	private List<Sprite> m_PremiumPillows;
	/// <summary>
	/// Pools used to spread pillow sprites across previews; a sprite lives in either the used or
	/// the unused list of its kind, starting all unused in Awake.
	/// </summary>
	private List<Sprite> m_UsedPillows = new List<Sprite>();
	private List<Sprite> m_UnusedPillows = new List<Sprite>();
	private List<Sprite> m_UsedPremiumPillows = new List<Sprite>();
	private List<Sprite> m_UnusedPremiumPillows = new List<Sprite>();
	[SerializeField]
	private Sprite m_Shadow;
	[SerializeField]
	private Sprite m_BlueShadow;
	[SerializeField]
	private Sprite m_Notification;

	[SerializeField]
	private Sprite m_SilverPostcard, m_GoldPostcard, m_LockPostcard, m_PremiumLockPostcard;

	[Header("Menu ref")]
	[SerializeField]
	public List<SelectableCat> m_PreviewCatWrappers;
	[SerializeField]
	public GameObject m_PreviewCatPrefab, m_CatContainer;
	[SerializeField]
	public Transform m_MinPos, m_MaxPos;

	[SerializeField]
	private GameObject m_SelectedIcon;

	public PlayerAvatarBubble m_AvatarBubble;

	public int m_SelectedCatIndex;

	private RectTransform m_RectTransform;

	private RectTransform RectTransform
	{
		get
		{
			if (m_RectTransform == null)
			{
				m_RectTransform = GetComponent<RectTransform>();
			}
			return m_RectTransform;
		}
	}

	/// <summary>
	/// Start and target of the inertia glide that Update interpolates after a drag ends.
	/// </summary>
	private Vector3 m_EndDragEndPosition = Vector3.zero;
	private Vector3 m_EndDragBeginPosition = Vector3.zero;
	/// <summary>
	/// Skin index of the centre preview; opening assigns m_MiddleSkinIndex - 2 to the leftmost
	/// wrapper.
	/// </summary>
	private int m_MiddleSkinIndex = -1;
	private Vector2 m_StartDragPos = Vector2.zero;

	/// <summary>
	/// Pointer travel in screen pixels a drag must exceed before the container starts to follow it,
	/// so taps on previews are not read as scrolls.
	/// </summary>
	private float m_MinDragBeforeScroll = 30f;
	public bool m_IsPopping = false;
	private bool m_EndScrolling = false;
	private bool m_Drag = false;
	private float m_InertiaStartTime;
	private float m_EndScrollingTime = 0.5f;

	public bool m_ScrollLocked = false;
	private bool m_StartDragInsideCatSelector = false;
	private bool m_StartDragInsideCatPreviewButton = false;
	public bool m_SelectionLocked = false;
	private bool m_IsPetting = false;

	public bool IsPetting
	{
		get => m_IsPetting;
		set => m_IsPetting = value;
	}

	/// <summary>
	/// True from a begin-drag inside the selector until its end-drag, so a swipe here does not also
	/// pan the map.
	/// </summary>
	public override bool BlockMapScrolling()
	{
		return m_StartDragInsideCatSelector;
	}

	public override bool BlockAction()
	{
		return IsScrolling();
	}

	/// <summary>
	/// Slides the panel 400 units down over 0.5 s and only closes the menu once the slide
	/// completes.
	/// </summary>
	public override void OnAction()
	{
		RectTransform.DOAnchorPosY(-400, 0.5f).OnComplete(() => MenuManager.Instance.CloseMenu(this));
	}

	public override bool ShouldBlockInput()
	{
		return false;
	}

	protected override bool HasTweenAnimation()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		// Copies so that moving sprites between pools never alters the serialized source lists.
		m_UnusedPillows = m_Pillows.ToList();
		m_UnusedPremiumPillows = m_PremiumPillows.ToList();

		m_SelectedCatIndex = GameData.GetSkin();
	}

	protected override void OpenWindowInternal()
	{
		base.OpenWindowInternal();

		// The block panel shown here is hidden only at the end of ScrollToCat, so input stays
		// blocked through the slide-in and the first scroll.
		MenuManager.Instance.DisplayBlockPanel();
		m_IsPopping = true;
		RectTransform.DOAnchorPosY(0, 0.5f).OnComplete(() =>
		{
			ScrollToWanted();
			m_IsPopping = false;
		});

		// Wrappers are sorted by world x so index i gets skin m_MiddleSkinIndex - 2 + i, left to
		// right.
		InitLimitPosition();

		int skinIndex = m_MiddleSkinIndex - 2;
		m_PreviewCatWrappers = m_PreviewCatWrappers.OrderBy(T => T.transform.position.x).ToList();
		for (int i = 0; i < m_PreviewCatWrappers.Count; ++i)
		{
			m_PreviewCatWrappers[i].ActiveCat();
			m_PreviewCatWrappers[i].ActiveShadow();

			// Indices of -1 and above map to normal skins unchanged; below that they map to
			// premium, e.g. -2 becomes premium 0 and -5 becomes premium 3.
			int newSkinIndex = skinIndex >= -1 ? skinIndex : Mathf.Abs(skinIndex) - 2;
			SkinType skinType = skinIndex >= -1 ? SkinType.Normal : SkinType.Premium;
			m_PreviewCatWrappers[i].UpdatePreview(newSkinIndex, skinType);

			// Slots outside the skin range are hidden, e.g. with 3 premium cats anything below -4
			// or at/above the world count.
			if (skinIndex < -PremiumCatManager.GetTotalPremiumCats() - 1 || skinIndex >= GameData.GetWorldCount())
			{
				m_PreviewCatWrappers[i].gameObject.SetActive(false);
			}
			else
			{
				if (skinType == SkinType.Premium) newSkinIndex = PremiumCatManager.GetNextPremiumCatIndex(newSkinIndex);
				if (GameData.IsSelectedCat(newSkinIndex, skinType))
				{
					SelectCat(m_PreviewCatWrappers[i]);
				}
			}

			m_PreviewCatWrappers[i].AdjustCat();
			++skinIndex;
		}
	}

	/// <summary>
	/// Re-applies visibility and the selected marker using the indices the wrappers already hold,
	/// without reassigning them; called after a stacked menu closes.
	/// </summary>
	private void UpdateCatSelection()
	{
		foreach (SelectableCat cat in m_PreviewCatWrappers)
		{
			cat.ActiveCat();
			cat.ActiveShadow();

			if (cat.SkinIndex < -PremiumCatManager.GetTotalPremiumCats() - 1 || cat.SkinIndex >= GameData.GetWorldCount())
			{
				cat.gameObject.SetActive(false);
			}
			else if (GameData.IsSelectedCat(cat.SkinIndex, cat.SkinType))
			{
				SelectCat(cat);
			}
			cat.AdjustCat();
		}
	}

	public override void OnCloseButtonOrOverlayClicked()
	{
		// Closing is ignored while the panel slides or the carousel moves, so the close tween
		// never overlaps a scroll.
		if (m_IsPopping || IsScrolling())
		{
			return;
		}

		base.OnCloseButtonOrOverlayClicked();
	}

	protected override void CloseWindowInternal()
	{
		AdjustAllCat();
		
		// Stops any inertia glide so Update cannot keep moving the container while the panel
		// slides away.
		m_EndScrolling = false;
		m_IsPopping = true;
		RectTransform.DOAnchorPosY(-400, 0.5f).OnComplete(() =>
		{
			m_IsPopping = false;
			OnTweenAnimationEnd();
		});

		base.CloseWindowInternal();
	}

	private void InitLimitPosition()
	{
		// Keeps the container's viewport y and depth, but places the limits at viewport x -0.1 and
		// 1.1, just beyond both screen edges.
		Vector3 position = Camera.main.WorldToViewportPoint(m_CatContainer.transform.position);
		position.x = 0f;

		m_MinPos.position = Camera.main.ViewportToWorldPoint(position - Vector3.right * 0.1f);
		m_MaxPos.position = Camera.main.ViewportToWorldPoint(position + Vector3.right * 1.1f);
	}

	private void ScrollToWanted()
	{
		// Target defaults to the centre, is replaced by the first new normal cat if any, and both
		// yield to the tutorial's postcard index when the tutorial conditions hold.
		int skinIndex = m_MiddleSkinIndex;
		bool newCatAvailable = GameData.NewCatAvailable();

		if (newCatAvailable)
		{
			for (int i = 0; i < GameData.GetWorldCount(); ++i)
			{
				if (GameData.IsANewCat(i, SkinType.Normal))
				{
					skinIndex = i;
					break;
				}
			}
		}
		
		if (!GameData.HasDoneCatSelectorTutorial() && GameData.GetLastUnlockedLevelUnclamped() > 5 && GameData.GetLastUnlockedPostcardIndex() >= 0)
		{
			StartCoroutine(ScrollToCat(GameData.GetLastUnlockedPostcardIndex(), false));
		}
		else
		{
			StartCoroutine(ScrollToCat(skinIndex, false));
		}
	}

	IEnumerator ScrollToCat(int _SkinIndex, bool _Instant = false)
	{
		m_ScrollLocked = true;

		// Each cat is 0.5 units apart, so the container moves by -0.5 × (target - middle).
		// Example: middle -1, target 3 gives scrolledIndex 3, a shift of -2 units, and a duration
		// of clamp(0.3, 0.5, 3) = 0.5 s.
		int scrolledIndex = _SkinIndex - m_MiddleSkinIndex - 1;
		float timeToScroll = !_Instant ? Mathf.Clamp(scrolledIndex * 0.1f, 0.5f, 3f) : 0f;
		float startTime = Time.time;
		Vector3 startPos = m_CatContainer.transform.position;
		float wantedXPos = startPos.x - 0.5f * (scrolledIndex + 1);

		bool goRight = wantedXPos > startPos.x;
		bool isNewCat = GameData.IsANewCat(_SkinIndex, SkinType.Normal);

		// With _Instant the duration is 0, so the ratio is NaN or infinite and the loop is
		// skipped, jumping straight to the snap below.
		while ((Time.time - startTime) / timeToScroll < 1f)
		{
			Vector3 wantedPos = m_CatContainer.transform.position;
			wantedPos.x = Mathf.Lerp(startPos.x, wantedXPos, (Time.time - startTime) / timeToScroll);
			m_CatContainer.transform.position = wantedPos;
			AdjustAllCat();
			HapticFeedback(goRight);
			yield return null;
		}

		m_ScrollLocked = false;

		// The lerp may stop short of the target on its last frame, so the position is snapped to
		// the nearest slot afterwards.
		Vector3 quickSnapPos = m_CatContainer.transform.position;
		quickSnapPos.x = GetSnappedPosX(quickSnapPos.x);
		m_CatContainer.transform.position = quickSnapPos;
		AdjustAllCat();
		HapticFeedback(goRight);

		foreach (SelectableCat cat in m_PreviewCatWrappers)
		{
			cat.CheckIsOnTheMiddle();
		}

		if (!GameData.HasDoneCatSelectorTutorial() && GameData.GetLastUnlockedLevelUnclamped() > 5 && GameData.GetLastUnlockedPostcardIndex() >= 0)
		{
			FindObjectOfType<CatSelectorTuto>().LaunchTuto();
		}
		else if (isNewCat)
		{
			// The middle element of the x-sorted wrappers is the centred cat that the scroll just
			// landed on.
			m_currentlyEnlarged = m_PreviewCatWrappers.OrderBy(T => T.transform.position.x).ElementAt(m_PreviewCatWrappers.Count / 2);
			m_currentlyEnlarged.SetLarge(true, () => { });
			// Touch stays locked until the unlock panel's callback has shrunk the cat back, and
			// that callback releases the same lock handle.
			m_catUnlockedPanelLock = i_touchLock.Lock("Cat Unlocked");
			i_catUnlockedBhv.gameObject.SetActive(true);
			i_catUnlockedBhv.SetCallback(() =>
			{
				m_currentlyEnlarged.SetLarge(false, () =>
				{
					m_currentlyEnlarged = null;
					i_touchLock.Unlock(m_catUnlockedPanelLock);
				});
				i_catUnlockedBhv.gameObject.SetActive(false);
			});
		}

		MenuManager.Instance.HideBlockPanel();
	}

	/// <summary>
	/// Rounds to the nearest multiple of 0.5, keeping the sign of %: 1.3 has remainder 0.3 and goes
	/// to 1.5, -1.3 has remainder -0.3 and goes to -1.5, and 1.1 goes to 1.0.
	/// </summary>
	private float GetSnappedPosX(float _BaseValue)
	{
		float modulo = _BaseValue % 0.5f;
		bool isPositiveValue = _BaseValue > 0f;

		if (Mathf.Abs(modulo) > 0.25f)
		{
			if (!isPositiveValue)
				_BaseValue -= modulo + 0.5f;
			else
				_BaseValue -= modulo - 0.5f;
		}
		else
		{
			_BaseValue -= modulo;
		}

		return _BaseValue;
	}

	/// <summary>
	/// Parents the shared selected icon to the chosen preview, 70 local units above it; only one
	/// preview can carry the icon at a time.
	/// </summary>
	public void SelectCat(SelectableCat _Cat, bool _QuickScale = true, bool _DeactiveShadow = true)
	{
		_Cat.ActiveCat(false);
		if (_DeactiveShadow)
			_Cat.ActiveShadow(false);

		m_SelectedCatIndex = _Cat.GetCatIndex();
		m_SelectedIcon.SetActive(true);
		m_SelectedIcon.transform.SetParent(_Cat.gameObject.transform);
		m_SelectedIcon.transform.localPosition = Vector3.zero + Vector3.up * 70f;
		if (!_QuickScale)
			m_SelectedIcon.transform.DOScale(1f, 0.2f);
		else
			m_SelectedIcon.transform.localScale = Vector3.one;
	}

	public void UnselectCat(SelectableCat _Cat, bool _QuickScale = true, bool _ActiveShadow = true)
	{
		_Cat.ActiveCat();
		if (_ActiveShadow)
			_Cat.ActiveShadow();

		// The animated path deactivates the icon only after the 0.2 s shrink ends; the quick path
		// does it at once.
		if (!_QuickScale)
			m_SelectedIcon.transform.DOScale(0f, 0.2f).OnComplete(() =>
			{
				m_SelectedIcon.SetActive(false);
			});
		else
		{
			m_SelectedIcon.transform.localScale = Vector3.zero;
			m_SelectedIcon.SetActive(false);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (m_ScrollLocked || m_IsPopping || m_StartDragInsideCatPreviewButton || m_IsPetting || _touchLock.IsLocked)
		{
			return;
		}

		if (!m_Drag)
		{
			if ((m_StartDragPos - eventData.position).magnitude > m_MinDragBeforeScroll)
			{
				m_Drag = true;
			}
			else
			{
				return;
			}
		}

		MoveCatContainer(eventData.delta * 0.5f);

		// Keeps at most six recent deltas for the release speed average.
		if (m_LastsDeltaMove.Count > 5)
			m_LastsDeltaMove.RemoveAt(0);

		m_LastsDeltaMove.Add(eventData.delta);
	}

	/// <summary>
	/// Moves in screen space so the container follows the finger in pixels, then maps back using
	/// the depth returned by WorldToScreenPoint.
	/// </summary>
	private void MoveCatContainer(Vector3 _DeltaMove)
	{
		float limitDeltaMove = 100f;
		_DeltaMove.x = Mathf.Clamp(_DeltaMove.x, -limitDeltaMove, limitDeltaMove);

		Vector3 newPos = Camera.main.WorldToScreenPoint(m_CatContainer.transform.position);
		newPos += new Vector3(_DeltaMove.x, 0f);

		Vector3 replacementInGameWorld = Camera.main.ScreenToWorldPoint(newPos);
		m_CatContainer.transform.position = replacementInGameWorld;

		float marginLimit = 0.2f;

		Vector3 clampedPosition = m_CatContainer.transform.position;
		// Allows a 0.2-unit overshoot past the end slots during the drag, e.g. 10 worlds and 4
		// premium cats give [-5.2, 2.2]; the inertia target has no such margin.
		clampedPosition.x = Mathf.Clamp(clampedPosition.x, -(GameData.GetWorldCount() * 0.5f) - marginLimit, PremiumCatManager.GetTotalPremiumCats() * 0.5f + marginLimit);
		m_CatContainer.transform.position = clampedPosition;

		AdjustAllCat();
		HapticFeedback(_DeltaMove.x > 0.0f);
	}

	private float m_LastFeedbackValue;


	/// <summary>
	/// Fires one selection tick each time the container passes 0.5 units beyond the last tick in
	/// the travel direction, then records the snapped slot as the new reference.
	/// </summary>
	private void HapticFeedback(bool _GoRight)
	{
		float snappedPosValue = GetSnappedPosX(m_CatContainer.transform.position.x);
		if (_GoRight)
		{
			if (m_CatContainer.transform.position.x > m_LastFeedbackValue + 0.5f)
			{
				m_LastFeedbackValue = snappedPosValue;
				TapticPlugin.TapticManager.Selection();
			}
		}
		else if (m_CatContainer.transform.position.x < m_LastFeedbackValue - 0.5f)
		{
			m_LastFeedbackValue = snappedPosValue;
			TapticPlugin.TapticManager.Selection();
		}
	}

	/// <summary>
	/// Returns the index three below the old centre, which is two below the new centre, matching
	/// the -2 offset used on opening.
	/// </summary>
	public int GetNextLeftIndex(SelectableCat _Cat)
	{
		int newLeftIndex = m_MiddleSkinIndex - 3;
		m_MiddleSkinIndex--;

		return newLeftIndex;
	}

	public int GetNextRightIndex(SelectableCat _Cat)
	{
		int newRightIndex = m_MiddleSkinIndex + 3;
		m_MiddleSkinIndex++;

		return newRightIndex;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (m_ScrollLocked || m_IsPopping || m_IsPetting || _touchLock.IsLocked)
		{
			return;
		}

		m_EndDragEndPosition = Vector3.zero;
		m_StartDragInsideCatSelector = true;
		m_StartDragPos = eventData.position;
		m_LastsDeltaMove.Clear();
		foreach (SelectableCat cat in m_PreviewCatWrappers)
		{
			// A drag that starts on a notification button is flagged so OnDrag ignores it and
			// OnEndDrag starts no inertia.
			if (cat.IsOnNotificationButton(eventData.position))
			{
				m_StartDragInsideCatPreviewButton = true;
				return;
			}
		}
		m_EndScrolling = false;
	}

	List<Vector2> m_LastsDeltaMove = new List<Vector2>();

	public void OnEndDrag(PointerEventData eventData)
	{
		if (m_ScrollLocked || m_IsPopping || m_IsPetting || _touchLock.IsLocked)
		{
			return;
		}

		m_Drag = false;
		m_StartDragInsideCatSelector = false;

		if (m_StartDragInsideCatPreviewButton)
		{
			m_StartDragInsideCatPreviewButton = false;
			return;
		}
		
		m_InertiaStartTime = Time.time;
		m_EndScrolling = true;

		Vector2 averageDelta = Vector2.zero;
		for (int i = 0; i < m_LastsDeltaMove.Count; ++i)
		{
			averageDelta += m_LastsDeltaMove[i];
		}
		// With no recorded deltas this is 0/0, giving NaN, which ComputeLastWantedPosition skips.
		averageDelta /= m_LastsDeltaMove.Count;

		m_EndDragBeginPosition = m_CatContainer.transform.position;
		m_EndDragEndPosition = ComputeLastWantedPosition(averageDelta * 0.5f);
	}

	private Vector3 ComputeLastWantedPosition(Vector3 _LastDeltaMove)
	{
		float limitDeltaMove = 100f;
		float newDeltaX = Mathf.Clamp(_LastDeltaMove.x, -limitDeltaMove, limitDeltaMove);

		// Converts the averaged per-frame delta into a longer throw; e.g. 10 px at 60 fps gives 10
		// / (0.0167 × 4) ≈ 150 px.
		float finalDelta = (newDeltaX / (Time.deltaTime * 4f));

		Vector3 newPos = Camera.main.WorldToScreenPoint(m_CatContainer.transform.position);

		if (!float.IsNaN(finalDelta))
			newPos += new Vector3(finalDelta, 0f);

		Vector3 replacementInGameWorld = Camera.main.ScreenToWorldPoint(newPos);

		Vector3 clampedPosition = replacementInGameWorld;
		clampedPosition.x = Mathf.Clamp(clampedPosition.x, -(GameData.GetWorldCount() * 0.5f), PremiumCatManager.GetTotalPremiumCats() * 0.5f);

		Vector3 lastReplacement = clampedPosition;
		lastReplacement.x = GetSnappedPosX(lastReplacement.x);

		return lastReplacement;
	}

	private SelectableCat m_currentlyEnlarged;

	private void Update()
	{
		if (m_EndScrolling)
		{
			// Lerp clamps t at 1, so after 0.5 s the container sits exactly on the end position
			// and the check below ends the glide.
			m_CatContainer.transform.position = Vector3.Lerp(m_EndDragBeginPosition,
															 m_EndDragEndPosition,
															(Time.time - m_InertiaStartTime) / m_EndScrollingTime);

			AdjustAllCat();

			bool goRight = m_EndDragEndPosition.x > m_EndDragBeginPosition.x;
			HapticFeedback(goRight);
			if (m_CatContainer.transform.position == m_EndDragEndPosition)
			{
				m_EndScrolling = false;
			}
		}
	}

	public void RemoveUsedPillow(Sprite _Pillow)
	{
		m_UsedPillows.Remove(_Pillow);
		m_UnusedPillows.Add(_Pillow);
	}

	public int GetRandomPillowIndex()
	{
		// Requires a non-empty unused pool; the chosen sprite moves to the used pool and its index
		// in m_Pillows is returned.
		int randomIndex = UnityEngine.Random.Range(0, m_UnusedPillows.Count);

		int foundIndex = m_Pillows.FindIndex(T => T == m_UnusedPillows[randomIndex]);
		m_UsedPillows.Add(m_UnusedPillows[randomIndex]);
		m_UnusedPillows.Remove(m_UnusedPillows[randomIndex]);

		return foundIndex;
	}

	public bool IsPremiumPillow(Sprite _Pillow)
	{
		return m_PremiumPillows.Contains(_Pillow);
	}

	public void RemoveUsedPremiumPillow(Sprite _Pillow)
	{
		m_UsedPremiumPillows.Remove(_Pillow);
		m_UnusedPremiumPillows.Add(_Pillow);
	}

	public int GetPremiumPillowIndex(string _PillowName)
	{
		int foundIndex = m_PremiumPillows.FindIndex(T => T.name == _PillowName);

		return foundIndex;
	}

	public Sprite GetLockedIcon()
	{
		return m_LockPostcard;
	}

	public Sprite GetPremiumLockedIcon()
	{
		return m_PremiumLockPostcard;
	}

	public Sprite GetPillow(int _RandomCushionIndex)
	{
		Sprite newPillow = m_Pillows[_RandomCushionIndex];

		return newPillow;
	}

	public Sprite GetPremiumPillow(int _RandomCushionIndex)
	{
		Sprite newPillow = m_PremiumPillows[_RandomCushionIndex];

		return newPillow;
	}

	public Sprite GetPillowShadow(Sprite _Pillow)
	{
		// Sprites whose names contain "_B" get the blue shadow; all others get the default.
		if (_Pillow.name.Contains("_B"))
			return m_BlueShadow;

		return m_Shadow;
	}

	public float GetTravelDist()
	{
		return m_MaxPos.position.x - m_MinPos.position.x;
	}

	public void HideCatsAndWait<T>(Action _Callback = null) where T : Menu
	{
		// The coroutine runs on LevelManager's instance rather than this menu.
		LevelManager.Instance.StartCoroutine(WaitAlbumClosed<T>(_Callback));
	}

	IEnumerator WaitAlbumClosed<T>(Action _Callback) where T : Menu
	{
		// Hides the carousel 400 units down while the other menu T is shown.
		RectTransform.anchoredPosition = Vector2.up * -400f;

		if (_Callback == null)
		{
			MenuManager.Instance.StackMenu<T>();
		}
		else
		{
			_Callback.Invoke();
		}

		// Waiting for T to open first is needed; otherwise the "not open" wait below would pass
		// before T appears.
		yield return new WaitUntil(() => MenuManager.Instance.IsOpen<T>());
		yield return new WaitUntil(() => !MenuManager.Instance.IsOpen<T>());
		yield return new WaitUntil(() => !MenuManager.Instance.GetMenu<T>().IsPlayingAnimation());
		UpdateCatSelection();
		RectTransform.anchoredPosition = Vector2.zero;
	}

	public bool IsScrolling()
	{
		// Petting counts as scrolling, so it also blocks actions and closing.
		return m_EndScrolling || m_Drag || m_ScrollLocked || m_IsPetting;
	}

	private void AdjustAllCat()
	{
		foreach (SelectableCat cat in m_PreviewCatWrappers)
		{
			cat.AdjustCat();
		}
	}

	public SelectableCat GetUnselectedCat()
	{
		// Finds the active, non-selected preview nearest world x = 0, with -1 meaning none found
		// yet; returns null if there is none.
		float minDist = -1f;
		SelectableCat unselectedCat = null;

		foreach (SelectableCat cat in m_PreviewCatWrappers)
		{
			if (cat.GetCatIndex() != m_SelectedCatIndex && cat.IsActive())
			{
				float dist = Mathf.Abs(cat.transform.position.x);
				if (minDist == -1f || minDist > dist)
				{
					minDist = dist;
					unselectedCat = cat;
				}
			}
		}
		return unselectedCat;
	}

	private object m_catUnlockedPanelLock;
}
