// Stand-in for Unity's Screen (UnityEngine): a 320x480 portrait phone screen.
using System;

namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Screen
	{
		private static int s_sleepTimeout = SleepTimeout.SystemSetting;

		public static int width { get { return 320; } }
		public static int height { get { return 480; } }
		public static int sleepTimeout { get { return s_sleepTimeout; } set { s_sleepTimeout = value; } }
	}
}
