/*
 * A purchasable bundle menu that wires its buy button on start and waits for the in-app store to
 * initialize before requesting price setup. Opening it starts a countdown and builds a two-line
 * description. When OnHalloweenPackageBought is called, it records the purchase, sets the item
 * source, closes the related menus and opens the chest view with four rewards converted to loot.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Zenject;
using System.Linq;
using I2.Loc;

public class HalloweenPackageMenu : Menu
{
	[Inject]
    private RewardStackToLootConverter _converter;


    [SerializeField]
    Button BuyButton;

    [SerializeField]
    Text m_FakePrice;

    [SerializeField]
    Text m_Price;

    [SerializeField]
    Text m_TimerText;

    [SerializeField]
    Text m_DescriptionText;

    public void EarlySetup()
    {
        // If the store isn't ready yet, the handler is subscribed to run later; it unsubscribes
        // itself, so it runs only once.
        if (UnityInAppsIntegration.Instance == null)
        {
            UnityInAppsIntegration.OnInAppsInitialized += HandleInAppsInitializedEvent;
        }
        else
        {
            HandleInAppsInitializedEvent();
        }
    }

    /// <summary>
    /// The default parameter allows a direct call without a controller.
    /// </summary>
    private void HandleInAppsInitializedEvent(IStoreController obj = null)
    {
        UnityInAppsIntegration.Instance.InitPrice(InitHalloweenPackage);
        UnityInAppsIntegration.OnInAppsInitialized -= HandleInAppsInitializedEvent;
    }

    void Start()
    {
        BuyButton.onClick.AddListener(HandleClickBuy);
        EarlySetup();
    }

    void InitHalloweenPackage(IStoreController controller)
    {
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // A new timer coroutine starts on every open.
        StartCoroutine(TimerCoroutine());
        StringBuilder descBuilder = new StringBuilder();
        // With 1 as the argument, this gives "1 " followed by the localized Cat text.
        descBuilder.AppendFormat("{0} " + ScriptLocalization.Cat, 1);
        descBuilder.AppendLine();
        // The localized XCoins text is used as the format string, with 300 filling its
        // placeholder.
        descBuilder.AppendFormat(ScriptLocalization.XCoins, 300);
        descBuilder.AppendLine();
        m_DescriptionText.text = descBuilder.ToString();
    }

    void HandleClickBuy()
    {
		// Only stacks the loading menu.
		MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<LoadingCat>();
    }

    public void OnHalloweenPackageBought()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<CatSelectorMenu>();

        GameData.SetHalloweenPackageBought(true);
        InitScript.Instance.ItemSourceContext = ItemSource.halloweenPackageChest;

        var rewards = new[]
        {
            RewardStack.MakePremiumCat(PremiumCat.Christmas),
            RewardStack.MakeCoins(250),
            RewardStack.MakePowBoost(BoostType.Swap, 3),
            RewardStack.MakeInfiniteLives(2 * 60)
        };

        // Close self menu
        if (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<HalloweenPackageMenu>())
        {
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<HalloweenPackageMenu>();
        }

        // Each reward stack is converted to loot by the injected converter before the chest view
        // opens.
        MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<StarChestView>().Open(rewards.Select(x => _converter.Convert(x)).ToArray(), true);
    }

    IEnumerator TimerCoroutine()
    {
        // Refreshes every 30 seconds, so the shown time can lag by up to that; the loop ends once
        // the component is disabled.
        while (this.enabled)
        {
            int amount;
            string units;

            Utils.FormatDurationFancy(GameData.GetHalloweenPackageRemainingTime(), out amount, out units);

            m_TimerText.text = string.Format("{0} {1}!", amount, units);
            yield return new WaitForSeconds(30);
        }
    }

}
