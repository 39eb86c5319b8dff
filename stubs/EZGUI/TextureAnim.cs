// Stand-in for TextureAnim and CSpriteFrame (SpriteManager 2): a sprite's animation as set in the
// inspector, a named list of frames, each the area (UVs) of the atlas it shows.
using System;
using UnityEngine;

[Serializable]
public class TextureAnim
{
	public string name = "";
	public CSpriteFrame[] spriteFrames = new CSpriteFrame[0];
}

[Serializable]
public class CSpriteFrame
{
	public Rect uvs;
}
