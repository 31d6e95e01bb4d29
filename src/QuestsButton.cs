/*
 * Opens the quests menu from the side menu and keeps a notification bullet in step with quest
 * status. Subscriptions to the button and QuestManager's event are made on enable and removed on
 * disable, so a hidden button does not react.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Graphic))]
[RequireComponent(typeof(Button))]
public class QuestsButton : MonoBehaviour
{
    [Inject] private RightMenu m_RightMenu;

    [SerializeField] private RequestBullet BulletUnclaimed;

    void OnEnable()
    {
        GetComponent<Button>().onClick.AddListener(HandleOnClick);
        OBTETEC.QuestManager.OnNotifBulletUpdate += HandleOnNotifBulletUpdate;
    }

    void OnDisable()
    {
        OBTETEC.QuestManager.OnNotifBulletUpdate -= HandleOnNotifBulletUpdate;
        GetComponent<Button>().onClick.RemoveListener(HandleOnClick);
    }

    void HandleOnClick()
    {
        // While MenuManager blocks actions, the click does nothing.
        if (MenuManager.Instance.ShouldBlockAction())
            return;

        m_RightMenu.OnClick();
        // The right menu is toggled first, then the quests menu is queued.
        MenuManager.Instance.QueueMenu<MenuQuests>(false);
    }

	private void HandleOnNotifBulletUpdate()
	{
		// The status is recomputed before it is read, so the bullet reflects current quests.
		OBTETEC.QuestManager.Instance.UpdateNotifStatus();
		switch(OBTETEC.QuestManager.Instance.NotifStatus)
		{
		case OBTETEC.QuestManager.ENotifStatus.None:
			BulletUnclaimed.UpdateNotificationCounter(0);
			break;
		// Available and Unclaimed both show a count of 1, while None clears it.
		case OBTETEC.QuestManager.ENotifStatus.Available:
			BulletUnclaimed.UpdateNotificationCounter(1);
			break;
		case OBTETEC.QuestManager.ENotifStatus.Unclaimed:
			BulletUnclaimed.UpdateNotificationCounter(1);
			break;
		}
        // The right menu then re-totals all of its bullets, including this one.
        m_RightMenu.UpdateMenuNotification();
	}
}
