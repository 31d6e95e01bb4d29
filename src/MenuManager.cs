/*
 * Singleton that finds each Menu by its concrete type and keeps two lists: m_openedMenus, a stack
 * whose last entry is on top, and m_comingMenus, a queue opened once the stack empties. StackMenu
 * opens a menu at once, QueueMenu defers it, and closing pops the stack and pulls the next queued
 * menu when nothing is left open. It also runs the shared dimming overlay and its close button,
 * and moves the overlay so it is drawn just under the menu that asked for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using OBTETEC;
using TMPro;
using UnityEngine.Networking;

using StaffMenus;
using LocalNotification;
using All;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using System.Linq;



using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class MenuManager : MonoBehaviourSingleton<MenuManager>
{
    [SerializeField] Menu[] m_menus;
    [Inject] HUDCat m_HUDCat;

    [Inject] SFXManager m_sfxManager;

    [Inject] InboxController m_InboxController;

    /// <summary>
    /// Keyed by each menu's runtime type, so a later menu of the same type overwrites an earlier
    /// one.
    /// </summary>
    private Dictionary<Type, Menu> m_lookupTable = new Dictionary<Type, Menu>();

    private bool m_Debug = false;
    private List<Menu> m_openedMenus = new List<Menu>();
    private List<Menu> m_comingMenus = new List<Menu>();

    private void Awake()
    {
        // Menus left active in the scene are closed first, so every menu starts out closed.
        foreach (Menu menu in m_menus)
        {
            if (menu.gameObject.activeInHierarchy)
            {
                menu.CloseWindow();
            }
        }

        foreach (Menu menu in m_menus)
        {
            m_lookupTable[menu.GetType()] = menu;
        }
        // In play mode, dropped after building the table; from here on menus are reached only through GetMenu.
        if (Application.isPlaying)
            m_menus = null;
    }

    public void StackMenu(Menu instance)
    {
        AddParallel(instance);
    }

    public T StackMenu<T>() where T : Menu
    {
        T instance = GetMenu<T>();
        AddParallel(instance);
        return instance;
    }

    bool ShouldActiveHUDCat(Menu _Menu)
    {
        return !(_Menu is CatSelectorMenu) && !IsOpen<CatSelectorMenu>();
    }

    public bool IsOpen<T>() where T : Menu
    {
        Menu menu = GetMenu<T>();
        // Queued menus count as open, so a menu waiting in m_comingMenus is not queued or stacked
        // a second time through these checks.
        return m_openedMenus.Contains(menu) || m_comingMenus.Contains(menu);
    }

    public bool IsMenuOpen()
    {
        return (m_openedMenus.Count > 0);
    }

    public bool ShouldBlockAction()
    {
        bool block = false;
        foreach (var menu in m_openedMenus)
        {
            // A single menu that blocks is enough to block the action.
            block |= menu.BlockAction();
        }
        if (!block)
        {
            // Iterates over a copy so that OnAction can open or close menus without changing the
            // list being looped over.
            var menusCopy = m_openedMenus.ToArray();
            foreach (var menu in menusCopy)
            {
                menu.OnAction();
            }
        }
        return block;
    }

    public bool IsMapScrollLockedByMenu()
    {
        bool block = false;
        foreach (var menu in m_openedMenus)
        {
            block |= menu.BlockMapScrolling();
        }
        return block;
    }

    public Menu GetOnTopMenu()
    {
        if(IsMenuOpen())
            return m_openedMenus[m_openedMenus.Count - 1];
        else
            return null;
    }

    public bool IsOnTop(Menu menu)
    {
        // Requires at least one opened menu; it compares types, not instances.
        return m_openedMenus[m_openedMenus.Count - 1].GetType() == menu.GetType();
    }

    public bool IsOnTop<T>() where T : Menu
    {
        Menu menu = GetMenu<T>();
        return m_openedMenus[m_openedMenus.Count - 1].GetType() == menu.GetType();
    }

	public T QueueMenu<T>(bool _MakeOnTop = false) where T : Menu
	{
        T instance = GetMenu<T>();
        if (instance != null)
        {
            // With nothing open the menu opens immediately; otherwise it waits, at the front of
            // the queue when _MakeOnTop is set.
            if (m_openedMenus.Count == 0)
			{
				StackMenu<T>();
            }
            else
            {
                if (m_Debug)
                    Debug.Log("queued " + instance.name);

                if (_MakeOnTop)
                {
                    m_comingMenus.Insert(0, instance);
                }
                else {
                    m_comingMenus.Add(instance);
                }
            }
        }
        // Returns null when no menu of type T is registered.
        return instance;
    }

	public void CloseMenu<T>() where T : Menu
	{
		Menu menu = GetMenu<T>();
		CloseMenu(menu);
	}

	public void CloseMenu(Menu _Menu, bool _DelayedClose = false, bool skipAnimation = false)
	{
        if(_DelayedClose)
            StartCoroutine(WaitAndClose(_Menu, skipAnimation));
        else
		    EffectivelyCloseMenu(_Menu, skipAnimation);
	}

	IEnumerator WaitAndClose(Menu _Menu, bool skipAnimation)
    {
        yield return new WaitForEndOfFrame();
        EffectivelyCloseMenu(_Menu, skipAnimation);
    }

	void EffectivelyCloseMenu(Menu _Menu, bool skipAnimation){
		if (m_openedMenus.Contains(_Menu))
        {
            if (m_Debug)
                Debug.Log("try close " + _Menu.name);

            var toClose = _Menu;
            // Remove takes out a single entry, so a menu stacked twice stays open until its last
            // entry is removed.
            m_openedMenus.Remove(_Menu);
            if (!m_openedMenus.Contains(toClose))
            {
                toClose.CloseWindow(skipAnimation);

                if(m_tempOverlayCanvas)
                {
                    if (m_tempOverlayGraphicRaycaster)
                    {
                        // GraphicRaycaster requires a Canvas and Destroy is deferred, so the
                        // raycaster is removed right away before the Canvas is destroyed.
                        DestroyImmediate(m_tempOverlayGraphicRaycaster);
                    }
                    Destroy(m_tempOverlayCanvas);
                    m_tempOverlayGraphicRaycaster = null;
                    m_tempOverlayCanvas = null;
                }

                // Restores the overlay depth changed by OverrideOverlaySortingLayer.
                if(m_oldOverlayLocalPos != null)
                {
                    overlayImage.transform.localPosition = m_oldOverlayLocalPos.Value;
                    m_oldOverlayLocalPos = null;
                }
            }

            // The HUD cat follows the new top menu, or else the next queued one; when neither
            // exists it is shown behind the overlay.
            Menu menu = null;
            if (m_openedMenus.Count > 0)
            {
                menu = m_openedMenus[m_openedMenus.Count - 1];
            }
            else if (m_comingMenus.Count > 0)
            {
                menu = m_comingMenus[0];
            }

            if (menu != null)
            {
                m_HUDCat.ActiveHUDCat(ShouldActiveHUDCat(menu), menu.HudCatInFrontOfOverlay);
            }
            else
            {
                m_HUDCat.ActiveHUDCat(true, false);
            }

            // The queue only advances once the stack is empty, and then one menu at a time.
            if (m_openedMenus.Count == 0 && m_comingMenus.Count > 0)
			{
				AddParallel(m_comingMenus[0]);
				m_comingMenus.RemoveAt(0);
			}
		}
	}

	IEnumerator WaitAndClose()
    {
        yield return new WaitForEndOfFrame();
        EffectivelyClose();
    }

	void EffectivelyClose(){
		if (m_openedMenus.Count > 0)
		{
            if (m_Debug)
                Debug.Log("try close " + m_openedMenus[m_openedMenus.Count - 1].name);

			// Pops the top menu whatever its type; as in EffectivelyCloseMenu, it only closes the
			// window when no other entry for it remains.
			var toClose = m_openedMenus[m_openedMenus.Count - 1];
			m_openedMenus.RemoveAt(m_openedMenus.Count - 1);
            if (!m_openedMenus.Contains(toClose))
            {
                toClose.CloseWindow();
            }


			if (m_openedMenus.Count == 0 &&m_comingMenus.Count > 0)
			{
				AddParallel(m_comingMenus[0]);
				m_comingMenus.RemoveAt(0);
			}
		}
        else
        {
            Debug.Log("tried to close but nothing to close");
        }
	}

    public T GetMenu<T>() where T : Menu
    {
        Menu menu;
        // Matches the exact type T only, so a menu registered under a derived type is not returned
        // for its base type.
        if (m_lookupTable.TryGetValue(typeof(T), out menu))
        {
            return menu as T;
        }
        return null;
    }

    private void StackMenuVisually(Menu p_menu)
	{
		p_menu.transform.SetSiblingIndex(transform.childCount);
	}

	private void AddParallel(Menu p_menu)
	{
		if(p_menu != null)
        {
            if (m_Debug)
                Debug.Log("stacked " + p_menu.name);

            // OpenWindow runs before the menu is recorded, so if it throws, the menu never enters
            // m_openedMenus.
            p_menu.OpenWindow();
            m_openedMenus.Add(p_menu);
            m_HUDCat.ActiveHUDCat(ShouldActiveHUDCat(p_menu), p_menu.HudCatInFrontOfOverlay);
        }
	}

	[SerializeField] Image overlayImage;
        [SerializeField] Button overlayButton;

        /// <summary>
        /// Counts menus currently using the overlay; the overlay fades in at the first one and out
        /// when the count drops back to 0.
        /// </summary>
        int stackedMenusCount = 0;

	public void SetOverlay(bool active, Menu menu)
	{
            if(menu == null)
                return;

            if(active){
                if(stackedMenusCount == 0){
			overlayImage.gameObject.SetActive (true);
                    overlayImage.DOKill();

                    // Multiplying by (1,1,1,0) keeps the RGB and sets alpha to 0, so the fade
                    // always starts from transparent.
                    overlayImage.color *= Color.white - Color.black;
                    overlayImage.DOFade(.75f, GetFadeDuration());

                    // A click on the overlay is forwarded to whichever menu is on top when the
                    // click happens.
                    overlayButton.onClick.AddListener(() => {
                        GetOnTopMenu().OnCloseButtonOrOverlayClicked();
                    });
                }
                stackedMenusCount++;

                Transform t = menu.transform;
                // Climbs to the ancestor that is a direct child of this manager; the menu must sit
                // under this transform.
                while(t.parent != transform)
                {
                    t = t.parent;
                }
                // Puts the overlay just before that ancestor so it is drawn beneath it; an
                // ancestor at index 4 places the overlay at 3.
                overlayImage.transform.SetSiblingIndex(t.GetSiblingIndex() - 1);
            }
            else{
                if(stackedMenusCount >= 1)
                    stackedMenusCount--;
                overlayImage.transform.SetSiblingIndex(0);
                if(stackedMenusCount == 0){
                    overlayImage.DOKill();
			overlayImage.DOFade (0f, GetFadeDuration ()).OnComplete (() => 
			{
				overlayImage.gameObject.SetActive (false);
			});
                    // Listeners are only removed when the last overlay menu closes, matching the
                    // single listener added on the first open.
                    overlayButton.onClick.RemoveAllListeners();
                }
            }
	}

    Canvas m_tempOverlayCanvas;
    GraphicRaycaster m_tempOverlayGraphicRaycaster;
    /// <summary>
    /// Holds the whole previous local position for the restore when the menu closes.
    /// </summary>
    Vector3? m_oldOverlayLocalPos;
    public void OverrideOverlaySortingLayer(int layerID, float zpos)
    {
        Canvas overlayCanvas = overlayImage.GetComponent<Canvas>();
        GraphicRaycaster graphicRaycaster = overlayImage.GetComponent<GraphicRaycaster>();
        
        if(!overlayCanvas)
            overlayCanvas = m_tempOverlayCanvas = overlayImage.gameObject.AddComponent<Canvas>();
        if(!graphicRaycaster)
            graphicRaycaster = m_tempOverlayGraphicRaycaster = overlayImage.gameObject.AddComponent<GraphicRaycaster>();
        
        overlayCanvas.overrideSorting = true;
        overlayCanvas.sortingLayerID = layerID;
        
        var localPos = overlayImage.transform.localPosition;
        // The position is saved before z changes so the whole vector can be restored later.
        m_oldOverlayLocalPos = localPos;
        localPos.z = zpos;
        overlayImage.transform.localPosition = localPos;
    }

	float GetFadeDuration()
	{
		if(IsOpen<CatSelectorMenu>())
		{
			// Overlay fades are instant while the cat selector is open and take 0.5 seconds
			// otherwise.
			return 0;
		}
		return .5f;
	}


    public void DisplayCoinsShop()
    {
        if(IsOpen<ShopMenu>() || GetMenu<ShopMenu>().IsPlayingAnimation(0) || GetMenu<ShopMenu>().IsPlayingAnimation(1))
            return;

        // The result is ignored; the call is made so open menus get OnAction when nothing blocks.
        ShouldBlockAction();

        m_sfxManager.Play(SFX.purringLoop);

        ShopManager.Instance.ShowShopMenu();
    }

    public void DisplayLifeShop()
    {
        if (IsOpen<LifeShop>() || GetMenu<LifeShop>().IsPlayingAnimation(0) || GetMenu<LifeShop>().IsPlayingAnimation(1) || GetMenu<CatSelectorMenu>().IsScrolling())
            return;

        ShouldBlockAction();

        // The life shop opens only when lives are below the cap and infinite lives are not active.
        if (InitScript.Lifes < InitScript.Instance.CapOfLife && !InitScript.Instance.HasInfiniteLives())
        {
            StackMenu<LifeShop>();
        }
    }

    public void DisplayInviteFriend()
    {
        StackMenu<PlayWithFriendsWindow>();
    }

    public void DisplayMailSupport()
    {
        StackMenu<MailSupport>();
    }

    public void DisplayPromocode()
    {
        StackMenu<PromoCode>();
    }

    public void DisplayInbox()
    {
        m_InboxController.Open();
    }

    public void DisplayLeaderboard()
    {
        if (ShouldBlockAction()) return;

        StackMenu<GlobalLeaderboard>();
    }

    public void DisplaySettings()
    {
        if (ShouldBlockAction()) return;

        StackMenu<Settings>();
    }

    public void DisplayJourney()
    {
        if (ShouldBlockAction()) return;
        StackMenu<JourneyMenu>();
    }

    public bool BlockPanelEnabled { get; private set; }

    public void DisplayBlockPanel()
    {
        // The panel is looked up by name each time under the "CanvasGlobal" object.
        GameObject.Find("CanvasGlobal").transform.Find("BlockPanel").gameObject.SetActive(true);
        this.BlockPanelEnabled = true;
    }

    public void HideBlockPanel()
    {
        GameObject.Find("CanvasGlobal").transform.Find("BlockPanel").gameObject.SetActive(false);
        this.BlockPanelEnabled = false;
        // When a LevelManager exists, it is asked to recheck possible moves once input is
        // unblocked.
        if(LevelManager.Instance)
            LevelManager.Instance.CheckPossibleMove(false);
    }

    public IEnumerator WaitUntilMenuClosesCompletely<TMenu>() where TMenu : Menu
    {
        // First waits for the menu to be opened or queued, then for it to leave both lists.
        while(!IsOpen<TMenu>())
        {
            yield return null;
        }

        while(IsOpen<TMenu>())
        {
            yield return null;
        }

        var menu = GetMenu<TMenu>();
        var closeAnim = menu.GetCloseAnimation();
        // Finally waits out the close clip, or no time if there is none, so the caller resumes
        // only after the window has visibly gone.
        yield return new WaitForSeconds(closeAnim == null ? 0 : closeAnim.length);
    }
}
