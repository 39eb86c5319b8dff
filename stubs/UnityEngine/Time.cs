// Stand-in for Unity's Time (UnityEngine): the game clock, advanced one fixed step (1/30 s) by each
// Engine.RunFrame.
using System;

namespace UnityEngine
{
	public sealed class Time
	{
		internal const float FrameStep = 1f / 30f;

		private static float s_time;
		private static float s_deltaTime;
		private static float s_realtime;
		private static int s_frameCount;

		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static float realtimeSinceStartup { get { return s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static float timeScale { get { return 1f; } }	// nothing changes it

		internal static void Reset()
		{
			s_time = 0f;
			s_deltaTime = 0f;
			s_realtime = 0f;
			s_frameCount = 0;
		}

		internal static void Step()
		{
			s_deltaTime = FrameStep;
			s_time += s_deltaTime;
			s_realtime += FrameStep;
			s_frameCount++;
		}
	}
}
