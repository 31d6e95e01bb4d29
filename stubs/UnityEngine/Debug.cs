// Stand-in for Unity's Debug, Application, SystemInfo, Screen, RuntimePlatform and PlayerPrefs (headless engine): logs, settings file, opened URLs and device facts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly List<string> Errors = new List<string>();

        /// <summary>
        /// This is always false here, whereas Unity returns true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        static void Print(string message)
        {
            // Log and LogWarning print only when the UNITY_LOG environment variable is "1", while
            // Unity always writes them to its log.
            if (Environment.GetEnvironmentVariable("UNITY_LOG") == "1")
            {
                Console.WriteLine(message);
            }
        }

        public static void Log(object message) { Print(message?.ToString()); }
        public static void LogWarning(object message) { Print("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void LogError(object message)
        {
            Record("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Record(exception.ToString());
        }

        /// <summary>
        /// Errors and exceptions are always kept in Errors and written to standard error, whatever
        /// UNITY_LOG says.
        /// </summary>
        static void Record(string text)
        {
            lock (Errors)
            {
                Errors.Add(text);
            }
            Console.Error.WriteLine(text);
        }

        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        LinuxPlayer = 13
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed answers: never the editor, always playing, and always a Linux player,
        /// whatever host actually runs the code.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                {
                    p = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
                }
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// The URL is only recorded in OpenedURLs and logged, where Unity would open it.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Engine.Quit();
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are a fixed portrait size and density, not the real display that Unity reports.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_Path;

        static Store S
        {
            get
            {
                if (s_Store == null)
                {
                    s_Path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                    s_Store = File.Exists(s_Path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_Path)) : new Store();
                }
                return s_Store;
            }
        }

        internal static void Reset()
        {
            s_Store = null;
        }

        public static bool HasKey(string key)
        {
            return S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            S.Ints.Remove(key);
            S.Floats.Remove(key);
            S.Strings.Remove(key);
        }

        public static void DeleteAll()
        {
            s_Store = new Store();
        }

        public static void Save()
        {
            string json = JsonConvert.SerializeObject(S);
            File.WriteAllText(s_Path, json);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return S.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return S.Floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return S.Strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            S.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            S.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            S.Strings[key] = value;
        }
    }
}
