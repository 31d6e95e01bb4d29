/*
 * Shows Unity rewarded video ads and turns their outcome into rewards, while capping how many
 * videos of some reward types can be watched per rolling 24-hour window. A caller sets the reward
 * type through ShowAds. A block panel covers the menus while the ad plays, and AdsResult hides it
 * and routes the result either to a direct reward or to the VideoEnded delegate. The daily count
 * and the window start are stored per reward type through GameData.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class AdsManager : MonoBehaviour
{
    private static AdsManager m_Instance;

    public static AdsManager Instance
    {
        get
        {
            return m_Instance;
        }
    }

    private string m_RewardedVideoZone;

    private RewardedAdsType m_CurrentReward;

    public string m_UnityAdsID = "YOUR_UNITY_ADS_GAME_ID";

    private int m_MaxVideoLivePerDay = 3;

    private int m_MaxVideoCoinPerDay = 5;

    public int rewardedCoins = 5;

    /// <summary>
    /// Instance stays null until this component has run Awake.
    /// </summary>
    private void Awake()
    {
        m_Instance = this;

        Advertisement.Initialize(m_UnityAdsID);
    }

    /// <summary>
    /// Always queries the fixed "rewardedVideo" placement and stores its name in
    /// m_RewardedVideoZone, which ShowRewardedAds then passes to Advertisement.Show.
    /// </summary>
    public bool GetRewardedUnityAdsReady()
    {
        m_RewardedVideoZone = "rewardedVideo";

        if (Advertisement.IsReady(m_RewardedVideoZone))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The reward type must be stored before showing, because AdsResult only reads m_CurrentReward
    /// when the ad ends.
    /// </summary>
    public void ShowAds(RewardedAdsType _AdsType)
    {
        m_CurrentReward = _AdsType;

        ShowRewardedAds();
    }

    public void ShowRewardedAds()
    {
        // The panel is shown before the readiness check, so both branches must hide it: here when
        // no ad is ready, otherwise in AdsResult.
        MonoBehaviourSingleton<MenuManager>.Instance.DisplayBlockPanel();

        if (this.GetRewardedUnityAdsReady())
        {
            Advertisement.Show(m_RewardedVideoZone, new ShowOptions()
            {
                resultCallback = AdsResult
            });
        }
        else
        {
            MonoBehaviourSingleton<MenuManager>.Instance.HideBlockPanel();
        }
    }

    public delegate void VideoEndedHandler(bool watchedToTheEnd);

    public VideoEndedHandler VideoEnded;

    /// <summary>
    /// A Finished result is rewarded by type. Skipped and any other result, such as Failed, report
    /// false through VideoEnded whatever the type.
    /// </summary>
    private void AdsResult(ShowResult _Result)
    {
        MonoBehaviourSingleton<MenuManager>.Instance.HideBlockPanel();

        if (_Result == ShowResult.Finished)
        {
            CheckRewardedAds();
        }
        else if (_Result == ShowResult.Skipped)
        {
            OnAdsVideoSkipped();
        }
        else
        {
            OnAdsVideoFailed();
        }
    }

    /// <summary>
    /// GetLifes and RetryCTC are rewarded here directly and do not invoke VideoEnded. The booster,
    /// power-up, memory-mode-coin and coin types only report true through VideoEnded, which leaves
    /// the reward to its handler. Types not listed get nothing.
    /// </summary>
    private void CheckRewardedAds()
    {
        switch (m_CurrentReward)
        {
            case RewardedAdsType.GetLifes:
                AddLife();
                break;
            case RewardedAdsType.RetryCTC:
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuFailedChallenge>().RetryLevel();
                break;
            case RewardedAdsType.GetRandomBooster:
            case RewardedAdsType.GetRandomPowerUp:
            case RewardedAdsType.GetMemoryModeCoins:
                RewardOnVideoPlayedEntirely();
                break;
            case RewardedAdsType.GetCoins:
                RewardOnVideoPlayedEntirely();
                break;
            default:
                break;
        }
    }

    public void RewardOnVideoPlayedEntirely()
    {
        // VideoEnded is a single delegate field, so assigning it replaces any earlier handler. The
        // null check covers the case with no handler.
        if (VideoEnded != null) VideoEnded(true);
    }

    public void OnAdsVideoSkipped()
    {
        if (VideoEnded != null) VideoEnded(false);
    }

    public void OnAdsVideoFailed()
    {
        if (VideoEnded != null) VideoEnded(false);
    }

    public void AddLife()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<LifeShop>().OnVideoAwardedLife();

        InitScript.RestLifeTimer = 0f;

        InitScript.Instance.SetLifeTimer(true);

        // Within this class, only the lives reward is counted toward its daily cap.
        AddWatchedAds(RewardedAdsType.GetLifes);

        MonoBehaviourSingleton<Elastic>.Instance.OnAdWatched(RewardedAdsType.GetLifes.ToString());
    }

    #region WATCHED_ADS_HANDLER

    /// <summary>
    /// When the stored window start is 24 hours old or more, or was reset to DateTime.MinValue, the
    /// current time becomes the new window start. The counter is then incremented but never zeroed
    /// here; only CanShowAds resets it.
    /// </summary>
    public void AddWatchedAds(RewardedAdsType _AdsType)
    {
        if (IsFirstWatchedAds(_AdsType))
        {
            GameData.SetFirstWatchedAds(DateTime.Now.Ticks.ToString(), _AdsType, true);
        }

        int _Temp = GameData.GetWatchedVideoToday(_AdsType);

        GameData.SetWatchedVideoToday(_Temp + 1, _AdsType, true);
    }

    /// <summary>
    /// An expired window is reset first, so the first check after 24 hours passes. Example for
    /// lives: three ads watched from 10:00 give a count of 3 and false until 10:00 the next day,
    /// when the count is reset to 0.
    /// </summary>
    public bool CanShowAds(RewardedAdsType _AdsType)
    {
        if (IsFirstWatchedAds(_AdsType))
        {
            ResetAdsTimer(_AdsType);
        }

        return GameData.GetWatchedVideoToday(_AdsType) < GetMaxVideoPerDay(_AdsType);
    }

    /// <summary>
    /// Lives allow 3 videos and coins 5 per window. Every other type gets 0, so CanShowAds reports
    /// false for it while its count is zero or more.
    /// </summary>
    private int GetMaxVideoPerDay(RewardedAdsType _AdsType)
    {
        switch (_AdsType)
        {
            case RewardedAdsType.GetLifes:
                return m_MaxVideoLivePerDay;
            case RewardedAdsType.GetCoins:
                return m_MaxVideoCoinPerDay;
            default:
                return 0;
        }
    }

    private bool IsFirstWatchedAds(RewardedAdsType _AdsType)
    {
        // The stored value must be a tick count written as a string; long.Parse throws on anything
        // else.
        DateTime _AdsWatched = new DateTime(long.Parse(GameData.GetFirstWatchedAds(_AdsType)));

        return _AdsWatched.AddHours(24) <= DateTime.Now;
    }

    private void ResetAdsTimer(RewardedAdsType _AdsType)
    {
        // Tick count 0 (DateTime.MinValue) is always more than 24 hours ago, so IsFirstWatchedAds
        // stays true until AddWatchedAds stamps the next watch.
        DateTime _Time = DateTime.MinValue;
        GameData.SetFirstWatchedAds(_Time.Ticks.ToString(), _AdsType, true);
        GameData.SetWatchedVideoToday(0, _AdsType, true);
    }
    #endregion
}
