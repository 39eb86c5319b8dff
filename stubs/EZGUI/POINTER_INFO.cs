// Stand-in for POINTER_INFO (EZ GUI): what an input delegate is told about a pointer event.
public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,		// a delegate sets this to keep the control from reacting
		PRESS,
		RELEASE,
		TAP,
		MOVE_OFF,
		RELEASE_OFF,
	}

	public INPUT_EVENT evt;		// the event
	public IUIObject targetObj;	// the control it happened to
}
