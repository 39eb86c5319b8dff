using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One row of the scroll list. mIndex is the row's fixed slot within its page, and the page
/// position is updated as the list scrolls.
/// </summary>
public class ScrollEntry
{
	public readonly GameObject mEntry;
	public readonly Transform mTransform;
	public readonly SpriteText[] mSpriteText;
	public readonly UIStateToggleBtn[] mToggleBtn;
	public readonly int mIndex = -1;
	public int mScrollPagePosition = -1;
	public int mScrollItemPage = -1;
	
	public ScrollEntry(GameObject gob, int index)
	{
		// Stuff it
		mEntry = gob;
		mTransform = gob.transform;
		mIndex = index;
		
		// Get SpriteTexts
		mSpriteText = gob.GetComponentsInChildren<SpriteText>();

		// Get State Toggle Buttons
		mToggleBtn = gob.GetComponentsInChildren<UIStateToggleBtn>();
		if(mToggleBtn.Length > 0 && mToggleBtn[0] != null)
		{
			// The first toggle button, the portrait, is for display only and takes no input.
			mToggleBtn[0].controlIsEnabled = false;
		}
	}
	
	public int EntryIndex
	{
		get
		{
			// Example: page position 2, slot 3 gives list index 2 × 6 + 3 = 15.
			return mScrollPagePosition * MenuScrollManager.kNumScrollItems + mIndex;
		}
	}
}

/// <summary>
/// Scrolls a long list with only two pages of six rows, swapping them as the user scrolls and
/// refilling the page that moves ahead.
/// </summary>
public class MenuScrollManager
{
	public const int kNumScrollItems = 6;
	
	private const int kNumScrollLists = 2;
	private const int kNumScrollItemsInView = 5;
	private const float kStartYPos = 0.675f;
	private const float kYOffset = 0.114f;
	private const float kYOffset1 = 0.114f;
	private const float kYPageOffset = 0.684f;
	private const float kPageChangeOffset = 0.12f;
	
	private Vector3[] mScrollPosition = new Vector3[kNumScrollLists];
	private ScrollEntry[][] mScrollItems = new ScrollEntry[kNumScrollLists][];
	private float mYPageOffset;
	private int mScrollPage = 0;
	private int mMaxScrollPage = 0;
	private int mInactivePage = 0;
	private List<CitizenJobEntry> mJobEntryList = null;
	private JobScrollInput mJobScrollInput = null;
	
	public MenuScrollManager()
	{
		mYPageOffset = kYPageOffset;
		if(MenuManager.instance.MenuScale < 0.99f)
		{
			// Page spacing shrinks with the menu scale only when it is below 0.99, so a full-size
			// menu keeps 0.684.
			mYPageOffset *= MenuManager.instance.MenuScale;
		}
	}

	// We no longer need this
	public void Destroy()
	{
		// Blow away the loaded menus
		GameObject.Destroy(mScrollItems[0][0].mEntry);
		mScrollItems[0][0] = null;
		GameObject.Destroy(mScrollItems[1][0].mEntry);
		mScrollItems[1][0] = null;
		mScrollItems = null;

		// Blow away the job scroll input
		GameObject.Destroy(mJobScrollInput.gameObject);
		mJobScrollInput = null;

		// Put camera back to users control
		CameraScroll cs = UIHelper.instance.GetCameraScroll;
		cs.EnableUserCameraControl();
	}

	// Return naughty
	public bool AllowScrollItemSelection
	{
		get
		{
			return mJobScrollInput.AllowSelection;
		}
	}
	
	// Initialize Job Menu
	public void Init(GameObject scrollItemPrefab, List<CitizenJobEntry> jobEntryList, EZInputDelegate inputDelegate)
	{
		mJobEntryList = jobEntryList;

		// Get initial x position from Prefab
		float prefabX = (jobEntryList[0].mMode == CitizenJobEntry.Mode.CitizenJob) ? 0.554f : 0.505f;
		float startY = kStartYPos;
		
		for(int i=0; i<kNumScrollLists; ++i)
		{
			// Calculate initial position
			Vector3 initialPosition = new Vector3(prefabX, startY, 2.9f);
			// The second page starts one page height below the first.
			if(i == 1) initialPosition.y -= mYPageOffset;
			mScrollPosition[i] = initialPosition;
			mScrollItems[i] = new ScrollEntry[kNumScrollItems];
			
			// Create menu items
			for(int j=0; j<kNumScrollItems; ++j)
			{
				GameObject newGob = GameObject.Instantiate(scrollItemPrefab) as GameObject;
				ScrollEntry scrollEntry = new ScrollEntry(newGob, j);
				mScrollItems[i][j] = scrollEntry;
				
				// Set input delegate
				UIButton button = newGob.GetComponentInChildren<UIButton>() as UIButton;
				button.SetInputDelegate(inputDelegate);
				button.Data = scrollEntry;
				
				// Slot it by position
				if(j == 0)
				{
					// Static
					newGob.transform.position = initialPosition;
					// Row 0 holds the world position; the other rows are children placed at local
					// offsets from it, so moving row 0 moves the whole page.
					initialPosition = Vector3.zero;
				}
				else
				{
					// Child
					newGob.transform.parent = mScrollItems[i][0].mEntry.transform;
					newGob.transform.localPosition = initialPosition;
				}
				
				// Update Y position
				initialPosition.y -= kYOffset1;
			}
		}
		
		// Take it out to the curb to die
		GameObject.Destroy(scrollItemPrefab);
		
		// Create input scroller
		mJobScrollInput = (new GameObject("ScrollInput")).AddComponent<JobScrollInput>();
		
		int itemCount = jobEntryList.Count;
		
		// Figure out how big the scroll menu is
		float chgOffset = 0.0f;
		float extraOffset = 0.0f;
		
		if(itemCount >= kNumScrollItemsInView)
		{
			// Example: 14 entries gives 14 / 6 − 1 = 1, so a page can be flipped forward only
			// once.
			mMaxScrollPage = (itemCount / kNumScrollItems) - 1;
			// Example: 10 entries gives 10 × 0.114 − 0.675 = 0.465 of the screen height of scroll
			// range.
			float changeOffset = ((float)itemCount * kYOffset1) - kStartYPos;
			chgOffset = changeOffset * Screen.height;
		}
		
		// 5 / 2 + 3 is 5 by integer division, so this is true whenever the previous test is.
		if(itemCount >= (kNumScrollItemsInView / 2) + 3)			// 5 + 1/2 a menu item
		{
			// Might be slight variations depending on if screen is in view or not
			extraOffset = 140.0f * Screen.width / 640.0f;
		}
		
		// Set scroll input
		mJobScrollInput.SetMaxHeight(chgOffset + extraOffset);

		// Disable camera from scrolling
		CameraScroll cs = UIHelper.instance.GetCameraScroll;
		cs.DisableUserCameraControl();
		
		// Now initialize citizen entries
		InitCitizenEntries();
	}

