using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Prints to the Unity console and terminal output
/// </summary>
public static class DebugConsole
{
	/// <summary>
	/// Calls to this method are stripped from builds that define neither symbol.
	/// </summary>
	[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
	public static void Log(string text)
	{
		UnityEngine.Debug.Log(text);
	}
}
