/*
 * Rating prompt queued after a win. It appears only if the player has not rated, the level two
 * below the open one is gold, and the open level type is "Levels". Both buttons mark the game as
 * rated, so the prompt is not queued again.
 */
using UnityEngine;
using Facebook.Unity;
using OBTETEC;

public class RateWindow : Menu
{
    public void OnWin()
    {
        if(!GameData.AlreadyRated() && InitScript.Instance.WorldData.IsGoldLevel(GameData.GetOpenLevel()-2) && GameData.GetOpenLevelType() == "Levels")
        {
            Debug.Log("Rate queued.");
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<RateWindow>();
        }
    }

    protected override void CloseWindowInternal()
    {
        // Closing resets GameLoop's pass-level counter.
        GameLoop.PassLevelCounter = 0;
        base.CloseWindowInternal();
    }

    public void GoRate()
    {
        FB.LogAppEvent("fb_mobile_rate");
        Application.OpenURL(InitScript.Instance.RateURL);
        GameData.SetRated(true);
        OnCloseButtonOrOverlayClicked();
    }

    public void Never()
    {
        GameData.SetRated(true);
        OnCloseButtonOrOverlayClicked();
    }
}
