// Stand-in for UISlider (EZ GUI): a slider with a value from 0 to 1; each change of the value is
// reported to its value-changed delegate.
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	protected float m_value;

	// The value starts at defaultValue when the slider starts (once).
	public override void Start()
	{
		if (m_started)
			return;
		base.Start();
		m_value = Mathf.Clamp01(defaultValue);
	}

	public float Value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == m_value)
				return;
			m_value = v;
			if (changeDelegate != null)
				changeDelegate(this);
		}
	}
}
