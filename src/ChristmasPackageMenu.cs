/*
 * Shows a holiday bundle offer with its store prices and a countdown, and hands out the bundle's
 * rewards once it is bought. Price setup waits for the store integration: if its instance is
 * missing, it subscribes to the initialization event, and otherwise it sets up at once. Both the
 * real and the crossed-out price labels come from store product metadata. On purchase, the
 * purchase is recorded and a reward chest opens with the converted bundle contents.
 */
using System.Linq;
using CMExtensions;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using I2.Loc;
using Zenject;

public class ChristmasPackageMenu : Menu
{
    [Inject] RewardStackToLootConverter _converter;

    [SerializeField]
    Button BuyButton;

    [SerializeField]
    Text m_FakePrice;

    [SerializeField]
    Text m_Price;

    [SerializeField]
    private Text m_TimerText;
    
    [SerializeField] private Text m_DescriptionText;

    /// <summary>
    /// Covers both start orders: if the store is not ready yet, the event handler runs later;
    /// otherwise it runs right away.
    /// </summary>
    public void EarlySetup()
    {
        if (UnityInAppsIntegration.Instance == null)
        {
            UnityInAppsIntegration.OnInAppsInitialized += HandleInAppsInitializedEvent;
        }
        else
        {
            HandleInAppsInitializedEvent();
        }
    }

    private void HandleInAppsInitializedEvent(IStoreController obj = null)
    {
        UnityInAppsIntegration.Instance.InitPrice(InitChristmasPackage);
        // Unsubscribing here makes the price setup run once per subscription, even when the
        // handler was called directly.
        UnityInAppsIntegration.OnInAppsInitialized -= HandleInAppsInitializedEvent;
    }

    private void Start()
    {
        BuyButton.onClick.AddListener(HandleClickBuy);
        
        EarlySetup();
    }

    void InitChristmasPackage(IStoreController controller)
    {
        // Both labels use localized price strings from store metadata, so currency formatting
        // follows the store.
        m_FakePrice.text = controller.products.WithID(UnityInAppsIntegration.FakeChristmasPackageInAppID).metadata.localizedPriceString;
        m_Price.text = controller.products.WithID(UnityInAppsIntegration.ChristmasPackageInAppID).metadata.localizedPriceString;
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // Each open starts its own timer loop.
        StartCoroutine(TimerCoroutine());
    }

    void HandleClickBuy()
    {
        // A loading overlay is stacked before the store purchase starts, so the player sees
        // progress while waiting.
        MenuManager.Instance.StackMenu<LoadingCat>();
        UnityInAppsIntegration.Instance.BuyProduct(UnityInAppsIntegration.ChristmasPackageInAppID);
    }

    #region Purchase

    public void OnChristmasPackageBought()
    {
        MenuManager.Instance.CloseMenu<CatSelectorMenu>();
        GameData.SetChristmasPackageBought(true);
            
        // Sets the item source before the rewards are granted, so that later item handling can
        // attribute them to this bundle.
        InitScript.Instance.ItemSourceContext = ItemSource.christmasPackageChest;
   
        var loot = new []
        {
            RewardStack.MakePremiumCat(PremiumCat.Christmas),
            RewardStack.MakeCoins(250),
            RewardStack.MakePowBoost(BoostType.Swap, 3),
            RewardStack.MakeInfiniteLives(minutes: 120)
        };
        
        // The offer window is closed only if it is open, before the reward chest is shown.
        if (MenuManager.Instance.IsOpen<ChristmasPackageMenu>())
        {
            MenuManager.Instance.CloseMenu<ChristmasPackageMenu>();
        }
        
        // Each reward stack is converted to loot through the injected converter before the chest
        // opens.
        MenuManager.Instance.GetMenu<StarChestView>().Open(loot.Select(x => _converter.Convert(x)).ToArray(), true);

    }

    #endregion

    private System.Collections.IEnumerator TimerCoroutine()
    {
        // The countdown updates every 30 seconds and stops when the component is disabled.
        while (enabled)
        {
            Utils.FormatDurationFancy(GameData.GetChristmasPackageRemainingTime(), out var amount, out var units);
            m_TimerText.text = $"{amount} {units}!";
            yield return new WaitForSeconds(30f);
        }
    }
}
