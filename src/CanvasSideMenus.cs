/*
 * Runs a slide-out side menu with one tab per child of tabsRoot, each opening the child of
 * menusRoot at the same index. Opening the first menu dims the screen with blackOverlay and slides
 * commonRoot left, switching tabs only swaps the visible child, and closing reverses the slide and
 * fade. openedMenuId is the shared state, with -1 meaning no side menu is open.
 */
using Adjust;
using CreativeSpore.SmartColliders;
using DG.Tweening;
using I2.Loc;
using System;
using Zenject;
using LocalNotification;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public class CanvasSideMenus : MonoBehaviour
{
	[Inject] InboxController _inbox;


    // Child references.
    [Header("Child references")]
    [SerializeField] RectTransform commonRoot = null;
    [SerializeField] RectTransform tabsRoot = null;
    [SerializeField] RectTransform menusRoot = null;
    [SerializeField] Image blackOverlay = null;
    [SerializeField] Text title;

    // Animation.
    [Header("Animation")]
    [SerializeField] float mainPanelMoveDuration = 1f;
    [SerializeField] float blackOverlayFadeDuration = 1f;

    /// <summary>
    /// Index into menusRoot's children of the menu on display, or -1 when none is open; OpenMenu
    /// and CloseMenu use it to choose between sliding and swapping.
    /// </summary>
    int openedMenuId = -1;

    void Start()
    {
        foreach(RectTransform menu in menusRoot)
        {
            menu.gameObject.SetActive(false);
        }

        int i = 0;
        foreach(Transform tab in tabsRoot)
        {
            // Copied per iteration so each lambda keeps its own index; for example, the third tab
            // always opens menusRoot child 2.
            var tabIndex = i;

            AddEventTriggerListener
            (
                tab.GetComponentInChildren<EventTrigger>(true),
                EventTriggerType.PointerClick,
                eventData => OpenMenu(tabIndex)
            );

            i++;
        }

        // The close listener goes on the first EventTrigger found on this object or its children,
        // inactive ones included.
        AddEventTriggerListener(GetComponentInChildren<EventTrigger>(true), EventTriggerType.PointerClick, eventData => CloseMenu());

        blackOverlay.raycastTarget = false;
    }


    void AddEventTriggerListener(EventTrigger trigger, EventTriggerType eventType, System.Action<BaseEventData> callback)
    {
        var entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback = new EventTrigger.TriggerEvent();

        entry.callback.AddListener(new UnityAction<BaseEventData>(callback));
        trigger.triggers.Add(entry);
    }

    public void OpenMenu(int id)
    {
        // MenuManager.ShouldBlockAction also runs OnAction on the open menus when nothing blocks,
        // so tapping a tab can affect those menus.
        if (MonoBehaviourSingleton<MenuManager>.Instance.ShouldBlockAction()) return;

        if (openedMenuId == -1)
        {
            // Finishes any running tween at once so the slide starts from the panel's final
            // resting position.
            commonRoot.DOComplete();

            blackOverlay.raycastTarget = true;
            blackOverlay.DOFade(.75f, blackOverlayFadeDuration);
            // Slides left by 45% of the scaled width; a width of 800 at scale 1 gives an anchored
            // X of -360.
            commonRoot.DOAnchorPosX(-commonRoot.sizeDelta.x * commonRoot.localScale.x * .45f, mainPanelMoveDuration);
        }
        else
        {
            // Tapping the tab of the menu already shown works as a toggle and closes it.
            if (openedMenuId == id)
            {
                CloseMenu();
                return;
            }
            menusRoot.GetChild(openedMenuId).gameObject.SetActive(false);
        }
        openedMenuId = id;

        var menu = menusRoot.GetChild(openedMenuId).gameObject;
		// An inbox child is not activated here; the InboxController opens it instead.
		if (menu.GetComponent<InboxMenu>())
		{
            _inbox.Open();

        }
		else
		{
            menu.SetActive(true);
        }

        // The localization key follows the index, so menu 2 shows the text for "SideMenu2".
        title.text = ScriptLocalization.Get("SideMenu" + openedMenuId);
    }

    public void CloseMenu()
	{
        if (openedMenuId == -1)
            return;

        // Fades the overlay, slides the main panel back and hides the active child menu.
        commonRoot.DOComplete();
        blackOverlay.raycastTarget = false;
        blackOverlay.DOFade(0, blackOverlayFadeDuration);
        commonRoot.DOAnchorPosX(0, mainPanelMoveDuration);
        menusRoot.GetChild(openedMenuId).gameObject.SetActive(false);

        // Reset so the next OpenMenu runs the fade and slide again.
        openedMenuId = -1;
	}
}
