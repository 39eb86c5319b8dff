// Stand-in for the game maker's Java launcher activity com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity,
// which takes the game's commands: "BuyProduct" goes to the billing stand-in, and its answer comes back to the
// ZenmetorIap object as the launcher's does: WaitBuyComplete while the payment is under way, then
// BuyComplete("STATE|product|cookie"), PURCHASED when paid and CANCELED otherwise (the store's state for a
// charge that failed, and the one for a purchase called off). "StartSendGoods" (the gift-code dialog) can
// reach no server, so no goods come back.
using UnityEngine;

namespace AndroidJava
{
	internal static class UnityLauncherActivity
	{
		private const string kPurchaseReceiver = "ZenmetorIap";

		public static void InCommand(string command, string argument)
		{
			switch (command)
			{
				case "BuyProduct":
					UnityPlayer.UnitySendMessage(kPurchaseReceiver, "WaitBuyComplete", "");
					string state = BillingService.Purchase(argument) == BillingService.Outcome.Paid ? "PURCHASED" : "CANCELED";
					UnityPlayer.UnitySendMessage(kPurchaseReceiver, "BuyComplete", state + "|" + argument + "|");
					break;
				case "StartSendGoods":
					Debug.Log("Gift code: no server can be reached, no goods sent");
					break;
				default:
					Debug.Log("UnityLauncherActivity: command " + command + " not handled");
					break;
			}
		}
	}
}
