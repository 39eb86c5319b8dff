using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Assertion controls whether code is executed or reports failures.
/// </summary>
public static class Assert
{
	// Debug Assertion, currently reports nothing when false
	[Conditional("UNITY_EDITOR")]
	public static void Test(bool isTrue, string message)
	{
		// Test has an empty body. Because of Conditional, calls to it and their argument
		// expressions are removed outside the editor.
		if (!isTrue)
		{
		}
	}

	// Unconditional Debug Assertion Failure, stops debugging
	[Conditional("UNITY_EDITOR")]
	public static void Fail(string message)
	{
		Debug.LogError(message);
		// Debug.Break pauses play mode in the editor after the error is logged.
		Debug.Break();
	}
	// Debug Assertion Warning, does not stop debugging but logs a warning if false
	[Conditional("UNITY_EDITOR")]
	public static void TestWarning(bool isTrue, string message)
	{
		if (!isTrue)
		{
			Debug.LogWarning(message);
		}
	}
} // class Assert
