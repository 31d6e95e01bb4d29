/*
 * Downloads the shop configuration, saves it to persistent storage and parses it into tile data,
 * then registers unknown product IDs for purchase and creates up to two offer prefabs. Awake sets
 * the static Instance and starts an init coroutine that holds a touch lock until the public
 * newProductsAdded flag or configFailed is set and tiles exist. It then copies localized prices
 * onto each tile and sets canShowMenu. ShowShopMenu checks connectivity and waits up to ten
 * seconds on canShowMenu before stacking ShopMenu, which reads condition-filtered tiles through
 * GetTileData. OnPurchaseSucceeded matches the bought product to its tile, grants rewards or hands
 * off to a package menu, removes any matching offer prefab and refreshes the shop menu.
 */
using V20;
using Zenject;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using OBTETEC;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance; ShopMenu reaches the manager through it.
    /// </summary>
    public static ShopManager Instance;

    /// <summary>
    /// Unfiltered tiles from the parsed config, null until parsing succeeds; GetTileData applies
    /// the per-player conditions.
    /// </summary>
    public List<ShopTileData> AllTileDatas { get; private set; }

    /// <summary>
    /// Set true only after prices are applied; WaitToShowShopMenu polls it to decide whether to
    /// open the shop.
    /// </summary>
    private bool canShowMenu = false;
    /// <summary>
    /// Ends the init waits early and makes the init coroutine exit before pricing; set when the
    /// download fails with no connection, on a deserialization error or on an empty tile list.
    /// </summary>
    private bool configFailed = false;
    /// <summary>
    /// Gates the first wait of the init coroutine; this class only reads it.
    /// </summary>
    [HideInInspector]
    public bool newProductsAdded = false;

    [SerializeField]
    private GameObject m_OffersContainer;

    [SerializeField]
    private GameObject m_OfferPrefab;

    /// <summary>
    /// Holds one controller per instantiated offer; after a purchase it is searched by pack ID to
    /// destroy the bought offer.
    /// </summary>
    private List<OfferPrefabController> m_OfferController = new List<OfferPrefabController>();

    [Inject]
    private TouchLock _touchLock;

    [Inject]
    private RewardStackToLootConverter _converter;

    /// <summary>
    /// When false, the test route and test file name are used, because !UseLiveConfig is passed as
    /// useTestVersion.
    /// </summary>
    public bool UseLiveConfig = false;

    void Awake()
    {
        Instance = this;

        StartCoroutine(InitializePurchasingRequirements());
    }

    IEnumerator InitializePurchasingRequirements()
    {
        // Only starts the download; its callbacks run later and set AllTileDatas or configFailed,
        // which the waits below watch.
        RetrieveConfigurationsFromServer();

        // Touches stay locked until the new products are registered and the tiles are parsed, or
        // until the config is found to be unusable.
        using (_touchLock.GetDisposableLock(nameof(ShopManager) + "." + nameof(InitializePurchasingRequirements)))
        {
            // Ends as soon as either flag becomes true.
            yield return new WaitWhile(() => !newProductsAdded && !configFailed);

            // An empty tile list counts the same as a null one; a config with zero tiles marks
            // the config as failed and ends the wait.
            yield return new WaitWhile(() => !configFailed && (AllTileDatas == null || (AllTileDatas != null && AllTileDatas.Count == 0)));
        }

        if (configFailed)
        {
            yield break;
        }
        
        // Prices are looked up by ProductId only after the waits, so newly registered products are
        // included.
        foreach (ShopTileData data in AllTileDatas)
        {
            data.LocalizedPrice = UnityInAppsIntegration.Instance.GetLocalizedPriceString(data.ProductId);
            data.Price = (float)UnityInAppsIntegration.Instance.GetLocalizedPrice(data.ProductId);
        }

        //Get localized price for every tile with alternative product id for pricing
        foreach (ShopTileData data in AllTileDatas)
        {
            // A match is found by a linear scan, and the first tile with that ProductId wins. With
            // no match, AlternativeProductLocalizedPrice keeps its previous value.
            if (!String.IsNullOrEmpty(data.AlternativeProductIdUsedForPricing))
            {
                foreach (ShopTileData localizedIdProduct in AllTileDatas)
                {
                    if (data.AlternativeProductIdUsedForPricing == localizedIdProduct.ProductId)
                    {
                        data.AlternativeProductLocalizedPrice = localizedIdProduct.LocalizedPrice;
                        break;
                    }
                }
            }
        }

        canShowMenu = true;

        // The shop is queued automatically only when the unclamped last unlocked level is above
        // 13; at 13 or below nothing is queued.
        if (GameData.GetLastUnlockedLevelUnclamped() > 13)
        {
            MenuManager.Instance.QueueMenu<ShopMenu>(false);
        }
    }

    void RetrieveConfigurationsFromServer()
    {
        // On success, the freshly written file is parsed. On failure, the stored configuration is
        // still read if the connectivity check reports a connection; otherwise the config is
        // marked failed.
        StartCoroutine(DownloadConfig(
            () =>
            {
                ReadAndApplyStoredConfiguration();
            },
            () =>
            {
                StartCoroutine(NetworkManager.CheckInternetConnection(10, (bool connected) =>
                {
                    if (connected)
                    {
                        ReadAndApplyStoredConfiguration();
                    }
                    else
                    {
                        canShowMenu = false;
                        configFailed = true;
                    }
                }));
            }, !UseLiveConfig));
    }

    static IEnumerator DownloadConfig(Action onSuccess = null, Action onFailure = null, bool useTestVersion = false)
    {
        // This start time is compared every frame while the request is running.
        DateTime time = DateTime.Now;
        string url = ShopHelper.m_serverUrl + "/" + (useTestVersion ? ShopHelper.m_testDownloadRoute : ShopHelper.m_downloadRoute);
        WWW www = new WWW(url);

        //wait until file is downloaded
        while (!www.isDone)
        {
            // Once more than 5 seconds have passed, onFailure runs and the coroutine stops before
            // the success check.
            if ((DateTime.Now - time).Seconds > 5)
            {
                if (onFailure != null)
                {
                    onFailure();
                }

                yield break;
            }

            yield return null;
        }

        //If download was succesful
        if ((www.bytesDownloaded == www.bytes.Length) && String.IsNullOrEmpty(www.error))
        {
            // The local file name follows useTestVersion, matching the route chosen above;
            // onSuccess runs only after the write.
            File.WriteAllBytes(Application.persistentDataPath + "/" + (useTestVersion ? ShopHelper.m_localTestFileName : ShopHelper.m_localFileName), www.bytes);

            if (onSuccess != null)
            {
                onSuccess();
            }
        }
        else
        {
            if (!String.IsNullOrEmpty(www.error))
            {
                if (onFailure != null)
                {
                    onFailure();
                }
            }
        }

        www.Dispose();
        yield break;
    }

    void ReadAndApplyStoredConfiguration()
    {
        ShopHelper.DeserializeConfigFile(
            (ShopContents shopContents) =>
            {
                // The list is stored before it is validated; an empty list sets configFailed,
                // which releases the init waits.
                AllTileDatas = shopContents.tiles;
                if (AllTileDatas == null || AllTileDatas.Count == 0)
                {
                    configFailed = true;
                }

                List<string> newProductIds = new List<string>();
                int packageCount = 0;
                foreach (ShopTileData tileData in AllTileDatas)
                {
                    // Only IDs not yet initialized are collected, so reloading the config does not
                    // register known products again.
                    if (!UnityInAppsIntegration.Instance.initializedProducts.Contains(tileData.ProductId))
                    {
                        newProductIds.Add(tileData.ProductId);
                    }

                    // Only tiles with Id 7 or 8 become offers, at most two. packageCount serves as
                    // both the cap and the slot index, e.g. tiles 7 then 8 get slots 0 and 1.
                    if (tileData.Id == 7 || tileData.Id == 8)
                    {
                        if (packageCount < 2)
                        {
                            bool anyConditionFailed = false;
                            if (tileData.Conditions != null)
                            {
                                foreach (Condition condition in tileData.Conditions)
                                {
                                    if (!condition.Check())
                                    {
                                        // Any failed condition skips the tile, so an offer is
                                        // shown only when every condition passes.
                                        anyConditionFailed = true;
                                        break;
                                    }
                                }
                            }

                            if (anyConditionFailed)
                            {
                                // Skips only the offer creation, because the tile's product ID was
                                // already collected above.
                                continue;
                            }

                            var offerComponent = Instantiate(m_OfferPrefab, m_OffersContainer.transform).GetComponent<OfferPrefabController>();
                            m_OfferController.Add(offerComponent);

                            offerComponent.Init(packageCount, tileData.Id);
                            ++packageCount;
                        }
                    }
                }

                // All new IDs go in one call, which may be an empty list when every product is
                // already known.
                UnityInAppsIntegration.Instance.InitializeNewProducts(newProductIds);
            },
            (string error) =>
            {
                canShowMenu = false;
                configFailed = true;
                // Both flags are set for any error, but only the two known error strings are
                // logged.
                if (error.Equals(ShopHelper.m_Error_FileNotFound))
                {
                    Debug.LogError("ERROR! on downloading SHOP CONFIGURATION file from server");
                }
                else if (error.Equals(ShopHelper.m_Error_Fail))
                {
                    Debug.LogError("ERROR! on SHOP CONFIGURATION  deserialization");
                }
            }, !UseLiveConfig);
    }

    public void ActiveShopOffers(bool _Active)
    {
        // Shows or hides all offer prefabs together through their shared container.
        m_OffersContainer.gameObject.SetActive(_Active);
    }

    /// <summary>
    /// ShopMenu calls this on every open and refresh, so conditions are checked again against the
    /// player's current state.
    /// </summary>
    public List<ShopTileData> GetTileData()
    {
        return FilterOutForCurrentPlayer(AllTileDatas);
    }

    List<ShopTileData> FilterOutForCurrentPlayer(List<ShopTileData> tiles)
    {
        List<ShopTileData> filteredTiles = new List<ShopTileData>();
        foreach (ShopTileData tile in tiles)
        {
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

                // A tile is kept only when the count of passing conditions reaches the total, e.g.
                // passing 2 of 3 drops it. Null Conditions always keep the tile, and an empty list
                // passes because 0 >= 0.
                if (metCriteriasCount >= tile.Conditions.Count)
                {
                    filteredTiles.Add(tile);
                }
            }
            else
            {
                filteredTiles.Add(tile);
            }
        }

        return filteredTiles;
    }

    IEnumerator WaitToShowShopMenu()
    {
        float startTime = Time.realtimeSinceStartup;

        // Polls every frame until canShowMenu is true or 10 seconds of real time pass; real time
        // ignores Time.timeScale.
        yield return new WaitUntil(() => (canShowMenu || ((startTime + 10) < Time.realtimeSinceStartup)));

        // The loading screen from ShowShopMenu closes on both the success and the timeout outcome.
        MenuManager.Instance.CloseMenu<LoadingCat>();

        //We did not timeout
        if ((startTime + 10) > Time.realtimeSinceStartup)
        {
            MenuManager.Instance.StackMenu<ShopMenu>();
        }
        else
        {
            // Reports the first stage still missing, checking in order: newProductsAdded, whether
            // the tile list exists, then the tile count.
            Debug.LogError("Problem at init: " + (newProductsAdded ?
                (AllTileDatas != null ?
                    (AllTileDatas.Count != 0 ?
                        (canShowMenu ? "timeout" : "Error on file downloading")//timeout and config file has not been downloaded yet
                    : "no tiles have been added yet")//parsing has not been completed yet
                : "tiles are not created yet")//still waiting for file downloading coroutine
            : "new products are not added yet"));//still waiting for product initialization
        }
    }

    public void ShowShopMenu()
    {
        MenuManager.Instance.ShouldBlockAction();

        // Works as a toggle, so calling it while the shop is open closes the shop.
        if (MenuManager.Instance.IsOpen<ShopMenu>())
        {
            MenuManager.Instance.CloseMenu<ShopMenu>();
        }
        else
        {
            MenuManager.Instance.StackMenu<LoadingCat>();

            // The loading screen stays up during the connectivity check; when offline it is
            // replaced by the no-connection popup.
            StartCoroutine(NetworkManager.CheckInternetConnection(10, (bool connected) =>
                {
                    if (connected)
                    {
                        StartCoroutine(WaitToShowShopMenu());
                    }
                    else
                    {
                        MenuManager.Instance.CloseMenu<LoadingCat>();

                        MenuManager.Instance.StackMenu<NoConnectionPopup>()
                            .IsFacebookIssue(false);
                    }
                }));
        }
    }

    public void OnPurchaseSucceeded(string purchaseId)
    {
        // Handles only the first tile whose ProductId matches; a product with no matching tile
        // just triggers the refresh below.
        foreach (ShopTileData tiledata in AllTileDatas)
        {
            if (tiledata.ProductId.Equals(purchaseId))
            {
                // Exact type checks: any other subclass grants nothing here, but its offer prefab
                // is still removed.
                if (tiledata.GetType() == typeof(SpecialOfferTileData))
                {
                    SpecialOfferTileData specialTileData = (SpecialOfferTileData)tiledata;
                    if (specialTileData.Conditions != null)
                    {
                        foreach (Condition condition in specialTileData.Conditions)
                        {
                            // Each OneShotOfferCondition on the tile has its UniquePurchaseKey
                            // recorded as purchased.
                            if (condition is OneShotOfferCondition)
                            {
                                GameData.PerformUniquePurchase(((OneShotOfferCondition)condition).UniquePurchaseKey, true);
                            }
                        }
                    }

                    // Two package products close the shop and hand off to their own menus. Other
                    // special offers go to the one-shot handler or open as a chest.
                    if (purchaseId == "com.miverel.kittyjourney.coinspack7")
                    {
                        if (MenuManager.Instance.IsOpen<ShopMenu>()) 
                        {
                            MenuManager.Instance.CloseMenu<ShopMenu>();
                        }
                        MenuManager.Instance.GetMenu<WelcomePackageMenu>().OnWelcomePackageBought();
                    }
                    else if (purchaseId == "com.miverel.kittyjourney.christmaspackage")
                    {
                        if (MenuManager.Instance.IsOpen<ShopMenu>())
                        {
                            MenuManager.Instance.CloseMenu<ShopMenu>();
                        }

                        MenuManager.Instance.GetMenu<ChristmasPackageMenu>().OnChristmasPackageBought();
                    }
                    else if (OneShotOfferManager.IsOneShotOffer(purchaseId))
                    {
                        OneShotOfferManager.OnOneShotOfferBought(purchaseId);
                    }
                    else
                    {
                        ApplyChest(tiledata);
                    }
                }
                else if (tiledata.GetType() == typeof(ShopTileData))
                {
                    // Plain tiles grant each converted loot directly, without showing a chest.
                    ApplyItems(tiledata);
                }

                // find if offer prefab contains tiledata
                OfferPrefabController findOffer = m_OfferController.Find(T => T.m_PackID == tiledata.Id);
                // remove offer prefab from offer container
                if (findOffer != null)
                    Destroy(findOffer.gameObject);

                break;
            }
        }


        // For refetching script and heart prices after buying
        MenuManager.Instance.GetMenu<ShopMenu>().RefreshShopContents();
    }

    private void ApplyItems(ShopTileData _TileData)
    {
        // Select is lazy, so each item is converted only when the loop reaches it.
        IEnumerable<Loot> loots = _TileData.Items.Select(x => _converter.Convert(x));
        foreach (Loot loot in loots)
        {
            loot.Obtain();
        }
    }

    private void ApplyChest(ShopTileData _TileData)
    {
        // The chest display options and the item source are set before the star chest view opens
        // with the converted loot.
        MenuManager.Instance.GetMenu<GenericChest>().OnlyShowChest = true;
        InitScript.Instance.ItemSourceContext = GetPackageSource(_TileData.ProductId);
        MenuManager.Instance.GetMenu<GenericChest>().ScaleCards = 0.8f;
        MenuManager.Instance.GetMenu<StarChestView>().Open(_TileData.Items.Select(x => _converter.Convert(x)).ToArray(), true);
    }

    private ItemSource GetPackageSource(string _PackageName)
    {
        // Maps five pack product IDs to their item sources; any other ID yields ItemSource.none.
        switch (_PackageName)
        {
            case "com.miverel.kittyjourney.gagapack":           return ItemSource.gagaPack;
            case "com.miverel.kittyjourney.mustachepack":       return ItemSource.mustachePack;
            case "com.miverel.kittyjourney.kittenpack":         return ItemSource.kittenPack;
            case "com.miverel.kittyjourney.furrypack":          return ItemSource.furryPack;
            case "com.miverel.kittyjourney.fatcatpack":         return ItemSource.fatcatPack;
            default:                                                  return ItemSource.none;
        }

    }
}
