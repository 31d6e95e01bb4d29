/*
 * Animates a collapsible side menu of icons. The panel slides up out of view to close and down to
 * y 0 to open, while the arrow rotates and the background image fades. The closed position and the
 * arrow's position depend on how many icon buttons are active. UpdateMenu snaps everything to the
 * closed layout at once. The summary bullet shows the sum of the individual bullets' counts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RightMenu : MonoBehaviour
{
    [SerializeField] private RectTransform m_IconsPanel;
    [SerializeField] private Image m_IconsImage;

    [SerializeField] private RectTransform m_MenuPanel;

    [SerializeField] private RectTransform m_ArrowContainer;
    [SerializeField] private RectTransform m_Arrow;
    [SerializeField] private RectTransform m_ArrowShadow;

    [SerializeField] private RequestBullet m_RightMenuNotification;
    [SerializeField] private RequestBullet[] m_NotificationList;

    /// <summary>
    /// The height in local units of one icon slot, used by both layout formulas.
    /// </summary>
    private int m_ImageSize = 110;
    private bool m_Open = false;
    private Sequence m_OpenSequence;

    private Color m_BackgroundColor;

    private void Start()
    {
        // The inspector color is kept as the open color, since closing fades the image to
        // transparent.
        m_BackgroundColor = m_IconsImage.color;
        m_IconsImage.enabled = false;

        UpdateMenu();
    }
    
    public void OnClick()
    {
        if (MenuManager.Instance.ShouldBlockAction())
            return;

        // Toggles between open and closed unless MenuManager blocks actions.
        m_Open = !m_Open;
        MoveMenu();
    }

    public void OpenMenu()
    {
        m_Open = true;
        MoveMenu();
    }

    public void CloseMenu()
    {
        m_Open = false;
        MoveMenu();
    }

    public void UpdateMenuNotification()
    {
        int unclaimedQuestCounter = 0;

        foreach (RequestBullet bullet in m_NotificationList)
            unclaimedQuestCounter += bullet.Count;

        m_RightMenuNotification.UpdateNotificationCounter(unclaimedQuestCounter);
    }

    private void MoveMenu()
    {
        // Finishing any running tweens first makes the new animation start from the previous
        // target, not from a midpoint.
        if (m_OpenSequence != null)
        {
            m_OpenSequence.Complete();
        }

        m_MenuPanel.DOComplete();
        m_IconsImage.DOComplete();
        
        var time = 0.5f;
        if (m_Open)
        {
            m_IconsImage.enabled = true;
            m_IconsImage.DOColor(m_BackgroundColor, 0.2f);

            m_MenuPanel.DOLocalMoveY(0, time);
            m_Arrow.DORotate(Vector3.zero, time);
            m_ArrowShadow.DORotate(Vector3.zero, time);

            // The summary bullet is hidden while the menu is open, since the individual bullets
            // are visible.
            m_RightMenuNotification.gameObject.SetActive(false);
        }
        else
        {
            m_OpenSequence = DOTween.Sequence();

            // Closing runs in order: the panel slides up, then the background fades out, then the
            // image is disabled and the counter refreshed.
            m_OpenSequence
            .Append(m_MenuPanel.DOLocalMoveY(GetYPos(), time))
            .Append(m_IconsImage.DOColor(new Color(0f, 0f, 0f, 0f), 0.2f))
            .AppendCallback(() =>
            {
                m_IconsImage.enabled = false;

                UpdateMenuNotification();
            });

            m_Arrow.DORotate(Vector3.back * 180, time);
            m_ArrowShadow.DORotate(Vector3.back * 180, time);
        }
    }

    public void UpdateMenu()
    {
        UpdateMenuNotification();

        var pos = m_ArrowContainer.localPosition;
        // With 3 active icons, the arrow sits at -3 × 110 - 50 = -380.
        pos.y = -GetActiveChildCount() * m_ImageSize - 50;
        m_ArrowContainer.localPosition = pos;
        // The zero-duration tweens apply the closed state at once. This call does not change
        // m_Open, so it assumes the menu is treated as closed.
        m_MenuPanel.DOLocalMoveY(GetYPos(), 0);
        m_IconsImage.DOColor(new Color(0f, 0f, 0f, 0f), 0f);
        m_IconsImage.enabled = false;
        m_Arrow.DORotate(Vector3.back * 180, 0);
        m_ArrowShadow.DORotate(Vector3.back * 180, 0);
    }

    #region Methods
    private float GetYPos()
    {
        // With 3 active icons, the closed panel sits at (3 - 1) × 110 + 40 = 260.
        return (GetActiveChildCount() - 1) * m_ImageSize + 40;
    }

    private int GetActiveChildCount()
    {
        int count = 0;

        // Only buttons active in their own right count toward the layout.
        foreach (Transform button in m_IconsPanel)
        {
            if (button.gameObject.activeSelf)
                count++;
        }

        return count;
    }

    #endregion
}
