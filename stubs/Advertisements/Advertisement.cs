// Stand-in for Unity Ads (UnityEngine.Advertisements): an ads stand-in; shows are recorded and answered Finished unless a test set the next result.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static readonly List<string> Shown = new List<string>();
        public static ShowResult? NextResult;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = !string.IsNullOrEmpty(gameId);
        }

        /// <summary>
        /// Any placement counts as ready once initialized in this stub, whereas the Unity Ads SDK
        /// answers per placement, after an ad has loaded.
        /// </summary>
        public static bool IsReady(string placementId = null)
        {
            return isInitialized;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = ShowResult.Failed;
            if (IsReady(placementId))
            {
                Shown.Add(placementId);
                result = NextResult ?? ShowResult.Finished;
                NextResult = null;
            }
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(result);
            }
        }
    }
}
