using UnityEngine;
using System.Collections;

/// <summary>
/// Loads an asset bundle from the game's local copy in Resources and brings up DataBundleRuntime.
/// </summary>
public class BundleLoader
{
	/// <summary>
	/// Run as a coroutine. The tables are read before the first yield, so DataBundleRuntime.Instance
	/// is set as soon as the coroutine starts; a missing or unreadable bundle leaves it as it was.
	/// </summary>
	public static IEnumerator LoadAsset(string path)
	{
		TextAsset bundle = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (bundle != null)
		{
			DataBundleRuntime.Load(bundle.text);
		}
		else
		{
			Debug.LogError("BundleLoader: no bundle at " + path);
		}

		yield return null;
	}
}
