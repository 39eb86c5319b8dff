/*
 * Static helpers over Unity's global random generator: seeding from the clock, integer-odds
 * checks, a coin flip and a weighted index pick.
 */
using System;
using UnityEngine;

public class RandomUtils
{
	public static void RandomizeSeed()
	{
		UnityEngine.Random.seed = Math.Abs((int)DateTime.Now.Ticks);
	}

	public static bool Chance(int nProbabilityFactor, int nProbabilitySpace)
	{
		return UnityEngine.Random.Range(0, nProbabilitySpace) < nProbabilityFactor;
	}

	public static bool SplitChance()
	{
		return UnityEngine.Random.Range(0, 2) == 0;
	}

	/// <summary>
	/// Subtracts each weight until the pick falls inside one. For example, weights {2,1} with pick
	/// 2 return index 1.
	/// </summary>
	public static int WeightedChoice(ref int[] nWeights)
	{
		int totalWeight = 0;
		for (int i = 0; i < nWeights.Length; i++)
		{
			totalWeight += nWeights[i];
		}
		int pick = UnityEngine.Random.Range(0, totalWeight);
		for (int j = 0; j < nWeights.Length; j++)
		{
			if (pick < nWeights[j])
			{
				pick = j;
				break;
			}
			pick -= nWeights[j];
		}
		return pick;
	}
}
