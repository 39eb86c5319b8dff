/*
 * Drives a residential floor: beds, champion drop-offs and a paid option to fill the floor with
 * new residents. Fairy- or Ogre-restricted floors that are not built randomly queue a matching
 * worker at the courtyard door when initialised. A long-running coroutine aims the pumpkin
 * dwelling's eyes at a nearby elevator. Filling runs as a chain: the "yes" popup checks hard
 * currency, its callback starts FillFloor, charges the price and closes menus.
 */
using UnityEngine;
using System.Collections;

public class ResidentialFloor : Floor
{
	public static int kMaxBedsPerFloor = 3; 

	public override void InitFloor( FloorType floorType, int floorNumber, FloorData.FloorDetails details )
	{
		base.InitFloor(floorType, floorNumber, details);

		// Only special Fairy or Ogre residences force the courtyard's next knocker to be a worker
		// of the restricted type.
		if (details.mEntry.mNotToBeBuildRandomly)
		{
			if (details.mEntry.mResidenceRestriction == CitizenManager.WorkerType.Ogre ||
			    details.mEntry.mResidenceRestriction == CitizenManager.WorkerType.Fairy)
			{
				CourtYardFloor courtYard = FloorManager.instance.GetCourtYardFloor;
				courtYard.SetForcedNextDoorKnocker(CitizenManager.CitizenType.Worker, (int) details.mEntry.mResidenceRestriction, VIP.VIPAbility.None, 2 );
			}
		}

		if (mFloorDetails.mIndex == 38) // 38 is the Pumpkin
		{
			StartCoroutine(PumpkinElevatorTracking());
		}
	}

	/// <summary>
	/// Waits one fixed update before looking up the courtyard and eye transform, so the lookups
	/// happen after InitFloor returns. It then loops forever, once per fixed update, and the eye
	/// offset is always taken from the original rotation.
	/// </summary>
	IEnumerator PumpkinElevatorTracking()
	{
		yield return new WaitForFixedUpdate();
		
		CourtYardFloor courtYard = FloorManager.instance.GetCourtYardFloor;
		Transform elevatorTrans = courtYard.GetElevatorControl.transform;
		Transform eyeTrans = mTransform.Find("dwelling_halloween/dwelling_halloween/pumpkin_eyes");
		
		Vector3 origEyeRot = eyeTrans.localEulerAngles;
		bool rotationModified = false;
		
		while (true)
		{
			if (courtYard.IsElevatorActive)
			{
				int floorDelta = mFloorNumber - courtYard.GetElevatorControl.GetClosestFloor();
				if (Mathf.Abs(floorDelta) <= 2)
				{
					Vector3 markerPos = Vector3.zero;
					GetMarkerPosition(Marker.MarkerType.PassThrough01, ref markerPos);

					Vector3 delta = markerPos - elevatorTrans.position;
					Vector3 deltaNorm = delta.normalized;
					
					// Vector3.Angle gives only 0 to 180 degrees, so a downward direction is
					// mirrored. For example, pointing straight down gives 90, which becomes 270.
					float angle = Vector3.Angle(deltaNorm, Vector3.left);
					float destAngle = angle;
					if (deltaNorm.y < 0f) // Sin Weirdness, doesn't fix it all
					{
						destAngle = 360f - angle;
					}
					
					Vector3 rot = origEyeRot;
					rot.x = destAngle;
					
					eyeTrans.localEulerAngles = rot;
					
					rotationModified = true;
				}
				
			}
			else if (rotationModified)
			{
				// The flag makes the original rotation be restored only once after the elevator
				// stops, not on every tick.
				rotationModified = false;
				eyeTrans.localEulerAngles = origEyeRot;
			}
			
			yield return new WaitForFixedUpdate();
		}
	}

	public override void OnPlayerSelected()
	{
		// An empty floor drops the move-in banner menu before the residents menu is built.
		if( mCitizens.Count == 0 )
		{
			MenuManager.instance.RemoveSpecificSlideMenu( Popup.BannerMenuType.MoveInDenizens );
		}

		AudioManager.PlayThemeEvent( "SFXTheme_UI", "SelectResidentialFloor" );

		// Create this floors citizen menu.
		ResidentsMenu menu = new ResidentsMenu( this );
	}

