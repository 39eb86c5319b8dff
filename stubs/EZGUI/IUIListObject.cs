// Stand-in for IUIListObject (EZ GUI): an item that a UIScrollList holds.
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	int Index { get; set; }				// place in its list
	UIScrollList List { get; set; }		// the list holding it, or null
}