	// Need to parent scroll items to parent gob now
	public void ParentScrollItemsToGob(GameObject gob)
	{
		Transform transform;
		transform = mScrollItems[0][0].mEntry.transform;
		transform.parent = gob.transform;
		transform.localScale = Vector3.one;
		
		transform = mScrollItems[1][0].mEntry.transform;
		transform.parent = gob.transform;
		transform.localScale = Vector3.one;
	}

	// Refresh entry data for all display entries
	private void InitCitizenEntries()
	{
		// Kick off initial update here
		UpdateCitizenEntries(0, 0, 0);
		// Page 0 fills list page 0 and page 1 fills list page 1.
		UpdateCitizenEntries(1, 1, 1);
	}

	// Refresh entry data for all display entries
	public void RefreshCitizenEntries()
	{
		UpdateCitizenEntries(mScrollItems[0][0].mScrollPagePosition, mScrollItems[0][0].mScrollItemPage, 0);
		// Both pages redraw their current list page, for example after a sort.
		UpdateCitizenEntries(mScrollItems[1][0].mScrollPagePosition, mScrollItems[1][0].mScrollItemPage, 0);
	}

	// Updates a page of CitizenEntries for this manager
	private void UpdateCitizenEntries(int scrollPagePosition,  int scrollItemPage,  int debugPageIndex)
	{
		// Based on "which" page is visible
		int entryIndex = scrollPagePosition * kNumScrollItems;
		
		for(int i=0; i<kNumScrollItems; ++i)
		{
			ScrollEntry entry = mScrollItems[scrollItemPage][i];
			entry.mScrollPagePosition = scrollPagePosition;
			entry.mScrollItemPage = scrollItemPage;
			
			if(entryIndex < mJobEntryList.Count)
			{
				// Move on screen
				Vector3 pos = entry.mTransform.position;
				pos.x = mScrollPosition[0].x;
				entry.mTransform.position = pos;
				mJobEntryList[entryIndex].UpdateEntry(entry, entryIndex, debugPageIndex);
			}
			else
			{
				// Move off screen
				Vector3 pos = entry.mTransform.position;
				// Rows past the end of the list stay alive but are moved off screen instead of
				// hidden.
				pos.x = 1.5f;		// Placed off screen
				entry.mTransform.position = pos;
			}
			
			++entryIndex;
		}
	}

	// Update the scroller
	public void Update()
	{
		float yPos = mJobScrollInput.mPosition.y / Screen.height;
		// Example: scroll y at 0.9 of the screen height gives (0.9 − 0.12) / 0.684 = 1 at full
		// scale.
		int newScrollPage = (int)((yPos - kPageChangeOffset) / mYPageOffset);
		bool flipPage = false;
		bool flipPageReverse = false;
		
		// What direction are we going?
		if(newScrollPage != mScrollPage)
		{
			if(newScrollPage > mScrollPage)
				flipPage = true;
			else
				flipPageReverse = true;
		}
		
		if(flipPage)
		{
			// Check to see if we're scrolling past the end of our page list
			if(mScrollPage < mMaxScrollPage)
			{
				// Update positions and page index
				mScrollPosition[mInactivePage].y = mScrollPosition[mInactivePage^1].y - mYPageOffset;
				++mScrollPage;

				// Update citizen entries on scroll list
				UpdateCitizenEntries(mScrollPage+1, mInactivePage, -1);
				mInactivePage ^= 1;
			}
		}
		else if(flipPageReverse)
		{
			if(mScrollPage > 0)
			{
				// Reverse page clear
				mInactivePage ^= 1;

				// Set position based on user input
				mScrollPosition[mInactivePage].y = mScrollPosition[mInactivePage^1].y + mYPageOffset;
				--mScrollPage;

				// Update citizen entries on scroll list
				UpdateCitizenEntries(mScrollPage, mInactivePage, -1);
			}
		}
		
		// Update positions
		Vector3 pos = mScrollItems[0][0].mTransform.position;
		Vector3 pos1 = mScrollPosition[0];
		pos1.x = pos.x;
		// Both pages follow the scroll offset; x is left where UpdateCitizenEntries put it so
		// off-screen rows stay off screen.
		pos1.y += yPos;
		mScrollItems[0][0].mTransform.position = pos1;
		
		pos = mScrollItems[1][0].mTransform.position;
		pos1 = mScrollPosition[1];
		pos1.x = pos.x;
		pos1.y += yPos;
		mScrollItems[1][0].mTransform.position = pos1;
	}
}
