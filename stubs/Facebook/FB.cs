// Stand-in for the Facebook SDK (Facebook.Unity): signs in as the account of a data file, answers Graph paths from it, records app events and requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IAppRequestResult : IResult { }

    internal class Result : IGraphResult, ILoginResult, IAppRequestResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public Texture2D Texture { get; set; }
        public IDictionary<string, object> ResultDictionary { get { return Json.Deserialize(RawResult) as Dictionary<string, object>; } }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        // The user a token of this stand-in was issued to, as a server checking the token with Facebook learns it.
        internal static string UserOf(string tokenString)
        {
            return tokenString != null && tokenString.StartsWith("token-") ? tokenString.Substring(6) : null;
        }

        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }
    }

    public static class FB
    {
        public class Record
        {
            public string Name;
            public float? Value;
            public Dictionary<string, object> Parameters;
        }

        public static readonly List<Record> AppEvents = new List<Record>();
        public static readonly List<Record> AppRequests = new List<Record>();
        const string c_NoToken = "An active access token must be used to query information about the current user.";
        static JObject s_Account;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// onHideUnity is never called, and onInitComplete runs at once within this call rather
        /// than after the SDK has started up.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            LogAppEvent("fb_mobile_activate_app");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Read and publish logins act the same here: no dialog is shown, and the account data
        /// decides between a cancel and a login that grants every permission asked for.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var account = LoadAccount();
            var result = new Result();
            if ((bool?)account["cancel"] == true)
            {
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
            }
            else
            {
                string id = (string)account["id"];
                var current = AccessToken.CurrentAccessToken;
                var granted = current != null && current.UserId == id ? current.Permissions.ToList() : new List<string>();
                granted.AddRange((permissions ?? new string[0]).Where(p => !granted.Contains(p)));
                s_Account = account;
                AccessToken.CurrentAccessToken = new AccessToken("token-" + id, id, granted);
                result.RawResult = new JObject { ["user_id"] = id, ["access_token"] = "token-" + id, ["granted_permissions"] = new JArray(granted) }.ToString(Formatting.None);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        static JObject LoadAccount()
        {
            string path = Environment.GetEnvironmentVariable("FB_ACCOUNT_FILE");
            if (!string.IsNullOrEmpty(path))
            {
                return JObject.Parse(File.ReadAllText(path));
            }
            using (var reader = new StreamReader(typeof(FB).Assembly.GetManifestResourceStream("Facebook.account.json")))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// formData is ignored and no request leaves the process; answers come only from the loaded
        /// account, and a DELETE on a single node just reports success.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = c_NoToken;
            }
            else
            {
                Graph(query, method, result);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        static void Graph(string query, HttpMethod method, Result result)
        {
            string[] parts = query.Split('?');
            string[] path = parts[0].Trim('/').Split('/');
            var fields = new List<string>();
            foreach (var arg in parts.Skip(1).SelectMany(p => p.Split('&')).Where(a => a.StartsWith("fields=")))
            {
                fields.AddRange(Uri.UnescapeDataString(arg.Substring(7)).Split(','));
            }
            string me = (string)s_Account["id"];
            string id = path[0] == "me" ? me : path[0];
            JToken answer = null;
            if (path.Length == 1)
            {
                answer = method == HttpMethod.DELETE ? new JObject { ["success"] = true } : User(id, fields);
            }
            else if (path.Length == 2 && id == me && (path[1] == "friends" || path[1] == "invitable_friends"))
            {
                var users = s_Account[path[1]] ?? new JArray();
                var shown = fields.Count > 0 ? fields : new List<string> { "name", "picture" };
                answer = new JObject
                {
                    ["data"] = new JArray(users.Select(u => User((string)u["id"], shown))),
                    ["summary"] = new JObject { ["total_count"] = users.Count() }
                };
            }
            else if (path.Length == 2 && path[1] == "picture" && User(id, fields) != null)
            {
                // A picture request gives a blank 50×50 texture rather than the user's downloaded
                // image.
                result.Texture = new Texture2D(50, 50);
                answer = new JObject();
            }
            if (answer == null)
            {
                result.Error = "Unsupported request: " + query;
            }
            else
            {
                result.RawResult = answer.ToString(Formatting.None);
            }
        }

        static JObject User(string id, List<string> fields)
        {
            var users = new JToken[] { s_Account }.Concat(s_Account["friends"] ?? new JArray()).Concat(s_Account["invitable_friends"] ?? new JArray());
            var user = users.FirstOrDefault(u => (string)u["id"] == id);
            if (user == null)
            {
                return null;
            }
            var answer = new JObject { ["id"] = id };
            foreach (var field in fields.Count > 0 ? fields : new List<string> { "name" })
            {
                if (field == "picture")
                {
                    answer[field] = new JObject { ["data"] = new JObject { ["is_silhouette"] = false, ["url"] = PictureServer.Url(id), ["width"] = 50, ["height"] = 50 } };
                }
                else if (user[field] != null && field != "friends" && field != "invitable_friends" && field != "cancel")
                {
                    answer[field] = user[field].DeepClone();
                }
            }
            return answer;
        }

        /// <summary>
        /// No dialog is shown: filters, excludeIds and maxRecipients are ignored, and the request
        /// is recorded in AppRequests and answered at once.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = c_NoToken;
            }
            else
            {
                var recipients = (to ?? new string[0]).ToList();
                string requestId = (AppRequests.Count + 1).ToString();
                AppRequests.Add(new Record { Name = message, Parameters = new Dictionary<string, object> { { "request", requestId }, { "to", recipients }, { "data", data }, { "title", title } } });
                result.RawResult = new JObject { ["request"] = requestId, ["to"] = new JArray(recipients) }.ToString(Formatting.None);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            // Events are only recorded in AppEvents and are never sent to Facebook.
            AppEvents.Add(new Record { Name = logEvent, Value = valueToSum, Parameters = parameters });
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var all = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            all["fb_currency"] = currency;
            LogAppEvent("fb_mobile_purchase", logPurchase, all);
        }
    }
}
