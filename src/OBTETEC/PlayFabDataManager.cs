/*
 * SyncData fetches all remote user data and compares its last unlocked level with the local
 * unclamped one: a strictly higher remote level copies remote values into PlayerPrefs, the coin
 * balance, charms and star inventory; otherwise local level, coins, scores, stars, boosters,
 * charms and star inventory are pushed. Every upload goes through SetData, which sends nothing
 * unless logged in, and the one-line setters each wrap one key and value. OnDataSynched fires
 * after either branch but not when the fetch fails, which is only logged.
 */
using System;
using System.Collections.Generic;
using OBTETEC.Charms;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Zenject;

namespace OBTETEC
{
    /// <summary>
    /// Mirrors the saved values into the player's PlayFab user data under their PlayerPrefs keys.
    /// A sync keeps whichever side has progressed further.
    /// </summary>
    public class PlayFabDataManager : IDataManager
    {
        // Tied to this device's clock, so never taken from the server.
        static readonly string[] s_LocalOnly = { GameData.c_LifeCount, GameData.c_RestLifeTimer, GameData.c_DateOfExit };

        /// <summary>
        /// Each receives the remote result on a pull or uploads its own data on a push.
        /// </summary>
        [Inject] CharmSaveManager m_Charms;
        [Inject] StarInventory m_Stars;

        /// <summary>
        /// Raised after a successful fetch, whichever way the sync went.
        /// </summary>
        public event Action OnDataSynched;

        public void SyncData()
        {
            // A request with no keys set fetches every user data key of the player.
            PlayFabClientAPI.GetUserData(new GetUserDataRequest(), _Result =>
            {
                UserDataRecord level;
                // Remote wins only when its level key exists and is strictly higher: remote 40
                // against local 38 pulls; 38 against 38, or no remote key, pushes.
                if (_Result.Data.TryGetValue(GameData.c_LastUnlockedLevel, out level) && int.Parse(level.Value) > GameData.GetLastUnlockedLevelUnclamped())
                    OverrideLocalWithRemote(_Result);
                else
                    OverrideRemoteWithLocal();
                if (OnDataSynched != null)
                    OnDataSynched();
            }, _Error => Debug.Log("Data sync error : " + _Error.ErrorMessage));
        }

        void OverrideLocalWithRemote(GetUserDataResult _Result)
        {
            // Keys in s_LocalOnly are skipped, so lives, their timer and exit date stay as on this
            // device.
            foreach (var pair in _Result.Data)
            {
                string value = pair.Value.Value;
                int number;
                if (Array.IndexOf(s_LocalOnly, pair.Key) >= 0)
                    continue;
                // Cumulated stars is one digit per level: "320" sets level 1 to 3 stars, level 2
                // to 2 and level 3 to 0.
                if (pair.Key == GameData.c_CumulatedStars)
                    for (int i = 0; i < value.Length; ++i)
                        GameData.SetStars(i + 1, value[i] - '0');
                else if (int.TryParse(value, out number))
                    PlayerPrefs.SetInt(pair.Key, number);
                else
                    PlayerPrefs.SetString(pair.Key, value);
            }
            // Prefs are flushed once, after all keys are written.
            PlayerPrefs.Save();
            // The currency balance is refreshed from GameData's coins after the pull.
            NetworkManager.currencyManager.Balance = GameData.GetCoins();
            // Charms and star inventory read the same remote result themselves.
            m_Charms.OverrideLocalDataWithRemote(_Result);
            m_Stars.Load(_Result);
        }

        void OverrideRemoteWithLocal()
        {
            // Coins are read from GameData and also assigned to the currency balance inside the
            // initializer, so both match the uploaded value.
            int last = GameData.GetLastUnlockedLevelUnclamped();
            var data = new Dictionary<string, string>
            {
                { GameData.c_LastUnlockedLevel, last.ToString() },
                { "Coins", (NetworkManager.currencyManager.Balance = GameData.GetCoins()).ToString() }
            };
            // Only completed levels up to the last unlocked one send a score, under c_Score plus
            // the level number.
            for (int level = 1; level <= last; ++level)
                if (GameData.HasDoneLevel(level))
                    data[GameData.c_Score + level] = GameData.GetScore(level).ToString();
            // Level, coins and scores go in one request; stars and boosters each send their own.
            SetData(data);
            SetStars();
            SetBoosterData();
            m_Charms.OverrideRemoteDataWithLocal();
            m_Stars.Save(this);
        }

