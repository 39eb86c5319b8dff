// Stand-in for the ads plugin's AAds (BrandBoost, PlayHaven and Tapjoy ad networks): no ad network can be
// reached, so nothing is shown, no item is ever available and no points are earned; each request is logged.
using UnityEngine;

public static class AAds
{
	// The plugin's own debug output; this stand-in logs every request anyway.
	public static void SetDebug(bool debug)
	{
	}

	public static class BrandBoost
	{
		public static void Init(string receiver, string publisher, string placement, string app)
		{
			Log("BrandBoost: started for " + receiver);
		}

		// An item is ready only when the network has sent one (onBrandBoostItemReady), which never happens here.
		public static bool IsItemAvailable()
		{
			return false;
		}

		public static void Launch()
		{
			Log("BrandBoost: no offer to show");
		}
	}

	public static class PlayHaven
	{
		public static void ShowPlacement(string placement)
		{
			Log("PlayHaven: nothing to show for placement " + placement);
		}
	}

	public static class TapJoy
	{
		public static void ClearPoints()
		{
			Log("TapJoy: points cleared");
		}
	}

	private static void Log(string message)
	{
		Debug.Log("Ads: " + message);
	}
}
