/*
 * Popup that sells a star chest for coins. A tap starts Buy, which plays a short effect, closes
 * the popup, opens StarChestView stacked on top and then spends the coins. When the player has too
 * few coins, it opens the shop instead.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StarChestPopupView : Menu
{
    [SerializeField] private Button _buyButton;

    [SerializeField] private Text _priceText;

    [SerializeField] private int _price = 50;
    
    [SerializeField] private GameObject _buyFX;

    protected override void Awake()
    {
        base.Awake();
        _buyButton.onClick.AddListener(() => StartCoroutine(Buy()));
        _priceText.text = string.Empty + _price;
    }

    private IEnumerator Buy()
    {
        // While _buyFX is active a purchase is running, so further taps are ignored.
        if (!_buyFX.activeInHierarchy)
        {
            if(InitScript.Coins >= _price)
            {
                _buyButton.transform.DOPunchScale(Vector3.one*0.2f, 0.6f, 10, 1);
    
                _buyFX.SetActive(true);
                yield return new WaitForSeconds(0.7f);
                _buyFX.SetActive(false);

                //close menus
                this.OnCloseButtonOrOverlayClicked();

                StarChestSkin skin = null;
                // A null skin makes StarChestView use the skin component on its own object. Coins
                // are spent only after the chest view has been opened.
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<StarChestView>().Open(skin, true);
                            
                // Spend
                InitScript.Instance.SpendCoins("life_refill", _price);
            }
            else
            {
                ShopManager.Instance.ShowShopMenu();
            }
        }
    }

    public override void OnCloseButtonOrOverlayClicked()
    {
        // Closing is blocked during the 0.7 second purchase effect.
        if (!_buyFX.activeInHierarchy)
        {
            base.OnCloseButtonOrOverlayClicked();
        }
    }
}
