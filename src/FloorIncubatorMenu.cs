/*
 * Presents the menu for a dragon or unicorn hatchery floor with a single incubator. The
 * constructor reads dynamic pricing and sticker settings by floor type, sets up the sale visuals,
 * builds the incubator entry and, when a bundle pack is active for the matching egg, a bundle
 * button. Update polls sale state while the incubator is empty and refreshes the entry, the bundle
 * pack and the move-floor helper. Tapping the entry buys an egg, offers a paid hurry, or hatches,
 * depending on incubator state. Purchases go through hard-currency popups that carry the price and
 * slot index to their yes callbacks.
 */
using UnityEngine;

internal class FloorIncubatorMenu : BaseMenu
{
	/// <summary>
	/// Sized for one incubator; only slot 0 is ever created or updated.
	/// </summary>
	private readonly MenuIncubatorEntry[] mMenuIncubatorEntry = new MenuIncubatorEntry[1];
	private readonly FloorIncubatorManager mFloorIncubatorManager;
	private readonly IncubatorFloor mFloor;
	
	// Dynamic pricing
	private MenuInfo mMenuInfo;
	bool mIsSaleGoingOn;
	
	// support for testing button stickers
	private ButtonStickerInfo mStickerInfo;

	// bundle pack
	protected readonly MoveFloorButtonHelper mMoveFloorButtonHelper;

	private MenuBundlePack mMenuBundlePack;
	
	private FloorIncubatorMenu(FloorIncubatorManager floorIncubatorMgr)
		: base(UIHelper.MenuPrefab.Hatchery)
	{
		// constructor
		mFloorIncubatorManager = floorIncubatorMgr;
		mFloor = floorIncubatorMgr.mFloor;

		// Num is kept when the floor is neither hatchery type, and is then what
		// GetActiveBundlePack is asked for.
		BundlePack.BundleItem bundleItem = BundlePack.BundleItem.Num;

		// Grab the dynamic pricing if applicable
		switch(mFloor.GetSpecialFloorType)
		{
		case SpecialFloor.SpecialFloorType.DragonHatchery:
			mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("HatcheryMenuKey", "Menus", -1);
			mStickerInfo = DynamicValueGrabber.instance.GetStickerInfo("HatcherySticker", "HatcheryMenu", -1);
			bundleItem = BundlePack.BundleItem.DragonEgg;
			break;
		case SpecialFloor.SpecialFloorType.UnicornHatchery:
			mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("UnicornHatcheryMenuKey", "Menus", -1);
			mStickerInfo = DynamicValueGrabber.instance.GetStickerInfo("UnicornHatcherySticker", "HatcheryMenu", -1);
			bundleItem = BundlePack.BundleItem.UnicornEgg;
			break;
		}
		
		mPrefabSprite.SetText("ptitle", mFloor.GetFloorName);
		// Without menu info there is no sale to track.
		mIsSaleGoingOn = (mMenuInfo != null) ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId) : false ;

		string spriteName = "dragonPic";
		PackedSprite lSprite = mPrefabSprite.PackedSpriteEntry(ref spriteName);
		
		if (lSprite != null)
		{
			switch(mFloor.GetSpecialFloorType)
			{
			case SpecialFloor.SpecialFloorType.UnicornHatchery:
				// The unicorn hatchery reuses the dragon picture slot, showing frame 1 of
				// animation 0 raised by 0.02 in local Y.
				lSprite.PlayAnim(0);
				lSprite.SetCurFrame(1);
				Vector3 v = lSprite.transform.localPosition;
				v[1] += 0.02f;
				lSprite.transform.localPosition = v;
				break;
			}
		}
		
		// only on purchase if the state is empty of the incubator
		if (mFloorIncubatorManager.Incubator.GetState() != Incubator.IncubatorState.Empty)
		{
			mIsSaleGoingOn = false;
		}

		// This call follows the empty-state check, so a busy incubator shows no sale starburst or
		// timer.
		HandleMenuInfoSales();
		
		UpdateIncubatorEntry();
		
