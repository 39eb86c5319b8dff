using UnityEngine;

/// <summary>
/// A named set of sound events. It is registered with the SoundThemeManager under its object's name while
/// it exists, so an instantiated theme is found under its "(Clone)" name.
/// </summary>
[AddComponentMenu("Audio/Sound Theme")]
public class SoundTheme : MonoBehaviour
{
	public SoundThemeEvent[] soundEvents;

	void Awake()
	{
		SoundThemeManager.RegisterTheme(this);
	}

	void OnDestroy()
	{
		// A later theme with the same name may have replaced this one, and that one stays registered.
		if (SoundThemeManager.GetTheme(name) == this)
		{
			SoundThemeManager.UnRegisterTheme(this);
		}
	}

	/// <summary>
	/// Returns the event with this name, or null when the theme has none.
	/// </summary>
	public SoundThemeEvent GetEvent(string eventName)
	{
		if (soundEvents != null)
		{
			foreach (SoundThemeEvent soundEvent in soundEvents)
			{
				if (soundEvent.name == eventName)
				{
					return soundEvent;
				}
			}
		}
		return null;
	}
}
