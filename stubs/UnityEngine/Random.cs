// Stand-in for Unity's Random (UnityEngine): a seeded pseudo-random generator.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		private static int s_seed = Environment.TickCount;
		private static System.Random s_random = new System.Random(s_seed);

		public static int seed
		{
			get { return s_seed; }
			set { s_seed = value; s_random = new System.Random(value); }
		}

		// min inclusive, max exclusive (min when max <= min)
		public static int Range(int min, int max)
		{
			if (min >= max)
				return min;
			return s_random.Next(min, max);
		}

		// min and max inclusive
		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}
	}
}
