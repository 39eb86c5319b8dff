// Stand-in for UIStateToggleBtn (EZ GUI): a button with several states that a tap steps through,
// after its input delegates have seen the tap (a delegate that marks it NO_CHANGE keeps the state).
using UnityEngine;

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public string[] states = { "On", "Off" };	// the states' names, in toggle order
	protected int curStateIndex;

	public int StateNum
	{
		get { return curStateIndex; }
	}

	public void SetState(int s)
	{
		curStateIndex = s;
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		base.OnInput(ref ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && states.Length > 0)
			curStateIndex = (curStateIndex + 1) % states.Length;
	}
}
