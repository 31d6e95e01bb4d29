/*
 * On opening, rewires the go-shop button so a click closes this menu, closes the welcome package
 * menu if it is open, then shows the shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackFridayMenu : Menu
{
    [SerializeField]
    private Button GoShopButton;
    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // Clearing first keeps repeated openings from stacking listeners.
        GoShopButton.onClick.RemoveAllListeners();
        GoShopButton.onClick.AddListener(() =>
        {
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<BlackFridayMenu>();
            if (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<WelcomePackageMenu>())
                MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<WelcomePackageMenu>();
            ShopManager.Instance.ShowShopMenu();
        });
    }
}
