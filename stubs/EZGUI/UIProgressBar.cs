// Stand-in for UIProgressBar (EZ GUI): a bar filled to a value from 0 to 1.
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase
{
	protected float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}
