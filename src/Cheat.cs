using UnityEngine;

public static class Cheat {
	// used for cheat command
	public enum Flag {
		DisplayMemUsage,	// show memory usage in hud

		Num
	};
	/// <summary>
	/// Indexed by (int)Flag, and sized by the Num sentinel so new flags must go before it.
	/// </summary>
	public static int [] mFlags = new int [(int)Flag.Num];
}
