/*
 * Shows the memory-mode failure screen. It marks each of three goal slots with a check or a cross
 * according to GoalStarCount. On close it either restarts the current mode or goes back to the
 * map. RetryLevel sets the inherited retry flag before closing, and CloseWindowInternal branches
 * on that flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuFailedMemoryMode : MenuFailed
{
    [Header("Challenge goals")]
    [SerializeField]
    private Graphic Check1;

    [SerializeField]
    private Graphic Check2;

    [SerializeField]
    private Graphic Check3;

    [SerializeField]
    private Graphic Cross1;

    [SerializeField]
    private Graphic Cross2;

    [SerializeField]
    private Graphic Cross3;

    public int GoalStarCount;
    private bool retryInMemoryMode;

    protected override void QueueMenu()
    {
        // Queues the menu only when it is not already open, so repeated failure calls do not stack
        // copies.
        if (!MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<MenuFailedMemoryMode>())
        {
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuFailedMemoryMode>();
        }
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // Each check is on when GoalStarCount reaches that slot. For example, a count of 2 shows
        // checks 1 and 2 and leaves check 3 off.
        Check1.enabled = this.GoalStarCount >= 1;
        Check2.enabled = this.GoalStarCount >= 2;
        Check3.enabled = this.GoalStarCount >= 3;
        // Crosses are the inverse of their checks, so each slot shows exactly one of the two
        // marks.
        Cross1.enabled = !Check1.enabled;
        Cross2.enabled = !Check2.enabled;
        Cross3.enabled = !Check3.enabled;
    }

    protected override void CloseWindowInternal()
    {
        bool hasInfinitelives = InitScript.Instance.HasInfiniteLives();
        if (retry)
        {
            // With no infinite lives and no lives left, the life shop is displayed before the
            // reload below.
            if (!hasInfinitelives && InitScript.Lifes <= 0)
            {
                MonoBehaviourSingleton<MenuManager>.Instance.DisplayLifeShop();
            }

            // Retry the game
            LevelManager.Instance.LoadLevel(LevelManager.Instance.CurrentMode); 
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<OBTETEC.MenuPlayMemoryMode>();
        }
        else
        {
            BackToMap();
        }

    }

    /// <summary>
    /// The flag must be set before closing, because CloseWindowInternal reads it to choose between
    /// retrying and returning to the map.
    /// </summary>
    public void RetryLevel()
    {
        retry = true;
        OnCloseButtonOrOverlayClicked();
    }

}
