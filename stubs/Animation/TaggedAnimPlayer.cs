// Stand-in for the TaggedAnimPlayer component: plays named animations on the Animation it is given
// (jointAnimation) and tells which is playing and when the last one is done; with the engine's placeholder
// clips an animation ends at once. The events tagged in an animation (tags, set in the character's view)
// are sent as messages to this object when that animation is played.
using System;
using UnityEngine;

public class TaggedAnimPlayer : MonoBehaviour
{
	public Animation jointAnimation;
	// Whether an ended animation hands back to a base one; src turns it off, and no base animation is played here.
	public bool autoReturnToBaseAnim = true;

	[Serializable]
	public class AnimTag
	{
		public string anim;
		public string message;
	}

	public AnimTag[] tags = new AnimTag[0];

	private string mCurrentAnim;

	// Whether the animation has that clip.
	public bool this[string animName]
	{
		get { return jointAnimation != null && jointAnimation[animName] != null; }
	}

	public void PlayAnim(string animName)
	{
		if (this[animName])
		{
			jointAnimation.CrossFade(animName);
			mCurrentAnim = animName;
			SendTags(animName);
		}
	}

	private void SendTags(string animName)
	{
		foreach (AnimTag tag in tags)
		{
			if (tag.anim == animName)
			{
				SendMessage(tag.message);
			}
		}
	}

	public void PlayAnim(string animName, float fadeLength)
	{
		if (this[animName])
		{
			if (fadeLength > 0.0f)
			{
				jointAnimation.CrossFade(animName, fadeLength);
			}
			else
			{
				jointAnimation.Play(animName);
			}
			mCurrentAnim = animName;
			SendTags(animName);
		}
	}

	public bool IsPlaying(string animName)
	{
		return jointAnimation != null && jointAnimation.IsPlaying(animName);
	}

	// The last animation played has ended (or none was played).
	public bool IsDone()
	{
		return mCurrentAnim == null || !IsPlaying(mCurrentAnim);
	}
}
