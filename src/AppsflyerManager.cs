/*
 * Wraps the AppsFlyer SDK as a singleton component. Start configures and initializes the SDK with
 * fixed keys and registers callback handlers. ValidateReceipt forwards store purchase receipts for
 * validation. The Send methods build string dictionaries of event parameters, and every one of
 * them goes through InternalSendEvent. That shared path drops every event in debug or editor
 * builds and adds the last unlocked level to most events before tracking them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class AppsFlyerManager : MonoBehaviourSingleton<AppsFlyerManager>
{
    private bool debugMode = false;
    private bool tokenSent = false;
    private readonly string googleDevKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    private readonly string appsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
    private readonly string androidPackageID = "YOUR_ANDROID_PACKAGE_ID";
    private readonly string iosAppID = "YOUR_IOS_APP_ID";
    private readonly string firebaseSenderID = "YOUR_FIREBASE_SENDER_ID";

    // Use this for initialization
    void Start ()
    {
        // Decided once at start. When it is true, InternalSendEvent discards every event, so
        // development builds and editor sessions report nothing.
        debugMode = Debug.isDebugBuild || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;

        AppsFlyer.setAppsFlyerKey(appsFlyerKey);
        AppsFlyer.setIsDebug(false);
        AppsFlyer.setIsSandbox(false);
        AppsFlyer.setAppID(androidPackageID);
        AppsFlyer.init(appsFlyerKey);
        // Both calls pass the same callback object name. The validation listener also names its
        // success and failure handler methods on that object.
        AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
        AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");
    }
    private void Update()
    {
    }

    public void ValidateReceipt(Product product, Dictionary<string,string>parameters)
    {
        try
        {
            // Expects the receipt JSON to hold a Payload string that is itself JSON with json and
            // signature fields, the shape of a Google Play receipt. A missing key, a non-JSON
            // payload or a wrong type throws and lands in the catch, so nothing is sent for
            // validation.
            var dict = (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt);
            var Payload = (string)dict["Payload"];
            var PayloadDict = (Dictionary<string, object>)MiniJson.JsonDecode(Payload);
            var json = (string)PayloadDict["json"];
            var signature = (string)PayloadDict["signature"];
            Debug.Log("json : "+ json);
            Debug.Log("signature : " + signature);
            // The decimal localizedPrice is turned into text by concatenation and sent with the
            // currency code and the caller's extra parameters.
            AppsFlyer.validateReceipt(googleDevKey, json, signature, ""+ product.metadata.localizedPrice, product.metadata.isoCurrencyCode, parameters);
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Adds af_level straight into the caller's dictionary. The flag must be true whenever the
    /// dictionary already holds af_level, as in the booster and charm events, because
    /// Dictionary.Add would throw on the duplicate key.
    /// </summary>
    private void InternalSendEvent(string name, Dictionary<string, string> data, bool sentFromBoard = false)
    {
        if (!debugMode)
        {
            if (!sentFromBoard)
            {
                data.Add("af_level", ""+ GameData.GetLastUnlockedLevelClamped());
            }
            AppsFlyer.trackRichEvent(name, data);
        }
    }
    #region EventTracking

    public void SendPurchaseEvent(PurchaseEventArgs args, int currentLevel)
    {
        Dictionary<string, string> purchaseEvent = new Dictionary<string, string>();
        purchaseEvent.Add("af_currency", args.purchasedProduct.metadata.isoCurrencyCode);
        purchaseEvent.Add("af_revenue", args.purchasedProduct.metadata.localizedPriceString);
        purchaseEvent.Add("af_content_id", args.purchasedProduct.definition.id);
        purchaseEvent.Add("af_quantity", "1");
        // af_revenue carries the localized price string, so its text follows the store's
        // formatting for the player's locale rather than a plain number.
        InternalSendEvent("af_purchase", purchaseEvent, false);
    }
    public void SendEndLevelEvent(int levelId, int score)
    {
        Dictionary<string, string> endLevelEvent = new Dictionary<string, string>();
        endLevelEvent.Add("af_score", "" + score);
        InternalSendEvent("af_level_achieved", endLevelEvent, false);
    }
    public void SendStepCompleteEvent(int levelId, int stepId)
    {
        Dictionary<string, string> stepCompleteEvent = new Dictionary<string, string>();
        stepCompleteEvent.Add("step", "" + stepId);
        InternalSendEvent("af_tutorial_completion", stepCompleteEvent, false);
    }
    public void SendFacebookConnect(FacebookData.User user)
    {
        Dictionary<string, string> facebook = new Dictionary<string, string>();
        facebook.Add("firstName", user.firstName);
        facebook.Add("lastName", user.lastName);
        facebook.Add("age", user.ageRange);
        facebook.Add("gender", user.gender);
        InternalSendEvent("facebook_connect", facebook, false);
    }
    public void SendIngameItemPurchase(string itemName, int itemCost)
    {
        Dictionary<string, string> itemPurchase = new Dictionary<string, string>();
        itemPurchase.Add("name", itemName);
        itemPurchase.Add("price", "" + itemCost);
        InternalSendEvent("ingame_item_purchase", itemPurchase, false);
    }
    public void SendBoosterUse(string boosterName, int currentLevel)
    {
        Dictionary<string, string> boostUSe = new Dictionary<string, string>();

        boostUSe.Add("name", boosterName);
        boostUSe.Add("af_level", "" + currentLevel);
        // Passes true because af_level is already set to the caller's level. With false,
        // InternalSendEvent would add the key a second time and throw.
        InternalSendEvent("booster_use", boostUSe, true);
    }
    public void SendCharmUse(string charmName, int currentLevel)
    {
        Dictionary<string, string> charmUse = new Dictionary<string, string>();

        charmUse.Add("name", charmName);
        charmUse.Add("af_level", "" + currentLevel);
        InternalSendEvent("charm_use", charmUse, true);
    }

    #endregion
}
