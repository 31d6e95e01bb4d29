// Stand-in for the AppsFlyer SDK (global AppsFlyer): an analytics stand-in recording each call; receipt checks answer the registered callback object.
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

public static class AppsFlyer
{
    public static readonly List<string> Calls = new List<string>();
    static string s_ListenerObject, s_SuccessMethod, s_FailureMethod;

    /// <summary>
    /// Calls are only recorded in this stub, whereas the AppsFlyer SDK sends them to its servers.
    /// </summary>
    static void Record(string call, params object[] args)
    {
        Calls.Add(call + " " + JsonConvert.SerializeObject(args));
    }

    public static void setAppsFlyerKey(string key)
    {
        Record("setAppsFlyerKey", key);
    }

    public static void setIsDebug(bool shouldEnable)
    {
        Record("setIsDebug", shouldEnable);
    }

    public static void setIsSandbox(bool isSandbox)
    {
        Record("setIsSandbox", isSandbox);
    }

    public static void setAppID(string appleAppId)
    {
        Record("setAppID", appleAppId);
    }

    public static void init(string devKey)
    {
        Record("init", devKey);
    }

    public static void loadConversionData(string callbackObject)
    {
        Record("loadConversionData", callbackObject);
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
        Record("createValidateInAppListener", aObject, callbackMethod, callbackFailedMethod);
        s_ListenerObject = aObject;
        s_SuccessMethod = callbackMethod;
        s_FailureMethod = callbackFailedMethod;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Record("trackRichEvent", eventName, eventValues);
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        Record("validateReceipt", purchaseData, signature, price, currency, extraParams);
        var listener = s_ListenerObject == null ? null : GameObject.Find(s_ListenerObject);
        if (listener == null)
        {
            return;
        }
        // Here validity needs only non-empty purchase data and a signature, whereas the SDK has
        // AppsFlyer's servers check the receipt.
        bool valid = !string.IsNullOrEmpty(purchaseData) && !string.IsNullOrEmpty(signature);
        foreach (var component in listener.GetComponents<MonoBehaviour>())
        {
            var method = component.GetType().GetMethod(valid ? s_SuccessMethod : s_FailureMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (method != null)
            {
                method.Invoke(component, new object[] { valid ? "Validate success" : "Validate fail" });
            }
        }
    }
}
