// Stand-in for the Flurry analytics plugin's CFlurry: sessions and custom events are written to the log
// (Debug.Log, standard error) instead of being sent.
using UnityEngine;

public static class CFlurry
{
	// Values the game passes in an event's number slot.
	public static class Event
	{
		public const int Launch = 1;
	}

	public static void StartSession(string apiKey)
	{
		Debug.Log("Flurry: session started");
	}

	public static void StopSession()
	{
		Debug.Log("Flurry: session stopped");
	}

	public static void LogCustomEvent(string eventName, string parameter)
	{
		Debug.Log("Flurry: " + eventName + " [" + parameter + "]");
	}

	public static void LogCustomEvent(string eventName, string parameter, int value1, int value2)
	{
		Debug.Log("Flurry: " + eventName + " [" + parameter + "] " + value1 + " " + value2);
	}
}
