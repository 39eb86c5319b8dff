// Stand-in for AutoSpriteControlBase (EZ GUI): the base of the sprite controls. It keeps the
// control's text (shown by its SpriteText, made on demand), data, enabled flag and delegates, and
// runs a pointer event through its input delegates before the control's own reaction.
using System;
using UnityEngine;

public class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	public string text = "";
	public SpriteText spriteText;
	public bool customCollider;		// keeps Start from making the collider
	[NonSerialized] public object data;
	protected bool m_controlIsEnabled = true;
	[NonSerialized] protected EZInputDelegate inputDelegate;
	[NonSerialized] protected EZValueChangedDelegate changeDelegate;
	[NonSerialized] protected bool m_started;

	// A control given a text but no label gets its label now (in the editor, typing a control's
	// text makes this child).
	protected override void Awake()
	{
		base.Awake();
		if (spriteText == null && text.Length > 0)
			Text = text;
	}

	public virtual void Start()
	{
		if (m_started)
			return;
		m_started = true;
		// The touch area is a box of the control's size, unless the control brings its own.
		if (!customCollider && GetComponent<Collider>() == null)
		{
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(width, height, 0f);
		}
	}

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	// The text is shown by the control's SpriteText; a control without one gets a child label.
	public string Text
	{
		get { return spriteText != null ? spriteText.Text : text; }
		set
		{
			text = value == null ? "" : value;
			if (spriteText == null)
			{
				GameObject go = new GameObject("control_text");
				go.layer = gameObject.layer;
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				spriteText = go.AddComponent<SpriteText>();
				spriteText.Hide(IsHidden());
			}
			spriteText.Text = text;
		}
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (spriteText != null)
			spriteText.Hide(tf);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}

	// Takes over parts of another control, as the flags say.
	public virtual void Copy(SpriteRoot s, ControlCopyFlags flags)
	{
		AutoSpriteBase a = s as AutoSpriteBase;
		if (a != null && (flags & ControlCopyFlags.Transitions) != 0)
			textureAnimations = a.textureAnimations;
	}
}
