/*
 * Tracks which premium cats are available and maps cat types to sprites. On start and on
 * ReinitCats, it clears the static index list and starts one asynchronous ItemSetPremium load per
 * premium cat. Each finished load briefly attaches that cat's settings script, records the index
 * if the cat is available, and destroys the script. Because loads can finish in any order, the
 * list may be out of index order and stays incomplete until every load is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PremiumCatManager : MonoBehaviour
{
	#region Attributes
	static PremiumCatManager Instance;
    [SerializeField] private List<PremiumCatSprite> m_CatsSprite;

    static List<int> m_AvailablePremiumCatsIndex = new List<int>();
	#endregion

	#region Methods
	private void Start()
	{
		Instance = this;

		InitializePremiumCats();
	}

	/// <summary>
	/// Needs Start to have run first, since Instance is only set there.
	/// </summary>
	public static void ReinitCats()
	{
		m_AvailablePremiumCatsIndex.Clear();

		Instance.InitializePremiumCats();
	}

	private void InitializePremiumCats()
	{
		m_AvailablePremiumCatsIndex.Clear();
		string path = Customization.GetPath(SkinType.Premium);

		for (int i = 0; i < GameData.GetPremiumCatCount(); i ++)
		{
            ResourceRequest itemSetRequest = Resources.LoadAsync<ItemSetPremium>(path + i);
            StartCoroutine(WaitAndLoadItemSetPremium(itemSetRequest, i));
		}
	}

    private IEnumerator WaitAndLoadItemSetPremium(ResourceRequest _Request, int _Index)
    {
        yield return new WaitUntil(() => _Request.isDone);

        ItemSetPremium itemSetPremium = _Request.asset as ItemSetPremium;
        PremiumCatSettings script = itemSetPremium.AddPremiumCatScript(gameObject);

        if (script.IsAvailable())
        {
            m_AvailablePremiumCatsIndex.Add(_Index);
        }

        Destroy(script);
    }

	public static int GetTotalPremiumCats()
	{
		return m_AvailablePremiumCatsIndex.Count;
	}

	public static int GetNextPremiumCatIndex(int _CatSelectorIndex)
	{
		// A selector index at or past the available count maps to cat 0, e.g. with two available
		// cats, index 2 returns 0.
		if (_CatSelectorIndex >= GetTotalPremiumCats())
		{
			return 0;
		}

		int premiumIndex = _CatSelectorIndex;

		return m_AvailablePremiumCatsIndex[premiumIndex];
	}

	public static Sprite GetCatSprite(PremiumCat _Type)
	{
		return Instance.m_CatsSprite.Find(T => T.m_Type == _Type).m_Sprite;
	}

	#endregion
}
