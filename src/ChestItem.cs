/*
 * Tracks which chest rewards still lie ahead of the player's progress, in lists shared by every
 * instance. Init evaluates the chest against the last unlocked level. Each change to IsActive adds
 * or removes this chest and its level, then raises OnActive, and that hides the item image until a
 * new sprite is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestItem : RewardItem
{
    private static List<ChestItem> s_ChestList = new List<ChestItem>();
    /// <summary>
    /// Holds each level at most once, even when several chests share it.
    /// </summary>
    private static List<int> s_ChestsLevels = new List<int>();

    public static List<ChestItem> ChestList { get { return s_ChestList; } }
    public static List<int> ChestsLevels { get { return s_ChestsLevels; } }

    public bool IsActive
    {
        get { return m_IsActive; }
        set
        {
            m_IsActive = value;

            if (value)
            {
                s_ChestList.Add(this);

                // For example, two active chests on level 8 add 8 only once, and deactivating
                // either one removes it.
                if (!s_ChestsLevels.Contains(Level))
                    s_ChestsLevels.Add(Level);
            }
            else
            {
                s_ChestList.Remove(this);

                if (s_ChestsLevels.Contains(Level))
                    s_ChestsLevels.Remove(Level);
            }

            if (OnActive != null)
                OnActive(value);
        }
    }

    public override void Init(int _Level)
    {
        base.Init(_Level);
        // Subscribing before CheckIsActive means the first evaluation already runs Active.
        OnActive += Active;
        CheckIsActive();
    }

    public override void CheckIsActive()
    {
        // A chest counts as active only on levels strictly above the last unlocked level. With 5
        // unlocked, a level 5 chest is inactive and a level 6 chest is active.
        IsActive = GameData.GetLastUnlockedLevelUnclamped() < Level;
    }

    private void Active(bool _Active)
    {
        if (m_ItemImage != null)
            m_ItemImage.enabled = false;
    }

    public override void UpdateSprite(Sprite _Item)
    {
        base.UpdateSprite(_Item);
        m_ItemImage.enabled = true;
    }
}
