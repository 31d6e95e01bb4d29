/*
 * Base for map reward items. Init records the level, caches the Image on the same object, and
 * registers the item in a static list shared by every subclass; the manager walks that list to
 * refresh each item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour 
{
    protected static List<RewardItem> m_ItemList = new List<RewardItem>();
    public static List<RewardItem> Itemlist { get { return m_ItemList; } }

    protected Action<bool> OnActive;

    protected Image m_ItemImage;
    protected int m_Level;
    protected bool m_IsActive;

    public int Level
    {
        get { return m_Level; }
        set { m_Level = value; }
    }

    public virtual void UpdateSprite(Sprite _Item)
    {
        if (m_ItemImage != null)
        {
            m_ItemImage.sprite = _Item;
        }
    }

    public virtual void Init(int _Level)
    {

        m_Level = _Level;
        m_ItemImage = gameObject.GetComponent<Image>();
        // Every Init call adds the item again, so calling it twice lists the item twice.
        Itemlist.Add(this);
    }

    public virtual void CheckIsActive() { }
}
