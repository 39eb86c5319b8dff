// Stand-in for UIButton (EZ GUI): a push button. A press shows it ACTIVE and the tap and release
// bring it back to NORMAL, unless an input delegate marked the event NO_CHANGE.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED,
	}

	protected CONTROL_STATE m_ctrlState;

	public void SetState(int s)
	{
		m_ctrlState = (CONTROL_STATE)s;
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			m_ctrlState = value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED;
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		base.OnInput(ref ptr);
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				m_ctrlState = CONTROL_STATE.ACTIVE;
				break;
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				m_ctrlState = CONTROL_STATE.NORMAL;
				break;
		}
	}
}
