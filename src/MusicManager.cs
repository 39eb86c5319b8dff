/*
 * Plays looping ambient tracks and one-shot stingers, each through a MusicSource that owns its own
 * GameObject and AudioSource. The manager creates itself on first access, and Init must run before
 * any track plays because it creates the sources and caches AudioManager. A countdown in Update
 * drives playback: StartMusic arms it, and each track re-arms it one second before its clip ends.
 * When it expires, another random track plays after the current one fades out. Fades use each
 * source's mCoRoutineRunning flag as a lock, and outside device music defers and pauses our track.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MusicManager : MonoBehaviour
{
	private enum MusicSourceID
	{
		Ambient = 0,

		Num
	};

	public enum StingerID
	{
		EggHatch = 0,
		FloorComplete,
		HeroArrive,
		HeroDeliver,
		QuestComplete,
		DenizenMoveIn,
		CollectionComplete,

		Num
	};

	private const int kNumMusicIDs = 10;
	private const float kAmbientFadeTime = 1.0f;
	private const float kOverlayFadeTime = 2.0f;
	private const float kStingerFadeTime = 0.5f;

	private static MusicManager s_instance = null;

	private int mPlayingMusicID = -1;

	private AudioManager mAudioManager;

	/// <summary>
	/// One source per MusicSourceID; only Ambient exists.
	/// </summary>
	private MusicSource[] mMusicSource = new MusicSource[(int)MusicSourceID.Num];

	/// <summary>
	/// Countdown in seconds; Update acts when it crosses zero, and 0 means idle.
	/// </summary>
	float mCurMusicTime = 0;

	private bool mIpodMusicPlaying = false;

	//StingerStuff
	private float mStingerTime = 0;
	private MusicSource mStingerSource;

	#region MonoBehaviour

	public void Init()
	{
		for (int i = 0; i < (int)MusicSourceID.Num; ++i)
		{
			mMusicSource[i] = new MusicSource();
		}

		mAudioManager = AudioManager.instance;

		mIpodMusicPlaying = NUF.IsIpodMusicPlaying();

	} // Init

	void OnDestroy()
	{
		for (int i = 0; i < (int)MusicSourceID.Num; ++i)
		{
			mMusicSource[i].Destroy();
			mMusicSource[i] = null;
		}

		mMusicSource = null;
        s_instance = null;
	}

	void OnApplicationPause(bool pause)
	{
		if (!pause) //when we un pause, if we are playing music, then swap it out
		{
			bool ipodMusicPlaying = NUF.IsIpodMusicPlaying();

			// A new outside-music check waits 5 s; Update then calls this method again, so the
			// check repeats every 5 s while that music plays.
			if (ipodMusicPlaying)
			{
				if (mPlayingMusicID != -1 && !mIpodMusicPlaying)
				{
					SetPaused();
				}

				mCurMusicTime = 5.0f; //delay a bit if transitioning to ipod music so it doesn't just start playing if we just leave ipod music
			}
			else if (mIpodMusicPlaying)
			{
				mCurMusicTime = 0.1f; //delay a tiny bit here so music can transition (not boot the app)
			}

			mIpodMusicPlaying = ipodMusicPlaying;
		}
	}

	void Update()
	{
		if (mCurMusicTime > 0)
		{
			mCurMusicTime -= Time.deltaTime;

			if (mCurMusicTime <= 0)
			{
				mCurMusicTime = 0;

				//if we have music to play, then play it
				if (mIpodMusicPlaying)
				{
					OnApplicationPause(false);//reset us as if we just unpaused
				}
				// else if we're not playing music, play some
				else if (mPlayingMusicID == -1)
				{
					PlayMusic(0);
				}
				else // otherwise, pick a new one and play it
				{
					// The new ID is picked while mPlayingMusicID still holds the current track, so
					// RandomMusicID excludes it. Clearing it afterwards makes ApplyVolume leave
					// the fading track alone.
					int randomID = RandomMusicID();

					mPlayingMusicID = -1;
					StartCoroutine(FadeOutAndPlayMusic(randomID));
				}
			}
		}

		// The stinger source is destroyed once its clip length has passed, which also frees the
		// slot PlayerStinger checks.
		if (mStingerTime > 0 && mStingerSource != null)
		{
			mStingerTime -= Time.deltaTime;

			if (mStingerTime <= 0)
			{
				mStingerTime = 0;
				mStingerSource.Destroy();
				mStingerSource = null;
			}
		}
	} //update

	#endregion MonoBehaviour

	public void StartMusic()
	{
		if (mPlayingMusicID == -1)
		{
			// Arms the countdown for 1.5 s; nothing happens while a track ID is set.
			mCurMusicTime = kAmbientFadeTime + 0.5f;
		}
	}

	private void PlayMusic(int id)
	{
		if (mAudioManager.mMusicDisabledInEditor)
		{
			return;
		}

		MusicSource musicSource = mMusicSource[(int)MusicSourceID.Ambient];

		// Does nothing while the ambient source is still audible.
		if (!musicSource.IsPlaying())
		{
			//music files are numbered from 1 to 10, ids from 0 to 9
			AudioClip musicClip = Resources.Load("Sounds/BGM_Ambient_Base_0" + (id + 1), typeof(AudioClip)) as AudioClip;

			// Clip length sets the next switch point. With 1 s subtracted below and a 1 s
			// fade-out, a 120 s clip starts switching at 119 s and goes silent at 120 s.
			mCurMusicTime = musicSource.StartClip(musicClip, true);//start at a volume of 0 and fade in instead
			if (!mIpodMusicPlaying)
			{
				StartCoroutine(FadeIn(musicSource, kAmbientFadeTime));
			}

			mCurMusicTime-= 1;

			mPlayingMusicID = id;

			//if we ipod music is playing, just sit here until it finishes
			if (mIpodMusicPlaying)
			{
				SetPaused();
			}
		}
	}

	public void ApplyVolume(float volume)
	{
		if (mPlayingMusicID == -1)
		{
			return;
		}

		// While a fade coroutine owns the source, its volume is left alone; FadeIn ends on the
		// current MusicVolume anyway.
		if (!mMusicSource[(int)MusicSourceID.Ambient].mCoRoutineRunning)
		{
			mMusicSource[(int)MusicSourceID.Ambient].mAudioSource.volume = volume;
		}
	}

	private void SetPaused()
	{
		mMusicSource[(int)MusicSourceID.Ambient].Pause();
	}

	private int RandomMusicID()
	{
		int randomID = -1;

		// Rerolls until the ID differs from the current one; when none is playing (-1), the first
		// roll in 0..9 is kept.
		do
		{
			randomID = UnityEngine.Random.Range(0, kNumMusicIDs);
		}
		while (randomID == mPlayingMusicID);

		return randomID;
	}

	private IEnumerator FadeOutAndPlayMusic(int id)
	{
		StartCoroutine( FadeOut(mMusicSource[(int)MusicSourceID.Ambient], kAmbientFadeTime) );
		// Waits the full fade time before stopping, so PlayMusic finds the source silent and loads
		// the new clip.
		yield return new WaitForSeconds(kAmbientFadeTime);

		mMusicSource[(int)MusicSourceID.Ambient].Stop();

		PlayMusic(id);
	}

	private IEnumerator FadeIn(MusicSource musicSource, float time)
	{
		// mCoRoutineRunning acts as a lock: a fade waits, one fixed update at a time, until any
		// other fade on the same source finishes.
		while( musicSource.mCoRoutineRunning )
		{
			yield return new WaitForFixedUpdate();
		}
		musicSource.mCoRoutineRunning = true;

		musicSource.SetFadingIn();

		float volume = musicSource.mAudioSource.volume;

		// Rises by deltaTime/time each step, so with time 1 it reaches full volume 1.0 in 1 s.
		// MusicVolume is read each step so a mid-fade change is followed, and the loop stops early
		// if the state leaves FadeIn.
		while (volume < mAudioManager.MusicVolume && musicSource.IsFadingIn())
		{
			volume += Time.deltaTime / time;

			if (volume >= mAudioManager.MusicVolume)
			{
                volume = mAudioManager.MusicVolume;
			}


			musicSource.mAudioSource.volume = volume;

			yield return new WaitForFixedUpdate();
		}

		// Even after an early exit the volume is forced to MusicVolume; only an uninterrupted fade
		// marks the source Playing.
		musicSource.mAudioSource.volume = mAudioManager.MusicVolume;

		if (musicSource.IsFadingIn())
		{
			musicSource.SetPlaying();
        }

		musicSource.mCoRoutineRunning = false;
	}

	private IEnumerator FadeOut(MusicSource musicSource, float time)
	{
		while( musicSource.mCoRoutineRunning )
		{
			yield return new WaitForFixedUpdate();
		}
		musicSource.mCoRoutineRunning = true;

		musicSource.SetFadingOut();

		float volume = musicSource.mAudioSource.volume;

		while (volume > 0.0f && musicSource.IsFadingOut())
		{
			volume -= Time.deltaTime / time;
			
			if (volume <= 0.0f)
			{
				volume = 0.0f;
			}

			musicSource.mAudioSource.volume = volume;

			yield return new WaitForFixedUpdate();
		}

		// Only an uninterrupted fade-out marks the source FadedOut.
		if (musicSource.IsFadingOut())
		{
			musicSource.SetFadedOut();
		}

		musicSource.mCoRoutineRunning = false;
	}

	#region Stinger Stuff

	public void PlayerStinger(StingerID id)
	{
		// Only one stinger plays at a time; a call made during one, with an out-of-range ID, or
		// while outside music plays is dropped.
		if (mStingerSource != null || id >= StingerID.Num || mIpodMusicPlaying)
		{
			return;
		}

		string stingerName = null;

		switch (id)
		{
			case StingerID.EggHatch:
				stingerName = "Sting_Egg_Hatch_01";
				break;
			case StingerID.FloorComplete:
				stingerName = "Sting_Floor_Complete_01";
				break;
			case StingerID.HeroArrive:
				stingerName = "Sting_Hero_Arrive_01";
				break;
			case StingerID.HeroDeliver:
				stingerName = "Sting_Hero_DeliverSuccess_01";
				break;
			case StingerID.QuestComplete:
				stingerName = "Sting_Princess_QuestComplete_01";
				break;
			case StingerID.DenizenMoveIn:
				stingerName = "Sting_Denizen_MoveIn_01";
				break;
			case StingerID.CollectionComplete:
				stingerName = "Sting_Collectible_Complete_01";
				break;
		}

		if (stingerName != null)
		{
			AudioClip stingerClip = Resources.Load("Sounds/" + stingerName, typeof(AudioClip)) as AudioClip;
			if (stingerClip != null)
			{
				mStingerSource = new MusicSource();
				// Clip length becomes the countdown after which Update destroys this source.
				mStingerTime = mStingerSource.StartClip(stingerClip, false);//start at 0 and fade in

				StartCoroutine(FadeIn(mStingerSource, kStingerFadeTime));
			}
		}
	}

	#endregion Stinger Stuff

	#region singleton

	public static MusicManager instance
	{
		get
		{
			if (s_instance == null)
			{
                // Created on first access with its own GameObject rather than found in the scene.
                s_instance = new GameObject("MusicManager").AddComponent<MusicManager>();
			}

			return s_instance;
		}
	}

	#endregion singleton

}


/// <summary>
/// Wraps one AudioSource on a fresh GameObject, plus a state that the fades read and set.
/// </summary>
internal class MusicSource
{
	public enum State
	{
		Idle = 0,
		Playing,
		Paused,
		FadedOut,
		FadeIn,
		FadeOut,
	};

	public bool mCoRoutineRunning = false;
	public MusicSource.State mState = State.Idle;
	public AudioSource mAudioSource;

	public MusicSource()
	{
		GameObject go = new GameObject("MusicSourceNew");
		mAudioSource = go.AddComponent<AudioSource>();
	}

	public void Destroy()
	{
		if (mAudioSource != null)
		{
			Stop();
			mAudioSource.clip = null;
			GameObject.Destroy(mAudioSource.gameObject);

		}
	}

	/// <summary>
	/// Volume 0, the default, starts silent in FadedOut for FadeIn to raise; any other volume
	/// starts as Playing. Returns the clip length in seconds.
	/// </summary>
	public float StartClip(AudioClip clip, bool loop, float volume = 0.0f)
	{
		mAudioSource.volume = volume;

		mAudioSource.clip = null;
		mAudioSource.clip = clip;
		mAudioSource.loop = loop;
		mAudioSource.Play();

		if (volume == 0.0f)
		{
			mState = State.FadedOut;
		}
		else
		{
			mState = State.Playing;
		}

		return clip.length;
	}

	public void Stop()
	{
		mAudioSource.Stop();

		mState = State.Idle;
	}

	public void Pause()
	{
		mAudioSource.Pause();

		mState = State.Paused;
	}

	public void SetPlaying() { mState = State.Playing; }
	public void SetIdle() { mState = State.Idle; }
	public void SetFadingIn() { mState = State.FadeIn; }
	public void SetFadingOut() { mState = State.FadeOut; }
	public void SetFadedOut() { mState = State.FadedOut; }
	public bool IsPlaying() { return mAudioSource.isPlaying; }
	/// <summary>
	/// Relies on FadeIn and FadeOut being the last enum values.
	/// </summary>
	public bool IsFading() { return mState >= State.FadeIn; }
	public bool IsFadingIn() { return mState == State.FadeIn; }
	public bool IsFadingOut() { return mState == State.FadeOut; }

	public bool IsPlayingClip(AudioClip clip)
	{
		return mAudioSource.clip == clip;
	}

}
