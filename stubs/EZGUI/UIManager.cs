// Stand-in for UIManager (EZ GUI): the one object that sends pointer input to the controls.
// Host hook: Tap(control) is a finger tapping that control (the player's `tap` command).
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_instance;
	int m_hitFrame = -1;	// Time.frameCount of the last frame in which a pointer hit a control

	// The scene's UIManager; one is made if the scene has none.
	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType(typeof(UIManager)) as UIManager;
				if (s_instance == null)
					s_instance = new GameObject("UIManager").AddComponent<UIManager>();
			}
			return s_instance;
		}
	}

	protected void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	public bool DidAnyPointerHitUI()
	{
		return m_hitFrame == Time.frameCount;
	}

	// Host hook: taps the control. A hidden or disabled control, or one whose object is not
	// active, takes no tap (false). Otherwise the control gets PRESS, TAP and RELEASE in turn
	// (its input delegates, then its own reaction), and the pointer counts as having hit the UI
	// for the rest of this frame. An exception in a delegate is logged and the game goes on.
	public bool Tap(IUIObject control)
	{
		if (control == null || (control as Object) == null || control.IsHidden() || !control.controlIsEnabled ||
			!control.gameObject.activeInHierarchy)
			return false;
		m_hitFrame = Time.frameCount;
		POINTER_INFO.INPUT_EVENT[] events = { POINTER_INFO.INPUT_EVENT.PRESS, POINTER_INFO.INPUT_EVENT.TAP, POINTER_INFO.INPUT_EVENT.RELEASE };
		foreach (POINTER_INFO.INPUT_EVENT evt in events)
		{
			// A delegate may have destroyed the control at once (DestroyImmediate).
			if ((control as Object) == null)
				break;
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = evt;
			ptr.targetObj = control;
			try
			{
				control.OnInput(ref ptr);
			}
			catch (System.Exception e)
			{
				Engine.LogException(e);
			}
		}
		return true;
	}
}
