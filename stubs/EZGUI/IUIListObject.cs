// Stand-in for IUIListObject (EZ GUI): an item that a UIScrollList holds.
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
}
