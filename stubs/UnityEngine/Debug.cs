// Stand-in for Unity's Debug (UnityEngine): logs go to standard error so standard output stays the screen.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

		// pauses the editor; there is no editor here, so it is only logged
		public static void Break() { Console.Error.WriteLine("Debug.Break"); }

		internal static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}
}
