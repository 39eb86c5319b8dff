/*
 * Runs a shop floor that stocks and sells up to three products, and the status sprites that show
 * its stock. ProductFloor creates a FloorProductManager in InitFloor, advances it every
 * UpdateFloor, and gets state changes back through HandleProductStateChange. That method turns
 * each state into worker wander timing, gate animations, rewards and an icon state. Gates are
 * taken from and returned to pools in FloorData as the floor enters or leaves view.
 * FloorStatusIcon and ProductStockStatus build their sprites once, are parented under the floor's
 * status sprites on attach, and are unparented and hidden on detach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Floor subclass whose product logic lives in mFloorProductManager; this class mostly reacts to
/// that manager's state and to visibility changes.
/// </summary>
public class ProductFloor : Floor
{
	public const float kIconScale               = 0.6f;
	/// <summary>
	/// Horizontal spacing between coin effects, so several products earning at once don't overlap.
	/// </summary>
	private const float kCoinXOffset			= 1.0f;		
	private const float kCoinYOffset			= 1.0f;
	private const float kEarningsLifeTime		= 1.5f;

	/// <summary>
	/// Created in InitFloor, so every other member assumes InitFloor has already run.
	/// </summary>
	protected	FloorProductManager				mFloorProductManager;
	
	// floor status icon
	private		ProductFloorStatusIcon			mProductIcon;
	/// <summary>
	/// Pooled gate object, borrowed from FloorData and returned through FreeProductFloorGate; null
	/// while the floor holds none.
	/// </summary>
	private		GameObject						mGate;	
	/// <summary>
	/// Set when the gate's "open" animation starts; UpdateFloor polls it and returns the gate to
	/// the pool once the animation ends.
	/// </summary>
	private		bool							mDestroyGate			= false;
	/// <summary>
	/// Gates are only shown or hidden on view changes after this is true; a loaded game sets it
	/// directly.
	/// </summary>
	private		bool							mCameraIntroComplete	= false;	

	private		bool							mIsPowerFloor			= false;
	/// <summary>
	/// Pooled overlay shown together with the gate; its presence also marks the gate as currently
	/// shown in OnInView and OnNotInView.
	/// </summary>
	private		GameObject						mAlphaGate;
	
	
	/// <summary>
	/// Base init must run first. A floor whose entry is flagged not to be built randomly becomes a
	/// power floor with a per-type sell price modifier. For example, Retail gets 3 and Service gets
	/// 1, while a Food floor with index 11 is cleared back to a normal floor. A modifier of 0 is
	/// never passed on, so types outside the switch keep the manager's default.
	/// </summary>
	public override void InitFloor( FloorType floorType, int floorNumber, FloorData.FloorDetails details )
	{
		base.InitFloor( floorType, floorNumber, details );
		
		mFloorProductManager = new FloorProductManager();
		mFloorProductManager.Init( this );
		
		mProductIcon = new ProductFloorStatusIcon( this );

		mIsPowerFloor = details.mEntry.mNotToBeBuildRandomly;
		if(mIsPowerFloor)
		{
			//set the product modifier
			int sellMod = 0;
			switch(floorType)
			{
				case Floor.FloorType.Food:
				if(details.mIndex == 11)
					mIsPowerFloor = false;
				else
					sellMod = 2;
				break;
				case Floor.FloorType.Service:
					sellMod = 1;
				break;
				case Floor.FloorType.Recreation:
					sellMod = 3;
				break;
				case Floor.FloorType.Retail:
					sellMod = 3;
					break;
				case Floor.FloorType.Creative:
					sellMod = 2;
					break;
			}
			if(sellMod != 0)
				mFloorProductManager.SetSellPriceModifier(sellMod);
		}



		// Saved games skip this because Load and LoadFromPlayerPrefs set the icon state after the
		// product data is restored.
		if(!SaveManager.IsLoadingSavedGame)
		{
			// set the initial product icon state for a newly built floor
			DetermineInitialProductIconState();
		}

	}

	// I've got to determine the initial state here because it's too soon to do it when the floor product manager is initialized...
	private void DetermineInitialProductIconState()
	{	
		// Routes the current state through the normal change handler, so a fresh floor gets the
		// same icon and gate setup as a live change.
		FloorProduct.State state = mFloorProductManager.GetProductState();
		HandleProductStateChange(state);
	}
	
	/// <summary>
	/// After a worker leaves, and only while nothing is stocking, each remaining worker whose
	/// product is selling gets a fresh wander delay. The loop is capped by the smaller of product
	/// count and citizen count, so indices stay valid in both lists.
	/// </summary>
	public override void RemoveCitizen( Citizen citizen )
	{
		base.RemoveCitizen( citizen );
		
		if ( ! mFloorProductManager.IsAnyProductStocking() )
		{
			int numIdleElves = Mathf.Min( mFloorProductManager.NumProducts(), mCitizens.Count );
			for ( int index = 0; index < numIdleElves; index++ )
			{
				// only do it for the ones that are selling
				if(mFloorProductManager.IsProductSelling(index) && mCitizens[index] != null)
				{
					// The bonus starts at 1 and is scaled by active modifiers, then clamped to the
					// threshold so 1/sellBonus stays finite. A bonus of 2 gives a wander factor of
					// 0.5.
					float sellBonus = 1f;
					mFloorProductManager.mProductModifierMgr.ApplySellBonusModifier(ref sellBonus);
					if(sellBonus < (GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD)) //5 percent
						sellBonus = GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD;
					mCitizens[index].Controller.BoredToWander(1.0f/sellBonus);
				}
			}
		}
	}
	
	protected override void OnFloorUpgrade()
	{
	    // Records the upgrade time on the player before the manager applies its own upgrade
	    // effects.
	    PlayerData.instance.mLastFloorUpgradePR = DateTime.Now;
		mFloorProductManager.OnFloorUpgrade();
	}
	
	public override void UpdateFloor( bool isVisible )
	{
		base.UpdateFloor( isVisible );
		
		mFloorProductManager.Update();
		
		// The gate is freed only after its "open" animation stops playing, so the player sees it
		// lift first. If the gate is already gone, the flag is simply cleared.
		if (mDestroyGate)
		{
			if(mGate)
			{
				Animation gateAnim = mGate.GetComponentInChildren<Animation>();
				if(gateAnim && !gateAnim.IsPlaying("open"))
				{
					FloorData.instance.FreeProductFloorGate(mGate);
					mGate = null;
					mDestroyGate = false;
				}
			}
			else
				mDestroyGate = false;
		}
		
		// The icon only animates while the floor is in view, since it is detached otherwise.
		if ( mInView && mProductIcon != null )
		{			
			mProductIcon.Update();
		}
	}
	
	//
	// Floor Visibility
	//
	protected override void OnInView()
	{
		base.OnInView();

		// The closed gate is shown when nothing is selling. The missing alpha gate check keeps it
		// from being fetched twice from the pool.
		if (mCameraIntroComplete && !mAlphaGate && !mFloorProductManager.IsAnyProductSelling())
		{
			HideAlphaGate(false);
		}
		
		mProductIcon.AttachToFloor();
	}
	
	protected override void OnNotInView()
	{
		base.OnNotInView();
	
		// Returns the pooled gates when leaving view. While out of view, HideAlphaGate frees the
		// gate at once instead of animating it.
		if (mCameraIntroComplete && mAlphaGate)
		{
			HideAlphaGate(true);
		}
		
		if ( mProductIcon != null )
		{
			mProductIcon.DetachFloor();
		}
	}
	
	/// <summary>
	/// Offline catch-up is handled entirely by the product manager; the returned int is its value
	/// unchanged.
	/// </summary>
	public override int UpdateSinceLastPlay( int seconds, bool projection=false) 
	{
		return mFloorProductManager.UpdateSinceLastPlay( seconds, projection );
	}

	/// <summary>
	/// Central handler called with the manager's new state. wizardStock is -1 for a normal change,
	/// or the slot index a wizard just stocked, which the icon uses to animate that slot. Every
	/// branch sets prodManagerState to the incoming state, and the icon is updated at the end.
	/// </summary>
	public void HandleProductStateChange( FloorProduct.State newState, int wizardStock = -1 )
	{
		bool handledState	= true;
		
		FloorProduct.State prodManagerState	= FloorProduct.State.None;
		int stockingIndex					= 0;
		int stockingIcon					= 0;
	
		switch( newState )
		{
			// Out of stock closes the gate with its animation, but only while the floor is
			// visible.
			case FloorProduct.State.OutOfStock:
				prodManagerState = FloorProduct.State.OutOfStock;
				
				if (mInView)
				{
					HideClosedAlphaGate( false );
				}
				break;
			
			case FloorProduct.State.WaitingToSell:
				prodManagerState = FloorProduct.State.WaitingToSell;
				break;

			case FloorProduct.State.Selling:
				prodManagerState = FloorProduct.State.Selling;
				
				// update the idle state of the workers whose products are selling
				int products = mFloorProductManager.ProductsSellingMask();
				for(int i=0; i<mCitizens.Count; i++)
				{
					if((products & (1<<i)) != 0)
					{
						float sellBonus = 1f;
						mFloorProductManager.mProductModifierMgr.ApplySellBonusModifier(ref sellBonus);
						if(sellBonus < (GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD)) //5 percent
							sellBonus = GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD;
						mCitizens[i].Controller.BoredToWander(1.0f/sellBonus);
					}
				}
	
				if ( mInView )
				{
					HideClosedAlphaGate( true );
				}
				
				// A mask of 7 means bits 0, 1 and 2 are all set, so all three products are
				// selling. Rewards are skipped during load and for wizard stocking. The first time
				// this happens, the gem dialog always shows because the tutorial flag is unset.
				// After that, Range(1, 101) yields 1 to 100, so a chance value of 5 shows the gem
				// dialog on rolls 1 to 5 and pays a coin tip otherwise.
				if ( ! SaveManager.IsLoadingSavedGame )
				{
					if (products == 7 && wizardStock == -1)
					{
						if( (!PlayerData.instance[PlayerData.TutorialFlag.PRElevatorUpgrade])  || UnityEngine.Random.Range( 1, 101 ) <= GetAllProdStockedChange() )
						{
							PlayerData.instance[PlayerData.TutorialFlag.PRElevatorUpgrade] = true;
							Popup popup = Popup.CharacterDialog( GameText.BuildString( GameText.ID.PopupFullyStocked, new object[] { GetFloorName } ), null, Popup.CharacterDialogID.Gem );
							popup.mHardCurrenyParameterOnOpen = 1;
							popup.mHardCurrencyAwardDescription = "All products in-stock";
						}
						else
						{
							// The tip amount depends on the floor depth, and the coin effect uses
							// the middle product's position (index 1, zero offset).
							int amount = FloorManager.instance.GetCourtYardFloor.CalculateDeliveryTip(FloorManager.instance.GetFloorDepth());
							
							PlayerData.instance.AddSoftMoney( amount );
							CreateCoinsEffectOnFloor( 1, amount );
						}
					}
				}
				break;
			
			case FloorProduct.State.Stocking:
				prodManagerState = FloorProduct.State.Stocking;
				
				// The stocking product's index and sprite are passed on to the icon. The worker
				// wander delay uses the stock time modifier, not the sell bonus, and is skipped if
				// no worker fills that slot.
				stockingIndex = mFloorProductManager.ProductStockingIndex();
				stockingIcon = mFloorProductManager[stockingIndex].ProductSpriteIcon;
	
				if(stockingIndex < mCitizens.Count)
				{
					float sellBonus = 1f;
					mFloorProductManager.mProductModifierMgr.ApplyStockTimeModifier(ref sellBonus);
					if(sellBonus < GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD) //5 percent
						sellBonus = GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD;
					mCitizens[stockingIndex].Controller.BoredToWander(1.0f/sellBonus);
				}
	
				break;
		}

		// handledState is never cleared, so this runs for every state whenever the icon exists.
		if ( handledState && mProductIcon != null )
		{
			mProductIcon.SetState( prodManagerState, stockingIndex, stockingIcon, wizardStock );
		}
	}
	
	/// <summary>
	/// Coins spawn above the floor and are shifted left by kCoinXOffset per product index. Index 0
	/// is one offset right, index 1 is centred and index 2 is one offset left.
	/// </summary>
	public void CreateCoinsEffectOnFloor( int productIndex, int coinsEarned )
	{
		Vector3 floorPos = this.mTransform.position;
		floorPos.y = floorPos.y + ProductFloor.kCoinYOffset;
		floorPos.x = floorPos.x - (ProductFloor.kCoinXOffset * (productIndex - 1)); //offset the coins for each product
		
		GameObject coinEffect = UnityEngine.Object.Instantiate( CitizenManager.instance.mEffectPrefabs[0], floorPos, Quaternion.identity ) as GameObject;
		
		AudioManager.PlayUIEvent( "GainSoftCurrency" );
		
		EarningsFadeOut.Create(floorPos, kEarningsLifeTime, coinsEarned.ToString(), null);
	}
	
	/// <summary>
	/// Returns the percent chance, from 1 to 100 as rolled in HandleProductStateChange, of a gem
	/// reward when all products are stocked. It reads a dynamic value, falling back to 5 when none
	/// is defined.
	/// </summary>
	public int GetAllProdStockedChange( )
	{				
		DynamicIntInfo intDynamicInfo = DynamicValueGrabber.instance.GetDynamicIntInfo( "PercentChangeGemAllProdStocked", "IntValues" );
		
		if ( intDynamicInfo != null )
		{
			return intDynamicInfo.mValue;
		}
		return 5; // default if the value doesn't exist
	}

	/// <summary>
	/// Stock added per floor upgrade level, read from a dynamic value, with 75 used when the value
	/// is missing.
	/// </summary>
	public int GetStockUpgradePerLevel()
	{				
		DynamicIntInfo intDynamicInfo = DynamicValueGrabber.instance.GetDynamicIntInfo( "StockPerProductFloorUpgradeLevel", "IntValues" );
		
		if ( intDynamicInfo != null )
		{
			return intDynamicInfo.mValue;
		}
		return 75; // default if the value doesn't exist
	}


	/// <summary>
	/// Recomputes all wander delays after modifiers change: selling workers use the sell bonus and
	/// the stocking worker uses the stock time modifier, both clamped the same way as in
	/// HandleProductStateChange.
	/// </summary>
	public void UpdateForModifierChange()
	{
		int products = mFloorProductManager.ProductsSellingMask();
		for(int i=0; i<mCitizens.Count; i++)
		{
			if((products & (1<<i)) != 0)
			{
				float sellBonus = 1f;
				mFloorProductManager.mProductModifierMgr.ApplySellBonusModifier(ref sellBonus);
				if(sellBonus < GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD) //5 percent
					sellBonus = GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD;
				mCitizens[i].Controller.BoredToWander(1.0f/sellBonus);
			}
		}

		int stockingIndex = mFloorProductManager.ProductStockingIndex();
		if(stockingIndex < mCitizens.Count)
		{
			float sellBonus = 1f;
			mFloorProductManager.mProductModifierMgr.ApplyStockTimeModifier(ref sellBonus);
			if(sellBonus < GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD) //5 percent
				sellBonus = GameConstants.NEW_PRODUCT_EFFECT_THRESHOLD;
			mCitizens[stockingIndex].Controller.BoredToWander(1.0f/sellBonus);
		}
	}

	/// <summary>
	/// The manager reports the next product to finish stocking and the seconds until then. An index
	/// equal to the product count means none, and then only secondsTillEvent is overwritten while
	/// the message refs keep their prior values.
	/// </summary>
	public override void GetNextEventInfo(ref int secondsTillEvent, ref string eventMessage, ref string messageType)
	{	
		if(mFloorProductManager != null)
		{
			int numProducts = mFloorProductManager.NumProducts();
			int itemIndex = numProducts;
			
			mFloorProductManager.GetNextInstockProduct(out itemIndex, out secondsTillEvent);
			
			if(itemIndex != numProducts)
			{
				eventMessage = GameText.BuildString(GameText.ID.Notification_ProductStocked, new object[]{GetFloorName, mFloorProductManager[itemIndex].Name});
				messageType = "Item Stocked";
			}
		}

	}
	/// <summary>
	/// Same pattern as GetNextEventInfo, but for the next product to run out of stock.
	/// </summary>
	public void GetNextOutOfStockEventInfo(ref int secondsTillEvent, ref string eventMessage, ref string messageType)
	{	
		if(mFloorProductManager != null)
		{
			int numProducts = mFloorProductManager.NumProducts();
			int itemIndex = numProducts;
			
			secondsTillEvent = mFloorProductManager.SecondsTillOutOfStock(out itemIndex);
			
			if(itemIndex != numProducts)
			{
				eventMessage = GameText.BuildString(GameText.ID.Notification_ProductOutOfStock, new object[]{GetFloorName, mFloorProductManager[itemIndex].Name});
				messageType = "Item Out Of Stock";
			}
		}
		
	}
	
	
	//
	// Inputs
	//
	public override void OnPlayerSelected()
	{
		// Tapping a floor that has a stocked product starts selling it. The manager signals none
		// stocked by returning an index at or past the product count, and then the menu opens
		// instead.
		int productIndex = mFloorProductManager.ProductStockedIndex();
		if ( productIndex < mFloorProductManager.NumProducts() )
		{
			// start selling the stocked product
			mFloorProductManager.StartSellingProduct( productIndex );
		}
		else
		{
			OpenFloorMenu();
		}
	}
	
	public override void OpenFloorMenu()
	{
		// Power floors share one selection sound. Other floors build the sound name from the floor
		// type, for example "SelectRetailFloor".
		string sound = (IsPowerFloor ? "SelectPowerHouseFloor" : "Select" + mFloorType.ToString() + "Floor");
		AudioManager.PlayUIEvent( sound );
		
		FloorProductMenu.SpawnProductMenu( mFloorProductManager );
	} 
	
	public override bool CanUseVIP( VIP.VIPAbility ability )
	{
		switch ( ability )
		{
		// Both worker-based abilities need at least one citizen on the floor; other abilities
		// defer to the base rules.
		case VIP.VIPAbility.WizardInstaStocking:
			return ( NumCitizens() > 0 );
			
		case VIP.VIPAbility.ElfWorkerBonus:
			return ( NumCitizens() > 0 );
			
		default:
			return base.CanUseVIP( ability );
		}
	}
	
	public override void ActivateVIP( CitizenController vipController )
	{
		base.ActivateVIP( vipController );
	}

	public bool WorkersCannotBeReassignedOrEvicted()
	{
		// Workers stay locked while any product is stocking or stocked and waiting to sell.
		return ( mFloorProductManager.IsAnyProductStocking() || mFloorProductManager.AnyProductStocked() );
	}
	
	/// <summary>
	/// Casts on up to three products, stopping at the citizen count so only staffed slots restock.
	/// Workers within the dream-job count get range 2 instead of 1. The success event and the
	/// delayed wizard popup fire only if at least one product took the spell.
	/// </summary>
	public override void HandleWizardSpellCast()
	{
		FloorProduct product		= null;
		bool handledSpell			= false;
		for ( int i = 0; i < 3; ++i )
		{			
			if ( i >= NumCitizens() )
			{
				break;
			}
			
			product = mFloorProductManager[i];
			
			if ( product != null )
			{
				handledSpell = true;
				float spellrange = 1.0f;
				if(i < NumCitizensInDreamJob())
				{
					spellrange = 2.0f;
				}
				StartCoroutine(product.HandleWizardSpell(spellrange, i));
			}
		}
		
		if ( handledSpell )
		{
			GameEventHandler.CitizenMsg msg = new GameEventHandler.CitizenMsg( GameEventHandler.MessageID.HeroUsedSuccessfully, null );
			GameEventHandler.instance.HandleEvent(msg);
			Popup popup = Popup.CharacterDialog( GameText.BuildString( GameText.ID.WizardStockedFloorPopup, new object[] { GetFloorName } ), null, Popup.CharacterDialogID.Wizard );
			popup.mInitDelay = 2.5f;
		}
	}
	
	/// <summary>
	/// Instant restock and instant sell start a coroutine on each of the three products and return
	/// -1. Every other type is forwarded to the manager, and its return value is passed back.
	/// </summary>
	public int AddModifier( ProductModifier.Type type, float modifier )
	{
		switch(type)
		{
		case ProductModifier.Type.InstantRestock:
			FloorProduct product = null;
			for( int i=0; i < 3; ++i )
			{
				product = mFloorProductManager[i];
				if ( product != null )
				{
					base.StartCoroutine(product.HandleWizardSpell(modifier, i));
				}
			}
			break;
			
		case ProductModifier.Type.InstantSell:
			FloorProduct product2 = null;
			for( int i=0; i < 3; ++i )
			{
				product2 = mFloorProductManager[i];
				if ( product2 != null )
				{
					base.StartCoroutine(product2.HandleInstantSell(modifier, i));
				}
			}
			break;
			
		default:
			int handledSpell = mFloorProductManager.AddModifier( type, modifier );
			return handledSpell;
		}
		
		return -1;
	}
	
	public override string GetFloorConstructionCompleteDescription()
	{
		string floorName = GetFloorName;
		// Each product name is wrapped between the floor text colour and black for display.
		string color0 = string.Concat( mTextColor, mFloorProductManager[0].Name, Color.black );
		string color1 = string.Concat( mTextColor, mFloorProductManager[1].Name, Color.black );
		string color2 = string.Concat( mTextColor, mFloorProductManager[2].Name, Color.black );
		
		if(IsPowerFloor)
		{
			int sellMod = 0;
			// The text shows the sell price modifier minus one. For example, a Retail power floor
			// with modifier 3 shows 2.
			sellMod = mFloorProductManager.GetSellPriceModifier - 1;
			return GameText.BuildString(GameText.ID.ConstructionCompletedPowerhouse, new object[] { floorName, sellMod, color0, color1, color2 } );
		}
		else
			return GameText.BuildString(GameText.ID.ConstructionCompletedProduct, new object[] { floorName, color0, color1, color2 } );
	}
	
	/// <summary>
	/// Returns the worker's slot, which also matches its product index. If the citizen is not on
	/// this floor, it returns 3, one past the last product slot.
	/// </summary>
	public int GetWorkerNumber(Citizen citizen)
	{
		for(int i=0; i<mCitizens.Count; ++i)
		{
			if(citizen == mCitizens[i])
				return i;
		}
		return 3;		
	}
	
	public void PlaySaleAnim(int itemIndex)
	{
		// The index is checked against the citizen count because a product slot may have no
		// worker.
		if (mInView && itemIndex < mCitizens.Count)
		{
			mCitizens[itemIndex].Controller.PlaySaleAnim();
		}
	}
	
	public FloorProductManager ProductManager
	{
		get { return mFloorProductManager; }
	}
	
	public bool IsPowerFloor
	{
		get { return mIsPowerFloor; }
	}

	// the camera came to its final resting place 
	public bool CameraIntroComplete
	{
		set { mCameraIntroComplete = value; }
	}
	
	//
	// Save/Load
	//
	
	public override void Save( SaveData saveData, int floorIndex )
	{
		base.Save( saveData, floorIndex );
		
		mFloorProductManager.Save( saveData, floorIndex );
	}
	
	/// <summary>
	/// Marking the intro complete lets OnInView restore the gates after load. Product data must be
	/// loaded before the icon state is read.
	/// </summary>
	public override void LoadFromPlayerPrefs( SaveData saveData, int floorIndex )
	{
		base.LoadFromPlayerPrefs( saveData, floorIndex );
		
		// the gate should be restored to its previous state
		mCameraIntroComplete = true;
		
		mFloorProductManager.LoadFromPlayerPrefs( saveData, floorIndex );
		
		// this has to be called or the product stock status icon will not have been initialized on a load game
		// this is because AttachFloor() is called a long time before the LoadFromPlayerPrefs() calls for floors
		DetermineInitialProductIconState();
	}
	
	public override void Load( SaveData saveData )
	{
		base.Load( saveData );
		
		// the gate should be restored to its previous state
		mCameraIntroComplete = true;
		
		mFloorProductManager.Load( saveData );
		
		// this has to be called or the product stock status icon will not have been initialized on a load game
		// this is because AttachFloor() is called a long time before the LoadFromPlayerPrefs() calls for floors
		DetermineInitialProductIconState();
	}
	
	// Debug funcs
	public void Debug_AddCitizens()
	{
		System.Collections.Generic.List<Citizen> citizenList = CitizenManager.instance.GetCitizenList();
		
		while ( CanAddCitizen() )
		{
			bool citizenFound = false;
			for ( int i = 0; i < citizenList.Count; i++ )
			{
				Citizen temp = citizenList[i];
	
				// The loop skips citizens with no worker component and workers that already have a
				// job.
				if ( (Worker)(temp.worker) != null && !(temp.worker.HasJob) )
				{
					citizenFound = true;
					temp.worker.AssignJob( this );
					break;
				}
			}
			
			if ( ! citizenFound )
			{
				print("No more citizens available...");
				break;
			}
		}
	}
	
	/// <summary>
	/// Assumes three products exist, since it indexes 0 to 2 without a null check.
	/// </summary>
	public void Debug_StockProducts()
	{
		for ( int i = 0; i < 3; i++ )
		{
			mFloorProductManager[i].Debug_StartSellingProduct(i);
		}
	}
	
	/// <summary>
	/// Showing takes an alpha gate and a gate from the pools and parents them at fixed local
	/// offsets. The gate's "close" clip is set to time 1, so it appears already shut without
	/// animating. Hiding returns the alpha gate at once. The gate is animated open while in view,
	/// or freed at once when out of view.
	/// </summary>
	public void HideAlphaGate( bool hide )
	{
		if ( ! hide )
		{
			if(!mAlphaGate)
			{
				mAlphaGate = FloorData.instance.GetFreeProductFloorAlphaGate();
				if(mAlphaGate)
				{
					mAlphaGate.transform.parent = mTransform;
					mAlphaGate.transform.localPosition = new Vector3(0f, 2.0f, -0.03f);
				}
			}
			
			// only set up the gate if there isn't one already
			if( mGate == null )
			{
				mGate = FloorData.instance.GetFreeProductFloorGate();
				if(mGate)
				{
					mGate.transform.parent = mTransform;
					mGate.transform.localPosition = new Vector3(0f, 4.9f, -0.235f);
					Animation gateAnim = mGate.GetComponentInChildren<Animation>();
					if(gateAnim)
					{
						gateAnim.Play("close");
						AnimationState gateState = gateAnim["close"];
						if(gateState)
							gateState.time = 1f;
					}
				}
			}
		}
		else
		{
			if ( mAlphaGate )
			{
				FloorData.instance.FreeProductFloorAlphaGate(mAlphaGate);
				mAlphaGate = null;
			}
			
			if ( mGate )
			{
				if ( mInView )
				{
					CloseAndFreeGate();
				}
				else
				{
					FloorData.instance.FreeProductFloorGate(mGate);
					mGate = null;
				}
			}
		}
	}
	
	/// <summary>
	/// The gate is only marked for release if it has an Animation; without one it stays attached.
	/// </summary>
	protected void CloseAndFreeGate()
	{
		if(mGate)
		{
			Animation gateAnim = mGate.GetComponentInChildren<Animation>();
			if(gateAnim)
			{
				gateAnim.Play("open");
				AudioManager.PlayThemeEvent("SFXTheme_Floor_Generic", "GatesOpen", false);
				mDestroyGate = true;
			}
		}
	}
	
	/// <summary>
	/// Unlike HideAlphaGate, showing here plays "close" at normal speed with a sound, so the gate
	/// visibly comes down. HideAlphaGate then adds the alpha gate and skips fetching a gate because
	/// mGate is already set.
	/// </summary>
	public void HideClosedAlphaGate( bool hide )
	{
		if ( ! hide )
		{
			if(!mGate)
			{
				mGate = FloorData.instance.GetFreeProductFloorGate();
			}
				
			if(mGate)
			{
				mGate.transform.parent = mTransform;
				mGate.transform.localPosition = new Vector3(0f, 4.9f, -0.235f);
				Animation gateAnim = mGate.GetComponentInChildren<Animation>();
				if(gateAnim)
				{
					gateAnim.Play("close");
					AudioManager.PlayThemeEvent("SFXTheme_Floor_Generic", "GatesClose", false);
					AnimationState gateState = gateAnim["close"];
					if(gateState)
						gateState.speed = 1f;
				}
			}
		}
		HideAlphaGate(hide);
	}



} // end class

/// <summary>
/// UI box shown while a product is stocking, with a progress bar, text and a product icon parented
/// under it.
/// </summary>
public class FloorStatusIcon
{
	/// <summary>
	/// Frame indices into the status frame sprite sheet, used by ProductStockStatus.
	/// </summary>
	public enum SpriteFrame
	{
		Blank			= 0,
		NoStock			= 1,
		ReadyToStock	= 2,
	}

	public	PackedSprite                mStockingBox;
	public	UIProgressBar               mBar;
	public	SpriteText                  mStockingBoxText;
	public	SimpleSprite                mIcon;

	private Transform					mStockingBoxTran;
	public  ProductStockStatus			mProductStockStatus;

	/// <summary>
	/// Builds the stocking box from its prefab and starts hidden and unparented, so IsInUse is
	/// false until AttachToFloor.
	/// </summary>
	public FloorStatusIcon()
	{
		GameObject stockingBox = UnityEngine.Object.Instantiate( UIHelper.instance[ UIHelper.SpritePrefab.ProductStocking ] ) as GameObject;
		
		mStockingBox = stockingBox.GetComponent<PackedSprite>();
		mBar = mStockingBox.GetComponentInChildren<UIProgressBar>();
		mStockingBoxText = stockingBox.GetComponentInChildren<SpriteText>();
		mStockingBoxTran = mStockingBox.transform;
		
		mIcon = SpriteAtlasManager.CreateSimpleSprite( new Vector3( 0f, 0f, 0f ), SpriteAtlasManager.Atlas.Main, 21 );
		mIcon.transform.parent = mStockingBox.transform;
		mIcon.transform.localPosition = new Vector3( 0f, 0f, -0.1f );
		mIcon.transform.localScale = new Vector3( 0.8f, 0.8f, 0.8f );
		
		mProductStockStatus = new ProductStockStatus();
		Visible = false;
	}
	
	public void AttachToFloor( ProductFloor floor )
	{
		FloorStatusSprites floorSprites = floor.GetFloorStatusSprites;
		
		mStockingBox.transform.parent = floorSprites.mSpriteGob.transform;
		
		// The box matches the floor sprite's active state, since parenting alone does not change
		// it.
		if ( floorSprites.mSpriteGob.active != mStockingBox.gameObject.active )
		{
			mStockingBox.gameObject.SetActiveRecursively(floorSprites.mSpriteGob.active);
		}				
		
		mStockingBoxText.Color = floor.FloorTextColor;
			
		if ( floorSprites.mSpriteText != null && floorSprites.mSpriteText.Length >= 1  )
		{
			// position the sprite relative to the sprite text.
			float xPos = Utils.ScreenXToOrthoCamX( Screen.width - ( mStockingBox.width * 0.8f * Screen.width ) );
			
			Vector3 pos = new Vector3( xPos - floorSprites.mSpriteText[0].transform.position.x, 0.0f, 0.0f );
			mStockingBoxTran.localPosition = pos;			
		}
		
		mProductStockStatus.AttachToFloor( floor );
	}
	
	public void DetachFloor()
	{
		mStockingBoxTran.parent = null;
		Visible = false;
		
		mProductStockStatus.DetachFloor();
	}
	
	public bool Visible
	{
		set
		{
			bool hidden = !value;
			
			mStockingBox.Hide( hidden );
			mBar.Hide( hidden );
			mStockingBoxText.Hide( hidden );
			mIcon.Hide( hidden );
		}
	}
	
	public bool IsInUse
	{
		// Being in use is defined by having a parent, which AttachToFloor sets and DetachFloor
		// clears.
		get { return mStockingBoxTran.parent != null; }
	}	
}

/// <summary>
/// Row of three stock slots, each with a frame, a product sprite and a pop animation driven by
/// mScaleTimer and mScaleUp.
/// </summary>
public class ProductStockStatus
{
	private const	float	kProdIconYOffset		= 0.5f;
	private const	float	kSpaceBetweenIconCenters= 0.06f;
	public			PackedSprite[]			mStockStatusFrameSprites;
	public			SimpleSprite[]          mFloorSprites;
	public			Utils.Counter[]			mScaleTimer;
	public			bool[]					mScaleUp;
	
	public ProductStockStatus()
	{
		GameObject stockStatus = UnityEngine.Object.Instantiate( UIHelper.instance[ UIHelper.SpritePrefab.StockStatus ] ) as GameObject;
		
		// The prefab is expected to hold at least three PackedSprites. Index 0 is the root that
		// gets reparented, and 0 to 2 are the per-slot frames.
		mStockStatusFrameSprites = stockStatus.GetComponentsInChildren<PackedSprite>();
		
		mFloorSprites = new SimpleSprite[ 3 ];
		mScaleTimer = new Utils.Counter[ 3 ];			
		mScaleUp = new bool[ 3 ];
		
		for ( int i = 0; i < 3; ++i )
		{
			SimpleSprite productSymbol = SpriteAtlasManager.CreateSimpleSprite( Vector3.zero, SpriteAtlasManager.Atlas.Main, 6 );
			productSymbol.transform.parent = mStockStatusFrameSprites[0].transform;
			productSymbol.transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );
			mFloorSprites[i] = productSymbol;
			mScaleTimer[i] = new Utils.Counter(0.0f, 0.2f);
			mScaleUp[i] = false;
		}
		
		Visible = false;
	}
	
	public void AttachToFloor( ProductFloor floor )
	{
		FloorStatusSprites floorSprites = floor.GetFloorStatusSprites;
		
		mStockStatusFrameSprites[0].transform.parent = floorSprites.mSpriteGob.transform;
		
		if ( floorSprites.mSpriteGob.active != mStockStatusFrameSprites[0].gameObject.active )
		{
			mStockStatusFrameSprites[0].gameObject.SetActiveRecursively(floorSprites.mSpriteGob.active);
		}	
		
		// The row is placed relative to the floor number flag. The camera's z is moved to its
		// default distance only for WorldToScreenPoint and then restored, so the projected y does
		// not depend on the current zoom.
		if ( floorSprites.mSpriteText != null && floorSprites.mSpriteText.Length >= 2 )
		{
			// the position of the product stock status is relative to the floor flag, defined in terms of the floor's coordinate system
			Vector3 floorFlagPos = new Vector3( 0.0f, FloorManager.instance.MainCameraTransform.position.y + floor.GetTransform.position.y - floor.mFloorNumberFlagTran.position.y + kProdIconYOffset, floor.mFloorNumberFlagTran.position.z );
			
			// update the position of the product stock status frame
			Vector3 pos = Vector3.zero;

			// get the main camera
			Transform mainCamera = FloorManager.instance.MainCameraTransform;
			
			// store the old position then set the main camera z-value to the default z-value
			Vector3 tempPos = mainCamera.position;
			float defaultZDist =  tempPos.z;
			
			if ( UIHelper.instance.GetCameraScroll.CameraDefaultZDistance != defaultZDist ) 
			{
				tempPos.z = UIHelper.instance.GetCameraScroll.CameraDefaultZDistance;
				mainCamera.position = tempPos;
			}

			// do the conversion
			pos = UIHelper.instance.mMainCamera.WorldToScreenPoint( floorFlagPos );

			// set the main camera z-value back to its original setting
			if ( UIHelper.instance.GetCameraScroll.CameraDefaultZDistance != defaultZDist ) 
			{
				tempPos.z = defaultZDist;
				mainCamera.position = tempPos;
			}

			// add in the offset from the second sprite text
			pos.x = floorSprites.mSpriteText[1].transform.localPosition.x - kSpaceBetweenIconCenters;

			// extract a normalized position from the screen position
			pos.y = (pos.y / Screen.height) - kProdIconYOffset;
			
			// set the frame's local position to the normalized position
			Vector3 framePos = mStockStatusFrameSprites[0].transform.localPosition;
			framePos.x = pos.x;
			framePos.y = pos.y;
			mStockStatusFrameSprites[0].transform.localPosition = framePos;
		}
		
		// Slots are spaced kSpaceBetweenIconCenters apart from slot 0 to the right. Selling
		// products show their sprite on a NoStock frame, and the rest are hidden on a Blank frame.
		// All pop timers reset.
		float[] xOffset = { 0f, kSpaceBetweenIconCenters, kSpaceBetweenIconCenters * 2.0f };
		int mask = floor.ProductManager.ProductsSellingMask();
		for ( int i = 0; i < 3; ++i )
		{
			int productIcon = floor.ProductManager[i].ProductSpriteIcon;
			
			mFloorSprites[i].SetUVs( SpriteAtlasManager.GetSpriteFrame( SpriteAtlasManager.Atlas.Main, productIcon ) );
			mFloorSprites[i].transform.localPosition = new Vector3( xOffset[i], 0.0f, -0.1f );
			mFloorSprites[i].transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );
			
			mStockStatusFrameSprites[i].Hide(false);
			
			if ( ( mask & ( 1 << i ) ) == 0 )
			{
				mFloorSprites[i].Hide( true );
				mStockStatusFrameSprites[i].SetCurFrame( (int)FloorStatusIcon.SpriteFrame.Blank );
			}
			else
			{
				mFloorSprites[i].Hide( false );
				mStockStatusFrameSprites[i].SetCurFrame( (int)FloorStatusIcon.SpriteFrame.NoStock );
			}
			mScaleTimer[i].SetZero();
		}
	}
	
	public void DetachFloor()
	{
		mStockStatusFrameSprites[0].transform.parent = null;
		Visible = false;
	}

	public void EnableStockedFrame(int stockIndex, bool b)
	{
		// true selects the NoStock frame and false the Blank frame.
		int frame = !b ? (int)FloorStatusIcon.SpriteFrame.Blank : (int)FloorStatusIcon.SpriteFrame.NoStock;
		mStockStatusFrameSprites[stockIndex].SetCurFrame( frame );
	}

	/// <summary>
	/// For a slot not selling, a visible sprite that the wizard just stocked grows and then hides
	/// when its timer ends; otherwise it hides at once. A selling slot that was hidden, or was the
	/// wizard target, pops in large and shrinks back.
	/// </summary>
	public void SetProductsSelling( int mask, int wizardStock = -1 )
	{
		for ( int i = 0; i < 3; ++i )
		{
			if ( ( mask & ( 1 << i ) ) == 0 )
			{
				if ( ! mFloorSprites[i].IsHidden() && wizardStock == i )
				{
					AudioManager.PlayThemeEvent( "SFXTheme_UI", "StockIconFill", false );
					mScaleTimer[i].SetToMax();
					mScaleUp[i] = true;
				}
				else
				{
					mFloorSprites[i].Hide( true );
					EnableStockedFrame(i, false);
				}
			}
			else
			{
				if ( mFloorSprites[i].IsHidden() || wizardStock == i )
				{
					AudioManager.PlayThemeEvent( "SFXTheme_UI", "StockIconFill", false );
					mFloorSprites[i].transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
					mScaleTimer[i].SetToMax();
					mScaleUp[i] = false;
				}
				mFloorSprites[i].Hide( false );
				mStockStatusFrameSprites[i].SetCurFrame( (int)FloorStatusIcon.SpriteFrame.NoStock );
			}
		}
	}
	
	public bool Visible
	{
		set
		{
			bool hidden = !value;
			
			for ( int i = 0; i < 3; ++i )
			{
				mStockStatusFrameSprites[i].Hide( hidden );
				mFloorSprites[i].Hide( hidden );
			}
		}
	}

	/// <summary>
	/// percent runs from 1 to 0 as the timer drains. Shrinking gives scale 0.6 + 1.7 × percent, so
	/// 2.3 falls to 0.6. Growing uses 1 − percent instead, so 0.6 rises to 2.3, and the slot is
	/// hidden with a Blank frame when the timer reaches zero.
	/// </summary>
	public void Update()
	{
		for ( int i = 0; i < 3; ++i )
		{
			if ( mScaleTimer[i].IsNotZero )
			{
				mScaleTimer[i].Decrement( Time.deltaTime );
				
				float percent = mScaleTimer[i].Value / mScaleTimer[i].MaxValue;
				
				float scale = percent * 1.7f;
				
				if ( mScaleUp[i] )
				{
					scale = ( 1.0f - percent ) * 1.7f;
					
					if ( mScaleTimer[i].IsZero )
					{
						mFloorSprites[i].Hide(true);
						EnableStockedFrame(i, false);
					}
				}
				
				mFloorSprites[i].transform.localScale = new Vector3( 0.6f + scale, 0.6f + scale, 0.6f + scale );
			}
		}
	}
	
}
