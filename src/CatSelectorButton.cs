/*
 * Shows how many new cats there are as a badge and toggles the cat selector menu through
 * MenuManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Zenject;

public class CatSelectorButton : MonoBehaviour
{
	[SerializeField] RequestBullet m_Notification;

	void Awake()
	{
		UpdateNotification();
	}

	public void UpdateNotification(bool _Active=true)
	{
		m_Notification.UpdateNotificationCounter(GameData.NewCatsCount());
	}

	public void OnButtonClick()
	{
        // Clicks are ignored while the selector is popping or scrolling so that its animation is
        // not interrupted.
        CatSelectorMenu menu = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>();
        if(menu.m_IsPopping || menu.IsScrolling())
        {
            return;
        }
        
        if (!MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<CatSelectorMenu>())
        {
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<CatSelectorMenu>();
        }
        else
        {
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<CatSelectorMenu>();
        }
	}
}
