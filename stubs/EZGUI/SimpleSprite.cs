// Stand-in for SimpleSprite (SpriteManager 2): a sprite showing one area (UVs) of a material. Nothing
// is drawn, so the area and the material are not kept.
using UnityEngine;

public class SimpleSprite : SpriteRoot
{
	public static SimpleSprite Create(string name, Vector3 pos, Quaternion rotation)
	{
		GameObject go = new GameObject(name);
		go.transform.position = pos;
		go.transform.rotation = rotation;
		return go.AddComponent<SimpleSprite>();
	}

	public void SetUVs(Rect uv)
	{
	}

	public void SetMaterial(Material mat)
	{
	}
}
