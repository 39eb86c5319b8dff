// Stand-in for Unity's SystemInfo and Profiler (UnityEngine): this machine's processor count and the
// managed heap in use.
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}

	public sealed class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
	}
}
