using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lists residents with dream job, stats and happiness, sorts them by job or by one of five stats,
/// and assigns the tapped resident to mFloor.
/// </summary>
public class JobMenu : BaseMenu
{
	private enum SortStyle
	{
		Job = 0,
		Stat1,
		Stat2,
		Stat3,
		Stat4,
		Stat5,
		Num
	}

	private Floor mFloor = null;

	private SortStyle mSortStyle = SortStyle.Job;

	protected MenuScrollManager mMenuScrollManager = null;

	protected List<CitizenJobEntry> mCitizenEntryList = new List<CitizenJobEntry>();

	/// <summary>
	/// One toggle button per sort style, indexed by the SortStyle value.
	/// </summary>
	protected UIStateToggleBtn[] mSortBtn = new UIStateToggleBtn[(int)SortStyle.Num];

	public JobMenu() : base(UIHelper.MenuPrefab.Job)
	{
		// Setup menu
		mPrefabSprite.SetText("noJobText", GameText.GetString(GameText.ID.NoJobAbbr));
		mPrefabSprite.SetText("sortText", GameText.GetString(GameText.ID.JM_Sort));
		mPrefabSprite.SetText("foodText1", GameText.GetString(GameText.ID.FoodAbbrL));
		mPrefabSprite.SetText("foodText2", GameText.GetString(GameText.ID.ServiceAbbrL));
		mPrefabSprite.SetText("foodText3", GameText.GetString(GameText.ID.EntertainmentAbbrL));
		mPrefabSprite.SetText("foodText4", GameText.GetString(GameText.ID.CraftingAbbrL));
		mPrefabSprite.SetText("foodText5", GameText.GetString(GameText.ID.KingdomAbbrL));
	}

	public JobMenu(Floor floor) : this()
	{
		// Store floor
		mFloor = floor;

		// Sortable menu
		InitSortableJobMenu(InputDelegate_Button, true);
	}

	// SpawnMenu
	public static void SpawnMenu(Floor floor)
	{
		// The constructor builds and shows the menu itself, so the new instance is not kept here.
		JobMenu jobMenu = new JobMenu(floor);
	}

	// Initialize sortable Job menu
	public void InitSortableJobMenu(EZInputDelegate inputDelegate, bool noPets = false)
	{
		// Initialze the buttons
		InitSortButtons(false);
		
		// Setup initial job list
		int dreamJobCount = InitCitizens(true, noPets);
		
		// They don't have any citizens
		if(mCitizenEntryList.Count == 0)
		{
			// Display error
			Visible = false;
			Popup.CreateOK(GameText.GetString(GameText.ID.NoCitizens),
							OnNoCitizens_Popup);
			return;
		}

		// Add number to bottom
		mPrefabSprite.SetText("ptitle", GameText.BuildString(GameText.ID.DreamJobCount, dreamJobCount));

		// Create the scrolling menu
		mMenuScrollManager = new MenuScrollManager();
		
		// Create entries
		GameObject itemPrefab = mPrefabSprite.ButtonEntry("ResidentsListItem1").gameObject;

		// Delete job list button
		GameObject.Destroy(mPrefabSprite.ButtonEntry("ResidentsJobListItem1").gameObject);
		
		// Call the menu scroll init here
		mMenuScrollManager.Init(itemPrefab, mCitizenEntryList, inputDelegate);
		mMenuScrollManager.ParentScrollItemsToGob(mPrefabSprite.mGob);
	}

	// Delete
	public override void Delete()
	{
		// Destroy all the scroll items
		if(mMenuScrollManager != null)
		{
			mMenuScrollManager.Destroy();
			mMenuScrollManager = null;
		}

		base.Delete();
	}

	// Update
	public override void Update()
	{
		// Let the scrolling manager do its thing
		if(mMenuScrollManager != null)mMenuScrollManager.Update();

		base.Update();
	}

	// Init all the sort buttons
	protected void InitSortButtons(bool killButtons)
	{
		// Assign positions to sort buttons
		for(SortStyle s = 0; s < SortStyle.Num; ++s)
		{
			UIStateToggleBtn btn = mPrefabSprite.ToggleButtonEntry(s.ToString());
			
			// Kiiiiiiiiilllll it
			if(btn != null)
			{
				// With killButtons set, only the first sort button found is destroyed before the
				// method returns.
				if(killButtons)
				{
					GameObject.Destroy(btn.gameObject);
					return;
				}
				else
				{
					btn.SetInputDelegate(InputDelegate_SortButton);
					btn.Data = (int)s;
					mSortBtn[(int)s] = btn;
				}
			}
		}
		
		// Set initial state
		mSortBtn[(int)mSortStyle].SetState(1);
	}

