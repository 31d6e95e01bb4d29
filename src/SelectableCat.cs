/*
 * Drives one slot of the cat selector carousel. It instantiates a preview cat under m_CatAnchor,
 * skins it for a normal or premium skin, and gives it a pillow. AdjustPosition moves the slot
 * along a circle as the container scrolls, and recycles the slot to the next index once it passes
 * either edge. Each frame, Update shows or hides the lock badge when the slot is centred, then
 * reads the first touch: a short tap selects the skin, and a longer hold enters petting. State is
 * shared with CatSelectorMenu through m_SelectionLocked, m_ScrollLocked, IsPetting and
 * m_SelectedCatIndex. UpdatePreview must run first, because it creates the preview and animator
 * used everywhere else.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Zenject;

public class SelectableCat : MonoBehaviour
{
    /// <summary>
    /// While IsLocked is true, cat touches are dropped and IsOnNotificationButton returns false.
    /// </summary>
    [Inject] OBTETEC.TouchLock m_touchLock;
    [Inject] FXManager _fxManager;

    CatSelectorMenu m_CatSelector;
    [SerializeField]
    Button m_SelectButton;
    [SerializeField]
    GameObject m_Notification;
    [SerializeField]
    Image m_LockFrame;
    [SerializeField]
    GameObject m_CatAnchor;
    [SerializeField]
    Image m_Pillow;
    [SerializeField]
    Image m_PillowShadow;

    CustomizationAsync m_CustomizationAsync;
    PremiumCatSettings m_PremiumCat;

    CatAnimController m_Animator;

    PooledObject m_TrailParticle;
    PooledObject m_ReactParticle;

    int m_SkinIndex;
    SkinType m_SkinType;
    float m_TouchStartTime;
    /// <summary>
    /// Hold time in seconds that separates a tap from petting: a release sooner selects the skin,
    /// and holding longer starts petting.
    /// </summary>
    float m_PettingStartTime = 1f;
    bool m_TouchStart;
    /// <summary>
    /// Petting intensity, clamped to 0..2 in Petting; 0.5 and 1 are the thresholds for the medium
    /// and full blend states.
    /// </summary>
    public float m_PettingGauge;
    /// <summary>
    /// Duration in seconds of the blend from one petting state to the next.
    /// </summary>
    float m_LerpingTime = 0.2f;

    /// <summary>
    /// True only on the cat being petted, while CatSelector.IsPetting is shared by every slot; it
    /// lets this cat keep getting touches after the finger leaves its button.
    /// </summary>
    bool m_IsPetting;

    Vector3 m_LastMousePosition;

    bool m_Init;
    float m_StartLerpTime;
    float m_StartLerpValue;
    float m_CurrentPettingState;
    /// <summary>
    /// Shared by all slots and keyed by item-set index, so a skin keeps the same pillow each time a
    /// recycled slot shows it again; normal and premium choices are kept in separate maps.
    /// </summary>
    static Dictionary<int, int> m_RandomCushionIndex = new Dictionary<int, int>();
    static Dictionary<int, int> m_PremiumCushionIndex = new Dictionary<int, int>();
    [SerializeField]
    public GameObject m_TutoPos;


    public int SkinIndex { get { return m_SkinIndex; } }
    public SkinType SkinType { get { return m_SkinType; } }

    /// <summary>
    /// Looked up from MenuManager on first use, then cached.
    /// </summary>
    CatSelectorMenu CatSelector
    {
        get
        {
            if (m_CatSelector == null)
                m_CatSelector = MenuManager.Instance.GetMenu<CatSelectorMenu>();
            return m_CatSelector;
        }
    }

    /// <summary>
    /// Stores the index and type first, because the premium load and the pillow choice read them
    /// back; the preview cat is created on the first call only.
    /// </summary>
    public void UpdatePreview(int _SkinIndex, SkinType _SkinType)
    {
        m_SkinIndex = _SkinIndex;
        m_SkinType = _SkinType;

        if (!m_Init)
            Init();

        // A normal index at or beyond the world count leaves the preview as it was.
        if (_SkinType == SkinType.Normal && _SkinIndex < GameData.GetWorldCount())
        {
            SetPreviewSkin(_SkinIndex, _SkinType, !GameData.IsWorldUnlocked(_SkinIndex));
            SetPillowSkin(m_Init, !GameData.IsWorldUnlocked(_SkinIndex));
        }
        else if (_SkinType == SkinType.Premium)
        {
            // Removes the previous premium component before the load adds a new one, so a recycled
            // slot does not end up with two.
            if (m_PremiumCat != null)
                Destroy(m_PremiumCat);

            // Bouton
            m_Notification.GetComponent<Button>().onClick.RemoveAllListeners();
            m_Notification.GetComponent<Button>().onClick.AddListener(HandleClick);

            // Item Set
            ResourceRequest rs = Resources.LoadAsync<ItemSetPremium>(
                           Customization.GetPath(m_SkinType) + PremiumCatManager.GetNextPremiumCatIndex(m_SkinIndex)
                       );
            // Hosted on the menu because AdjustPosition may deactivate this GameObject right after
            // this call, which would stop a coroutine started here. Until the load finishes,
            // m_PremiumCat does not refer to the new skin.
            CatSelector.StartCoroutine(WaitAndLoadItemSetPremium(rs));
        }
    }

    void HandleClick()
    {
        if (m_SkinType == SkinType.Premium)
        {
            if (m_PremiumCat != null)
            {
                if (!m_PremiumCat.IsUnlocked())
                {
                    m_PremiumCat.Obtain();
                }
            }
        }
    }

    IEnumerator WaitAndLoadItemSetPremium(ResourceRequest _Request)
    {
        yield return new WaitUntil(() => _Request.isDone);

        ItemSetPremium pSet = _Request.asset as ItemSetPremium;
        // A missing or mistyped asset leaves the preview and pillow unchanged.
        if (pSet == null) yield break;


        m_PremiumCat = pSet.AddPremiumCatScript(gameObject);
        SetPreviewSkin(m_SkinIndex, m_SkinType, !m_PremiumCat.IsUnlocked());
        SetPillowSkin(m_Init, !m_PremiumCat.IsUnlocked());
    }

    void Init()
    {
        InstantiateCat();

        m_Init = true;
    }

    /// <summary>
    /// Swaps the prefab's Customization for CustomizationAsync after copying its listeners. The
    /// prefab must have a Light in its children, whose object is destroyed.
    /// </summary>
    void InstantiateCat()
    {
        GameObject catPreview = Instantiate(CatSelector.m_PreviewCatPrefab, m_CatAnchor.transform);
        catPreview.transform.localScale = Vector3.one;
        m_Animator = catPreview.GetComponentInChildren<CatAnimController>();
        Destroy(catPreview.GetComponentInChildren<Light>().gameObject);

        var c = catPreview.GetComponent<Customization>();
        m_CustomizationAsync = catPreview.AddComponent<CustomizationAsync>();
        m_CustomizationAsync.CopyListener(c);
        Destroy(c);
    }

    /// <summary>
    /// True only when the slot's container is active and the skin is unlocked; a premium slot whose
    /// settings have not loaded counts as locked.
    /// </summary>
    public bool IsActive()
    {
        bool catVisible = m_CatAnchor.transform.parent.gameObject.activeSelf;
        bool isUnlocked = m_SkinType == SkinType.Normal ? GameData.IsWorldUnlocked(m_SkinIndex) : m_PremiumCat != null && m_PremiumCat.IsUnlocked();

        return catVisible && isUnlocked;
    }

    public void ActiveCat(bool _Active = true)
    {
        m_CatAnchor.SetActive(_Active);
    }

    public void ActiveShadow(bool _Active = true)
    {
        m_PillowShadow.gameObject.SetActive(_Active);
    }

    /// <summary>
    /// Premium previews use the premium cat index from PremiumCatManager rather than the slot's
    /// local index.
    /// </summary>
    void SetPreviewSkin(int _SkinIndex, SkinType _SkinType, bool _IsLocked)
    {
        int index = _SkinType != SkinType.Premium ? _SkinIndex : PremiumCatManager.GetNextPremiumCatIndex(_SkinIndex);
        m_CustomizationAsync.SetSkin(index, _IsLocked, _SkinType);
    }

    /// <summary>
    /// Shows the lock badge, with the normal or premium icon, only for a locked skin; false hides
    /// it.
    /// </summary>
    public void ActiveNotification(bool _Activation = true)
    {
        if (m_SkinIndex < -1 || m_SkinIndex >= GameData.GetWorldCount())
            return;

        if (!_Activation)
            PopOutObj(m_Notification);
        else
        {
            if (m_SkinType == SkinType.Normal)
            {
                if (!GameData.IsWorldUnlocked(m_SkinIndex))
                {
                    m_LockFrame.sprite = CatSelector.GetLockedIcon();
                    PopInObj(m_Notification);
                }
            }
            else if (m_PremiumCat != null)
            {
                if (!m_PremiumCat.IsUnlocked())
                {
                    m_LockFrame.sprite = CatSelector.GetPremiumLockedIcon();
                    PopInObj(m_Notification);
                }
            }
        }
    }

    void PopInObj(GameObject _Obj)
    {
        _Obj.SetActive(true);
        _Obj.transform.DOScale(1, 0.2f);
    }

    /// <summary>
    /// The object is deactivated only when the 0.2 s shrink ends, so it stays visible during the
    /// tween.
    /// </summary>
    void PopOutObj(GameObject _Obj)
    {
        _Obj.transform.DOScale(0, 0.2f).OnComplete(() => { _Obj.SetActive(false); });
    }

    /// <summary>
    /// Returns the current pillow sprite to the menu's used pool before choosing again, then reuses
    /// or creates the cached pillow index for this item set. A locked cat tints both pillow and
    /// shadow with GetLockedCatColor.
    /// </summary>
    void SetPillowSkin(bool _PillowInit, bool _LockedCat)
    {
        if (m_Pillow.sprite != null)
        {
            if (CatSelector.IsPremiumPillow(m_Pillow.sprite))
                CatSelector.RemoveUsedPremiumPillow(m_Pillow.sprite);
            else
                CatSelector.RemoveUsedPillow(m_Pillow.sprite);
        }

        if (m_SkinType == SkinType.Premium)
        {
            // The first lookup for a premium skin resolves its pillow by the name its settings
            // give; later calls read the cache.
            if (!m_PremiumCushionIndex.ContainsKey(GetCatItemSetIndex()))
                m_PremiumCushionIndex.Add(GetCatItemSetIndex(), CatSelector.GetPremiumPillowIndex(m_PremiumCat.GetPillowName()));
            m_Pillow.sprite = CatSelector.GetPremiumPillow(m_PremiumCushionIndex[GetCatItemSetIndex()]);
            m_PillowShadow.sprite = CatSelector.GetPillowShadow(m_Pillow.sprite);
        }
        else
        {
            if (!m_RandomCushionIndex.ContainsKey(GetCatItemSetIndex()))
                m_RandomCushionIndex.Add(GetCatItemSetIndex(), CatSelector.GetRandomPillowIndex());
            m_Pillow.sprite = CatSelector.GetPillow(m_RandomCushionIndex[GetCatItemSetIndex()]);
            m_PillowShadow.sprite = CatSelector.GetPillowShadow(m_Pillow.sprite);
        }

        m_Pillow.color = _LockedCat ? GetLockedCatColor() : Color.white;
        m_PillowShadow.color = _LockedCat ? GetLockedCatColor() : Color.white;
    }

    Color GetLockedCatColor()
    {
        return new Color(59f / 255f, 93f / 255f, 139f / 255f, 1f);
    }

    /// <summary>
    /// Runs every frame while the slot is centred: it clears the new-cat flag and shows the badge
    /// if the skin is locked.
    /// </summary>
    public void OnTheMiddle()
    {
        GameData.SetNewCatAvailable(m_SkinIndex, false, m_SkinType);
        ActiveNotification(true);
    }

    void SetCatSkin()
    {
        int index = m_SkinType == SkinType.Normal ? m_SkinIndex : PremiumCatManager.GetNextPremiumCatIndex(m_SkinIndex);
        if (!GameData.IsSelectedCat(index, m_SkinType) // if cat is already selected
            && IsSelectableCat()
            && !CatSelector.m_SelectionLocked // if buttons are locked
            && !CatSelectorTuto.m_LockCatSelection) // if no tuto or tuto allow selection
        {
            SelectSkin();
        }
    }

    /// <summary>
    /// The premium branch reads m_PremiumCat directly, so it needs the premium settings to have
    /// loaded.
    /// </summary>
    bool IsSelectableCat()
    {
        return m_SkinType == SkinType.Normal ?
                GameData.IsWorldUnlocked(m_SkinIndex) :
                m_PremiumCat.IsUnlocked();
    }

    /// <summary>
    /// Pushes the item-set index to the map cat and the level manager, then locks selection and
    /// scrolling while this cat jumps away and the previously selected cat jumps back to its
    /// pillow.
    /// </summary>
    public void SelectSkin()
    {
        MonoBehaviourSingleton<Elastic>.Instance.OnSkinSelected(GetCatItemSetIndex());

        SceneRef.Get<CatOnTheMap>().ChangeCatSkin(GetCatItemSetIndex(), m_SkinType);
        LevelManager.Instance.SetSkin(GetCatItemSetIndex(), m_SkinType);

        Sequence jumpBackSeq = null;
        CatSelector.m_SelectionLocked = true;
        CatSelector.m_ScrollLocked = true;
        Sequence selectSeq = JumpToBottom();
        // The previous selection is found by combined index among the menu's wrappers; if none is
        // found, only this cat animates.
        var mostRecentlySelectedCat = CatSelector.m_PreviewCatWrappers.Find(T => T.GetCatIndex() == CatSelector.m_SelectedCatIndex);
        if (mostRecentlySelectedCat != null)
        {
            jumpBackSeq = JumpBackToPillow(mostRecentlySelectedCat);
        }
        // Unlocks only when both animations have ended. The select sequence takes about 2.3 s (1 +
        // 0.3 + 1), and the jump back about 2.6 s with its final 0.3 s turn, so the unlock is
        // usually chained onto jumpBackSeq.
        selectSeq.OnComplete(() =>
        {
            if (jumpBackSeq == null
                || jumpBackSeq.IsComplete())
            {
                CatSelector.m_SelectionLocked = false;
                CatSelector.m_ScrollLocked = false;
            }
            else
            {
                jumpBackSeq.OnComplete(() =>
                {
                    CatSelector.m_SelectionLocked = false;
                    CatSelector.m_ScrollLocked = false;
                });
            }
        });
    }

    Sequence JumpToBottom()
    {
        CatAnimController anim = m_CatAnchor.GetComponentInChildren<CatAnimController>();
        Vector3 startPos = m_CatAnchor.transform.localPosition;
        Vector3 wantedPos = startPos;
        // The viewport point (0, 0.5) is mapped into the anchor parent's local space, and its y is
        // subtracted from the start position to get the landing point; z stays as it was.
        Vector3 belowCamera = m_CatAnchor.transform.parent.InverseTransformPoint(Camera.main.ViewportToWorldPoint(Vector2.up * 0.5f));
        wantedPos -= belowCamera.y * Vector3.up;
        wantedPos.z = startPos.z;
        _fxManager.Play(FX.CatSelector, transform.position);
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(1f);
        seq.AppendCallback(() => anim.Jump());
        seq.AppendInterval(0.3f);
        seq.AppendCallback(() => ActiveShadow(false));
        seq.Append(m_CatAnchor.transform.DOLocalJump(wantedPos, 3, 1, 1));
        seq.AppendCallback(() =>
        {
            // The menu learns of the selection only after the landing, and the anchor returns to
            // its start so the cat shows again on its pillow.
            CatSelector.SelectCat(this, false, false);
            m_CatAnchor.transform.localPosition = startPos;
        });
        return seq;
    }

    /// <summary>
    /// Plays the previous selection's return: it waits 1 s, unselects the cat and starts its jump
    /// animation, waits 0.3 s, jumps for 1 s, restores the shadow and the position, then turns back
    /// over 0.3 s.
    /// </summary>
    Sequence JumpBackToPillow(SelectableCat _CurrentSelected)
    {
        Transform currentSelectedCatTransform = _CurrentSelected.m_CatAnchor.transform.GetChild(0);
        var wantedRot = currentSelectedCatTransform.rotation.eulerAngles;
        CatAnimController anim = currentSelectedCatTransform.GetComponentInChildren<CatAnimController>();
        var wantedPos = currentSelectedCatTransform.position;
        var offscreen = wantedPos;
        offscreen.z = offscreen.z - 5f;
        var belowLeftCamera = offscreen - Camera.main.ViewportToWorldPoint(Vector2.right * 2.5f).x * Vector3.right;
        belowLeftCamera.z = offscreen.z;
        var startRot = currentSelectedCatTransform.rotation.eulerAngles;

        // First moves the cat to a point 5 units deeper on z, shifted on x by the world x of
        // viewport point (2.5, 0), and turns it -70 degrees around y. It then jumps to the point 5
        // units behind its pillow before snapping onto it.
        currentSelectedCatTransform.position = belowLeftCamera;
        currentSelectedCatTransform.rotation = Quaternion.Euler(-Vector3.up * 70f);
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(1f);
        seq.AppendCallback(() =>
        {
            CatSelector.UnselectCat(_CurrentSelected, false, false);
            anim.Jump();
        });
        seq.AppendInterval(0.3f);
        seq.Append(currentSelectedCatTransform.DOJump(offscreen, 3, 1, 1));
        seq.AppendCallback(() =>
        {
            _CurrentSelected.ActiveShadow(true);
            currentSelectedCatTransform.position = wantedPos;
        });
        seq.Append(currentSelectedCatTransform.DORotate(startRot, 0.3f));
        return seq;
    }

    public void AdjustCat()
    {
        AdjustPosition();
        AdjustScale();
    }

    /// <summary>
    /// Places the slot on a circle whose angle comes from the container's x and the slot's combined
    /// index, and recycles the slot past either edge. Example: container x 0 and index 0 give t =
    /// 0.5 and x ≈ 0.48 × half the travel distance.
    /// </summary>
    void AdjustPosition()
    {
        int catIndex = GetCatIndex();
        float t = CatSelector.m_CatContainer.transform.position.x + 0.5f * (catIndex + 1);

        Vector3 anchor = new Vector3(Mathf.Sin(t), 0, Mathf.Cos(t)) * (CatSelector.GetTravelDist() * 0.5f);
        Vector3 pos = transform.position;
        pos.x = anchor.x;
        // At t ≤ -1.25 (or ≥ 1.25 below), the slot takes the menu's next index on the other side.
        // It then re-previews and updates the selection state for what it now shows.
        if (t <= -1.25f)
        {
            int nextIndex = CatSelector.GetNextRightIndex(this);
            // Decodes the combined index: -1 and above are normal skins, and -2 and below are
            // premium skins counted from 0, so -3 gives premium 1.
            int localIndex = nextIndex >= -1 ? nextIndex : Mathf.Abs(nextIndex) - 2;
            SkinType type = nextIndex >= -1 ? SkinType.Normal : SkinType.Premium;

            // Hides the slot once the index runs past the last world.
            gameObject.SetActive(nextIndex < GameData.GetWorldCount());

            UpdatePreview(localIndex, type);
            if (localIndex == GameData.GetSkin() && type == GameData.GetSkinType())
                CatSelector.SelectCat(this, true, true);
            else
            {
                // Compares against the index five places before nextIndex to decide whether a
                // selection mark must be cleared.
                int removeIndex = nextIndex - 5;
                if (removeIndex >= -1)
                {
                    if (removeIndex == GameData.GetSkin() && GameData.GetSkinType() == SkinType.Normal)
                        CatSelector.UnselectCat(this, true, true);
                }
                else
                {
                    if ((int)m_PremiumCat.GetPremiumCatType() == GameData.GetSkin() && GameData.GetSkinType() == SkinType.Premium)
                        CatSelector.UnselectCat(this, true, true);
                }
            }
        }
        else if (t >= 1.25f)
        {
            int nextIndex = CatSelector.GetNextLeftIndex(this);
            int localIndex = nextIndex >= -1 ? nextIndex : Mathf.Abs(nextIndex) - 2;
            SkinType type = nextIndex >= -1 ? SkinType.Normal : SkinType.Premium;

            // With 3 premium cats, the slot hides from -5 onward, which is premium index 3 and
            // beyond.
            gameObject.SetActive(nextIndex > -PremiumCatManager.GetTotalPremiumCats() - 2);

            UpdatePreview(localIndex, type);
            if ((nextIndex >= -1 ? localIndex == GameData.GetSkin() : (m_PremiumCat != null && (int)m_PremiumCat.GetPremiumCatType() == GameData.GetSkin())) && type == GameData.GetSkinType())
                CatSelector.SelectCat(this, true, true);
            else if (nextIndex + 5 == GameData.GetSkin() && GameData.GetSkinType() == (nextIndex + 5 >= -1 ? SkinType.Normal : SkinType.Premium))
                CatSelector.UnselectCat(this, true, true);
        }

        transform.position = pos;
    }

    /// <summary>
    /// Scale falls linearly from 1 at x = 0 to 0.6 at half the travel distance on either side, and
    /// is clamped beyond it; at a quarter of the travel distance it is 0.8.
    /// </summary>
    void AdjustScale()
    {
        Vector3 pos = transform.position;
        if (pos.x < 0f)
        {
            float lerp = -pos.x / (CatSelector.GetTravelDist() * 0.5f);
            GetComponent<RectTransform>().localScale = Vector3.one * Mathf.Lerp(1f, 0.6f, lerp);
        }
        else
        {
            float lerp = pos.x / (CatSelector.GetTravelDist() * 0.5f);
            GetComponent<RectTransform>().localScale = Vector3.one * Mathf.Lerp(1f, 0.6f, lerp);
        }
    }

    /// <summary>
    /// Centred means within 0.2 world units of x = 0 while the menu is not scrolling; in any other
    /// frame the badge is hidden.
    /// </summary>
    public void CheckIsOnTheMiddle()
    {
        if (transform.position.x >= -0.2f && transform.position.x <= 0.2f && !CatSelector.IsScrolling())
            OnTheMiddle();
        else
            ActiveNotification(false);
    }

    /// <summary>
    /// Premium slots report their premium cat type, so m_PremiumCat must be loaded.
    /// </summary>
    public int GetCatItemSetIndex()
    {
        return m_SkinType == SkinType.Normal ? m_SkinIndex : (int)m_PremiumCat.GetPremiumCatType();
    }

    /// <summary>
    /// The inverse of the decoding in AdjustPosition: premium 0 becomes -2 and premium 1 becomes
    /// -3, leaving -1 and up for normal skins.
    /// </summary>
    public int GetCatIndex()
    {
        return m_SkinType == SkinType.Normal ? m_SkinIndex : -(m_SkinIndex + 2);
    }

    void Update()
    {
        CheckIsOnTheMiddle();

        // Locked skins get no touch handling at all; a premium slot still loading is not treated
        // as locked here.
        if ((m_SkinType == SkinType.Normal && !GameData.IsWorldUnlocked(m_SkinIndex)) || (m_SkinType == SkinType.Premium && m_PremiumCat != null && !m_PremiumCat.IsUnlocked()))
            return;


        // Touches over the avatar bubble are ignored entirely and leave m_TouchStart as it was.
        if (!IsOnPlayerBubble(Input.mousePosition)) {
            if (IsOnNotificationButton(Input.mousePosition))
            {
                if (Input.touchCount > 0)
                {
                    HandleNotificationTouch(Input.GetTouch(0), Input.touchPressureSupported);
                }
            }
            else if (Input.touchCount > 0)
            {
                HandleCatTouch(Input.GetTouch(0), Input.touchPressureSupported);
            }
            else
            {
                m_TouchStart = false;
            }
        }
    }

    private void HandleCatTouch(Touch _Touch, bool _TouchPressureSupported)
    {
        if (m_touchLock.IsLocked)
            return;

        if (!m_TouchStart)
        {
            m_TouchStart = true;
            m_TouchStartTime = Time.time;
        }

        // Drops the touch if another cat is being petted, if the touch started off this cat's
        // button, if the cat is hidden, or if the menu is popping. Once this cat is petting, the
        // button check no longer applies.
        if ((!m_IsPetting && (CatSelector.IsPetting || !IsOnCatButton(_Touch.position)))
                 || !m_CatAnchor.activeSelf || CatSelector.m_IsPopping)
        {
            m_TouchStartTime = 0f;
            m_TouchStart = false;
            return;
        }

        if (!CatSelector.IsScrolling() || CatSelector.IsPetting)
        {
            if (_Touch.phase == TouchPhase.Moved || _Touch.phase == TouchPhase.Stationary)
            {
                // With the 1 s threshold, a finger held or moved for over 1 s starts petting once,
                // then feeds Petting every frame.
                if (Time.time > m_TouchStartTime + m_PettingStartTime)
                {
                    if (!CatSelector.IsPetting)
                        StartPettingState(_Touch.position);
                    Petting(_Touch);
                }
            }
            else if (_Touch.phase == TouchPhase.Ended)
            {
                // A release before 1 s is a tap and selects the skin if the finger is still on the
                // cat; a later release ends petting.
                if (Time.time < m_TouchStartTime + m_PettingStartTime)
                {
                    if (!CatSelector.IsPetting && IsOnCatButton(_Touch.position))
                    {
                        SetCatSkin();
                    }
                }
                else
                {
                    ExitPettingState();
                }

                m_TouchStartTime = 0f;
                m_TouchStart = false;
            }
        }
    }

    void Petting(Touch _Touch)
    {
        // Calcul value
        Vector2 touchDelta = _Touch.deltaPosition;
        // A nearly still finger drains the gauge at 0.5 per second.
        if (touchDelta.magnitude < 0.5f)
            m_PettingGauge -= Time.deltaTime * 0.5f;

        // The gain per frame is capped at 0.5 × deltaTime. At 60 fps a 20 px move gives 0.02,
        // capped to about 0.0083, so reaching full petting (1) takes at least 2 s of rubbing.
        m_PettingGauge += Mathf.Clamp(_Touch.deltaPosition.magnitude * 0.001f, 0f, Time.deltaTime * 0.5f);

        m_PettingGauge = Mathf.Clamp(m_PettingGauge, 0f, 2f);

        m_Animator.SetPettingState(GetWantedPettingBlendValue(m_PettingGauge));

        // Calcul pos
        m_TrailParticle.transform.position = Camera.main.ScreenToWorldPoint(_Touch.position);
        // Offset 10 units along -z from the touch's world point.
        m_TrailParticle.transform.position += Vector3.back * 10f;

        // Emission modules and rate curves are structs, so each is read, changed and assigned
        // back. The trail system is the first grandchild of the pooled object, and the heart
        // system is its first child.
        if (Input.touchPressureSupported)
        {
            var trailParticles = m_TrailParticle.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>();
            var emission = trailParticles.emission;
            var rate = emission.rateOverDistance;
            rate.constantMax = _Touch.pressure * 2f;
            emission.rateOverDistance = rate;

            var heart = trailParticles.transform.GetChild(0).GetComponent<ParticleSystem>();
            var emissionHeart = heart.emission;
            var rateHeart = emissionHeart.rateOverDistance;
            rateHeart.constantMax = _Touch.pressure * 2f;
            emissionHeart.rateOverDistance = rateHeart;
        }
    }

    /// <summary>
    /// Maps the gauge to state 0, 1 or 2 (below 0.5, below 1, from 1), eases between states over
    /// m_LerpingTime, and shows the react effect at full state.
    /// </summary>
    float GetWantedPettingBlendValue(float _GaugeValue)
    {
        float mediumThreshold = 0.5f;
        float fullThreshold = 1f;

        int wantedState = 0; // Default
        if (m_PettingGauge >= fullThreshold)
            wantedState = 2; // Full petting
        else if (m_PettingGauge >= mediumThreshold)
            wantedState = 1; // Medium petting

        // Check if wanted state changed
        if (m_CurrentPettingState != wantedState)
        {
            // The lerp starts from the previous target state, not from the value between states;
            // switching from 1 to 2 gives 1.5 after 0.1 s.
            m_StartLerpTime = Time.time;
            m_StartLerpValue = m_CurrentPettingState;
            m_CurrentPettingState = wantedState;
        }

        // Calc float value between state
        float state = wantedState;
        if (Time.time < m_StartLerpTime + m_LerpingTime)
        {
            state = Mathf.Lerp(m_StartLerpValue, wantedState, (Time.time - m_StartLerpTime) / m_LerpingTime);
        }

        // VFX Show / Hide
        if (state == 2f)
        {
            if (m_ReactParticle == null || (m_ReactParticle != null && !m_ReactParticle.gameObject.activeInHierarchy))
            {
                Vector3 pos = Vector3.up * 2f + Vector3.back * 15f;
                m_ReactParticle = _fxManager.Play(FX.pettingReact, pos);
            }
        }
        else
        {
            if (m_ReactParticle != null)
                m_ReactParticle.ReturnToPool();
        }

        return state;
    }

    /// <summary>
    /// Sets the shared flag so other slots ignore touches, enlarges the cat under an overlay, and
    /// hides the skin's own effects while petting.
    /// </summary>
    void StartPettingState(Vector3 _Position)
    {
        CatSelector.IsPetting = true;
        m_IsPetting = true;

        MenuManager.Instance.SetOverlay(true, CatSelector);
        SetLarge(true, () => { });
        m_Animator.SetPetting();
        m_TrailParticle = _fxManager.Play(FX.pettingAnimation, _Position);

        foreach (GameObject fx in m_CustomizationAsync.GetFX())
        {
            fx.SetActive(false);
        }
    }

    void ExitPettingState()
    {
        // With no trail, petting never started, so there is nothing to undo.
        if (m_TrailParticle == null)
            return;

        MenuManager.Instance.SetOverlay(false, CatSelector);
        // The shared and local flags and the gauge reset only when the 0.5 s shrink completes, so
        // other cats stay blocked until then.
        SetLarge(false, () => { CatSelector.IsPetting = m_IsPetting = false; m_PettingGauge = 0f; });

        if (m_ReactParticle != null)
            m_ReactParticle.ReturnToPool();
        m_Animator.PlayDefaultIdle();
        m_TrailParticle.ReturnToPool();
        foreach (GameObject fx in m_CustomizationAsync.GetFX())
        {
            fx.SetActive(true);
        }
    }

    public void SetLarge(bool large, Action onComplete)
    {
        if (large)
        {
            Vector3 wantedPos = Vector3.zero - Vector3.up * 2f + Vector3.back * 25f;

            m_CatAnchor.transform.DOMove(wantedPos, 0.5f);
            // Dividing by the slot's own scale keeps the enlarged cat's size constant: a slot
            // scaled 0.8 gets 500.
            m_CatAnchor.transform.DOScale(400f / transform.localScale.x, 0.5f);
            m_PillowShadow.transform.DOScale(0f, 0.5f);
        }
        else
        {
            m_CatAnchor.transform.DOLocalMove(Vector3.zero - Vector3.up * 50f + Vector3.back * 50f, 0.5f);
            // onComplete is invoked only on the way back to normal size.
            m_CatAnchor.transform.DOScale(140f, 0.5f).OnComplete(() => onComplete());
            m_PillowShadow.transform.DOScale(1f, 0.5f);
        }
    }

    void HandleNotificationTouch(Touch _Touch, bool _TouchPressureSupported)
    {
        // Premium slots react only when their settings exist and hold a postcard.
        if (m_SkinType == SkinType.Premium)
        {
            if (m_PremiumCat == null || !m_PremiumCat.HasPostcard())
                return;
        }

        // Devices with pressure support open on touch begin; others open on release.
        if (_Touch.phase == TouchPhase.Began && _TouchPressureSupported != false)
        {
            OpenPostcard(true);
        }
        else if (_Touch.phase == TouchPhase.Ended && !_TouchPressureSupported)
        {
            OpenPostcard();
        }
    }

    void OpenPostcard(bool _ForceDisableUI = false)
    {
    }

    public bool IsOnNotificationButton(Vector3 _MousePosition)
    {
        if (m_touchLock.IsLocked)
            return false;

        RectTransform rect = m_Notification.transform as RectTransform;
        return RectTransformUtility.RectangleContainsScreenPoint(rect, _MousePosition, Camera.main);
    }

    bool IsOnCatButton(Vector3 _MousePosition)
    {
        RectTransform rect = m_SelectButton.transform as RectTransform;
        return RectTransformUtility.RectangleContainsScreenPoint(rect, _MousePosition, Camera.main);
    }

    bool IsOnPlayerBubble(Vector3 _MousePosition) {
        // With the avatar bubble hidden, touches always pass through to the cat.
        if (!CatSelector.m_AvatarBubble.IsActive()) return false;

        return RectTransformUtility.RectangleContainsScreenPoint(CatSelector.m_AvatarBubble.m_Bubble.GetComponent<RectTransform>(), _MousePosition, Camera.main);
    }
}
