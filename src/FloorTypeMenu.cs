/*
 * Lets the player choose what to build on an empty floor, in one of two modes picked at
 * construction. Normal mode labels seven prebuilt buttons: indices 0 to 5 map onto Floor.FloorType
 * values, and 6 reopens the menu in special mode. Special mode fills a scroll list with one entry
 * per special floor, each cloned from a template button. Every tap goes to
 * InputDelegate_MenuButton, which reads the button's Data. Normal choices start construction at
 * once, while special choices pass through a hard-currency confirmation whose yes handler pays
 * for, builds and records the floor. HandleMenuInfoSales sets the sale starbursts and timer on
 * opening, and Update calls it again whenever the sale state flips.
 */
using UnityEngine;
using System;

public class FloorTypeMenu : BaseMenu
{
	enum MenuMode
	{
		Normal,
		Special,
	}




	const int kSpecialFloorIndex = 7;
	/// <summary>
	/// The empty floor being built on; this menu reads its reminder timer and removes its
	/// indicator.
	/// </summary>
	EmptyFloor	mFloor = null;
	MenuMode	mMenuMode = MenuMode.Normal;
	/// <summary>
	/// Special floor types from SpecialFloor.GetSpecialFloorsInGame; special entry i shows element
	/// i.
	/// </summary>
	int[] mAvailableSpecialFloors = null;
	PrefabSprite[] mSpecialFloorPrefabSprite = null;
	/// <summary>
	/// Set when any special entry was shown as buildable; then a tap or closing the menu marks the
	/// special list as viewed.
	/// </summary>
	bool mShowedEnabledSpecialFloors = false;
	/// <summary>
	/// Menu-level sale info; when null, every sale visual is hidden.
	/// </summary>
	MenuInfo mMenuInfo = null;
	/// <summary>
	/// Only loaded in normal mode, so in special mode the small starburst text is always empty.
	/// </summary>
	MenuInfo mMenuButtonInfo = null;
	/// <summary>
	/// Last sale state applied to the visuals; Update compares against it so they are redrawn only
	/// on a change.
	/// </summary>
	bool mIsSaleGoingOn = false;	
	public FloorTypeMenu(EmptyFloor floor, bool displaySpecialFloors = false)
		: base(displaySpecialFloors? UIHelper.MenuPrefab.SelectSpecialFloor : UIHelper.MenuPrefab.SelectFloorType)
	{
		mFloor = floor;
		mMenuMode = displaySpecialFloors ? MenuMode.Special : MenuMode.Normal;
		
		// Removes the special-floor reminder slide-in that EmptyFloor may have raised.
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.SpecialFloor);
		
		mAvailableSpecialFloors = SpecialFloor.GetSpecialFloorsInGame();
		
