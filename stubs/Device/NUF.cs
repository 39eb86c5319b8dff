// Stand-in for the native utility plugin NUF: memory in use, whether the device's own music player is
// playing (no other player runs beside this one), and the native forced-update alert, which is written to
// the log as there is no native dialog here.
using System;
using UnityEngine;

public static class NUF
{
	public static long CurrentUsedMemory()
	{
		return GC.GetTotalMemory(false);
	}

	public static bool IsIpodMusicPlaying()
	{
		return false;
	}

	public static void PresentForceUpdateAlert(string title, string message, string buttonText, string url)
	{
		Debug.Log("Alert: " + title + ": " + message + " [" + buttonText + " -> " + url + "]");
	}
}
