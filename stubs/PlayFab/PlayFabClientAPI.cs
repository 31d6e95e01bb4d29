// Stand-in for PlayFab's client API (PlayFab): a game-server stand-in keeping accounts, links, names and user data in a file under persistentDataPath; answers arrive on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Only the message is set; PlayFab's error also carries an error code and HTTP status.
    /// </summary>
    public class PlayFabError
    {
        public string ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        class Account
        {
            public string DisplayName;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        class Store
        {
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> Links = new Dictionary<string, string>();
        }

        static string s_PlayFabId;

        /// <summary>
        /// Every call reads and rewrites this one file instead of reaching PlayFab's servers, so
        /// all accounts live on this device and last until the file is deleted.
        /// </summary>
        static string StorePath { get { return Path.Combine(Application.persistentDataPath, "PlayFabStandIn.json"); } }

        static Store Load()
        {
            return File.Exists(StorePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath)) : new Store();
        }

        static void Save(Store store)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(store));
        }

        static bool Fail(Action<PlayFabError> errorCallback, string message)
        {
            Answer(errorCallback, new PlayFabError { ErrorMessage = message });
            return false;
        }

        // The answer reaches its callback on the next frame, as the real client's web requests do.
        static void Answer<T>(Action<T> callback, T answer)
        {
            if (callback != null)
            {
                Answers.Add(() => callback(answer));
            }
        }

        sealed class Answers : MonoBehaviour
        {
            static Answers s_Instance;
            readonly List<Action> m_Queue = new List<Action>();

            internal static void Add(Action answer)
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("[PlayFab]");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<Answers>();
                }
                s_Instance.m_Queue.Add(answer);
            }

            void Update()
            {
                Action[] due = m_Queue.ToArray();
                m_Queue.Clear();
                foreach (Action answer in due)
                {
                    try
                    {
                        answer();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        static bool LoggedIn(Store store, Action<PlayFabError> errorCallback)
        {
            return s_PlayFabId != null && store.Accounts.ContainsKey(s_PlayFabId) || Fail(errorCallback, "Must be logged in to call this method");
        }

        /// <summary>
        /// A new account's id is the first 8 bytes of the SHA-256 of its login key as 16 uppercase
        /// hex digits, so the same login key gets the same id again even after the file is gone,
        /// where PlayFab assigns ids itself.
        /// </summary>
        static string Hash(string key)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key)), 0, 8).Replace("-", "");
            }
        }

        /// <summary>
        /// The requests' TitleId is never read, while PlayFab uses it to select the title the
        /// account belongs to.
        /// </summary>
        static void Login(string kind, string id, bool? createAccount, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (string.IsNullOrEmpty(id))
            {
                Fail(errorCallback, "Invalid input parameters");
                return;
            }
            var store = Load();
            string key = kind + ":" + id, playFabId;
            if (!store.Links.TryGetValue(key, out playFabId))
            {
                playFabId = Hash(key);
            }
            bool created = !store.Accounts.ContainsKey(playFabId);
            if (created && createAccount != true)
            {
                Fail(errorCallback, "User not found");
                return;
            }
            if (created)
            {
                store.Accounts[playFabId] = new Account();
            }
            store.Links[key] = playFabId;
            Save(store);
            s_PlayFabId = playFabId;
            Answer(resultCallback, new LoginResult { PlayFabId = playFabId, NewlyCreated = created });
        }

        static bool Link(string key, bool? forceLink, Action<PlayFabError> errorCallback)
        {
            var store = Load();
            if (!LoggedIn(store, errorCallback))
            {
                return false;
            }
            string owner;
            if (store.Links.TryGetValue(key, out owner) && owner != s_PlayFabId && forceLink != true)
            {
                return Fail(errorCallback, "The device is already linked to another account");
            }
            store.Links[key] = s_PlayFabId;
            Save(store);
            return true;
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("android", request.AndroidDeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("ios", request.DeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("facebook", Facebook.Unity.AccessToken.UserOf(request.AccessToken), request.CreateAccount, resultCallback, errorCallback);
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var store = Load();
            if (!LoggedIn(store, errorCallback))
            {
                return;
            }
            var data = new List<FacebookPlayFabIdPair>();
            foreach (string id in request.FacebookIDs ?? new List<string>())
            {
                string playFabId;
                store.Links.TryGetValue("facebook:" + id, out playFabId);
                data.Add(new FacebookPlayFabIdPair { FacebookId = id, PlayFabId = playFabId });
            }
            Answer(resultCallback, new GetPlayFabIDsFromFacebookIDsResult { Data = data });
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (Link("android:" + request.AndroidDeviceId, request.ForceLink, errorCallback))
            {
                Answer(resultCallback, new LinkAndroidDeviceIDResult());
            }
        }

        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (Link("ios:" + request.DeviceId, request.ForceLink, errorCallback))
            {
                Answer(resultCallback, new LinkIOSDeviceIDResult());
            }
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var store = Load();
            if (!LoggedIn(store, errorCallback))
            {
                return;
            }
            if (request.DisplayName == null || request.DisplayName.Length < 3 || request.DisplayName.Length > 25)
            {
                Fail(errorCallback, "Invalid display name");
                return;
            }
            store.Accounts[s_PlayFabId].DisplayName = request.DisplayName;
            Save(store);
            Answer(resultCallback, new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var store = Load();
            if (!LoggedIn(store, errorCallback))
            {
                return;
            }
            var data = store.Accounts[s_PlayFabId].Data;
            foreach (var pair in request.Data ?? new Dictionary<string, string>())
            {
                if (pair.Value == null)
                {
                    data.Remove(pair.Key);
                }
                else
                {
                    data[pair.Key] = pair.Value;
                }
            }
            foreach (var key in request.KeysToRemove ?? new List<string>())
            {
                data.Remove(key);
            }
            Save(store);
            Answer(resultCallback, new UpdateUserDataResult());
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var store = Load();
            if (!LoggedIn(store, errorCallback))
            {
                return;
            }
            Account account;
            if (!store.Accounts.TryGetValue(request.PlayFabId ?? s_PlayFabId, out account))
            {
                Fail(errorCallback, "User not found");
                return;
            }
            // Every key of the account is returned, another player's too, where PlayFab gives
            // other players only their data marked public.
            var data = account.Data.Where(p => request.Keys == null || request.Keys.Contains(p.Key)).ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value });
            Answer(resultCallback, new GetUserDataResult { Data = data });
        }
    }
}
