// Stand-in for the Android billing plugin's AInAppPurchase: purchases go to the billing service, and its
// answer comes back to the object given to Init in a later frame, as the store's does:
// onRequestPurchaseResponse ("RESULT_OK", "RESULT_USER_CANCELED", "RESULT_ITEM_UNAVAILABLE" or
// "RESULT_BILLING_UNAVAILABLE"), and for a paid one onPurchaseStateChange("PURCHASED|<id>|").
// Every purchase ends unpaid unless a test calls TestApproveNextPurchase() first.
using UnityEngine;

public static class AInAppPurchase
{
	private static string s_receiver;

	public static bool BillingSupported { get; set; }
	public static bool SubscriptionSupported { get; set; }
	public static string UserID { get; set; }

	public static void Init(GameObject receiver, string store, bool debug)
	{
		s_receiver = receiver.name;
		Debug.Log("Billing: " + store + " billing started for " + s_receiver);
	}

	public static void RequestPurchase(string productId)
	{
		switch (BillingService.Purchase(productId))
		{
			case BillingService.Outcome.Paid:
				Answer("onRequestPurchaseResponse", "RESULT_OK");
				Answer("onPurchaseStateChange", "PURCHASED|" + productId + "|");
				break;
			case BillingService.Outcome.Cancelled:
				Answer("onRequestPurchaseResponse", "RESULT_USER_CANCELED");
				break;
			case BillingService.Outcome.Unavailable:
				Answer("onRequestPurchaseResponse", "RESULT_ITEM_UNAVAILABLE");
				break;
			default:
				Answer("onRequestPurchaseResponse", "RESULT_BILLING_UNAVAILABLE");
				break;
		}
	}

	// Every answer is sent when the purchase ends, so none is ever left pending.
	public static void RequestPendingPurchases()
	{
	}

	public static void Destroy()
	{
		s_receiver = null;
	}

	// Test hook: the next purchase is paid.
	public static void TestApproveNextPurchase()
	{
		BillingService.ApproveNextPurchase();
	}

	private static void Answer(string method, string message)
	{
		if (s_receiver != null)
		{
			AndroidJava.UnityPlayer.UnitySendMessage(s_receiver, method, message);
		}
	}
}
