// Stand-in for Unity's AudioClip, AudioSource and AudioListener (UnityEngine): nothing is heard; a
// source plays for its clip's length. A placeholder clip (missing art) lasts five seconds: the music's
// countdown, a track's length less one second, still runs, and a stinger soon ends.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float mLength = 5f;

		private AudioClip() { Engine.RegisterOther(this); }

		public float length { get { return mLength; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		private bool mPlaying;
		private float mStartTime;
		private float mPausedAt = -1f;

		public bool isPlaying
		{
			get
			{
				if (!mPlaying || mPausedAt >= 0f || clip == null || clip.length <= 0f)
					return false;
				return loop || (Time.time - mStartTime) * Math.Abs(pitch) < clip.length;
			}
		}

		public void Play()
		{
			if (mPlaying && mPausedAt >= 0f)
				mStartTime += Time.time - mPausedAt;
			else
				mStartTime = Time.time;
			mPausedAt = -1f;
			mPlaying = true;
		}

		public void Stop()
		{
			mPlaying = false;
			mPausedAt = -1f;
		}

		public void Pause()
		{
			if (mPlaying && mPausedAt < 0f)
				mPausedAt = Time.time;
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
