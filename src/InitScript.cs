/*
 * Keeps the player's lives and coins for the session in static fields. They are loaded from
 * GameData in Awake and again after data syncs, and every change is saved straight back through
 * GameData. Coin, refill, infinite-life and booster gains are reported to the Elastic singleton,
 * and boosters are read and written only through GameData. The script also loads a level and
 * queues its play menu when one is picked on the map. While the app is paused, it schedules
 * notifications for the next life and for a full refill.
 */
using System;
using OBTETEC;
using UnityEngine;
using Zenject;

public class InitScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null before the first InitScript wakes and a later one replaces it.
    /// </summary>
    public static InitScript Instance;

    public static int Lifes;
    public static int Coins;
    /// <summary>
    /// Seconds until the next life; saved together with the exit date and used for the pause
    /// notifications.
    /// </summary>
    public static float RestLifeTimer;
    public static string DateOfExit = string.Empty;
    public static Sprite profilePic;
    public static string playerName;
    public static bool sound;

    [Inject] public World WorldData;

    public int CapOfLife = 5;
    public int CostOfRefillLife = 60;
    public int FirstCoins = 100;
    public int TotalTimeForRestLifeHours = 0;
    public int TotalTimeForRestLifeMin = 15;
    public int TotalTimeForRestLifeSec = 0;
    public bool losingLifeEveryGame = false;
    public string RateURL = "http://127.0.0.1:3007/rate";

    [HideInInspector] public ItemSource ItemSourceContext = ItemSource.none;
    [HideInInspector] public int NegativeCoins;

    void Awake()
    {
        Instance = this;
        // First launch seeds the save with the life cap, starting coins and the current time in
        // ticks, which Load then reads back.
        if (!GameData.GameAlreadyLaunched())
            GameData.SetPlayerInfos(CapOfLife, FirstCoins, 1, 1, DateTime.Now.Ticks.ToString());
        Load();
        RestLifeTimer = GameData.GetRestLifeTime();
        DateOfExit = GameData.GetDateOfExit();
        sound = GameData.GetSoundVolume() == 1;
        // LevelSelected is static, so OnDestroy must remove this handler or a destroyed instance
        // would still get level picks.
        LevelsMap.LevelSelected += OnLevelSelected;
        if (NetworkManager.dataManager != null)
            NetworkManager.dataManager.OnDataSynched += Load;
    }

    void OnDestroy()
    {
        LevelsMap.LevelSelected -= OnLevelSelected;
        if (NetworkManager.dataManager != null)
            NetworkManager.dataManager.OnDataSynched -= Load;
    }

    void OnApplicationPause(bool _Paused)
    {
        if (_Paused)
        {
            SetLifeTimer(true);
            if (Lifes < CapOfLife)
            {
                NotificationManager.GetOneLife((int)RestLifeTimer);
                // The refill comes after the current timer plus one period per further missing
                // life: with the default 15-minute period, cap 5, 2 lives and 300 s left, that is
                // 300 + 2 × 900 = 2100 s.
                NotificationManager.IsFullLife((int)RestLifeTimer + (CapOfLife - Lifes - 1) * LifePeriod);
            }
        }
        else
        {
            NotificationManager.CancelNotification(ENotificationID.OneLife);
            NotificationManager.CancelNotification(ENotificationID.FullLife);
        }
    }

    void Load()
    {
        Lifes = GameData.GetLives();
        Coins = GameData.GetCoins();
    }

    void OnLevelSelected(LevelReachedEventArgs _Args)
    {
        GameLoop.MenuPlayEvent();
        // The open level is saved before the load, then Memory mode queues its own play menu.
        GameData.SetOpenLevel(_Args.Number);
        LevelManager.Instance.LoadLevel(_Args.Mode, _Args.Chunk);
        if (_Args.Mode == LevelManager.Mode.Memory)
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPlayMemoryMode>(false);
        else
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPlay>(false);
    }

    // LIVES ------------------------------------
    int LifePeriod { get { return TotalTimeForRestLifeHours * 3600 + TotalTimeForRestLifeMin * 60 + TotalTimeForRestLifeSec; } }

    public void SetLifeTimer(bool _NeedSync)
    {
        // The exit date is stored with the timer, so a restart counts the time away from this moment.
        DateOfExit = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
        GameData.SetLifeTimer(RestLifeTimer, Lifes, DateOfExit, _NeedSync);
    }

    public void AddLife(int _Count = 1)
    {
        // Clamped to the cap, so adding to a full count changes nothing yet still saves and syncs.
        Lifes = Mathf.Min(CapOfLife, Lifes + _Count);
        SetLifeTimer(true);
    }

    public void SpendLife(int _Count = 1)
    {
        // Leaving a full count starts a whole regeneration period.
        if (Lifes >= CapOfLife)
            RestLifeTimer = LifePeriod;
        // Floors at zero, while the lost-lives total grows by the whole _Count even if fewer lives
        // were left.
        Lifes = Mathf.Max(0, Lifes - _Count);
        GameData.SetTotalLivesLost(GameData.GetTotalLivesLost() + _Count);
        SetLifeTimer(true);
    }

    public void RestoreLifes(ItemSource _Source)
    {
        Lifes = CapOfLife;
        SetLifeTimer(true);
        MonoBehaviourSingleton<Elastic>.Instance.OnItemAdded(Item.lifeRefill, _Source);
    }

    public void SetInfiniteLivesEndTime(ItemSource _Source, int _Minutes)
    {
        // An active period is extended from its end, so 30 minutes added with 10 left gives 40.
        DateTime from = HasInfiniteLives() ? GameData.GetInfiniteLivesEndTime() : DateTime.Now;
        GameData.SetInfiniteLivesEndTime(from.AddMinutes(_Minutes));
        MonoBehaviourSingleton<Elastic>.Instance.OnItemAdded(Item.infiniteLives, _Source, _Minutes);
    }

    public bool HasInfiniteLives()
    {
        return GameData.GetInfiniteLivesEndTime() > DateTime.Now;
    }

    public string GetInfiniteLivesRemainingTime(out int _FontSize)
    {
        TimeSpan left = GameData.GetInfiniteLivesEndTime() - DateTime.Now;
        bool hours = left.TotalHours >= 1;
        // Example: 1 h 5 min 3 s reads 01:05:03 at size 24; 4 min 7 s reads 04:07 at size 29.
        _FontSize = hours ? 24 : 29;
        return hours ? string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds)
            : string.Format("{0:00}:{1:00}", left.Minutes, left.Seconds);
    }

    // COINS ------------------------------------
    public void AddCoins(ItemSource _Source, int _Count, Vector3? _Position = null, float _Delay = 0f, int _CoinCount = 12, float _Angle = -1f)
    {
        Coins += _Count;
        // UpdateCoins gets the new total and the amount, with true here and false in SpendCoins.
        GameData.UpdateCoins(Coins, _Count, true);
        MonoBehaviourSingleton<Elastic>.Instance.OnItemAdded(Item.coins, _Source, _Count);

        // The counter shows Coins minus NegativeCoins; the burst credits the coins back as they land.
        CoinsCollectAnim anim;
        if (_Position.HasValue && (anim = FindObjectOfType<CoinsCollectAnim>()) != null)
        {
            // Coins are held back only when a burst actually plays; without a position or a
            // CoinsCollectAnim in the scene, the counter shows the coins at once.
            NegativeCoins += _Count;
            anim.LaunchEffect(_Position.Value, _Count, _Delay, _CoinCount, _Angle);
        }
    }

    public bool SpendCoins(string _Reason, int _Count)
    {
        // A short balance changes nothing and returns false; spending exactly the balance is
        // allowed.
        if (_Count > Coins)
            return false;
        Coins -= _Count;
        GameData.UpdateCoins(Coins, _Count, false);
        MonoBehaviourSingleton<AppsFlyerManager>.Instance.SendIngameItemPurchase(_Reason, _Count);
        return true;
    }

    public void DecreaseNegativeCoins(int _Count)
    {
        // Floors at zero, so over-crediting leaves the counter equal to Coins.
        NegativeCoins = Mathf.Max(0, NegativeCoins - _Count);
    }

    public void ResetNegativeCoins()
    {
        NegativeCoins = 0;
    }

    // BOOSTS ------------------------------------
    public void SetBoost(BoostType _Type, int _Count)
    {
        // Boosters are not mirrored in a static field like lives and coins; GameData holds the
        // only count.
        GameData.SetBoosterCount(_Type, _Count);
    }

    public void AddBoost(ItemSource _Source, BoostType _Type, int _Count)
    {
        SetBoost(_Type, GameData.GetBoosterCount(_Type) + _Count);
        MonoBehaviourSingleton<Elastic>.Instance.OnBoosterAdded(_Type, _Source, _Count);
    }

    public void BuyBoost(BoostType _Type, int _Price, int _Count)
    {
        AddBoost(ItemSource.coinShop, _Type, _Count);
    }

    public void SpendBoost(BoostType _Type)
    {
        // Floors at zero; both usage reports go out whatever the count was.
        SetBoost(_Type, Mathf.Max(0, GameData.GetBoosterCount(_Type) - 1));
        MonoBehaviourSingleton<Elastic>.Instance.OnBoosterUsed(_Type);
        MonoBehaviourSingleton<AppsFlyerManager>.Instance.SendBoosterUse(_Type.ToString(), GameData.GetOpenLevel());
    }
}
