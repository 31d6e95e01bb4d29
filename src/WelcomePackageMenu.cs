/*
 * Sells the welcome package. It fills the real and comparison prices once the store is ready,
 * refreshes a countdown label and starts the purchase from the buy button. When
 * OnWelcomePackageBought runs, it saves the purchase, notifies listeners, cancels the expiry
 * reminder and opens a chest with the package rewards.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class WelcomePackageMenu : Menu
{
    [Inject]
    private RewardStackToLootConverter _converter;

    [SerializeField]
    private Button BuyButton;

    /// <summary>
    /// Raised after the bought flag is saved; WelcomePackageManager runs its display check again on
    /// it.
    /// </summary>
    public event Action OnBought;

    [SerializeField]
    private Text m_FakePrice;
    [SerializeField]
    private Text m_Price;
    [SerializeField]
    private Text m_TimerText;

    public void EarlySetup()
    {
        // If the IAP component does not exist yet, this waits for the store's initialized event.
        // Otherwise it hands InitWelcomePackage to InitPrice, which runs it now or once the store
        // is ready.
        if(UnityInAppsIntegration.Instance == null)
        {
            UnityInAppsIntegration.OnInAppsInitialized += HandleInAppsInitializedEvent;
        }
        else
        {
            HandleInAppsInitializedEvent();
        }
    }

    private void HandleInAppsInitializedEvent(UnityEngine.Purchasing.IStoreController obj = null)
    {
        UnityInAppsIntegration.Instance.InitPrice(InitWelcomePackage);
        // Unsubscribes itself so that a later initialization does not register InitWelcomePackage
        // again.
        UnityInAppsIntegration.OnInAppsInitialized -= HandleInAppsInitializedEvent;
    }

    void Start()
    {
        BuyButton.onClick.AddListener(HandleClickBuy);
        EarlySetup();
        // Also fills the prices at once; before the store is ready RetrieveLocalizedPrice returns
        // empty strings, which InitWelcomePackage replaces later.
        InitPrices();
    }

    private void InitWelcomePackage(UnityEngine.Purchasing.IStoreController controller)
    {
        // The comparison label shows the price of the separate FakeWelcomePackageInAppID product.
        m_FakePrice.text = controller.products.WithID(UnityInAppsIntegration.FakeWelcomePackageInAppID).metadata.localizedPriceString;
        m_Price.text = controller.products.WithID(UnityInAppsIntegration.WelcomePackageInAppID).metadata.localizedPriceString;
    }

    private void InitPrices()
    {
        m_FakePrice.text = UnityInAppsIntegration.Instance.RetrieveLocalizedPrice(UnityInAppsIntegration.FakeWelcomePackageInAppID);
        m_Price.text = UnityInAppsIntegration.Instance.RetrieveLocalizedPrice(UnityInAppsIntegration.WelcomePackageInAppID);
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        
        StartCoroutine(TimerCoroutine());
    }

    protected override void CloseWindowInternal()
    {
        base.CloseWindowInternal();
    }

    private void HandleClickBuy()
    {
        // The LoadingCat spinner is stacked first; UnityInAppsIntegration closes it on its failure
        // paths and in ProcessPurchase.
        MenuManager.Instance.StackMenu<LoadingCat>();
        UnityInAppsIntegration.Instance.BuyProduct(UnityInAppsIntegration.WelcomePackageInAppID);
    }

    public void OnWelcomePackageBought()
    {
        MenuManager.Instance.CloseMenu<CatSelectorMenu>();

        // Saved before OnBought fires, so listeners that check WasWelcomePackageBought see the
        // purchase.
        GameData.SetWelcomePackageBought(true);

        if (OnBought != null)
        {
            OnBought();
        }

        NotificationManager.CancelNotification(ENotificationID.WelcomePackageImminentExpiry);

        InitScript.Instance.ItemSourceContext = ItemSource.welcomePackageChest;

        // Nine reward stacks; infinite lives are given in minutes, so 60 shows as 1h in
        // VisualReward.
        RewardStack[] welcomePackageRewards = {
            RewardStack.MakePowBoost(BoostType.Mouse, 3),
            RewardStack.MakePowBoost(BoostType.Dynamite, 3),
            RewardStack.MakePowBoost(BoostType.YarnBall, 3),
            RewardStack.MakePowBoost(BoostType.Scoop, 1),
            RewardStack.MakePowBoost(BoostType.Duster, 1),
            RewardStack.MakePremiumCat(PremiumCat.Welcome),
            RewardStack.MakeCoins(150),
            RewardStack.MakeInfiniteLives(60),
            RewardStack.MakePowBoost(BoostType.Laser, 1),
        };

        // Each stack is converted to loot and shown in StarChestView before this menu closes.
        MenuManager.Instance.GetMenu<StarChestView>().Open(welcomePackageRewards.Select(x=>_converter.Convert(x)).ToArray(), true);
        MenuManager.Instance.CloseMenu<WelcomePackageMenu>();
    }

    private IEnumerator TimerCoroutine()
    {
        while (enabled)
        {
            int amount;
            string units;
            Utils.FormatDurationFancy(GameData.GetWelcomePackageRemainingTime(), out amount, out units);
            m_TimerText.text = string.Format("{0} {1}!", amount, units);
            // Refreshes every 30 seconds while the component stays enabled; each open starts
            // another coroutine.
            yield return new WaitForSeconds(30);
        }
    }
}