	// Setup/Sort Citizens
	protected int InitCitizens(bool sortCitizens, bool noPets = false)
	{
		// Get all of the denizens
		List<Citizen> itemList = CitizenManager.instance.GetCitizenList();
		int numItemList = itemList.Count;
		int dreamJobCount = 0;
		
		for(int i=0; i<numItemList; ++i)
		{
			Citizen c = itemList[i];
			if(c.denizen)
			{
				// Only include Pets if told to
				if(!noPets || c.worker)
				{
					// Add as an entry
					mCitizenEntryList.Add(new CitizenJobEntry(c.denizen));

					// Increment for dream jobs
					if(c.worker && c.worker.InDreamJob)
						++dreamJobCount;
				}
			}
		}
		
		// Should we sort?
		if(sortCitizens)
			SortCitizens(SortStyle.Job, true);
		
		return dreamJobCount;
	}

	// Sort by Stat
	private bool SortCitizens(SortStyle style, bool forceSort)
	{
		// Nothing to sort with zero or one entry, and re-picking the current style does nothing
		// unless forceSort is set.
		if(mCitizenEntryList.Count <= 1 || (mSortStyle == style && !forceSort))
			return false;

		mSortStyle = style;

		// Sort by job title
		if(mSortStyle == SortStyle.Job)
		{
			mCitizenEntryList.Sort(new JobSort());
			return true;
		}

		// Now do the stats
		StatSort sort = new StatSort();
		// Stat styles come after Job, so Stat1 maps to stat index 0 and Stat5 to index 4.
		sort.mStat = (int)mSortStyle - 1;
		mCitizenEntryList.Sort(0, mCitizenEntryList.Count, sort);
		sort = null;
		return true;
	}

	// Sort by Floors
	private bool SortFloors(SortStyle style)
	{
		if(mCitizenEntryList.Count <= 1 || mSortStyle == style)
			return false;

		mSortStyle = style;

		// Now do the stats
		FloorSort sort = new FloorSort();
		// Same offset as stat sorting: Stat1 maps to floor type 0.
		sort.mStat = (Floor.FloorType)((int)mSortStyle - 1);
		mCitizenEntryList.Sort(0, mCitizenEntryList.Count, sort);
		sort = null;
		return true;
	}

	// Destroy entry in list, removing it
	public void RemoveEntryFromList(CitizenJobEntry entry)
	{
		mCitizenEntryList.Remove(entry);
	}

	// Button Callback: sort button
	protected void InputDelegate_SortButton(ref POINTER_INFO ptr)	
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Don't do this if popup is active
			if(!MenuManager.IsMenuPopupActive())
			{
				AudioManager.PlayUIEvent("Select");
				
				// Reset old button state
				if(mSortStyle < SortStyle.Num)
					mSortBtn[(int)mSortStyle].SetState(0);

				// Now do actual sort
				bool success = false;
				// The first entry's mode decides whether the whole list is sorted as citizens or
				// as floors, so the list must not mix modes.
				if(mCitizenEntryList[0].mMode == CitizenJobEntry.Mode.CitizenJob)
				{
					// Citizen Sort
					success = SortCitizens((SortStyle)(int)ptr.targetObj.Data, false);
				}
				else
				{
					// Floor Sort
					success = SortFloors((SortStyle)(int)ptr.targetObj.Data);
				}
				
				// Set new button state
				if(mSortStyle < SortStyle.Num)
					mSortBtn[(int)mSortStyle].SetState(1);
				
				// Need to refresh
				if(success && mMenuScrollManager != null)
				{
					mMenuScrollManager.RefreshCitizenEntries();
				}
			}

			// Either refreshed or picked the same sort
			ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		}
	}

	// Button Callback: JobList
	private void InputDelegate_Button(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Select");
			
			ScrollEntry thisObj = (ScrollEntry)ptr.targetObj.Data;
			// The tapped row maps to a list index through its page position.
			int entryIndex = thisObj.EntryIndex;
			
			// Get the denizen
			Worker citizen = mCitizenEntryList[entryIndex].mDenizen.worker;
			if(citizen != null)
			{
				// Current residence floor requires work
				if(!citizen.CanReassignJob(true))return;

				// Display text prompt
				Popup p = Popup.CreateYesNo(GameText.BuildString(GameText.ID.AssignCitizenJob, citizen.Name, mFloor.FloorTextColor + mFloor.GetFloorName),
							OnCitizenHireConfirm, null);
				p.mPopupCitizenParameter = citizen;
			}
		}
	}
	
	private void OnCitizenHireConfirm(Popup popup)
	{
		// The floor is checked again on confirm since it may have filled up while the popup was
		// open.
		if(popup.mPopupCitizenParameter != null && mFloor.CanAddCitizen())
		{
			popup.mPopupCitizenParameter.worker.AssignJob(mFloor as ProductFloor);
			CloseMenu();
		}
	}
	
	// Popup: No Citizens error
	private void OnNoCitizens_Popup(Popup popup)
	{ 
		CloseMenu();
	}
}
