// Stand-in for the carrier SDK's Java class com.zenmetor.android.zalvodorIAP.ZalvodorIAP as src calls it:
// ExitGame ends the app, and CheckSDKBeginMusicSeting answers the Main object with the SDK's sound setting
// ("1": sound on, as nothing here turns it off).
using UnityEngine;

namespace AndroidJava
{
	internal static class ZalvodorIAP
	{
		public static void ExitGame()
		{
			Application.Quit();
		}

		public static void CheckSDKBeginMusicSeting()
		{
			UnityPlayer.UnitySendMessage("Main", "CheckSDKBeginMusicSeting", "1");
		}
	}
}
