// Stand-in for PackedSprite (SpriteManager 2): an animated sprite whose frames are packed in an atlas.
using UnityEngine;

public class PackedSprite : AutoSpriteBase
{
	public static PackedSprite Create(string name, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		go.transform.position = pos;
		return go.AddComponent<PackedSprite>();
	}
}
