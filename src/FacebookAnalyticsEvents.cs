/*
 * Static helpers that report tutorial, level and in-app purchase events to Facebook through
 * FB.LogAppEvent or FB.LogPurchase. Each call builds a fresh parameter dictionary and sends it at
 * once, with no state kept between calls. Nothing is sent in the editor.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using PRIRATRO;

public static class FacebookAnalyticsEvents
{
	public static void LogCompletedTutorialEvent (int tutorialId, bool success)
	{
		if (Application.isEditor) {
			return;
		}

		var param = new Dictionary<string, object>();
		param["fb_content_id"] = "tutorial_" + tutorialId;
		// Booleans are sent as 1 or 0.
		param["fb_success"] = success ? 1 : 0;

		FB.LogAppEvent ("fb_mobile_tutorial_completion", null, param);
	}
		
	public static void LogAchievedLevelEvent(int level)
	{
		if (Application.isEditor) {
			return;
		}

		var param = new Dictionary<string, object>();
		param["fb_level"] = level;

		FB.LogAppEvent ("fb_mobile_level_achieved", null, param);
	}
		
	public static void LogInitiatedCheckoutEvent(string purchaseId, string currency, float totalPrice, bool paymentInfoAvailable = true)
	{
        // Purchase events are also dropped when Security.IsJailBroken is true, unlike the tutorial
        // and level events.
        if (Application.isEditor || Security.IsJailBroken) {
			return;
		}

		var param = new Dictionary<string, object>();
        param["fb_content_id"] = "coins";
        param["fb_content_type"] = purchaseId;
		param["fb_num_items"] = 1;
		param["fb_payment_info_available"] = paymentInfoAvailable ? 1 : 0;
		param["fb_currency"] = currency;

		// The price is passed as the value to sum, while the two events above pass null.
		FB.LogAppEvent ("fb_mobile_initiated_checkout", totalPrice, param);
	}

	public static void LogPurchaseCancelledEvent(string purchaseId, string currency, float totalPrice)
	{
		if (Application.isEditor || Security.IsJailBroken) {
			return;
		}

		var param = new Dictionary<string, object>();
        param["fb_content_id"] = "coins";
        param["fb_content_type"] = purchaseId;
		param["fb_currency"] = currency;

		FB.LogAppEvent ("fb_mobile_purchaseCancelled", totalPrice, param);
	}

	public static void LogPurchasedEvent(string purchaseId, string currency, float totalPrice)
	{
		if (Application.isEditor || Security.IsJailBroken) {
			return;
		}

		var param = new Dictionary<string, object>();
		param["fb_num_items"] = 1;
        param["fb_content_type"] = "coins";
		param["fb_content_id"] = purchaseId;
		param["fb_currency"] = currency;

		// Here the purchase id goes in fb_content_id and "coins" in fb_content_type, the reverse
		// of the checkout and cancel events.
		FB.LogPurchase (totalPrice, currency, param);
	}
}
