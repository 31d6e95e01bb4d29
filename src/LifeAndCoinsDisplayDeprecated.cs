/*
 * Shows or hides the lives, coins and star chest canvases on request from several callers at once.
 * Each canvas has a Utils.StackedVal of nullable sorting layer IDs, seeded with its own layer in
 * Awake. Each Set call applies a layer, pushes it (or null for hidden) and returns a handle. The
 * matching Reset call removes that handle and reapplies whatever value the StackedVal then yields,
 * hiding the canvas when that value is null. OnAddLives uses this to flash the lives display on
 * the global canvas layer when lives are full.
 */
using UnityEngine;
using DG.Tweening;


public class LifeAndCoinsDisplayDeprecated : MonoBehaviour
{
    [SerializeField] private Canvas m_lifeDisplay;
    [SerializeField] private Canvas m_coinsDisplay;
    [SerializeField] private Canvas m_starChestDisplay;

    private Utils.StackedVal<int?> livesSortingLayer;
    private Utils.StackedVal<int?> coinsSortingLayer;
    private Utils.StackedVal<int?> starChestSortingLayer;

    void Awake()
    {
        livesSortingLayer = new Utils.StackedVal<int?>(m_lifeDisplay.sortingLayerID);
        coinsSortingLayer = new Utils.StackedVal<int?>(m_coinsDisplay.sortingLayerID);
        starChestSortingLayer = new Utils.StackedVal<int?>(m_starChestDisplay.sortingLayerID);
    }

    #region Accessors

    public Transform LivesDisplay {
        get {
            return m_lifeDisplay.transform;
        }
    }

    public Transform CoinsDisplay {
        get {
            return m_coinsDisplay.transform;
        }
    }

    public Transform StarChestDisplay {
        get {
            return m_starChestDisplay.transform;
        }
    }

    #endregion

    #region Component Activation

    // pass 0 to sortingLayer as the default sortingLayer
    public object SetLivesActive(bool active, int sortingLayer = -1) {
        // The requested layer is applied at once and its entry pushed. The returned handle must be
        // passed to ResetLivesActive to undo this request. Deactivating pushes null and leaves
        // sortingLayerID as it was.
        m_lifeDisplay.gameObject.SetActive(active);
        if (active) {
            m_lifeDisplay.sortingLayerID = sortingLayer;
        }
        return livesSortingLayer.Push(active ? (int?)sortingLayer : null);
    }

    public object SetCoinsActive(bool active, int sortingLayer = -1) {
        m_coinsDisplay.gameObject.SetActive(active);
        if (active) {
            m_coinsDisplay.sortingLayerID = sortingLayer;
        }
        return coinsSortingLayer.Push(active ? (int?)sortingLayer : null);
    }

    public object SetStarChestActive(bool active, int sortingLayer = -1) {
        m_starChestDisplay.gameObject.SetActive(active);
        if (active) {
            m_starChestDisplay.sortingLayerID = sortingLayer;
        }
        return starChestSortingLayer.Push(active ? (int?)sortingLayer : null);
    }

    /// <summary>
    /// Visibility follows the value left after removing this handle: a layer shows the canvas on
    /// that layer, and null hides it.
    /// </summary>
    public void ResetLivesActive(object handle) {
        livesSortingLayer.Remove(handle);
        var remainingLayer = livesSortingLayer.Get();
        m_lifeDisplay.gameObject.SetActive(remainingLayer.HasValue);
        if (remainingLayer.HasValue) {
            m_lifeDisplay.sortingLayerID = remainingLayer.Value;
        }
    }

    public void ResetCoinsActive(object handle) {
        coinsSortingLayer.Remove(handle);
        var remainingLayer = coinsSortingLayer.Get();
        m_coinsDisplay.gameObject.SetActive(remainingLayer.HasValue);
        if (remainingLayer.HasValue) {
            m_coinsDisplay.sortingLayerID = remainingLayer.Value;
        }
    }

    public void ResetStarChestActive(object handle) {
        starChestSortingLayer.Remove(handle);
        var remainingLayer = starChestSortingLayer.Get();
        m_starChestDisplay.gameObject.SetActive(remainingLayer.HasValue);
        if (remainingLayer.HasValue) {
            m_starChestDisplay.sortingLayerID = remainingLayer.Value;
        }
    }

    #endregion

    #region Lives Display Methods

    object m_livesDisplayHandle;

    /// <summary>
    /// Prevents overlapping shakes, each of which would overwrite m_livesDisplayHandle before the
    /// earlier request had been removed.
    /// </summary>
    bool m_lifeDisplayIsBusy = false;
    public void OnAddLives()
    {
        // Reacts only when lives are at or above the cap and no shake is running.
        if(InitScript.Lifes >= InitScript.Instance.CapOfLife && !m_lifeDisplayIsBusy)
        {
            m_lifeDisplayIsBusy = true;

            m_livesDisplayHandle = SetLivesActive(true, SortingLayer.NameToID("CanvasGlobal"));

            // DOTween shake of the first child, lasting 0.5 seconds with strength 30, vibrato 100
            // and randomness 90. On completion the guard is cleared and the lives display returns
            // to its previous state.
            LivesDisplay.GetChild(0).DOShakePosition(.5f, 30, 100, 90).OnComplete(() =>
            {
                m_lifeDisplayIsBusy = false;
                ResetLivesActive(m_livesDisplayHandle);
            });
        }
    }
    #endregion
}
