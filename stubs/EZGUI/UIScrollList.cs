// Stand-in for UIScrollList (EZ GUI): a list of items (IUIListObject) laid out top to bottom,
// itemSpacing apart, below the list's object. Items are added, inserted, made from a prefab,
// removed; the list scrolls only when ScrollPosition is set and moves there at once.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour, IUIObject
{
	public float itemSpacing = 0.1f;
	[NonSerialized] List<IUIListObject> m_items = new List<IUIListObject>();
	[NonSerialized] float m_scrollPos;
	[NonSerialized] EZInputDelegate inputDelegate;

	public void AddItem(GameObject itemGO)
	{
		InsertItem(itemGO.GetComponent(typeof(IUIListObject)) as IUIListObject, m_items.Count);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		if (position > m_items.Count)
			position = m_items.Count;
		item.transform.parent = transform;
		m_items.Insert(position, item);
		PositionItems();
	}

	// Makes an item from the prefab (a copy of it) at the end of the list, or at `position`.
	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, m_items.Count);
	}

	public IUIListObject CreateItem(GameObject prefab, int position)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		InsertItem(item, position);
		return item;
	}

	// Takes the item out of the list; it is destroyed, or else put out of sight (inactive).
	public void RemoveItem(IUIListObject item, bool doDestroy)
	{
		int index = m_items.IndexOf(item);
		if (index >= 0)
			RemoveItem(index, doDestroy);
	}

	public void RemoveItem(int index, bool doDestroy)
	{
		IUIListObject item = m_items[index];
		m_items.RemoveAt(index);
		if (doDestroy)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		else
		{
			item.gameObject.SetActiveRecursively(false);
		}
		PositionItems();
	}

	// Lays the items out top to bottom, in list order.
	public void PositionItems()
	{
		for (int i = 0; i < m_items.Count; ++i)
			m_items[i].transform.localPosition = new Vector3(0f, -i * itemSpacing, 0f);
	}

	// 0 shows the top of the list, 1 its end.
	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	// The list never glides after a drag (it moves at once), so it is never still scrolling.
	public bool IsScrolling
	{
		get { return false; }
	}

	// Nothing gives a list data or disables it.
	public object Data
	{
		get { return null; }
	}

	public bool controlIsEnabled
	{
		get { return true; }
	}

	// A list is no sprite and has nothing to hide.
	public bool IsHidden()
	{
		return false;
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}
}
