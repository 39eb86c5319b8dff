// Stand-in for SpriteRoot (SpriteManager 2 / EZ GUI): the base of every sprite. There is no mesh;
// the sprite keeps its size, colour, render camera and hidden flag.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public float width;
	public float height;
	public Color color = Color.white;
	public bool autoResize;
	public bool hideAtStart;			// inspector flag: hidden from the start
	public Camera renderCamera;
	protected bool m_hidden;

	protected virtual void Awake()
	{
		if (hideAtStart)
			Hide(true);
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; }
	}

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	// Takes over the other sprite's look: size, colour, camera, hidden flag.
	public virtual void Copy(SpriteRoot s)
	{
		width = s.width;
		height = s.height;
		color = s.color;
		autoResize = s.autoResize;
		renderCamera = s.renderCamera;
		Hide(s.IsHidden());
	}
}
