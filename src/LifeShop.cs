/*
 * Popup for refilling lives, by spending coins or by watching a rewarded ad. Opening it fills in
 * the refill price, places its anchor by game state, shows the video button only when an ad can be
 * shown, and raises the lives display onto the global canvas layer; closing restores that layer.
 * While the awarded-life animation runs, a shared flag blocks closing and new ads.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;

public class LifeShop : Menu
{
    [Inject(Id = "Lifes")]
    private CanvasLayerModifier i_LivesDisplayModifier;

    [SerializeField]
    private Text m_PriceText;

    [SerializeField]
    private Button m_BuyButton;

    [SerializeField]
    private Button m_VideoButton;


    [SerializeField]
    private Transform m_life;
    [SerializeField]
    private LifeCounter m_timerRecipient;
    [SerializeField]
    private Transform m_lifeRecipient;
    [SerializeField]
    private Sprite m_lifeSprite;

    [SerializeField]
    private Text m_AdsButtonText;

    [SerializeField]
    private GameObject m_Anchor;

    /// <summary>
    /// Set for the span of the awarded-life animation; the sequence callback clears it.
    /// </summary>
    private bool m_playingAnimations;

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();

        m_PriceText.text = InitScript.Instance.CostOfRefillLife.ToString();
        InitPosition();
        CheckAvailableVideo();
        i_LivesDisplayModifier.UpdateLayer(0, "CanvasGlobal");
    }

    private void InitPosition()
    {
        if (OBTETEC.GameLoop.State == GameState.Map)
        {
            // The anchor sits at y 25 on the map and at y -50 in any other state.
            m_Anchor.transform.localPosition = Vector3.up * 25;
        }
        else
        {
            m_Anchor.transform.localPosition = Vector3.up * -50;
        }
    }

    private void CheckAvailableVideo()
    {
        if (AdsManager.Instance.GetRewardedUnityAdsReady())
        {
            m_VideoButton.gameObject.SetActive(AdsManager.Instance.CanShowAds(RewardedAdsType.GetLifes));
        }
        else
        {
            m_VideoButton.gameObject.SetActive(false);
        }
    }

    protected override void CloseWindowInternal()
    {
        // Outside play the lives display layer is reset; during play it is deactivated instead.
        if (OBTETEC.GameLoop.State != GameState.Playing)
        {
            i_LivesDisplayModifier.ResetLayer();
        }
        else
        {
            i_LivesDisplayModifier.DeactiveLayer();
        }
        base.CloseWindowInternal();
    }

    public override void OnCloseButtonOrOverlayClicked()
    {
        if (!m_playingAnimations)
        {
            base.OnCloseButtonOrOverlayClicked();
        }
    }

    public void ShowAds()
    {
        if (m_playingAnimations)
        {
            return;
        }
        AdsManager.Instance.ShowAds(RewardedAdsType.GetLifes);
    }

    public void BuyLife(GameObject button)
    {
        if (InitScript.Coins >= InitScript.Instance.CostOfRefillLife)
        {
            // With enough coins the window closes, then the refill cost is spent and lives are
            // restored; too few coins opens the coin shop instead.
            OnCloseButtonOrOverlayClicked();
            InitScript.Instance.SpendCoins("life_refill", InitScript.Instance.CostOfRefillLife);
            InitScript.Instance.RestoreLifes(ItemSource.lifeShop);
        }
        else
        {
            ShopManager.Instance.ShowShopMenu();
        }
    }

    void OnReducedLifeTimerAnimationEnd()
    {
        // Below the life cap the video button is re-evaluated; at the cap the window closes.
        if (InitScript.Lifes < InitScript.Instance.CapOfLife)
        {
            CheckAvailableVideo();
        }
        else
        {
            MenuManager.Instance.CloseMenu(this, false);
        }
    }

    public void OnVideoAwardedLife()
    {
        m_playingAnimations = true;
        // A temporary life icon is placed at m_life's spot and flies 0.5 s to the timer; the
        // callback then destroys it, adds one life and closes the window, and the recipient's 0.75
        // s punch follows.
        Image life = new GameObject("life").AddComponent<Image>();
        life.transform.SetParent(m_life.parent, false);
        life.transform.localPosition = m_life.localPosition;
        life.sprite = m_lifeSprite;
        Sequence animation = DOTween.Sequence();
        animation.Append(life.transform.DOMove(m_timerRecipient.transform.position, 0.5f).SetEase(Ease.InBack));
        animation.AppendCallback(() =>
            {
                Destroy(life.gameObject);
                InitScript.Instance.AddLife(1);
                m_playingAnimations = false;
                OnCloseButtonOrOverlayClicked();
            });
        animation.Append(m_lifeRecipient.DOPunchScale(Vector3.one * 0.5f, 0.75f, 10, 1));
    }
}
