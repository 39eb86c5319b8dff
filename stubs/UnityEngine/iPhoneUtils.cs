// Stand-in for Unity's iPhoneUtils movie playback (UnityEngine): there is no screen to play on, so a
// movie ends at once (the call returns when Unity's would, after playback).
using System;

namespace UnityEngine
{
	public enum iPhoneMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnTouch = 2,
		Hidden = 3
	}

	public enum iPhoneMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3
	}

	public sealed class iPhoneUtils
	{
		public static void PlayMovie(string path, Color bgColor, iPhoneMovieControlMode controlMode, iPhoneMovieScalingMode scalingMode)
		{
			Debug.Log("PlayMovie " + path);
		}
	}
}
