/*
 * Keeps one scene AudioManager that loads a device-dependent SFX scene, owns a growable pool of
 * sound objects and forwards volume settings to MusicManager and SoundThemeManager, whose Init it
 * calls from Awake. The static play helpers send UI and theme events through the shared
 * SoundThemePlayer and set its base theme on every call. SoundObject pairs a new GameObject with
 * its own AudioSource.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {

	private static AudioManager s_instance = null;

	private const int kMaxSoundObjects = 15;

	public SoundThemePlayer	mSoundThemePlayer;

	// Sound Stuff:
	public bool mMusicDisabledInEditor = false;	// if music is disabled in editor prefs, set this to true to disable it here

	private bool mSFXDisabled = false;
	private float mMusicVolume = 0.75f;
	private float mSFXVolume = 1.0f;

	private List<SoundObject> mSoundObjects = new List<SoundObject>();


	void Awake()
	{
		string sfxLevel = "SFXHighRes";
		// Low-end devices load the low-resolution SFX scene, which is added without unloading the
		// current one.
		if (Utils.IsLowEndDevice)
		{
			sfxLevel = "SFXLoRes";
        }

		Application.LoadLevelAdditive(sfxLevel);

		// Starts the pool at 15 objects; GetFreeSoundObject can grow it further.
		for (int i = 0; i < kMaxSoundObjects; ++i)
		{
			mSoundObjects.Add(new SoundObject());
		}

		MusicManager.instance.Init();
	}


	void Start()
	{

	}

	void OnDestroy()
	{
        s_instance = null;
	}

	public bool SFXDisabled
	{
		get { return mSFXDisabled; }
		set { mSFXDisabled = value; }
	}

	public float MusicVolume
	{
		get { return mMusicVolume; }
		set
		{
			mMusicVolume = Mathf.Clamp( value, 0.0f, 1.0f );
			MusicManager.instance.ApplyVolume( mMusicVolume );
		}
	}

	public float SFXVolume
	{
		get { return mSFXVolume; }
		set
		{
			// Clamps first, so 1.4 stores 1.0; exactly 0 disables SFX and any positive value
			// enables them again.
			mSFXVolume = Mathf.Clamp( value, 0.0f, 1.0f );

			//disable sfx only if volume is set to 0
			mSFXDisabled = mSFXVolume == 0;
			SoundThemeManager.Instance.masterVolume = mSFXVolume;
		}
	}

	#region Stuff Called in by PlayMakerFSMs

	public static void PlayUIEvent( string eventName )
	{
		if( !instance.mSFXDisabled )
		{
			instance.mSoundThemePlayer.baseTheme = "SFXTheme_UI";
			instance.mSoundThemePlayer.PlaySoundEvent( eventName );
		}
	}

	public static AudioSource PlayThemeEvent( string themeName, string eventName, bool loop = false )
	{
		// Plays even when SFX are disabled, since there is no mSFXDisabled check here.
		instance.mSoundThemePlayer.baseTheme = themeName;
		if( loop )
		{
			return instance.mSoundThemePlayer.PlayLoopingSoundEvent( eventName );
		}
		else
		{
			return instance.mSoundThemePlayer.PlaySoundEvent( eventName );
		}
	}

	#endregion Stuff Called in by PlayMakerFSMs

	public SoundObject GetFreeSoundObject()
	{
		int numSoundObjects = mSoundObjects.Count;

		// Returns the first idle object; when all are playing, a new one is created and kept in
		// the pool, so this never returns null.
		for (int i = 0; i < numSoundObjects; ++i)
		{
			if (!mSoundObjects[i].IsPlaying)
			{
				return mSoundObjects[i];
			}
		}

		SoundObject foo = new SoundObject();
		mSoundObjects.Add(foo);
		return foo;
	}

	public static AudioManager instance
	{
		get
		{
			// Looks up the scene object once and caches it until OnDestroy clears the cache.
			if (s_instance == null)
			{
				s_instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
			}

			return s_instance;
		}
	}
} // AudioManager

public class SoundObject
{
	public GameObject mGob;
	public AudioSource mSource;

	public SoundObject()
	{
		mGob = new GameObject("theme audio");
		mSource = mGob.AddComponent<AudioSource>();
	}

	public bool IsPlaying { get { return mSource.isPlaying; } }
};
