/*
 * An empty floor slot that nudges the player toward special floors and opens the floor-type menu
 * when selected. InitFloor may raise either the one-time special-floor intro banner or a
 * purchase-reminder slide-in. When it does, it clears OkToShowFloorSelectionMenuRightAway, and
 * each popup's callback later opens a FloorTypeMenu on this floor. A tap-indicator sprite is
 * repositioned every frame by UpdateFloor and destroyed once the tutorial flags show that the
 * special list has been viewed. The reminder timer, set when the special list is opened from the
 * slide-in, counts down in UpdateFloor.
 */
using UnityEngine;

public class EmptyFloor : Floor {

	/// <summary>
	/// Seconds left in the special-floor purchase-reminder window. OnPopup_PRSpecial sets it,
	/// UpdateFloor counts it down, and FloorTypeMenu logs a purchase made while it is still
	/// positive.
	/// </summary>
	public float mSpecialFloorPRTimer = 0.0f;
	/// <summary>
	/// Added to the "Menu6" button position, scaled by the menu scale, to place the indicator on
	/// the special-floor button.
	/// </summary>
	readonly Vector3 kSpecialButtonOffset = new Vector3(0f,0.08f,-0.5f);
	/// <summary>
	/// Where a newly created indicator sits until UpdateFloor first moves it.
	/// </summary>
	readonly Vector3 kOffScreenTapPos = new Vector3(-0.5f,0.75f,2.0f);
	bool mOkToShowFloorSelectionMenuRightAway = true;
	/// <summary>
	/// The tap-indicator sprite; null when none exists, which HasTapIndicator reports.
	/// </summary>
	protected Transform mTapTransform = null;
	/// <summary>
	/// Makes UpdateFloor snap the indicator to the menu button once per opening of the
	/// select-floor-type menu; reset whenever that menu is not active.
	/// </summary>
	protected bool mMenuOpen = false;
	/// <summary>
	/// World point used to place the indicator over this floor; in this class only its y is set, at
	/// 5 units lower per floor.
	/// </summary>
	protected Vector3 mFloorTapPos = new Vector3(0,0,0);
	/// <summary>
	/// Fixed depth and x given to the indicator whenever it sits over the floor rather than on the
	/// menu.
	/// </summary>
	const float kTapIndicatorFloorDepth = 8.8f;
	const float kTapIndicatorFloorX = 0.5f;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removes the indicator together with the floor so the sprite does not outlive it.
		DestroyTapIndicator();
	}

	public override void InitFloor (FloorType floorType, int floorNumber, FloorData.FloorDetails details)
	{
		base.InitFloor(floorType, floorNumber, details);

		// The indicator is offered only after the intro has been shown and before the special list
		// has been viewed.
		if(PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro] && 
		   PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed] == false)
		{
			bool createTapIndicator = true;
			
			// Scans the empty floors so InitFloor does not add a second indicator when another
			// empty floor already has one.
			System.Collections.Generic.List<Floor> floors = FloorManager.instance.GetFloorsOfType(FloorType.Empty);
			for(int i = 0; i < floors.Count; ++i)
			{
				
				EmptyFloor emptyFloor = floors[i] as EmptyFloor;
				if(emptyFloor && emptyFloor.HasTapIndicator())
				{
					createTapIndicator = false;
					break;
				}
			}
			
			if(createTapIndicator)
			{
				CreateTapIndicator();
			}
		}

		mOkToShowFloorSelectionMenuRightAway = true;
		// First time a dragon hatchery can be built: the intro banner is shown and the flag set so
		// it is not shown again; its OK callback adds the indicator and opens the menu.
		if(PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro] == false && SpecialFloor.CanBuildSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery))             

		{
			PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro] = true;
			Popup.CreateBannerMenu(GameText.BuildString(GameText.ID.SpecialFloorIntro, FloorManager.instance.GetFloorDepth()),
									null,
									OnMessage_OK,
									null,
									Popup.PopupType.YesNo, Popup.BannerMenuType.Jester);
			mOkToShowFloorSelectionMenuRightAway = false;             
			
		}         
		else         
		{             
			int floorDepth = FloorManager.instance.GetFloorDepth();
			int[] specials = SpecialFloor.GetSpecialFloorsInGame();
			// Stays int.MaxValue when no considered floor can be built, so the affordability check
			// below fails for any balance under int.MaxValue.
			int specialFloorCost = int.MaxValue; // dragon floor is locked by this point but technically buildable
			bool foundUnlock = false;
			bool buildFloorsForever = true;
			// Starts at index 1, so the list's first entry is never considered, and entries equal
			// to 7 are skipped too. The loop collects the cheapest buildable cost, whether some
			// unlock level plus one equals the current depth, and whether no unlock level plus one
			// lies above the depth and below 1000.
			for( int i = 1; i < specials.Length; ++i)
			{
				if(specials[i] != 7)
				{
					int levelLock = SpecialFloor.GetSpecialFloorUnlockLevel(specials[i]) + 1;
					int temp = SpecialFloor.GetSpecialFloorCost((SpecialFloor.SpecialFloorType)specials[i]);
					if(temp < specialFloorCost && SpecialFloor.CanBuildSpecialFloor((SpecialFloor.SpecialFloorType)specials[i]))
					{
						specialFloorCost = temp;
					}
					if(!foundUnlock && levelLock == floorDepth)
					{
						foundUnlock = true;
					}
					if(levelLock > floorDepth && levelLock < 1000)
					{
						buildFloorsForever = false;
					}
				}
			}

			// The else branch is also reached when the intro is unseen but the hatchery cannot be
			// built; this check keeps the reminder from those players.
			if(PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro] == true)
			{
				// The reminder fires on the floor where a special floor unlocks. Once nothing is
				// left to unlock, it fires on floor numbers 1, 4, 7 and so on, since for example
				// (4 + 2) % 3 == 0.
				if(foundUnlock || (buildFloorsForever && ((floorNumber + 2) % 3) == 0))
				{
					if(specialFloorCost <= PlayerData.instance.HardMoney)
					{
						Popup.CreatePurchaseReminderSlideInMenu(GameText.GetString(GameText.ID.PRSpecialFloorText),
						                               GameText.GetString(GameText.ID.PRSpecialFloorButton),
						                               OnClose, OnPopup_PRSpecial,
						                               Popup.PopupType.OKWithGeneralButton,
						                               Popup.BannerMenuType.SpecialFloor);						
						mOkToShowFloorSelectionMenuRightAway = false;
					}
				}
			}
		}


		// Example: floor 3 gives y = (-3 + 1) * 5 = -10.
		mFloorTapPos.y = (float)(-floorNumber + 1) * 5f;

	}
	
	public void OnClose(Popup popup)
	{
		// Callback given to the reminder slide-in alongside OnPopup_PRSpecial; opens the normal
		// floor-type menu.
		new FloorTypeMenu(this);
	}

	public void OnPopup_PRSpecial(Popup popup)
	{
		// Opens the special list directly and marks it viewed, so the indicator goes on the next
		// update, then starts the reminder window.
		popup.Close();
		PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed] = true;
		new FloorTypeMenu(this, true);
		mSpecialFloorPRTimer = FloorManager.kPurchaseReminderTime;
	}

	public bool OkToShowFloorSelectionMenuRightAway{
		get{return mOkToShowFloorSelectionMenuRightAway;}
	}

	public override void UpdateFloor (bool isVisible)
	{
		base.UpdateFloor (isVisible);

		if(mTapTransform != null)
		{
			// While the select-floor-type menu is up, the indicator points at its "Menu6" button,
			// which FloorTypeMenu uses for the special-floor entry.
			if(MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.SelectFloorType)
			{
				if(mMenuOpen == false)
				{
					mMenuOpen = true;	
					BaseMenu menu = MenuManager.GetCurrentMenu();
					if(menu != null)
					{
						PrefabSprite prefabSprite = menu.PrefabSprite;
						if(prefabSprite != null)
						{
							UIButton button = prefabSprite.ButtonEntry("Menu6");
							if(button != null)
							{
								mTapTransform.position = button.transform.position + kSpecialButtonOffset * MenuManager.instance.MenuScale;
							}
						}
					}
				}
			}
			else
			{
				mMenuOpen = false;
				// Projects the floor point to screen pixels, then keeps only its height as a
				// fraction of the screen, with fixed x and depth; e.g. 300 pixels up on a
				// 600-pixel screen gives y = 0.5.
				Vector3 floorTapScreenPos = UIHelper.instance.mMainCamera.WorldToScreenPoint(mFloorTapPos);
				floorTapScreenPos.x = kTapIndicatorFloorX;
				floorTapScreenPos.y /= (float)Screen.height;
				floorTapScreenPos.z = kTapIndicatorFloorDepth;
				mTapTransform.position = floorTapScreenPos;


			}

			// Once both flags are set the indicator is no longer needed.
			if (PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro] && PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed])
			{
				DestroyTapIndicator();
			}
		}
		
		// The event is logged once, on the frame the timer crosses zero.
		if (mSpecialFloorPRTimer > 0)
		{
			mSpecialFloorPRTimer -= Time.deltaTime;
			if (mSpecialFloorPRTimer <= 0)
			{
				CFlurry.LogCustomEvent("PurchaseReminder", "Special Floor", 0, FloorManager.instance.GetFloorCount());
			}
		}
	}


	public override void OnPlayerSelected ()
	{
		AudioManager.PlayUIEvent("SelectEmptyFloor");
		new FloorTypeMenu(this);
	}



	public void CreateTapIndicator()
	{
		// Does nothing if this floor already has an indicator.
		if(mTapTransform == null)
		{

			GameObject spriteObject = Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]) as GameObject;
			if(spriteObject)
			{
				mTapTransform = spriteObject.transform;
				mTapTransform.position = kOffScreenTapPos;
			}
		}
	}

	public void DestroyTapIndicator()
	{
		if(mTapTransform != null)
		{
			Destroy(mTapTransform.gameObject);
			mTapTransform = null;
		}
	}

	public void OnMessage_OK(Popup popup)
	{
		CreateTapIndicator();
		new FloorTypeMenu(this);
	}
	
	public bool HasTapIndicator()
	{
		return mTapTransform != null;
	}

	public override void ChangeFloorNumber(int newFloorNumber)
	{
		base.ChangeFloorNumber(newFloorNumber);

		// The position is only tracked while an indicator exists; InitFloor sets it regardless.
		if(mTapTransform != null)
		{
			mFloorTapPos.y = (float)(-newFloorNumber + 1) * 5f;
		}
	}
}
