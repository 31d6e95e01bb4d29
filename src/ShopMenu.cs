/*
 * Builds the shop's tile list each time the menu opens and destroys it on close.
 * OpenWindowInternal pulls condition-filtered tiles from ShopManager and adds a rewarded-video
 * tile when an ad is ready. It sorts the tiles by Priority and instantiates one prefab per shown
 * tile, whose button buys its product. The lives, coins and star chest displays are moved to
 * another layer while the menu is open and restored on close.
 */
using Feedback;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using Sc.KJ;
using Zenject;
using System.Collections.Generic;

public class ShopMenu : Menu
{
    [SerializeField, Header("Prefabs")]
    ShopTile m_videoAdTilePrefab;

    [SerializeField]
    ShopTile m_regularTilePrefab;

    [SerializeField]
    ShopTile m_featuredTilePrefab;

    [SerializeField, Header("References")]
    Transform content;

    [Inject(Id = "Lifes")]
    private CanvasLayerModifier i_LivesDisplayModifier;

    [Inject(Id = "Coins")]
    private CanvasLayerModifier i_CoinsDisplayModifier;

    [Inject(Id = "StarChest")]
    private CanvasLayerModifier i_StarChestDisplayModifier;

    [SerializeField]
    ScrollRect scrollArea;

    [SerializeField]
    RectTransform mask;

    /// <summary>
    /// Holds every instantiated tile, including the ad tile; ClearShopContents destroys their
    /// objects.
    /// </summary>
    private List<ShopTile> m_shownTiles = new List<ShopTile>();
    public Transform Content { get { return content; } }

    /// <summary>
    /// RetrieveData replaces this on each open or refresh, and ShowShopContents then reorders it.
    /// </summary>
    private List<ShopTileData> m_tileDatas;

    ShopVideoAdTile m_adTile;

    /// <summary>
    /// Recorded when the ad is clicked and used as the origin of the coin grant once the ad is
    /// rewarded.
    /// </summary>
    Vector3 buttonPosition;

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();

