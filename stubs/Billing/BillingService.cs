// Stand-in for the store's billing service behind both billing plugins: it sells every product the game buys
// by its identifier, as the store does (an empty identifier is unavailable), knows the prices of the products
// the game describes and the store's reserved test identifiers, and no payment can be taken here, so a
// purchase ends unpaid: failed, or cancelled for the reserved "canceled" test item.
// Only a test's own AInAppPurchase.TestApproveNextPurchase() lets the next purchase be paid.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class BillingService
{
	public enum Outcome
	{
		Paid,
		Cancelled,
		Unavailable,
		Failed
	}

	private class Session
	{
		public bool mApproveNext;
	}

	private static readonly Dictionary<string, float> s_products = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase)
	{
		// The store's reserved test items, known to every app.
		{ "android.test.purchased", 0.0f },
		{ "android.test.canceled", 0.0f },
		{ "android.test.refunded", 0.0f },
		{ "android.test.item_unavailable", 0.0f },
	};

	public static void AddProduct(string productId, float price)
	{
		s_products[productId] = price;
	}

	public static bool Knows(string productId)
	{
		return s_products.ContainsKey(productId);
	}

	public static void ApproveNextPurchase()
	{
		NativeSession.State<Session>().mApproveNext = true;
	}

	public static Outcome Purchase(string productId)
	{
		Outcome outcome;
		float price;
		if (string.IsNullOrEmpty(productId) || productId.Equals("android.test.item_unavailable", StringComparison.OrdinalIgnoreCase))
		{
			outcome = Outcome.Unavailable;
		}
		else if (productId.Equals("android.test.canceled", StringComparison.OrdinalIgnoreCase))
		{
			outcome = Outcome.Cancelled;
		}
		else if (NativeSession.State<Session>().mApproveNext)
		{
			NativeSession.State<Session>().mApproveNext = false;
			outcome = Outcome.Paid;
		}
		else
		{
			outcome = Outcome.Failed;
		}
		Debug.Log("Billing: purchase of " + productId + (s_products.TryGetValue(productId ?? string.Empty, out price) ? " (" + price + ")" : string.Empty) + ": " + outcome);
		return outcome;
	}
}
