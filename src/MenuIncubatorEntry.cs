/*
 * Drives the widgets of one incubator slot inside the hatchery menu prefab. The constructor finds
 * the slot's button and related texts and buttons by names suffixed with the slot index, attaches
 * an icon sprite, and stores the index in the button's Data for the tap handler. Configure hides
 * every optional widget, then shows the ones that fit the given state. Update reconfigures only
 * when the state changes and otherwise advances the progress bar and remaining time.
 * GetIconForIncubatorState maps state and floor type to an atlas frame index.
 */
using System.Text;

using UnityEngine;

internal class MenuIncubatorEntry
{
	private readonly PrefabSprite mPrefabSprite;
	public Incubator.IncubatorState mState;
	private readonly int mProductIndex;
	private SpecialFloor.SpecialFloorType mFloorType;
	
	private readonly SpriteText mDesc;
	private readonly UIButton mButton;
	private readonly UIButton mGem;
	private readonly UIButton mBuyEggGem;
	private readonly SpriteText mBuy;
	private readonly SpriteText mTime;
	private readonly SimpleSprite mProductIcon;
	private readonly UIButton mFillBox;
	private readonly UIProgressBar mProgressBar;
	
	public MenuIncubatorEntry(PrefabSprite prefabSprite, string productName, int productIndex, int productIconIndex, EZInputDelegate buttonDelegate, SpecialFloor.SpecialFloorType floorType)
	{
		mPrefabSprite = prefabSprite;
		mProductIndex = productIndex;
		mFloorType = floorType;
		
		mButton = prefabSprite.ButtonEntry("PButton" + productIndex);
		// All widget fields stay null when the prefab has no PButton for this index.
		if (mButton != null)
		{
			// icon
			mProductIcon = SpriteAtlasManager.CreateSimpleSprite(new Vector3(0, 0, 0), SpriteAtlasManager.Atlas.Main, productIconIndex);
			mProductIcon.transform.parent = mButton.transform;
			mProductIcon.transform.localPosition = new Vector3(-0.199f, 0, -0.1f);
			
			// The dragon text is the default; any floor type other than unicorn keeps it.
			GameText.ID longNameTextId = GameText.ID.IncubatorTextDragon;
			switch (mFloorType)
			{
			case SpecialFloor.SpecialFloorType.DragonHatchery:
				break;
			case SpecialFloor.SpecialFloorType.UnicornHatchery:
				longNameTextId = GameText.ID.IncubatorTextUnicorn;
				break;
			}
			mPrefabSprite.SpriteTextEntry("LengthyDescriptiveText").Text = GameText.GetString(longNameTextId);
			mDesc = mPrefabSprite.SpriteTextEntry("pdesc" + mProductIndex);
			mDesc.Text = productName;
			
			mFillBox = prefabSprite.ButtonEntry("fillBox" + productIndex);
			
			mProgressBar = mButton.GetComponentInChildren<UIProgressBar>();
			if (mProgressBar != null)
			{
				mProgressBar.Value = 0;
			}

			mGem = mPrefabSprite.ButtonEntry("pgem" + mProductIndex);
			mTime = mPrefabSprite.SpriteTextEntry("ptime" + mProductIndex);
			
			mBuyEggGem = mPrefabSprite.ButtonEntry("pgem_buy" + mProductIndex);
			// The buy price starts hidden; Configure shows it only for an empty, usable incubator.
			mBuyEggGem.Hide(true);
			mBuyEggGem.spriteText.Hide(true);
			
			mBuy = mPrefabSprite.SpriteTextEntry("buy" + productIndex);
			
			// FloorIncubatorMenu reads this back as the slot index on tap.
			mButton.Data = productIndex;
			mButton.SetInputDelegate(buttonDelegate);
		}
	}
	
