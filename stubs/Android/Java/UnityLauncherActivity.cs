// Stand-in for the game maker's Java launcher activity com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity,
// which takes the game's commands: "BuyProduct" goes to the billing stand-in, and its answer comes back to the
// ZenmetorIap object as the launcher's does: WaitBuyComplete while the payment is under way, then
// BuyComplete("STATE|product|cookie"), PURCHASED when paid and CANCELED otherwise (the store's state for a
// charge that failed, and the one for a purchase called off). "StartSendGoods" (the gift-code dialog) sends
// the goods the maker's gift server holds for this device, kept here in goods.txt in the data folder (one
// item a line, as GoodsComplete reads them, e.g. "B25" for gems, "A1000" for gold): each is sent once.
using System.IO;
using UnityEngine;

namespace AndroidJava
{
	internal static class UnityLauncherActivity
	{
		private const string kPurchaseReceiver = "ZenmetorIap";
		private const string kGoodsFile = "goods.txt";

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
					string goods = Path.Combine(Engine.DataFolder, kGoodsFile);
					if (!System.IO.File.Exists(goods))
					{
						Debug.Log("Gift code: no goods for this device");
						break;
					}
					string[] items = System.IO.File.ReadAllLines(goods);
					System.IO.File.Delete(goods);
					foreach (string item in items)
					{
						UnityPlayer.UnitySendMessage(kPurchaseReceiver, "GoodsComplete", item.Trim());
					}
					break;
				default:
					Debug.Log("UnityLauncherActivity: command " + command + " not handled");
					break;
			}
		}
	}
}
