// Stand-in for the game maker's Java launcher activity com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity,
// which takes the game's commands: "BuyProduct" goes to the billing stand-in, whose answer comes back to the
// ZenmetorIap object as a real one would (CallbackBuyOk / CallbackBuyFailed / CallbackBuyCancelled with the
// product id); "StartSendGoods" (the gift-code dialog) can reach no server, so no goods come back.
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
					string answer;
					switch (BillingService.Purchase(argument))
					{
						case BillingService.Outcome.Paid:
							answer = "CallbackBuyOk";
							break;
						case BillingService.Outcome.Cancelled:
							answer = "CallbackBuyCancelled";
							break;
						default:
							answer = "CallbackBuyFailed";
							break;
					}
					UnityPlayer.UnitySendMessage(kPurchaseReceiver, answer, argument);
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
