// Stand-in for the carrier SDK's Java class com.zenmetor.android.zalvodorIAP.ZalvodorIAP as src calls it:
// ExitGame is the SDK's exit question, confirmed: it answers the Hud object (ConfirmExitGame), which saves
// and ends the app; CheckSDKBeginMusicSeting answers the Main object with the SDK's sound setting
// ("1": sound on, as nothing here turns it off).
using UnityEngine;

namespace AndroidJava
{
	internal static class ZalvodorIAP
	{
		public static void ExitGame()
		{
			UnityPlayer.UnitySendMessage("Hud", "ConfirmExitGame", "");
		}

		public static void CheckSDKBeginMusicSeting()
		{
			UnityPlayer.UnitySendMessage("Main", "CheckSDKBeginMusicSeting", "1");
		}
	}
}
