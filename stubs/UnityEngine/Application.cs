// Stand-in for Unity's Application (UnityEngine): an Android player whose data folder is
// Engine.DataFolder; the device is offline unless the setting GAME_ONLINE is 1 (environment); OpenURL
// prints the URL on standard output; Quit sends OnApplicationQuit and asks the host to stop; levels
// are scene views Resources/Scenes/<name>.scene.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public sealed class Application
	{
		private static bool s_runInBackground;

		internal static void Reset() { s_runInBackground = false; internetReachability = Reachability(); }

		private static NetworkReachability Reachability()
		{
			return Environment.GetEnvironmentVariable("GAME_ONLINE") == "1" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string dataPath { get { return Engine.DataFolder; } }
		// the host may say otherwise (tests of the game's online branches)
		public static NetworkReachability internetReachability { get; set; } = Reachability();
		public static bool runInBackground { get { return s_runInBackground; } set { s_runInBackground = value; } }

		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL: " + url);
		}

		public static void Quit()
		{
			Engine.RequestQuit();
		}

		// adds the level's objects to the scene at once
		public static void LoadLevelAdditive(string name)
		{
			Engine.LoadLevel(name, true);
		}

		// replaces the scene at the end of this frame (objects marked DontDestroyOnLoad stay)
		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Engine.LoadLevelLater(levelName);
		}
	}
}