	/// <summary>
	/// Only floors with no residence restriction allow sleeping.
	/// </summary>
	public bool AllowSleeping()
	{
		return mFloorDetails.mEntry.mResidenceRestriction == CitizenManager.WorkerType.None;
	}

	/// <summary>
	/// Starts at a random bed and walks at most kMaxBedsPerFloor beds, wrapping around. A start of
	/// 2 tries 2, then 0, then 1. A bed is skipped if a resident already holds it or this floor has
	/// no marker for it. If none is free, the worker's ClaimedBed is left untouched. Indices above
	/// 2 map to Num and are always skipped.
	/// </summary>
	public void ClaimBed( Worker citToClaimBed )
	{
		// Get a random bed, check the residents have not already claimed it, advance through until free one found.
		int bedIndex = Random.Range( 0, kMaxBedsPerFloor );
		
		for( int tryCount=0; tryCount<kMaxBedsPerFloor; tryCount++ )
		{
			// Translate the try index to a bed marker type.
			Marker.MarkerType bedMarker = Marker.MarkerType.Num;

			switch( bedIndex )
			{
			case 0:
				bedMarker = Marker.MarkerType.Bed1;
				break;

			case 1:
				bedMarker = Marker.MarkerType.Bed2;
				break;

			case 2:
				bedMarker = Marker.MarkerType.Bed3;
				break;
			}
			
			foreach( Citizen cit in mCitizens )
			{
				// Is the bed already claimed?
				if( ( cit.worker != null ) && ( cit.worker.ClaimedBed == bedMarker ) )
				{
					bedMarker = Marker.MarkerType.Num;
					break;
				}
			}
			
			// If is the bed is unclaimed, and a valid marker for this floor...
			if( ( bedMarker != Marker.MarkerType.Num ) && ( mMarkerTransforms[ (int)bedMarker ] != null ) )
			{
				// ...claim it.
				citToClaimBed.ClaimedBed = bedMarker;
				break;
			}
			else
			{
				bedMarker = Marker.MarkerType.Num;
			}
			
			// Try next one.
			bedIndex++;
			
			// Wrap if at the end.
			if( bedIndex >= kMaxBedsPerFloor )
			{
				bedIndex = 0;
			}
		}
	}



	// Champion callback.
	public override bool CanUseVIP( VIP.VIPAbility ability )
	{
		// ChampionWorker needs a free slot to drop a worker into; ElfWorkerBonus needs at least
		// one resident to affect.
		switch( ability )
		{
		case VIP.VIPAbility.ChampionWorker:
			return CanAddCitizen();

		// Ability to make workers skilled.
		case VIP.VIPAbility.ElfWorkerBonus:
			return ( NumCitizens() > 0 );

		default:
			return base.CanUseVIP( ability );
		}
	}

	/// <summary>
	/// The carried worker is moved in only when capacity allows. It becomes both the current and
	/// live floor's citizen, the champion dialog is shown and the success event is raised. The base
	/// call runs in every case.
	/// </summary>
	public override void ActivateVIP( CitizenController vipController )
	{
		// Are we carrying a worker? (champion?)
		if( ( vipController.Citizen.vip != null ) && ( vipController.Citizen.vip.IsCarryingWorker() ) && ( CanAddCitizen() ) )
		{
            GameObject carriedObject = vipController.Citizen.vip.CarryObject;
            if (carriedObject)
            {
				CitizenController carriedWorkerController = carriedObject.GetComponent<CitizenController>();

				Citizen carriedCit = carriedWorkerController.Citizen;
				if (carriedCit != null)
				{
					CitizenManager.instance.GetCitizenList().Add( carriedCit );
					AddCitizen(carriedCit, CitizenAddedMethod.ChampionDropOff);
					carriedCit.CurrentFloor = this;
					carriedCit.LiveFloor = this;
					Popup dlog = Popup.CharacterDialog(GameText.BuildString(GameText.ID.ChampionDeliveredWorkerPopup, carriedCit.Name, GetFloorName), null, Popup.CharacterDialogID.Champion);
					if (dlog != null)
					{
						dlog.mInitDelay = 3.4f; // Hack: this expand poppup won't start at all if in menus. Expand in 3.4s when get here.
					}
					GameEventHandler.CitizenMsg msg = new GameEventHandler.CitizenMsg( GameEventHandler.MessageID.HeroUsedSuccessfully, vipController.Citizen );
					GameEventHandler.instance.HandleEvent( msg );
				}
            }
		}
		
		// Call base to lose the carried item.
		base.ActivateVIP( vipController );
	}