		mMoveFloorButtonHelper = new MoveFloorButtonHelper(mFloor, mPrefabSprite.ButtonEntry("MoveFloor"));
		
		ActiveBundlePack lActiveBundlePack = BundlePackManager.instance.GetActiveBundlePack(bundleItem);
		
		UIButton lBundlePackButton = mPrefabSprite.ButtonEntry("sell0");
		if (lActiveBundlePack == null)
		{
			// The sell0 button must exist in the prefab, since its gameObject is read in both
			// branches.
			GameObject.DestroyImmediate(lBundlePackButton.gameObject);
		}
		else
		{
			mMenuBundlePack = new MenuBundlePack(lActiveBundlePack);
			mMenuBundlePack.InitBudlePackEntry(lBundlePackButton.gameObject, true);

			// The manager holds one callback; CloseMenu resets it to null so a later purchase does
			// not call back into this closed menu.
			BundlePackManager.instance.SetOnPurchaseCallback(OnBundlePackPurchase);
		}
	}
	
	/// <summary>
	/// The constructor is private, so callers go through here; the new instance is not stored.
	/// </summary>
	public static void SpawnIncubatorMenu(FloorIncubatorManager floorIncubatorMgr)
	{
		new FloorIncubatorMenu(floorIncubatorMgr);
	}
	
	private void UpdateIncubatorEntry()
	{
		int incubatorIndex = 0;
		Incubator.IncubatorState state = mFloorIncubatorManager.GetState();
		
		// The entry is built on the first call; later calls, such as from OnMenuRestore, only
		// reconfigure it.
		if (mMenuIncubatorEntry[incubatorIndex] == null)
		{
			int icon = MenuIncubatorEntry.GetIconForIncubatorState(state, mFloorIncubatorManager.mFloor.GetSpecialFloorType);
			
			string incubatorLabel = "Egg";
			switch (mFloorIncubatorManager.mFloor.GetSpecialFloorType)
			{
			case SpecialFloor.SpecialFloorType.DragonHatchery:
				incubatorLabel = GameText.GetString(GameText.ID.HatcheryIncubationObjectName);
				break;
			case SpecialFloor.SpecialFloorType.UnicornHatchery:
				incubatorLabel = GameText.GetString(GameText.ID.HatcheryIncubationObjectName);
				break;
			}
			mMenuIncubatorEntry[incubatorIndex] = new MenuIncubatorEntry(
				mPrefabSprite, incubatorLabel, incubatorIndex, icon, InputDelegate_ProductButton, 
				mFloorIncubatorManager.mFloor.GetSpecialFloorType);
		}
		
		// configure all existing incubators to match the floors description
		mMenuIncubatorEntry[incubatorIndex].Configure(state, (incubatorIndex < 1), mFloorIncubatorManager.mFloor);
		mMenuIncubatorEntry[incubatorIndex].Update(mFloorIncubatorManager, false);
	}
	
	public override void OnMenuRestore()
	{
		base.OnMenuRestore();
		
		// configure all existing incubators to match the floors description
		UpdateIncubatorEntry();
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
		
		if (mMenuBundlePack != null)
		{
			mMenuBundlePack.DisablePurchasing = true;
		}

		BundlePackManager.instance.SetOnPurchaseCallback(null);
	}
	
	public override void Update()
	{
		base.Update();
		
		// Sales are polled only while the incubator is empty, matching the constructor rule that a
		// sale shows only when an egg can be bought.
		if (mMenuInfo != null && (mFloorIncubatorManager.Incubator.GetState() == Incubator.IncubatorState.Empty))
		{
			bool isSaleGoingOn = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId);
			
			// Sale visuals are redrawn only when the sale flips, for example when an event ends
			// while the menu is open; the timer text still refreshes every frame below.
			if (isSaleGoingOn != mIsSaleGoingOn)
			{
				mIsSaleGoingOn = isSaleGoingOn;
				HandleMenuInfoSales();
			}
			
			if (isSaleGoingOn)
			{
				if (mMenuInfo.mShowTimer)
				{
					mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
				}
			}
		}
		
		// update incubator mMenuIncubatorEntry
		if (mMenuIncubatorEntry[0] != null)
		{
			mMenuIncubatorEntry[0].Update(mFloorIncubatorManager, false);
		}
		
		if (mMenuBundlePack != null)
		{
			// When Update returns true, the pack is destroyed and dropped so later frames skip it.
			bool lDestroyPack = mMenuBundlePack.Update();
			
			if (lDestroyPack)
			{
				mMenuBundlePack.Destroy();
				mMenuBundlePack = null;
			}
		}

		mMoveFloorButtonHelper.Update();
	}
	
	private void HandleMenuInfoSales()
	{
		// set the new state of the sales prefab sprites
		if (mMenuInfo != null)
		{
			string kStarburstName = "MenuStarburstBig";
			PackedSprite saleStarPS = mPrefabSprite.PackedSpriteEntry(ref kStarburstName);
			
			// old timer element
			UIButton timerbg = mPrefabSprite.ButtonEntry("timer");
			string saleText = mMenuInfo.GetStarburstText();
			
			if (mIsSaleGoingOn)
			{
				if (saleStarPS)
				{
					// An empty starburst string hides the starburst even while a sale runs.
					if (saleText.Length > 0)
					{
						mPrefabSprite.HideWithParticle(saleStarPS, false);
						mPrefabSprite.SetText("starburstBig", saleText);
					}
					else
					{
						mPrefabSprite.HideWithParticle(saleStarPS, true);
						mPrefabSprite.SetText("starburstBig", string.Empty);
					}
				}
				
				if (timerbg)
				{
					if(mMenuInfo.mShowTimer)
					{
						timerbg.Hide(false);
						mPrefabSprite.SetText ("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
					}
					else
					{
						timerbg.Hide(true);
						mPrefabSprite.SetText ("TimerText", string.Empty);
					}
				}
			}
			else
			{
				if (saleStarPS)
				{
					mPrefabSprite.HideWithParticle(saleStarPS, true);
				}
				if (timerbg)
				{
					timerbg.Hide(true);
				}
				mPrefabSprite.SetText("starburstBig", string.Empty);
				mPrefabSprite.SetText("TimerText", string.Empty);
			}
		}
		
		// support for testing button stickers
		if (mStickerInfo != null)
		{
			// reset the starburst first
			string ksStarburst = "MenuStarburst0Sale";
			PackedSprite psStarburst = mPrefabSprite.PackedSpriteEntry(ref ksStarburst);
			mPrefabSprite.SetText("starburst0", string.Empty);
			
			if (psStarburst != null)
			{
				mPrefabSprite.HideWithParticle(psStarburst, true);
			}				
			
			// show stickers if appropriate
			if (mIsSaleGoingOn && 
			    DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mStickerInfo.mSaleEventId) &&
			    (psStarburst != null) && (mStickerInfo.GetStarburstText().Length > 0))
			{
				// The sticker needs both the menu sale and its own sale event running, plus
				// non-empty text.
				mPrefabSprite.SetText("starburst0", mStickerInfo.GetStarburstText());
				mPrefabSprite.HideWithParticle(psStarburst, false);
			}
		}
	}
	
	private void InputDelegate_ProductButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Select");
			
			// Data holds the slot index that MenuIncubatorEntry stored on its button; it travels
			// through the popup as mPopupParameter2.
			int index = (int)ptr.targetObj.Data;
			
			Incubator.IncubatorState state = mFloorIncubatorManager.GetState ();
			switch (state)
			{
			case Incubator.IncubatorState.Empty:
				HandlePurchaseEggAttempt(index);
				break;
			case Incubator.IncubatorState.Incubating:
				int hurryCost = mFloorIncubatorManager.Incubator.GetHurryCost ();
				Popup popup;

				{
					string incubatorLabel = "egg";
					switch (mFloorIncubatorManager.mFloor.GetSpecialFloorType)
					{
					case SpecialFloor.SpecialFloorType.DragonHatchery:
						incubatorLabel = GameText.GetString(GameText.ID.HatcheryIncubationObjectName);
						break;
					case SpecialFloor.SpecialFloorType.UnicornHatchery:
						incubatorLabel = GameText.GetString(GameText.ID.HatcheryIncubationObjectName);
						break;
					}
					// When validation succeeds, the cost and slot index are stored on the popup
					// because the yes callback receives only the popup.
					if (PlayerData.instance.ValidateHardCurrencyPopup(out popup, hurryCost, GameText.BuildString(GameText.ID.HurryIncubatorObjectProduction, incubatorLabel, hurryCost), OnPopupYes_HurryEgg))
					{
						popup.mPopupParameter = hurryCost;
						popup.mPopupParameter2 = index;
					}
				}
				break;
			case Incubator.IncubatorState.ReadyToHatch:
				// Tapping a ready egg hatches it and closes the menu.
				mFloorIncubatorManager.mIncubator.SetReadyToHatch();
				mFloorIncubatorManager.mIncubator.HandleIncubatorObjectSelected();
				CloseMenu();
				break;
			}
		}
	}

	private void OnPopupYes_HurryEgg(Popup popup)
	{
		// The cost is read back from the popup rather than recomputed, so the charge matches the
		// price that was shown.
		int hurryCost = (int)popup.mPopupParameter;
		
		PlayerData.instance.SubtractHardMoney(hurryCost, "Hastened egg hatch", "DEBIT_IN_APP_PURCHASE");
		mFloorIncubatorManager.HurryIncubation();
		// The purchase-reminder event is logged only when mHurryPRTimer is positive after
		// hurrying.
		if (mFloorIncubatorManager.mIncubator.mHurryPRTimer > 0.0f)
		{
			CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Egg Incubation", hurryCost, FloorManager.instance.GetFloorCount());
		}
		GameEventHandler.IntMsg msgIntParam = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurryEggIncubation,  hurryCost);
		GameEventHandler.instance.HandleEvent(msgIntParam);
		CloseMenu();
	}

	private void HandlePurchaseEggAttempt(int index)
	{
		// The price comes from the floor; the blurb falls back to "Buy" for any other floor type.
		int productPrice = mFloor.GetEggPurchasePrice();
		
		Popup popup;
		string blurb = "Buy";
		switch (mFloorIncubatorManager.mFloor.GetSpecialFloorType)
		{
		case SpecialFloor.SpecialFloorType.DragonHatchery:
			blurb = GameText.BuildString(GameText.ID.PurchaseDragonEgg, productPrice);
			break;
		case SpecialFloor.SpecialFloorType.UnicornHatchery:
			blurb = GameText.BuildString(GameText.ID.PurchaseUnicornEgg, productPrice);
			break;
		}
		if (PlayerData.instance.ValidateHardCurrencyPopup(out popup, productPrice, blurb, OnPopupYes_PurchaseEgg))
		{
			popup.mPopupParameter = productPrice;
			popup.mPopupParameter2 = index;
		}
	}
	
	private void OnPopupYes_PurchaseEgg(Popup popup)
	{
		int productPrice = (int)popup.mPopupParameter;
		
		PlayerData.instance.SubtractHardMoney(productPrice, "Egg", "DEBIT_IN_APP_PURCHASE");
		
		int index = (int)popup.mPopupParameter2;
		// The manager's indexer picks the incubator by the slot index stored on the popup.
		mFloorIncubatorManager[index].CreateEggForIncubator(false);
		
		// Any floor other than the dragon hatchery maps to UnicornEgg here.
		BundlePackManager.instance.RemoveBundlePackPopup((mFloor.GetSpecialFloorType == SpecialFloor.SpecialFloorType.DragonHatchery)?
			BundlePack.BundleItem.DragonEgg:
			BundlePack.BundleItem.UnicornEgg);
		
		CloseMenu();
	}

	private void OnBundlePackPurchase(ActiveBundlePack pack)
	{
		// Closing also clears this callback from the bundle manager.
		CloseMenu();
	}
}