	public void Configure(Incubator.IncubatorState state, bool isAvailableToUse, IncubatorFloor floor)
	{
		// only configure the first mMenuIncubatorEntry
		if (mProductIndex > 0)
		{
			return;
		}
		
		// Every state-dependent widget starts hidden, so each case below only has to show what it
		// needs.
		mGem.Hide(true);
			mGem.spriteText.Hide(true);
		mBuyEggGem.Hide(true);
			mBuyEggGem.spriteText.Hide(true);
		mBuy.Hide (true);
		mTime.Hide(true);
		
		// Storing the state lets Update skip reconfiguring until the state changes.
		mState = state;
		switch(state)
		{
		case Incubator.IncubatorState.Empty:
			if (isAvailableToUse)
			{
				mDesc.Hide(true);
				mBuyEggGem.Hide(false);
					mBuyEggGem.Text = floor.GetEggPurchasePrice().ToString();
					mBuyEggGem.spriteText.Hide(false);

				switch (mFloorType)
				{
				case SpecialFloor.SpecialFloorType.DragonHatchery:
					mBuy.Text = GameText.GetString(GameText.ID.BuyEgg);
					break;
				case SpecialFloor.SpecialFloorType.UnicornHatchery:
					mBuy.Text = GameText.GetString(GameText.ID.BuyEgg);
					break;
				}
				mBuy.Hide(false);
				mProductIcon.Hide(false);
			}
			// When the slot is not available, the description and icon are left as they were.
			mTime.Hide(true);
			mProgressBar.Value = 0;
			mFillBox.Hide(true);
			break;
		case Incubator.IncubatorState.Incubating:
			mGem.Hide(false);
				mGem.spriteText.Hide(false);
				mGem.Text = floor.IncubatorManager().Incubator.GetHurryCost() + " " + GameText.GetString(GameText.ID.Hurry);
				Utils.ScaleSpriteText(mGem.spriteText);
			mFillBox.Hide(false);
			mTime.Hide (false);
			break;
		case Incubator.IncubatorState.ReadyToHatch:
			mGem.Hide(true);
				mGem.spriteText.Hide(true);
				mBuyEggGem.spriteText.Hide(false);
				mBuyEggGem.Text = GameText.GetString(GameText.ID.TapToHatch);
					// The tap-to-hatch label is moved to x = -0.025, and no later state moves it
					// back.
					Vector3 v = mBuyEggGem.spriteText.transform.localPosition;
					v.x = -0.025f;
					mBuyEggGem.spriteText.transform.localPosition = v;
			mTime.Hide(true);
			mProgressBar.Value = 0;
			mFillBox.Hide(true);
			break;
		case Incubator.IncubatorState.Hatching:
		case Incubator.IncubatorState.Hatched:
			mGem.Hide(true);
				mGem.spriteText.Hide(true);
			// Hatching and Hatched hide the whole button, so the entry no longer shows a tap
			// target.
			mButton.Hide(true);
			mTime.Hide(true);
			mFillBox.Hide(true);
			mProductIcon.Hide(true);
			mDesc.Hide(true);
			break;
		}

		// The icon frame is refreshed for every state; a dragon hatchery shows frame 98 while
		// empty or incubating and 99 once the egg is ready.
		mProductIcon.SetUVs(SpriteAtlasManager.GetSpriteFrame(SpriteAtlasManager.Atlas.Main, GetIconForIncubatorState(state, floor.GetSpecialFloorType)));
	}
	
	public void Update(FloorIncubatorManager floorIncubatorManager, bool eggJustPutInIncubator)
	{
		Incubator.IncubatorState state = floorIncubatorManager.GetState();
		// An empty incubator with eggJustPutInIncubator set is reconfigured even though the state
		// did not change.
		if (state != mState || (state == Incubator.IncubatorState.Empty && eggJustPutInIncubator ==  true))
		{
			Configure(state, true, floorIncubatorManager.mFloor);
		}
		
		if (mState == Incubator.IncubatorState.Incubating)
		{
			float percentComplete = floorIncubatorManager.PercentIncubated();
			
			// The time text is recomputed only when the percentage moves.
			if (mProgressBar.Value != percentComplete)
			{
				mProgressBar.Value = percentComplete;
				
				float t = floorIncubatorManager.mIncubator.mTimer;
				t /= 60;   //seconds to game minutes
				// A timer of 300 becomes 5 before formatting.
				string tStr = Utils.TimeToString(t, true);
				
				if (tStr != mTime.Text)
				{
					mTime.Text = tStr;
				}
			}
		}
	}

	public static int GetIconForIncubatorState(Incubator.IncubatorState state, SpecialFloor.SpecialFloorType specialFloorType)
	{
		// Any state or floor type not listed returns 0.
		int iconIndex = 0;
		switch (state)
		{
		case Incubator.IncubatorState.Empty:
		case Incubator.IncubatorState.Incubating:
			switch (specialFloorType)
			{
			case SpecialFloor.SpecialFloorType.DragonHatchery:
				iconIndex = 98;
				break;
			case SpecialFloor.SpecialFloorType.UnicornHatchery:
				iconIndex = 191;
				break;
			}
			break;
		case Incubator.IncubatorState.ReadyToHatch:
		case Incubator.IncubatorState.Hatching:
		case Incubator.IncubatorState.Hatched:
			switch (specialFloorType)
			{
			case SpecialFloor.SpecialFloorType.DragonHatchery:
				iconIndex = 99;
				break;
			case SpecialFloor.SpecialFloorType.UnicornHatchery:
				iconIndex = 192;
				break;
			}
			break;
		}
		return iconIndex;
	}
}
