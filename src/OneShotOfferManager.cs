/*
 * Service started through Zenject that hooks the map-state event. On the first map visit after the
 * last unlocked level exceeds 6, it queues the coins offer unless it was already bought. Static
 * helpers identify the offer's purchase ID, forward purchase completion to the offer menu, and
 * list both product IDs for price lookup.
 */
using OBTETEC;
using Zenject;
using UnityEngine;

public class OneShotOfferManager : IInitializable
{
    public const string c_CoinsOffer1PackID = "com.miverel.kittyjourney.oneshotoffer1";
    public const string c_CoinsOffer1FakePackID = "com.miverel.kittyjourney.coinspack2";

    private bool m_AlreadyShown;

    public void Initialize()
    {
        GameLoop.OnMapState += DisplayMaybe;
    }

    private void DisplayMaybe()
    {
        // For example, a last unlocked level of 7 qualifies and 6 does not.
        if(GameData.GetLastUnlockedLevelUnclamped() > 6 && !m_AlreadyShown)
        {
            // Set before the purchase check, so later map visits skip the check too; the flag
            // lives only in this instance.
            m_AlreadyShown = true;
            var alreadyPurchased = GameData.HasMadeUniquePurchase(c_CoinsOffer1PackID);
            if(!alreadyPurchased)
            {
				// Runs EarlySetup before queueing, so the price lookup starts before the menu
				// opens.
				MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<OneShotOfferCoinsMenu>().EarlySetup();
                MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<OneShotOfferCoinsMenu>();
            }
        }
    }

    public static bool IsOneShotOffer(string _PurchaseId)
    {
        return _PurchaseId == c_CoinsOffer1PackID;
    }

    public static void OnOneShotOfferBought(string _PurchaseId)
    {
        MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<OneShotOfferCoinsMenu>().OnOneShotCoinsOfferBought();
    }

    public static string[] GetOneShotOfferPriceID()
    {
        return new string[]{c_CoinsOffer1PackID, c_CoinsOffer1FakePackID};
    }
}