        public void SetData(Dictionary<string, string> _Data)
        {
            // Nothing is sent unless logged in, and nothing is kept to resend later; success is
            // ignored and errors are only logged.
            if (NetworkManager.Instance.IsLoggedIn)
                PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = _Data }, null, _Error => Debug.Log("Data update error : " + _Error.ErrorMessage));
        }

        void Set(string _Key, object _Value)
        {
            // Sends the value's ToString form as a single-entry update.
            SetData(new Dictionary<string, string> { { _Key, _Value.ToString() } });
        }

        public void SetPlayerLevel(int _Level) { Set(GameData.c_LastUnlockedLevel, _Level); }
        /// <summary>
        /// Sends the higher of the new score and the stored local one, so the value sent is never
        /// below the local best.
        /// </summary>
        public void SetPlayerScore(int _Level, int _Score) { Set(GameData.c_Score + _Level, Mathf.Max(_Score, GameData.GetScore(_Level))); }
        public void SetDifficultyData() { Set(GameData.c_CurrentDifficulty, GameData.GetCurrentDifficulty(0)); }
        public void SetRate() { Set(GameData.c_RateGame, 1); }
        public void SetQuickLevelDone() { Set(GameData.c_QuickLevelDone, 1); }
        public void SetCatSelectorTuto() { Set(GameData.c_CatSelectorTuto, 1); }
        public void SetPremiumCatUnlocked(string _Key) { Set(_Key, 1); }
        public void SetAdsTimer(string _Value, string _Key) { Set(_Key, _Value); }
        public void SetWatchedAdsCount(int _Count, string _Key) { Set(_Key, _Count); }
        public void SetFriendsGiftReceived() { Set(GameData.c_Facebook_InvitedFriends, 1); }
        /// <summary>
        /// Sends 1 when GameData reports a first Facebook connection, else 0.
        /// </summary>
        public void SetFBConnectionEstablished() { Set(GameData.c_WasAlreadyConnected, GameData.HasEstablishedFirstFBConnection() ? 1 : 0); }
        public void SetQuestComplete(string _Key, string _Ticks) { Set(_Key, _Ticks); }
        public void SetWelcomePackageBought() { Set(GameData.c_WelcomePackageBought, 1); }
        public void SetHalloweenPackageBought() { Set(GameData.c_HalloweenPackageBought, 1); }
        public void SetChristmasPackageBought() { Set(GameData.c_ChristmasPackageBought, 1); }
        public void SetUniquePurchase(string _PurchaseId) { Set(_PurchaseId, 1); }

        /// <summary>
        /// Uploads stars as the per-level digit string plus the total; a pull decodes only the
        /// digit string.
        /// </summary>
        public void SetStars()
        {
            SetData(new Dictionary<string, string>
            {
                { GameData.c_CumulatedStars, GameData.GetCumulatedStars() },
                { GameData.c_TotalStars, GameData.GetTotalStars().ToString() }
            });
        }

        public void SetBoosterData()
        {
            var data = new Dictionary<string, string>();
            // Covers boost types from Mouse up to, but not including, Count, each under its member
            // name.
            for (BoostType type = BoostType.Mouse; type < BoostType.Count; ++type)
                data[type.ToString()] = GameData.GetBoosterCount(type).ToString();
            SetData(data);
        }

        /// <summary>
        /// Uploads the three keys a pull always skips, so the server copy is never read back into
        /// PlayerPrefs.
        /// </summary>
        public void SetLifeData(bool _Immediate)
        {
            SetData(new Dictionary<string, string>
            {
                { GameData.c_LifeCount, InitScript.Lifes.ToString() },
                { GameData.c_RestLifeTimer, InitScript.RestLifeTimer.ToString() },
                { GameData.c_DateOfExit, InitScript.DateOfExit }
            });
        }

        public void SetCTCData(string _Key, int _Hash, int _Level)
        {
            // Sends the challenge hash and a level under the caller's key together in one request.
            SetData(new Dictionary<string, string> { { GameData.c_ChallengeHash, _Hash.ToString() }, { _Key, _Level.ToString() } });
        }
    }
}
