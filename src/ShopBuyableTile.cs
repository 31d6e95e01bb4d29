/*
 * Shop tile that holds its ShopTileData and shows the current and alternative localized prices on
 * optional text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopBuyableTile : ShopInteractableTile {
    [SerializeField]
    private Image mainImage;
    [SerializeField]
    private ShopTileData data;

    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private Text priceOnBuyButton;
    [SerializeField]
    private Text previousPrice;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text heartDuration;
    [SerializeField]
    private Text coinsQuantity;

    public ShopTileData Data {
        get { return data; }
    }

    /// <summary>
    /// A null argument is ignored and leaves the previous data and texts in place. Either price
    /// text may be unassigned and is then skipped.
    /// </summary>
    public virtual void InitData(ShopTileData data) {
        if (data != null) {
            this.data = data;

            if (priceOnBuyButton != null) {
                priceOnBuyButton.text = this.data.LocalizedPrice;
            }

            if (previousPrice != null) {
                previousPrice.text = this.data.AlternativeProductLocalizedPrice;
            }
        }
    }
}