	public override void HandleChampionDroppedOffWorkerOnFloor()
	{
		// A worker dropped into their own residence wanders to the move-in marker; any other drop
		// uses the base handling.
		if( ( mWorkerDroppedOffByVIP != null ) && ( mWorkerDroppedOffByVIP.Citizen.LiveFloor == this ) ) // If dropped off in their own residence.
		{
			mWorkerDroppedOffByVIP.Wander( Marker.MarkerType.MoveIn, this );
		}
		else
		{
			base.HandleChampionDroppedOffWorkerOnFloor();
		}
	}
	
	// --------------------------------
	// - My properties
	// --------------------------------

	public override string GetFloorConstructionCompleteDescription()
	{
		// Fairy and Ogre residences get their own completion text; all others use the generic
		// residential text.
		if (mFloorDetails.mEntry.mResidenceRestriction == CitizenManager.WorkerType.Fairy)
		{
			return GameText.BuildString(GameText.ID.ConstructionCompletedFairy, GetFloorName );
		}
		
		if (mFloorDetails.mEntry.mResidenceRestriction == CitizenManager.WorkerType.Ogre)
		{
			return GameText.BuildString(GameText.ID.ConstructionCompletedOgre, GetFloorName );
		}
		
		return GameText.BuildString( GameText.ID.ConstructionCompletedResidential, GetFloorName );
	}

	// --------------------------------
	// - My methods
	// --------------------------------

	public void OnPopup_CitizenFillYes( Popup popup )
	{
		MenuManager.instance.RemoveSpecificSlideMenu( Popup.BannerMenuType.MoveInDenizens );
	
		// The price comes from dynamic pricing, falling back to 8 when no info exists. The same
		// lookup is repeated when the purchase is confirmed.
		PricingInfo info = DynamicValueGrabber.instance.GetDynamicPricingInfo("FullMoveInPrice", "OtherPricing", -1 );
		int cost = info != null ? info.GetCurrentCost() : 8;
		PlayerData.instance.ValidateHardCurrencyPopup(cost, GameText.BuildString(GameText.ID.PRMoveInText, Color.black + cost.ToString()), new Popup.PopupDelegate(OnPopupCitizenFill_OnYes));
	}

	public void OnPopup_CitizenFillNo( Popup popup )
	{
		// PURCHASE_REMINDER_RESULT flurry.
		CFlurry.LogCustomEvent( "PurchaseReminder", "Fill new Residence", 0, FloorManager.instance.GetFloorCount() );
	}
	
	public void OnPopupCitizenFill_OnYes( Popup popup )
	{
		StartCoroutine( FillFloor() );

		PricingInfo info = DynamicValueGrabber.instance.GetDynamicPricingInfo("FullMoveInPrice", "OtherPricing", -1 );
		int cost = info != null ? info.GetCurrentCost() : 8;
		PlayerData.instance.SubtractHardMoney( cost, "Moved in citizen", "DEBIT_IN_APP_PURCHASE" );

		// PURCHASE_REMINDER_RESULT flurry.
		CFlurry.LogCustomEvent( "PurchaseReminder", "Fill new Residence",cost, FloorManager.instance.GetFloorCount() );

		MenuManager.instance.CloseAllMenus();
	}

	/// <summary>
	/// Adds residents half a second apart until the floor is full; it ends at once if the floor is
	/// already full.
	/// </summary>
	IEnumerator FillFloor()
	{
		while( CanAddCitizen() )
		{
			MoveInNewCitizen( CitizenAddedMethod.ViaPurchaseReminder );

			// Short delay between fills.
			const float timeBetweenCitizens = 0.5f;
			yield return new WaitForSeconds( timeBetweenCitizens );
		}
	}

	/// <summary>
	/// Fills the floor synchronously with no delay and returns how many were added, which is 0 if
	/// it was already full.
	/// </summary>
	public int Debug_AddCitizens()
	{
		int addedCitizens = 0;
		while( CanAddCitizen() )
		{
			MoveInNewCitizen();
			addedCitizens++;
		}

		return addedCitizens;
	}
}
