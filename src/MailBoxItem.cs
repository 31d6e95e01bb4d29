/*
 * Tracks mailbox rewards at or above the player's last unlocked level in a list shared by all
 * instances. Becoming active adds the mailbox and asks RewardItemManager to set up the next
 * rewards. Each change shows the closed sprite while active and the open sprite otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class MailBoxItem : RewardItem
{
    protected static List<MailBoxItem> s_MailBoxList = new List<MailBoxItem>();

    public static List<MailBoxItem> MailBoxList { get { return s_MailBoxList; } }

    public bool IsActive
    {
        get { return m_IsActive; }
        set
        {
            m_IsActive = value;

            if (value)
            {
                s_MailBoxList.Add(this);
                // Only activation triggers this refresh; deactivation just removes the item.
                RewardItemManager.Instance.InitializeNextRewards();
            }
            else
            {
                s_MailBoxList.Remove(this);
            }

            if (OnActive != null)
                OnActive(value);
        }
    }

    public override void Init(int _Level)
    {
        base.Init(_Level);
        OnActive += Active;
        CheckIsActive();
    }

    public override void CheckIsActive()
    {
        // Unlike a chest, a mailbox on the last unlocked level itself is active. With 5 unlocked,
        // a level 5 mailbox is active.
        IsActive = GameData.GetLastUnlockedLevelUnclamped() <= Level;
    }

    private void Active(bool _Active)
    {
        if (_Active)
            UpdateSprite(RewardItemManager.MailBoxCloseSprite);
        else
            UpdateSprite(RewardItemManager.MailBoxOpenSprite);
    }
}
