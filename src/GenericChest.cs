using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

// Reward chest window, filled by SetRewards before it opens. Tapping the chest (OnClick: OpenChest)
// turns a card per reward and grants it; rewards still held when the window closes are granted
// then. OnlyShowChest keeps the cards hidden until the chest opens, ScaleCards sizes them and
// SetSkin picks the chest's look; all three go back to their defaults on close.
public class GenericChest : Menu
{
    [Inject] RewardStackToLootConverter m_Converter;

    [SerializeField] GameObject[] m_Skins = new GameObject[0];

    [HideInInspector] public bool OnlyShowChest;
    [HideInInspector] public float ScaleCards = 1f;

    Loot[] m_Loots = new Loot[0];
    List<StarChestCard> m_Cards = new List<StarChestCard>();
    bool m_Granted = true;

    public void SetSkin(int _Skin)
    {
        for (int i = 0; i < m_Skins.Length; i++)
        {
            m_Skins[i].SetActive(i == _Skin);
        }
    }

    // While the window is open, the rewards it still holds are granted before being replaced.
    public void SetRewards(params RewardStack[] _Rewards)
    {
        if (m_open)
        {
            OpenChest();
        }
        m_Loots = _Rewards.Select(m_Converter.Convert).Where(l => l != null).ToArray();
        m_Granted = false;
        if (m_open)
        {
            ShowCards();
        }
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        if (!m_Granted)
        {
            ShowCards();
        }
    }

    void ShowCards()
    {
        ClearCards();
        foreach (Loot loot in m_Loots)
        {
            StarChestCard card = Instantiate(loot.GetCardPrefab(), transform, false);
            card.transform.localScale = Vector3.one * ScaleCards;
            card.gameObject.SetActive(!OnlyShowChest);
            m_Cards.Add(card);
        }
    }

    public void OpenChest()
    {
        if (m_Granted || !m_open)
        {
            return;
        }
        m_Granted = true;
        for (int i = 0; i < m_Loots.Length; i++)
        {
            m_Cards[i].gameObject.SetActive(true);
            m_Cards[i].Turn(m_Loots[i]);
            m_Loots[i].Obtain(m_Cards[i].transform.position);
        }
    }

    protected override void CloseWindowInternal()
    {
        base.CloseWindowInternal();
        if (m_open)
        {
            OpenChest();
        }
        ClearCards();
        OnlyShowChest = false;
        ScaleCards = 1f;
        SetSkin(0);
    }

    void ClearCards()
    {
        foreach (StarChestCard card in m_Cards)
        {
            Destroy(card.gameObject);
        }
        m_Cards.Clear();
    }
}
