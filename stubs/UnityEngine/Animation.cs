// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip (UnityEngine): the component
// has a state for each clip set on it (serialized as m_Animations, as in Unity); a state plays for its
// clip's length, and a placeholder clip (missing art) has length 0, so it ends at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal float mLength;

		private AnimationClip() { Engine.RegisterOther(this); }
	}

	public sealed class AnimationState : TrackedReference
	{
		private readonly AnimationClip mClip;
		internal bool mPlaying;
		private float mTime;
		private float mTimeSetAt;
		public float speed = 1f;

		internal AnimationState(AnimationClip clip) { mClip = clip; }

		public float length { get { return mClip != null ? mClip.mLength : 0f; } }

		public float time
		{
			get { return mPlaying ? mTime + (Time.time - mTimeSetAt) * speed : mTime; }
			set { mTime = value; mTimeSetAt = Time.time; }
		}

		internal bool IsPlaying { get { return mPlaying && time < length; } }
	}

	public sealed class Animation : Behaviour
	{
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
		private Dictionary<string, AnimationState> mStates;

		private Dictionary<string, AnimationState> States
		{
			get
			{
				if (mStates == null)
				{
					mStates = new Dictionary<string, AnimationState>();
					foreach (AnimationClip clip in m_Animations)
					{
						if (clip != null)
							mStates[clip.name] = new AnimationState(clip);
					}
				}
				return mStates;
			}
		}

		// null when the model has no clip of that name
		public AnimationState this[string name]
		{
			get { AnimationState s; return name != null && States.TryGetValue(name, out s) ? s : null; }
		}

		internal bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States.Values)
				{
					if (s.IsPlaying)
						return true;
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.IsPlaying;
		}

		// stops the other states and plays this one from the start
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState other in States.Values)
				other.mPlaying = false;
			s.mPlaying = true;
			s.time = 0f;
			return true;
		}

		// no blending here: the fade ends at once
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		// plays once the others are done
		public AnimationState PlayQueued(string animation)
		{
			if (isPlaying)
				Engine.WhenDone(() => mDestroyed || !isPlaying, () => { if (!mDestroyed) Play(animation); });
			else
				Play(animation);
			return this[animation];
		}

		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }

		public void Stop()
		{
			foreach (AnimationState s in States.Values)
				s.mPlaying = false;
		}
	}
}
