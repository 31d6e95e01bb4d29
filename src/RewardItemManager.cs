/*
 * Chooses the next chest and mailbox on the map and opens a chest reward when the player reaches
 * that chest's level. The next chest is the listed chest whose level equals the first entry of
 * ChestItem.ChestsLevels; the next mailbox is the lowest-level listed one. Destroyed entries are
 * pruned before each lookup. Reaching a chest's level queues a GenericChest menu with restored
 * lives plus a random booster or powerup, then refreshes every reward item and re-picks the next
 * chest.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class RewardItemManager : MonoBehaviour 
{
    private static RewardItemManager m_Instance;
    public static RewardItemManager Instance
    {
        get
        {
            // Found lazily on first use and cached; Unity's null check also triggers a new search
            // once the cached object is destroyed.
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<RewardItemManager>();
            }
            return m_Instance;
        }
    }

    [SerializeField] private Sprite m_ChestSprite;
    public static Sprite ChestSprite { get { return Instance.m_ChestSprite; } }

    [SerializeField] private Sprite m_MailBoxOpenSprite;
    public static Sprite MailBoxOpenSprite { get { return Instance.m_MailBoxOpenSprite; } }

    [SerializeField] private Sprite m_MailBoxCloseSprite;
    public static Sprite MailBoxCloseSprite { get { return Instance.m_MailBoxCloseSprite; } }

    private ChestItem m_NextChest;
    private MailBoxItem m_NextMailBox;

    private ChestItem GetNextChest()
    {
        // Unity's overloaded comparison treats destroyed chests as null, so chests destroyed with
        // their scene are dropped here.
        ChestItem.ChestList.RemoveAll(T => T == null);

        if (ChestItem.ChestsLevels.Count > 0)
        {
            // Find gives null when no listed chest has that level.
            return ChestItem.ChestList.Find(T => T.Level == ChestItem.ChestsLevels[0]);
        }
        return null;
    }

    private MailBoxItem GetNextMailBox()
    {
        MailBoxItem.MailBoxList.RemoveAll(T => T == null);

        // Returns null when no mailbox remains, which turns off later mailbox checks.
        return MailBoxItem.MailBoxList.
                    OrderBy(T => T.Level).FirstOrDefault();
    }

    private bool CheckNextChest(int _Level)
    {
        if (m_NextChest != null 
            && m_NextChest.Level == _Level)
        {
            RegisterFunnelEvent(_Level);
            ActiveRewardWindow(m_NextChest);
            return true;
        }
        return false;
    }

    private void RegisterFunnelEvent(int _Level)
    {
        if(_Level == 8)
        {
            EventsListener.RegisterUniqueUnityEvent("OnChestAppears");
        }
    }

    private void CheckNextMailBox(int _Level)
    {
        if (m_NextMailBox != null 
            && m_NextMailBox.Level <= _Level)
        {
            m_NextMailBox.IsActive = false;
            m_NextMailBox = GetNextMailBox();
        }
    }

    private void ActiveRewardWindow(RewardItem _Item)
    {
        // The item source is set before the menu is queued so the chest rewards are attributed to
        // the map chest.
        InitScript.Instance.ItemSourceContext = ItemSource.mapChest;

        GenericChest menu = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<GenericChest>();
        menu.SetRewards(
            RewardStack.MakeRestoreLives(),
            Random.value > 0.5f ? RewardStack.MakeRandomBooster(1, false) : RewardStack.MakeRandomPowerup(1));
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<GenericChest>(true);

        // After the menu is queued, every item re-checks its state and m_NextChest is picked
        // again.
        InitializeRewards();
    }

    public void InitializeNextRewards()
    {
        m_NextChest = GetNextChest();
        m_NextMailBox = GetNextMailBox();

        if (m_NextChest != null)
        {
            m_NextChest.UpdateSprite(ChestSprite);
        }
    }

    public void InitializeRewards()
    {
        // Walks the shared static list, so items from every subclass are refreshed.
        foreach (RewardItem item in RewardItem.Itemlist)
        {
            item.CheckIsActive();
        }

        InitializeNextChest();
    }

    public void InitializeNextChest()
    {
        m_NextChest = GetNextChest();
        if (m_NextChest != null)
        {
            m_NextChest.UpdateSprite(ChestSprite);
        }
    }

    public static bool CheckAvailableChest(int _Level)
    {
        return Instance.CheckNextChest(_Level);
    }

    public static void CheckAvailableMailBox(int _Level)
    {
        Instance.CheckNextMailBox(_Level);
    }
}
