// Stand-in for SpriteText (EZ GUI): a text label. There is no font or mesh: it keeps its text,
// colour, size and layout settings and hidden flag, and measures text with a fixed advance per
// character (half the character size). Inline colour tags ("RGBA(r, g, b, a)", as a Color turns
// into when added to a string) are part of Text and dropped from PlainText.
using System.Text.RegularExpressions;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos
	{
		Upper_Left,
		Middle_Left = 3,
	}

	public enum Alignment_Type
	{
		Left,
	}

	const float kCharAdvance = 0.5f;	// width of a character, in character sizes
	static readonly Regex s_colorTag = new Regex(@"RGBA\([^)]*\)");

	public string text = "";
	public Color color = Color.white;
	public float characterSize = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public Alignment_Type alignment = Alignment_Type.Left;
	public bool staticText;
	public bool hideAtStart;
	public Camera renderCamera;
	protected bool m_hidden;

	protected virtual void Awake()
	{
		if (hideAtStart)
			Hide(true);
	}

	// Nothing to build without a mesh; callers may call it by hand before the engine does.
	public void Start()
	{
	}

	public string Text
	{
		get { return text; }
		set { text = value == null ? "" : value; }
	}

	// The text without its colour tags.
	public string PlainText
	{
		get { return s_colorTag.Replace(text, ""); }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; }
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
	}

	// Width of the widest line of the given text, as it would be drawn (colour tags take no room).
	public float GetWidth(string str)
	{
		int widest = 0;
		foreach (string line in s_colorTag.Replace(str, "").Split('\n'))
		{
			if (line.Length > widest)
				widest = line.Length;
		}
		return widest * characterSize * kCharAdvance;
	}

	public float TotalWidth
	{
		get { return GetWidth(text); }
	}

	public void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	// Takes over the other text's settings, text and look.
	public void Copy(SpriteText s)
	{
		text = s.text;
		color = s.color;
		characterSize = s.characterSize;
		lineSpacing = s.lineSpacing;
		maxWidth = s.maxWidth;
		anchor = s.anchor;
		alignment = s.alignment;
		staticText = s.staticText;
		renderCamera = s.renderCamera;
		m_hidden = s.m_hidden;
	}
}
