/*
 * Serves as the shared base for product-floor menus. The constructor reads citizen, dream-job and
 * discount counts from the floor of the given FloorProductManager, fills the title text, and
 * builds helpers for citizen portraits, upgrading and moving the floor. Update ticks the
 * move-floor helper each frame. OnMenuRestore reads the stats again before redrawing portraits.
 * Citizen taps open either that citizen's details or the job menu, depending on whether the tapped
 * slot is filled.
 */
using UnityEngine;

public class BaseFloorProductMenu : BaseMenu
{
	protected readonly FloorProductManager mFloorProductManager;
	
	protected readonly ProductFloorCitizenHelper mCitizenHelper;
	protected readonly UpgradeFloorButtonHelper mUpgradeFloorButtonHelper;
	protected readonly MoveFloorButtonHelper mMoveFloorButtonHelper;
	protected int mNumCitizens;
	protected int mJobStatDiscount;
	protected int mNumDreamJobs;
	
	public BaseFloorProductMenu(FloorProductManager floorProductMgr, UIHelper.MenuPrefab menuPrefab) 
	: base(menuPrefab)
	{
		mFloorProductManager = floorProductMgr;
		ProductFloor productFloor = mFloorProductManager.mFloor;
		
		// The three counts are filled by reference and must be read before the citizen helper
		// below is built with mNumCitizens.
		productFloor.GetFloorMenuStats(ref mNumCitizens, ref mNumDreamJobs, ref mJobStatDiscount);
		
		mPrefabSprite.SetText("ptitle", productFloor.GetFloorName, productFloor.FloorTextColor);
		mPrefabSprite.SetText("needworkers", GameText.GetString(GameText.ID.PMWorkStopped));
		
		mCitizenHelper = new ProductFloorCitizenHelper(productFloor, mNumCitizens, mPrefabSprite, InputDelegate_CitizenButton);
		mUpgradeFloorButtonHelper = new UpgradeFloorButtonHelper(productFloor, mPrefabSprite.ButtonEntry("Upgrade")); 
		mUpgradeFloorButtonHelper.SetMenuForUpgradeCallback(this);
		mMoveFloorButtonHelper = new MoveFloorButtonHelper(productFloor, mPrefabSprite.ButtonEntry("MoveFloor"));
	}
		
	public override void Update()
	{
		base.Update();
		mMoveFloorButtonHelper.Update();
	}
	
	public override void OnMenuRestore()
	{
		ProductFloor productFloor = mFloorProductManager.mFloor;
		productFloor.GetFloorMenuStats(ref mNumCitizens, ref mNumDreamJobs, ref mJobStatDiscount);
		
		// Redraws portrait slots 0 through 2 against the citizen count that was just read.
		for (int lCitizenIndex = 0; lCitizenIndex < 3; ++lCitizenIndex)
		{
			mCitizenHelper.UpdatePortrait(lCitizenIndex, mNumCitizens);
		}
		Update();
	}
	
	protected void InputDelegate_CitizenButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Select");
			
			int index = (int)ptr.targetObj.Data;

			// The button's Data holds its slot index; with 2 citizens, slots 0 and 1 open details
			// and slot 2 opens the job menu.
			if (mNumCitizens > index)
			{
				new CitizenDetailsMenu(mFloorProductManager.mFloor.GetCitizen(index).worker, true);
			}
			else
			{	// Else = there are open job spots to be had.
				JobMenu.SpawnMenu(mFloorProductManager.mFloor);
			}
		}
	}
}
