// Stand-in for UIListItemContainer (EZ GUI): an object holding controls that makes one item of a
// UIScrollList.
using System;
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	[NonSerialized] int m_index;
	[NonSerialized] UIScrollList m_list;

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public UIScrollList List
	{
		get { return m_list; }
		set { m_list = value; }
	}
}
