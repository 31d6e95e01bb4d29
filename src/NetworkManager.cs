/*
 * Keeps the game's online state on one scene object that is reached through static members. Start
 * signs in silently through a login manager built here, and LoginWithFB signs in with a Facebook
 * token. Setting a login flag to true syncs saved data through the injected IDataManager, and a
 * Facebook login also loads friends and raises OnFBLoginEvent. The nested CurrencyManager pushes
 * coin balance changes, and FriendsManager fetches friends, their map progress and a per-level
 * leaderboard, raising static events as each arrives. Construct must have run before any login
 * flag is set to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Zenject;

/// <summary>
/// Online facade: logs in silently with the device at start and with Facebook on request through
/// the ILoginManager, and syncs the saved data through the IDataManager after each login.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    public delegate void NetworkEvents();

    /// <summary>
    /// Set in Awake; the nested managers reach the login manager through it.
    /// </summary>
    public static NetworkManager Instance;
    public static string facebookUserID;
    /// <summary>
    /// Static so the nested CurrencyManager and FriendsManager, which hold no instance, can reach
    /// it.
    /// </summary>
    public static IDataManager dataManager;
    public static readonly CurrencyManager currencyManager = new CurrencyManager();
    public static readonly FriendsManager friendsManager = new FriendsManager();
    public static List<LeadboardPlayerData> leadboardList = new List<LeadboardPlayerData>();

    public static event NetworkEvents OnFBLoginEvent;
    public static event Action OnFBLogoutEvent;
    public static event Action OnPlayerPictureLoaded;
    public static event Action OnLevelLeadboardLoaded;
    public static event Action<FriendData> OnFriendOnMapLoaded;

    /// <summary>
    /// Read once when the type loads; the literal is used only when the environment variable is
    /// absent.
    /// </summary>
    public static string ConnectionCheckUrl = Environment.GetEnvironmentVariable("CONNECTION_CHECK_URL") ?? "http://127.0.0.1:3011/";

    public string TitleId = "GAME";
    [HideInInspector] public bool SilentLogginDone;

    static string s_UserID;
    /// <summary>
    /// Created here rather than injected, so each NetworkManager gets its own PlayFabManager.
    /// </summary>
    readonly ILoginManager m_LoginManager = new PlayFabManager();
    bool m_SilentLoggedIn;
    bool m_FBLoggedIn;

    public static string UserID
    {
        // Cached on first read; GameData is asked with an empty default, and the setter writes
        // both the cache and GameData so they stay equal.
        get { return s_UserID ?? (s_UserID = GameData.GetUserID(string.Empty)); }
        set { s_UserID = value; GameData.SetUserID(value); }
    }

    /// <summary>
    /// True as soon as either the silent login or the Facebook login has succeeded.
    /// </summary>
    public bool IsLoggedIn { get { return m_SilentLoggedIn || m_FBLoggedIn; } }

    public bool IsSilentLoggedIn
    {
        get { return m_SilentLoggedIn; }
        set
        {
            m_SilentLoggedIn = value;
            // Only a true value syncs; setting false just clears the flag.
            if (value)
                dataManager.SyncData();
        }
    }

    public bool IsFBLoggedIn
    {
        get { return m_FBLoggedIn; }
        set
        {
            m_FBLoggedIn = value;
            // True syncs data, loads friends, closes the LoadingCat window and raises the login
            // event, in that order; false raises the logout event even if the flag was already
            // false.
            if (value)
            {
                dataManager.SyncData();
                friendsManager.LoadFriends();
                MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<LoadingCat>();
                if (OnFBLoginEvent != null)
                    OnFBLoginEvent();
            }
            else if (OnFBLogoutEvent != null)
            {
                OnFBLogoutEvent();
            }
        }
    }

    /// <summary>
    /// Zenject calls this with the bound IDataManager; the value goes to a static field, so the
    /// last injected instance wins.
    /// </summary>
    [Inject]
    void Construct(IDataManager _DataManager)
    {
        dataManager = _DataManager;
    }

    void Awake()
    {
        Instance = this;
        // Handlers of a previous scene load are dropped; this scene's subscribe in Start.
        OnFBLoginEvent = null;
    }

    void Start()
    {
        // Facebook events are wired before the silent login starts.
        FacebookManager.Instance.InitEvent();
        m_LoginManager.SilentLogin(TitleId);
    }

    public void LoginWithFB(string _AccessToken)
    {
        m_LoginManager.LoginWithFB(_AccessToken, TitleId);
    }

    public void UpdateName(string _Name)
    {
        m_LoginManager.UpdateName(_Name);
    }

    public bool IsYou(string _UserID)
    {
        return m_LoginManager.IsYou(_UserID);
    }

    public static void PlayerPictureLoaded()
    {
        if (OnPlayerPictureLoaded != null)
            OnPlayerPictureLoaded();
    }

    /// <summary>
    /// Coroutine; it polls every frame until the request finishes or _Timeout real seconds pass,
    /// unaffected by Time.timeScale. The callback gets true only for a finished request with no
    /// error, so with _Timeout 3 a reply at 4 seconds reports false.
    /// </summary>
    public static IEnumerator CheckInternetConnection(float _Timeout, Action<bool> _Callback)
    {
        float end = Time.realtimeSinceStartup + _Timeout;
        WWW www = new WWW(ConnectionCheckUrl);
        while (!www.isDone && Time.realtimeSinceStartup < end)
            yield return null;
        _Callback(www.isDone && string.IsNullOrEmpty(www.error));
    }

    /// <summary>
    /// Server copy of the coin balance, moved by the deltas GameData reports.
    /// </summary>
    public class CurrencyManager
    {
        public int Balance;

        public void IncBalance(int _Count)
        {
            // Example: Balance 100 and IncBalance(20) stores 120 and sends "Coins" = "120".
            Push(Balance + _Count);
        }

        public void DecBalance(int _Count)
        {
            Push(Balance - _Count);
        }

        void Push(int _Balance)
        {
            Balance = _Balance;
            // Before injection the local Balance still changes but nothing is sent.
            if (dataManager != null)
                dataManager.SetData(new Dictionary<string, string> { { "Coins", Balance.ToString() } });
        }
    }

    /// <summary>
    /// Facebook friends and the level leaderboard. A friend's server account is found from their
    /// Facebook id; their level, stars and scores are read from its saved data.
    /// </summary>
    public class FriendsManager
    {
        public void LoadFriends()
        {
            FB.API("me/friends?fields=id,name", HttpMethod.GET, _Result =>
            {
                // On a failed request the existing friend list is left untouched.
                if (!string.IsNullOrEmpty(_Result.Error))
                    return;
                FriendData you = FacebookManager.Instance.GetCurrentUserAsFriend();
                you.Name = InitScript.playerName;
                // The list is rebuilt from scratch with the current user always first.
                FacebookManager.Friends.Clear();
                FacebookManager.Friends.Add(you);
                var ids = new List<string>();
                foreach (Dictionary<string, object> friend in (List<object>)_Result.ResultDictionary["data"])
                {
                    ids.Add((string)friend["id"]);
                    FacebookManager.Friends.Add(new FriendData { FacebookID = (string)friend["id"], Name = (string)friend["name"] });
                }
                FacebookManager.Instance.GetFriendsPicture();
                // Maps Facebook ids to server accounts; friends with no account get no userID and
                // are skipped by the leaderboard.
                PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(new GetPlayFabIDsFromFacebookIDsRequest { FacebookIDs = ids }, _Ids =>
                {
                    foreach (FacebookPlayFabIdPair pair in _Ids.Data)
                        if (pair.PlayFabId != null)
                            LoadProgress(FacebookManager.Friends.Find(f => f.FacebookID == pair.FacebookId), pair.PlayFabId);
                }, _Error => Debug.Log(_Error.ErrorMessage));
            });
        }

        /// <summary>
        /// A missing key or failed request falls back to 0 stars and level 1, because GetData turns
        /// errors into an empty dictionary.
        /// </summary>
        void LoadProgress(FriendData _Friend, string _PlayFabId)
        {
            _Friend.userID = _PlayFabId;
            GetData(_PlayFabId, new List<string> { GameData.c_LastUnlockedLevel, GameData.c_TotalStars }, _Data =>
            {
                _Friend.StarCount = Read(_Data, GameData.c_TotalStars, 0);
                _Friend.lastUnlockedLevel = Read(_Data, GameData.c_LastUnlockedLevel, 1);
                if (OnFriendOnMapLoaded != null)
                    OnFriendOnMapLoaded(_Friend);
            });
        }

        /// <summary>
        /// Counts outstanding requests: pending starts at 1 for the done() call after the loop, so
        /// the board is published once, after every friend reply and the loop have finished. With
        /// two friends pending reaches 3, and the third decrement, whichever comes last, publishes.
        /// </summary>
        public void GetLeadboardOnLevel()
        {
            int level = GameData.GetOpenLevel();
            string key = GameData.c_Score + level;
            var list = new List<LeadboardPlayerData>
            {
                new LeadboardPlayerData { userID = UserID, Name = InitScript.playerName, score = Mathf.Max(0, GameData.GetScore(level)) }
            };
            int pending = 1;
            Action done = () =>
            {
                if (--pending > 0)
                    return;
                // Sorted by score, highest first, so position 0 is the top row.
                list.Sort((a, b) => b.score.CompareTo(a.score));
                for (int i = 0; i < list.Count; ++i)
                    list[i].position = i;
                leadboardList = list;
                if (OnLevelLeadboardLoaded != null)
                    OnLevelLeadboardLoaded();
            };
            foreach (FriendData friend in FacebookManager.Friends)
            {
                // Friends with no server account and your own entry are skipped; yours was added
                // above.
                if (friend.userID == null || Instance.IsYou(friend.userID))
                    continue;
                pending++;
                GetData(friend.userID, new List<string> { key }, _Data =>
                {
                    list.Add(new LeadboardPlayerData { userID = friend.userID, Name = friend.Name, score = Read(_Data, key, 0) });
                    done();
                });
            }
            done();
        }

        /// <summary>
        /// Errors give the callback an empty dictionary, so callers fall back to defaults and the
        /// leaderboard counter still decrements.
        /// </summary>
        static void GetData(string _PlayFabId, List<string> _Keys, Action<Dictionary<string, UserDataRecord>> _Callback)
        {
            PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = _PlayFabId, Keys = _Keys }, _Result => _Callback(_Result.Data),
                _Error => _Callback(new Dictionary<string, UserDataRecord>()));
        }

        static int Read(Dictionary<string, UserDataRecord> _Data, string _Key, int _Default)
        {
            UserDataRecord record;
            // The stored value is parsed as an int; absent keys return _Default.
            return _Data.TryGetValue(_Key, out record) ? int.Parse(record.Value) : _Default;
        }
    }
}