        RetrieveData();
        ShowShopContents();
        SetLivesAndCoinsDisplay(false);
        scrollArea.movementType = ScrollRect.MovementType.Clamped;
    }

    void SetLivesAndCoinsDisplay(bool isReset)
    {
        // In the ShopEdit scene the three displays are left untouched.
        if (SceneManager.GetActiveScene().name != "ShopEdit")
        {
            if (isReset)
            {
                // On close outside gameplay the displays reset their layer; during gameplay they
                // are deactivated instead.
                if (GameLoop.State != GameState.Playing)
                {
                    i_LivesDisplayModifier.ResetLayer();
                    i_CoinsDisplayModifier.ResetLayer();
                    i_StarChestDisplayModifier.ResetLayer();
                }
                else
                {
                    i_LivesDisplayModifier.DeactiveLayer();
                    i_CoinsDisplayModifier.DeactiveLayer();
                    i_StarChestDisplayModifier.DeactiveLayer();
                }
            }
            else
            {
                // All three displays get the same layer update while the shop is open, and the
                // reset branch undoes it on close.
                i_LivesDisplayModifier.UpdateLayer(2, "CanvasGlobal");
                i_CoinsDisplayModifier.UpdateLayer(2, "CanvasGlobal");
                i_StarChestDisplayModifier.UpdateLayer(2, "CanvasGlobal");
            }
        }
    }

    protected override void CloseWindowInternal()
    {
        SetLivesAndCoinsDisplay(true);
        base.CloseWindowInternal();
        ClearShopContents();
    }

    void ClearShopContents()
    {
        foreach (ShopTile shopTile in m_shownTiles)
        {
            // Unity's overloaded null check also skips tiles already destroyed, such as the ad
            // tile after its last ad.
            if (shopTile != null && shopTile.gameObject != null)
            {
                Destroy(shopTile.gameObject);
            }
        }
    }

    bool IsAdAvailable()
    {
       // Requires both a loaded rewarded ad and the GetCoins reward type still being allowed.
       return AdsManager.Instance.GetRewardedUnityAdsReady() && AdsManager.Instance.CanShowAds(RewardedAdsType.GetCoins);
    }

    void RetrieveData()
    {
        m_tileDatas = ShopManager.Instance.GetTileData();
    }

    void ShowShopContents()
    {
        if (IsAdAvailable())
        {
            m_adTile = (ShopVideoAdTile)Instantiate(m_videoAdTilePrefab);
            m_adTile.transform.SetParent(content);
            m_adTile.transform.localPosition = Vector3.zero;
            m_adTile.transform.localScale = Vector3.one;

            Button button = m_adTile.MainActionButton;
            button.onClick.RemoveAllListeners();
            // The VideoEnded handler is added on each click and removed in OnVideoAdWatched, so it
            // runs once per shown ad.
            button.onClick.AddListener(() =>
            {
                AdsManager.Instance.VideoEnded += OnVideoAdWatched;
                AdsManager.Instance.ShowAds(RewardedAdsType.GetCoins);
                buttonPosition = button.transform.position;
            });

            m_shownTiles.Add(m_adTile);
        }

        // OrderBy is stable, so tiles with equal Priority keep their config order.
        m_tileDatas = m_tileDatas.OrderBy(t => t.Priority).ToList();

        List<ShopTileData> specialOffers = null;
        // Outside gameplay, special offers are moved in front of the other tiles and keep their
        // own priority order; during gameplay they are left out.
        specialOffers = m_tileDatas.Where(t => t.GetType() == typeof(SpecialOfferTileData)).ToList();
        if (specialOffers != null)
        {
            m_tileDatas = m_tileDatas.Where(t => t.GetType() != typeof(SpecialOfferTileData)).ToList();

            if (GameLoop.State != GameState.Playing)
            {
                m_tileDatas.InsertRange(0, specialOffers);
            }
            else
            {
                foreach (SpecialOfferTileData offer in specialOffers)
                {
                    m_tileDatas.Remove(offer);
                }
            }
        }

        foreach (ShopTileData tile in m_tileDatas)
        {
            // A tile is marked shown once all its conditions pass; tiles without conditions rely
            // on their existing ShownInMenu value.
            if (tile.Conditions != null)
            {
                int metCriteriasCount = 0;
                foreach (Condition condition in tile.Conditions)
                {
                    if (condition.Check())
                    {
                        ++metCriteriasCount;
                    }
                }

                if (metCriteriasCount >= tile.Conditions.Count)
                {
                    tile.ShownInMenu = true;
                }
            }

            if (tile.ShownInMenu)
            {
                ShopBuyableTile shopCurrentTile = null;

                if (!String.IsNullOrEmpty(tile.Prefab))
                {
                    // Prefab names resolve under Resources/Shop/Tiles, and a name that fails to
                    // load skips the tile.
                    ShopBuyableTile contentPrefab = Resources.Load<ShopBuyableTile>("Shop/Tiles/" + tile.Prefab);
                    shopCurrentTile = contentPrefab != null ? Instantiate(contentPrefab) : null;

                    if (shopCurrentTile != null)
                    {
                        shopCurrentTile.transform.SetParent(content);
                        shopCurrentTile.transform.localPosition = Vector3.zero;
                        shopCurrentTile.transform.localScale = Vector3.one;

                        shopCurrentTile.InitData(tile);

                        m_shownTiles.Add(shopCurrentTile);

                        shopCurrentTile.MainActionButton.onClick.RemoveAllListeners();
                        // Each foreach iteration has its own tile variable, so every button buys
                        // its own product.
                        shopCurrentTile.MainActionButton.onClick.AddListener(() => Buy(tile.ProductId));
                    }
                }
            }
        }
    }

    /// <summary>
    /// To fetch new prices after coin packs so that heart/starchest shop items are up to date.
    /// </summary>
    public void RefreshShopContents()
    {
        ClearShopContents();
        RetrieveData();
        ShowShopContents();
    }

    void OnVideoAdWatched(bool _watchedEntirely)
    {
        if (_watchedEntirely)
        {
            // Only a fully watched ad counts and pays coins, using the click position recorded
            // earlier.
            AdsManager.Instance.AddWatchedAds(RewardedAdsType.GetCoins);

            MonoBehaviourSingleton<Elastic>.Instance.OnAdWatched(nameof(RewardedAdsType.GetCoins));

            float delay = -30f;
            InitScript.Instance.AddCoins(ItemSource.coinShop, 1, buttonPosition, 0, 1, delay);

            // When no more ads may be shown, only the ad tile is removed; the other tiles stay.
            if (!IsAdAvailable())
            {
                m_shownTiles.Remove(m_adTile);
                if (m_adTile != null)
                {
                    Destroy(m_adTile.gameObject);
                }
            }
        }
        // The handler is removed whether or not the video was watched fully.
        AdsManager.Instance.VideoEnded -= OnVideoAdWatched;
    }

    public void Buy(string productId)
    {
        Debug.Log("bought: " + productId);
        // The loading screen is stacked over the open shop before the purchase request is sent.
        MenuManager.Instance.StackMenu<LoadingCat>();

        //MANUALLY CALLING CLICK SOUND ON SHOP MENU AS WE DONT TRIGGER IT FROM A OFFER TILE PREFAB
        _sfxManager.PlayClick();
        UnityInAppsIntegration.Instance.BuyProduct(productId);
    }

    public override bool BlockAction()
    {
        return false;
    }
}
