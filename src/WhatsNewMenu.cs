/*
 * Queues the news menu once per newsId, marking that news as seen as soon as it is queued.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WhatsNewMenu : Menu
{
    [SerializeField]
    private int newsId;

    public void DisplayIfFreshNews()
    {
        if (!GameData.WasNewSeen(newsId))
        {
            MenuManager.Instance.QueueMenu<WhatsNewMenu>();
            GameData.MarkNewAsSeen(newsId);
        }
    }
}
