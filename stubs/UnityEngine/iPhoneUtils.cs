// Stand-in for Unity's iPhoneUtils movie playback (UnityEngine): there is no screen to play on, so a
// movie ends at once (the call returns when Unity's would, after playback).
using System;

namespace UnityEngine
{
	public enum iPhoneMovieControlMode
	{
		CancelOnTouch = 2
	}

	public enum iPhoneMovieScalingMode
	{
		AspectFill = 2
	}

	public sealed class iPhoneUtils
	{
		public static void PlayMovie(string path, Color bgColor, iPhoneMovieControlMode controlMode, iPhoneMovieScalingMode scalingMode)
		{
			Debug.Log("PlayMovie " + path);
		}
	}
}