		if(mMenuMode == MenuMode.Special)
		{
			
			mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.SpecialTitle));


            int floorEntryCount = mAvailableSpecialFloors.Length;
			floorEntryCount = 4;
			mSpecialFloorPrefabSprite = new PrefabSprite[floorEntryCount];
			
			UIScrollList scrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();
			
			// The "Menu0" button is the template for every entry and is destroyed once all copies
			// exist.
			UIButton selectionButton = mPrefabSprite.ButtonEntry("Menu0");
			
			
			// Each entry is a copy of the template inside its own container object, added to the
			// scroll list after ConfigureSpecialFloorEntry fills it.
			for(int i = 0; i < floorEntryCount; ++i)
			{
				// Make a prefab sprite for each of our floortypes.
				// The seed type identifier needs to be attached for the input to 
				// create the right type of seed, so jam in with base sprit data.
				GameObject container = new GameObject("ListCon");
				container.AddComponent<UIListItemContainer>();
				container.transform.parent = mPrefabSprite.mGob.transform;
				container.transform.localPosition = new Vector3(0,0,-0.1f);
				
				mSpecialFloorPrefabSprite[i] = new PrefabSprite(selectionButton.gameObject, false);
				Transform t = mSpecialFloorPrefabSprite[i].mGob.transform;
				t.parent = container.transform;
				t.localScale = Vector3.one;
				t.localPosition = new Vector3(0,0,-0.1f);

				ConfigureSpecialFloorEntry(mSpecialFloorPrefabSprite[i], i);

				scrollList.AddItem(container);
			}
			mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("SpecialFloorSelectionMenuKey", "Menus");
			// Sales count only outside the tutorial; with no menu info the flag is false.
			mIsSaleGoingOn = (mMenuInfo != null && (Princess.instance == null || !Princess.instance.IsInTutorial()) ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId) : false);
			// Must follow the loop, because in special mode HandleMenuInfoSales walks the entry
			// array built above.
			HandleMenuInfoSales();

			
			// Also depends on the loop, since ConfigureSpecialFloorEntry sets
			// mShowedEnabledSpecialFloors.
			if(mShowedEnabledSpecialFloors && PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed] == false)
			{
				// I'm using the currency as the tutorial fight flat out costs the price of a dragon floor.
				int amountToSub = PlayerData.instance.HardMoney - SpecialFloor.GetSpecialFloorCost(SpecialFloor.SpecialFloorType.DragonHatchery);
				if(amountToSub < 0)
				{
					PlayerData.instance.SubtractHardMoney(amountToSub, "Special floor", "DEBIT_IN_APP_PURCHASE");
				}
			}

			
			// Removing the template leaves only the configured copies in the menu.
			GameObject.Destroy(selectionButton.gameObject);
		}
		else
		{
			mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.SelectTitle));
			
			mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("FloorSelectionMenuKey", "Menus");
			mMenuButtonInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("FloorSelectionMenuSpecialButtonKey", "Menus");
			mIsSaleGoingOn = (mMenuInfo != null && (Princess.instance == null || !Princess.instance.IsInTutorial()) ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId) : false);
			HandleMenuInfoSales();

			int floorType = -1;
			// If types 0 to 4 all sit at demand 1.0, one of them is chosen by Random.Range(0, 5),
			// which returns 0 to 4, and gets the max-demand text. Otherwise floorType stays -1 and
			// matches no button.
			if(AllWorkFloorsMaxDemand())
			{
				int offset = UnityEngine.Random.Range(0, 5);
				floorType = offset;
			}
			
			for(int i = 0; i < 7; ++i)
			{
				UIButton button = mPrefabSprite.ButtonEntry("Menu" + i);
				SpriteText demandText = mPrefabSprite.SpriteTextEntry("demand_text" + i);
				
				// Button 6 is the special-floor button that EmptyFloor's indicator points at.
				bool special = (i == 6);
				
				Color color = Color.white;
				string text;
				// Text IDs start at FloorType0 and go up with the button index.
				int textID = (int)GameText.ID.FloorType0 + i;
				
				if(special) 
				{
					textID = (int)GameText.ID.BuildSpecialFloorTitle;
					// Disabled when no special floors are available or fewer than five floors
					// exist.
					if(FloorData.instance.GetNumSpecialFloorsAvailable() == 0 || FloorManager.instance.GetFloorCount() < 5)
					{
						button.controlIsEnabled = false;
					}
				}
				else
				{
					int num = FloorData.instance.GetNumRandomlyBuildableFloorsAvailable((Floor.FloorType)i);
					if(num == 0)
					{
						// Disable the button.
						button.controlIsEnabled = false;
					}
				}
				
				// The special button takes colour and demand-text index 10, the same colour index
				// used for special entry titles.
				int floorTypeTweak = special?10:i;
				color = FloorData.instance.GetFloorTypeColor(floorTypeTweak);
				
				if(button.controlIsEnabled == false)
				{
					// Dims the label of a disabled button.
					color *= Color.gray;
				}
				
				if(demandText)
				{
					demandText.color = color;
					bool isMax = (floorTypeTweak == floorType);
					demandText.Text = GameText.BuildString(GameText.ID.FloorDemand, GameText.GetString(FloorManager.instance.FloorDemandTextID((Floor.FloorType)floorTypeTweak, isMax)));
				}
				
				text = GameText.GetString((GameText.ID)textID);
				
				// Data carries the index that InputDelegate_MenuButton reads back.
				button.Data = i;
				
				if(text != null)
				{
					button.spriteText.color = color;
					button.Text = text;
				}
				
				button.AddInputDelegate(InputDelegate_MenuButton);
			}

		}
	}

	/// <summary>
	/// True only if types 0 to 4 each report demand of exactly 1.0; the first other value returns
	/// false.
	/// </summary>
	bool AllWorkFloorsMaxDemand()
	{
		for(int i = 0; i < 5; ++i)
		{
			float demand = FloorManager.instance.FloorDemand((Floor.FloorType)i);
			if(demand != 1.0f)
			{
				return false;
			}
		}

		return true;
	}
	
	void ConfigureSpecialFloorEntry(PrefabSprite entry, int index)
	{
		// Special floor type for this entry. Types the switch does not list, such as the dragon
		// hatchery, keep frame 0 and the dragon texts.
		int floor = mAvailableSpecialFloors[index];
		
		bool greyedOut = false;
		Color  titleColor = FloorData.instance.GetFloorTypeColor(10);
		int spriteFrame = 0;
		
		GameText.ID desctText = GameText.ID.AddDragonsButtonText;
		GameText.ID titleText = GameText.ID.AddDragonsTitleText;
		
		switch((SpecialFloor.SpecialFloorType)floor)
		{
		case SpecialFloor.SpecialFloorType.FairyGlen :
			spriteFrame = 2;
			desctText = GameText.ID.AddFairiesButtonText;
			titleText = GameText.ID.AddFairiesTitleText;
			break;
		case SpecialFloor.SpecialFloorType.OgreMuck :
			spriteFrame = 1;
			desctText = GameText.ID.AddOgresButtonText;
			titleText = GameText.ID.AddOgresTitleText;
			break;
		case SpecialFloor.SpecialFloorType.UnicornHatchery :
			spriteFrame = 3;
			desctText = GameText.ID.AddUnicornsButtonText;
			titleText = GameText.ID.AddUnicornsTitleText;
			break;
		}
		
		string controlName = "dragonPic";
		PackedSprite dragonPic = entry.PackedSpriteEntry(ref controlName);
		dragonPic.PlayAnim(0);
		dragonPic.SetCurFrame(spriteFrame);
		
		controlName = "Lock";
		PackedSprite locked = entry.PackedSpriteEntry(ref controlName);
		
		// Looked up by the template's name with a clone suffix.
		UIButton selectButton = entry.ButtonEntry("Menu0(Clone)");
		// assign back type to the button so we can parse it in the input delegate
		
		
		
		selectButton.AddInputDelegate(InputDelegate_MenuButton);
		
		UIButton titleButton = entry.ButtonEntry("MenuTitle");
		titleButton.AddInputDelegate(InputDelegate_MenuButton);
		
		// An entry is in one of three states: already built, still locked by depth, or buyable.
		// Built and locked entries disable both buttons and grey the title. Only buyable entries
		// store the type in the buttons' Data and set mShowedEnabledSpecialFloors.
		if(PlayerData.instance.HasBuiltSpecialFloor(floor))
		{
			entry.SetText("cost0", GameText.GetString(GameText.ID.SpecialFloorPurchased));
			selectButton.controlIsEnabled = false;
			titleButton.controlIsEnabled = false;
			titleColor *= Color.gray;
			greyedOut = true;
			// The lock sprite is kept only while the floor is locked by depth.
			GameObject.DestroyImmediate(locked.gameObject);
		}
		else if(SpecialFloor.GetSpecialFloorUnlockLevel(floor) > FloorManager.instance.GetFloorDepth())
		{
			entry.SetText("cost0", GameText.BuildString(GameText.ID.SpecialFloorUnlockLevel, SpecialFloor.GetSpecialFloorUnlockLevel(floor)));
			selectButton.controlIsEnabled = false;
			titleButton.controlIsEnabled = false;
			titleColor *= Color.gray;
			greyedOut = true;
		}
		else
		{
			// Shows the cost after a currency glyph; Data tells the tap handler which special
			// floor was picked.
			entry.SetText("cost0", '½' + " " + SpecialFloor.GetSpecialFloorCost((SpecialFloor.SpecialFloorType)floor));
			selectButton.Data = floor;
			titleButton.Data = floor;
			mShowedEnabledSpecialFloors = true;
			GameObject.DestroyImmediate(locked.gameObject);
		}
		
		SpriteText spriteText;
		
		spriteText = entry.SpriteTextEntry("HatcheryDesc0");
		if(greyedOut)
		{
			spriteText.color = Color.gray;
		}
		
		spriteText.Text =GameText.GetString(desctText);
		
		spriteText = entry.SpriteTextEntry("TitleText");
		spriteText.Text = GameText.GetString(titleText);
		spriteText.Color = titleColor;
	}

	/// <summary>
	/// Polls the sale each frame outside the tutorial. The visuals are rebuilt only when the state
	/// changes, while the timer text is refreshed every frame a timed sale runs.
	/// </summary>
	public override void Update ()
	{
		base.Update ();

		if(mMenuInfo != null)
		{
			if(Princess.instance == null || !Princess.instance.IsInTutorial())
			{
				bool newIsSaleGoingOn = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId);
				if(newIsSaleGoingOn != mIsSaleGoingOn)
				{
					mIsSaleGoingOn = newIsSaleGoingOn;
					HandleMenuInfoSales();
				}

				if(mIsSaleGoingOn)
				{
					if(mMenuInfo.mShowTimer)
					{
						mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
					}
				}
			}
		}
	}

	public bool ShowingSpecialFloors(){ return mMenuMode == MenuMode.Special;}
	
	void StartFloorConstruction(Floor.FloorType type, int floorIndex, SpecialFloor.SpecialFloorType specialFloorType)
	{
		// The last argument is 0 when a real special type is given and -1 when
		// SpecialFloorType.Num marks a normal build.
		FloorManager.instance.StartConstruction(mFloor, type, floorIndex, (specialFloorType != SpecialFloor.SpecialFloorType.Num) ? 0 : -1);
		// Reports the chosen type to the event handler after construction starts.
		GameEventHandler.FloorTypeMsg message = new GameEventHandler.FloorTypeMsg(GameEventHandler.MessageID.FloorTypeSelected,
		                                                                          type,
		                                                                          specialFloorType,
		                                                                          false);
		
		GameEventHandler.instance.HandleEvent(message);
	}
	
	void InputDelegate_MenuButton(ref POINTER_INFO ptr)
	{
		// Only taps act; the button's Data must hold an int, as set on each enabled button wired
		// here.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Accept");
			
			if(mShowedEnabledSpecialFloors)
			{
				// Any tap counts as viewing the list once an enabled special entry was shown.
				PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed] = true;
			}
			
			int addFloorIndex = (int)ptr.targetObj.Data;
			
			// In normal mode, index 6 opens a second menu in special mode instead of building.
			if(mMenuMode == MenuMode.Normal && addFloorIndex == 6)
			{
				new FloorTypeMenu(mFloor, true);
			}
			else
			{
				int floorIndex = -1;
				Floor.FloorType floorType = (Floor.FloorType)addFloorIndex;
				// In special mode Data is the special floor type, and its cost is confirmed
				// through a hard-currency popup. If that popup is created, the cost and type are
				// stored on it for OnPopupYes_BuildSpecialFloor.
				if(mMenuMode == MenuMode.Special)
				{
					floorType = Floor.FloorType.Special;
					floorIndex = addFloorIndex;
					// Defaults to the dragon hatchery text for any type not listed.
					int itemID = (int)GameText.ID.DragonHatcherySpecialFloorPurchase;
					switch((SpecialFloor.SpecialFloorType)floorIndex)
					{
					case SpecialFloor.SpecialFloorType.UnicornHatchery:
						itemID = (int)GameText.ID.UnicornHatcherySpecialFloorPurchase;
						break;
					case SpecialFloor.SpecialFloorType.FairyGlen:
						itemID = (int)GameText.ID.FairyGlenSpecialFloorPurchase;
						break;
					case SpecialFloor.SpecialFloorType.OgreMuck:
						itemID = (int)GameText.ID.OgreMuckSpecialFloorPurchase;
						break;
					}
					
					int specialFloorCost = SpecialFloor.GetSpecialFloorCost((SpecialFloor.SpecialFloorType)floorIndex);
					Popup popup;
					if(PlayerData.instance.ValidateHardCurrencyPopup(out popup, specialFloorCost,
						                              GameText.BuildString((GameText.ID)itemID, specialFloorCost),
						                              OnPopupYes_BuildSpecialFloor))
					{
						popup.mPopupParameter = specialFloorCost;
						popup.mPopupParameter2 = floorIndex;
					}

				}
				else
				{
					// A normal build removes the indicator at once, builds with floor index -1 and
					// closes every menu.
					mFloor.DestroyTapIndicator();
					StartFloorConstruction(floorType, floorIndex, SpecialFloor.SpecialFloorType.Num);
					MenuManager.instance.CloseAllMenus();
				}

			}
		}
	}
	
	/// <summary>
	/// Runs when the player confirms the purchase: deducts the cost stored on the popup, then
	/// builds, records and reports the floor.
	/// </summary>
	void OnPopupYes_BuildSpecialFloor(Popup popup)
	{
		int floorIndex = (int)popup.mPopupParameter2;
		PlayerData.instance.SubtractHardMoney((int)popup.mPopupParameter, "Special floor", "DEBIT_IN_APP_PURCHASE");
		
		// A running reminder timer means the purchase came within the reminder window, so it is
		// logged with the floor type.
		if(mFloor.mSpecialFloorPRTimer > 0)
		{
			CFlurry.LogCustomEvent("PurchaseReminder", "Special Floor", (int)popup.mPopupParameter2, FloorManager.instance.GetFloorCount());
		}
		
		// HACK: Residential floor replacements here...
		if(floorIndex == (int)SpecialFloor.SpecialFloorType.OgreMuck ||
		   floorIndex == (int)SpecialFloor.SpecialFloorType.FairyGlen)
		{
			// Ogre and fairy floors are built as residential floors looked up by these names;
			// every other special type is built as a Special floor with its own index.
			string name = (floorIndex == (int)SpecialFloor.SpecialFloorType.OgreMuck) ? "OgreMuck" : "FairyGlen";
			int newFloorIndex = FloorData.instance.GetFloorByName(Floor.FloorType.Residential, name);
			StartFloorConstruction(Floor.FloorType.Residential, newFloorIndex, (SpecialFloor.SpecialFloorType)floorIndex);
		}
		else
		{
			StartFloorConstruction(Floor.FloorType.Special, floorIndex, (SpecialFloor.SpecialFloorType)floorIndex);
		}
		
		// Marked built so ConfigureSpecialFloorEntry shows it as purchased from then on.
		PlayerData.instance.MarkSpecialFloorBuilt(floorIndex);
		string noteToDevs = "Special Floor: " + ((SpecialFloor.SpecialFloorType)floorIndex).ToString();
		
		// Reports the gem spend with its cost and the type's name.
		GameEventHandler.GemPurchaseMsg message = new GameEventHandler.GemPurchaseMsg(GameEventHandler.MessageID.MadePurchaseWithGems,
		                                                                          (int)popup.mPopupParameter, noteToDevs);
		GameEventHandler.instance.HandleEvent(message);
		
		MenuManager.instance.CloseAllMenus();
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
		
		// Closing counts as viewing the list too, so EmptyFloor removes its indicator on the next
		// update.
		if(mShowedEnabledSpecialFloors)
		{
			PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorListViewed] = true;
		}
	}

	void OnPopupYes_RateGame(Popup popup)
	{
		popup.Close();
	}
	
	/// <summary>
	/// Sets the starburst and its text on each special entry. saleInfoIsValid ends true when the
	/// starburst is to be hidden: always when there is no sale, and during a sale when the entry
	/// has no pricing info or an empty sale text. Entries past the end of mAvailableSpecialFloors
	/// get no pricing info, so they stay hidden.
	/// </summary>
	void HandleSpecialFloorSale(bool isOnSale, string saleText)
	{
		bool saleInfoIsValid = !isOnSale;
		string controlName = "MenuStarburst0";
		for(int i = 0; i < mSpecialFloorPrefabSprite.Length; ++i)
		{
			saleInfoIsValid = !isOnSale;
			PackedSprite starburst = mSpecialFloorPrefabSprite[i].PackedSpriteEntry(ref controlName);
			if(starburst) 
			{
				int floorIndex = -1;
				if(i < mAvailableSpecialFloors.Length)
				{
					floorIndex = mAvailableSpecialFloors[i];
				}
				
				// pull pricing info
				PricingInfo pricingInfo = null;
				if(floorIndex > -1)
				{
					string floorKeyName = SpecialFloor.GetSpecialFloorKeyName((SpecialFloor.SpecialFloorType)floorIndex);
					pricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo(floorKeyName, "OtherPricing");
				}
				
				// CRAP CRAP CRAP!!!!!!!!!!!!!!!!!
				Transform t = starburst.transform;
				// Example: during a sale with non-empty pricing text, the flag becomes false, so
				// the starburst is shown at z -0.05 and given that text.
				if(saleInfoIsValid == false) 
				{ 
					saleInfoIsValid = (pricingInfo != null ? pricingInfo.GetSaleStarburstText().Length <= 0 : true);
				}
				else 
				{ 
					saleInfoIsValid = true; 
				}
				Vector3 pos = t.localPosition;
				pos.z = (saleInfoIsValid ? 1.0f : -0.05f); // so that it renders behind the title text
				t.localPosition = pos;
				// end CRAP CRAP CRAP!!!!!!!!!!!!!!!!!
				mPrefabSprite.HideWithParticle(starburst, saleInfoIsValid); // false to show, true to hide;
				starburst.gameObject.active = !saleInfoIsValid;
				
				
				// Starburst text
				SpriteText tinyText = mSpecialFloorPrefabSprite[i].SpriteTextEntry("starburstText0");
				if(tinyText)
				{
					tinyText.Hide(saleInfoIsValid);
					tinyText.gameObject.active = !saleInfoIsValid;
					if(saleInfoIsValid == true) 
					{ 
						tinyText.Text = string.Empty;
					}
					else
					{
						tinyText.Text = pricingInfo != null ? pricingInfo.GetSaleStarburstText() : string.Empty;
					}
				}
				
			}
		}
	}

	/// <summary>
	/// Applies the menu-level sale visuals. With no menu info or no sale, the big and small
	/// starbursts and the timer are hidden and their texts cleared. During a sale, each starburst
	/// is shown only if it has text, and the timer only if the menu info asks for one.
	/// </summary>
	void HandleMenuInfoSales()
	{
		string controlName = "MenuStarburstBig";
		PackedSprite superStarburst = mPrefabSprite.PackedSpriteEntry(ref controlName);
		controlName = "MenuStarburst0Sale";
		PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref controlName);
		UIButton timerButton = mPrefabSprite.ButtonEntry("timer");
		
		if(mMenuInfo == null)
		{ // empty / default
			if(superStarburst) 
			{ 
				mPrefabSprite.HideWithParticle(superStarburst, true); // false to show, true to hide;
			}
			if(starburst) 
			{ 
				mPrefabSprite.HideWithParticle(starburst, true); // false to show, true to hide;
			}
			if(timerButton) 
			{ 
				timerButton.Hide(true); // false to show, true to hide;;
			}
			
			mPrefabSprite.SetText("starburstBig", string.Empty);
			mPrefabSprite.SetText("starburst0", string.Empty);
			mPrefabSprite.SetText("TimerText", string.Empty);
		}
		else
		{ // sales info
			string starburstText = string.Empty;
			if(mMenuButtonInfo != null)
			{
				starburstText = mMenuButtonInfo.GetStarburstText();
			}
			// Special entries are refreshed first, in special mode only, since the entry array
			// exists only there.
			if(mMenuMode == MenuMode.Special)
			{
				HandleSpecialFloorSale(mIsSaleGoingOn, starburstText);
			}
			string superStarburstText = mMenuInfo.GetStarburstText();
			if(mIsSaleGoingOn == true)
			{
				// starburst
				if(superStarburst)
				{
					if(superStarburstText.Length > 0) 
					{ 
						mPrefabSprite.HideWithParticle(superStarburst, false); // false to show, true to hide;
						mPrefabSprite.SetText("starburstBig", superStarburstText);
					}
					else
					{
						mPrefabSprite.HideWithParticle(superStarburst, true); // false to show, true to hide;
						mPrefabSprite.SetText("starburstBig", string.Empty);
					}
				}
				if(starburst)
				{
					if(starburstText.Length > 0) 
					{ 
						mPrefabSprite.HideWithParticle(starburst, false); // false to show, true to hide;
						mPrefabSprite.SetText("starburst0", starburstText);
					}
					else 
					{
						mPrefabSprite.HideWithParticle(starburst, true); // false to show, true to hide;
						mPrefabSprite.SetText("starburst0", string.Empty);
					}
				}
				if(timerButton)
				{
					if(mMenuInfo.mShowTimer == true)
					{
						timerButton.Hide(false); // false to show, true to hide;
						mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
					}
					else
					{
						timerButton.Hide(true); // false to show, true to hide;
						mPrefabSprite.SetText("TimerText", string.Empty);
					}
				}
			}
			else
			{ // empty / default
				if(superStarburst) 
				{ 
					mPrefabSprite.HideWithParticle(superStarburst, true); // false to show, true to hide;
				}
				if(starburst) 
				{ 
					mPrefabSprite.HideWithParticle(starburst, true); // false to show, true to hide;
				}
				if(timerButton) 
				{ 
					timerButton.Hide(true); // false to show, true to hide;
				}
				
				mPrefabSprite.SetText("starburstBig", string.Empty);
				mPrefabSprite.SetText("starburst0", string.Empty);
				mPrefabSprite.SetText("TimerText", string.Empty);
			}
		}
	}
}
