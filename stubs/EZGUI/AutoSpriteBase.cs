// Stand-in for AutoSpriteBase (SpriteManager 2): a sprite with named animations. There is no art,
// so playing an animation ends at once: the sprite keeps which animation and frame it shows.
using System;
using UnityEngine;

public class AutoSpriteBase : SpriteRoot
{
	public TextureAnim[] textureAnimations = new TextureAnim[0];
	public int defaultAnim;
	[NonSerialized] protected UVAnimation curAnim;

	public void PlayAnim(int index)
	{
		string animName = index < textureAnimations.Length ? textureAnimations[index].name : "";
		curAnim = new UVAnimation(animName, index);
	}

	// Plays the named animation unless it is already the current one.
	public void DoAnim(string name)
	{
		if (curAnim != null && curAnim.name == name)
			return;
		int index = Array.FindIndex(textureAnimations, a => a.name == name);
		curAnim = new UVAnimation(name, index);
	}

	// The current animation: the last one played, else the default one.
	public UVAnimation GetCurAnim()
	{
		if (curAnim == null)
			PlayAnim(defaultAnim);
		return curAnim;
	}

	// Shows frame `index` of the current animation.
	public void SetCurFrame(int index)
	{
		GetCurAnim().SetCurrentFrame(index);
	}

	public override void Copy(SpriteRoot s)
	{
		base.Copy(s);
		AutoSpriteBase a = s as AutoSpriteBase;
		if (a == null)
			return;
		textureAnimations = a.textureAnimations;
		defaultAnim = a.defaultAnim;
		curAnim = null;
		if (a.curAnim != null)
		{
			curAnim = new UVAnimation(a.curAnim.name, a.curAnim.index);
			curAnim.SetCurrentFrame(a.curAnim.GetCurPosition());
		}
	}
}
