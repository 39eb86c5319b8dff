// Stand-in for UIListItemContainer (EZ GUI): an object holding controls that makes one item of a
// UIScrollList.
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
}
