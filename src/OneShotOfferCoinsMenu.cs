/*
 * Shows the one-time coins offer. It displays the offer's price next to a regular coin pack's
 * price, both read from the store. Before the menu is queued, EarlySetup fills the prices from the
 * store controller once in-app integration is ready. Start also reads them through the
 * integration's price lookup. The buy button shows a loading screen and starts the purchase.
 * OnOneShotCoinsOfferBought records the unique purchase, opens the reward view with 75 coins and
 * closes this menu.
 */
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class OneShotOfferCoinsMenu : Menu
{
    [SerializeField] private Button BuyButton;

    [SerializeField] private Text m_FakePrice;
    [SerializeField] private Text m_Price;

    [Inject] private RewardStackToLootConverter _converter;

    public void EarlySetup()
    {
        // Without an integration instance yet, it waits for the initialized event. Otherwise it
        // fills the prices immediately.
        if(UnityInAppsIntegration.Instance == null)
		{
			UnityInAppsIntegration.OnInAppsInitialized += HandleInAppsInitializedEvent;
		}
		else
		{
			HandleInAppsInitializedEvent();
		}
    }

    private void Start()
    {
        BuyButton.onClick.AddListener(HandleClickBuy);
        // Reads prices through UnityInAppsIntegration.Instance, so the integration must already
        // exist when Start runs.
        this.InitPrices();
    }

    /// <summary>
    /// The null default lets EarlySetup call this directly. Unsubscribing here makes an
    /// event-driven call run only once.
    /// </summary>
    private void HandleInAppsInitializedEvent(UnityEngine.Purchasing.IStoreController obj = null)
    {
        UnityInAppsIntegration.Instance.InitPrice(InitPackage);
        UnityInAppsIntegration.OnInAppsInitialized -= HandleInAppsInitializedEvent;
    }

    private void InitPackage(UnityEngine.Purchasing.IStoreController controller)
    {
        // These product IDs are the same as OneShotOfferManager's c_CoinsOffer1FakePackID and
        // c_CoinsOffer1PackID.
        m_FakePrice.text = controller.products.WithID("com.miverel.kittyjourney.coinspack2").metadata.localizedPriceString;
        m_Price.text = controller.products.WithID("com.miverel.kittyjourney.oneshotoffer1").metadata.localizedPriceString;
    }

    /// <summary>
    /// Inits the prices.
    /// </summary>
    private void InitPrices()
    {
        m_FakePrice.text = UnityInAppsIntegration.Instance.RetrieveLocalizedPrice("com.miverel.kittyjourney.coinspack2");
        m_Price.text = UnityInAppsIntegration.Instance.RetrieveLocalizedPrice("com.miverel.kittyjourney.oneshotoffer1");
    }

    /// <summary>
    /// Handles the click buy in-app button.
    /// </summary>
    private void HandleClickBuy()
    {
        // Stacks the loading screen while the store purchase is pending.
        MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<LoadingCat>();
        UnityInAppsIntegration.Instance.BuyProduct(OneShotOfferManager.c_CoinsOffer1PackID);
    }

    public void OnOneShotCoinsOfferBought()
    {
        // Records the purchase, so OneShotOfferManager's HasMadeUniquePurchase check stops the
        // offer from being queued again.
        GameData.PerformUniquePurchase(OneShotOfferManager.c_CoinsOffer1PackID, true);
        var rewardStack = new RewardStack[]
        {
            RewardStack.MakeCoins(75)
        };
        // The 75-coin stack goes through the injected converter into loot before the reward view
        // opens.
        MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<StarChestView>().Open(rewardStack.Select(x => _converter.Convert(x)).ToArray(), true);
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this);
    }
}
