/*
 * Featured shop tile with a scroll area whose vertical position is kept within 0 to 1 and reset to
 * the bottom each time the tile is enabled. InitData attaches the clamping listener before the
 * base class fills the prices. OnDisable removes it, so after re-enabling, the listener stays
 * detached until InitData runs again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopFeaturedTile : ShopBuyableTile {
    [SerializeField]
    private Text m_RegularLocalizedPrice;
    [SerializeField]
    private Text m_title;
    [SerializeField]
    private Text tagText;

    [Header("Customization")]
    [SerializeField]
    private Transform customizable;
    [SerializeField]
    private Image frameBackground;
    [SerializeField]
    private Image frame;
    [SerializeField]
    private Image contentBackground;
    [SerializeField]
    private Image TitleBackground;

    [Header("Contents")]
    [SerializeField]
    private VisualReward rewardPrefab;
    [SerializeField]
    private Transform contents3x3ContainerPrefab;
    [SerializeField]
    private Transform contentsContainer;
    [SerializeField]
    private ScrollRect scroll;

    public override void InitData(ShopTileData data) {
        // Clearing first keeps repeated InitData calls from stacking duplicate listeners. Only
        // listeners added from code are removed, not those set in the inspector.
        scroll.onValueChanged.RemoveAllListeners();
        scroll.onValueChanged.AddListener(OnScroll);
        base.InitData(data);
    }
    private void OnEnable()
    {
        // 0 is the bottom of the vertical range.
        scroll.verticalNormalizedPosition = 0;
        scroll.movementType = ScrollRect.MovementType.Clamped;
    }

    private void OnDisable() {
        scroll.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Writes back only when the position leaves the range 0 to 1, so an overshoot of 1.2 becomes
    /// 1.
    /// </summary>
    private void OnScroll(Vector2 val) {
        if (scroll.verticalNormalizedPosition < 0) {
            scroll.verticalNormalizedPosition = 0;
        }
        else if (scroll.verticalNormalizedPosition > 1) {
            scroll.verticalNormalizedPosition = 1;
        }
    }
}
