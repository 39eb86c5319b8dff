// Stand-in for the game maker's Java helper com.zenmetor.unity.Utils: how the app's data file came to the
// device, and whether this is the app's first launch (no earlier run in this data folder, kept as a marker
// file there).
using System.IO;
using UnityEngine;

namespace AndroidJava
{
	internal static class Utils
	{
		private const string kLaunchedMarker = "launched.marker";

		// The data comes with the app itself (the Resources beside the player): nothing was downloaded.
		public static string checkDLFilePlan()
		{
			return "apk";
		}

		// True once per data folder: the first call marks the folder as launched.
		public static bool isFirstLaunch()
		{
			string marker = Path.Combine(Engine.DataFolder, kLaunchedMarker);
			if (System.IO.File.Exists(marker))
			{
				return false;
			}
			System.IO.File.WriteAllText(marker, System.DateTime.UtcNow.ToString("o"));
			return true;
		}
	}
}
