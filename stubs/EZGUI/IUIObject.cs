// Stand-in for IUIObject (EZ GUI): what every control (and a scroll list) offers to input.
using UnityEngine;

public interface IUIObject
{
	string name { get; }
	GameObject gameObject { get; }
	object Data { get; }
	bool controlIsEnabled { get; }
	bool IsHidden();
	void OnInput(ref POINTER_INFO ptr);	// one pointer event: delegates first, then the control's own reaction
}
