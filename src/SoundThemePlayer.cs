using UnityEngine;

/// <summary>
/// Plays the events of the theme named by baseTheme on the AudioManager's pooled sources. Each play
/// returns the source so the caller can move it or change its volume, or null when the theme or event
/// does not exist.
/// </summary>
[AddComponentMenu("Audio/Sound Theme Player")]
public class SoundThemePlayer : MonoBehaviour
{
	public string baseTheme;

	public AudioSource PlaySoundEvent(string eventName)
	{
		return PlayEvent(eventName, false);
	}

	public AudioSource PlayLoopingSoundEvent(string eventName)
	{
		return PlayEvent(eventName, true);
	}

	private AudioSource PlayEvent(string eventName, bool loop)
	{
		SoundTheme theme = SoundThemeManager.GetTheme(baseTheme);
		if (theme == null)
		{
			return null;
		}

		SoundThemeEvent soundEvent = theme.GetEvent(eventName);
		if (soundEvent == null || soundEvent.clips == null || soundEvent.clips.Length == 0)
		{
			return null;
		}

		// A random clip, but not the one played last time when the event has more than one.
		int clipIndex = Random.Range(0, soundEvent.clips.Length);
		if (soundEvent.clips.Length > 1 && clipIndex == soundEvent.lastClipPlayed)
		{
			clipIndex = (clipIndex + 1) % soundEvent.clips.Length;
		}
		soundEvent.lastClipPlayed = clipIndex;

		AudioSource source = AudioManager.instance.GetFreeSoundObject().mSource;
		source.clip = soundEvent.clips[clipIndex];
		source.loop = loop;
		source.volume = SoundThemeManager.Instance.masterVolume;
		source.pitch = 1.0f;
		source.Play();
		return source;
	}
}
