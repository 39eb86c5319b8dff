/*
 * Runs the courtyard's visitor and elevator loop as a state machine that UpdateFloor steps once
 * per frame. After a random delay the door knocks. When the player selects the floor, a visitor is
 * created, walks to the elevator and rides to a floor the player drives to; there it moves in,
 * tips, or, for a VIP, uses its ability. PickUp and StartTaskMode interrupt this loop to carry a
 * citizen or the jester instead, and they save the current state so ReturnElevator can resume it.
 * Player input reaches the loop through OnPlayerSelected, the popup callbacks, MerchantExit and
 * CancelTask, which move mDeliveryState on for later UpdateFloor calls to act on.
 */
using UnityEngine;
using System.Collections.Generic;

public class CourtYardFloor : Floor {
	public const int kCourtFloorNumber = 1;
	/// <summary>
	/// Default bounds, in seconds, for the random wait before the next knock. SetNextKnockerTimes
	/// replaces the live copies held in mNextKnockerMinTime and mNextKnockerMaxTime.
	/// </summary>
	private const float kNextKnockerMinTime = 5.0f;
	private const float kNextKnockerMaxTime = 10.0f;

	// Task earnings text
	private const float kEarningsYBaseOffset = 1.5f;  // default = 1.5
	private const float kEarningsZBaseOffset = 0.2f;  // default = 0.2
	private const float kEarningsYAddOffset = 0.5f;   // default = 0.5
	private const float kEarningsXTextOffset = 1f;    // default = 1
	/// <summary>
	/// Lifetime passed to EarningsFadeOut.Create for the floating soft-money tip. The Y and Z base
	/// offsets are added to the rider's position to place that text.
	/// </summary>
	private const float kEarningsLifeTime = 1.5f;     // default = 1.5

	private const int kPercentGemChance = 5;
	/// <summary>
	/// Fallback for GetPercentChanceVIP when no dynamic value is configured. The result is compared
	/// with Random.Range(0, 100), so 15 gives a 15% chance.
	/// </summary>
	private const int kPercentVIPChance = 15;
	private const int kPercentMoveInCit = 5;

	private const int kMerchantCollectibleCost = 10;

	/// <summary>
	/// Camera height passed to CameraScroll.GoToHeight when a VIP reaches the on-deck spot.
	/// </summary>
	public const float kVIPArriveHeight = -1.0f;

	// Project constants
	private const float kTapIndicatorFloorDepth = 8.8f;
	/// <summary>
	/// Local offsets of the floor-number sprite above the rider. The tall offset is used only for
	/// Ogre workers.
	/// </summary>
	private readonly Vector3 kDeliveryNumYOffsetNormal = new Vector3(0f, 1.5f, 0f);
	private readonly Vector3 kDeliveryNumYOffsetTall = new Vector3(0f, 2f, 0f);
	/// <summary>
	/// World position that VIPAcknowledge projects to the screen each frame to place the tap
	/// indicator. kOffScreenTapPos is where a newly created indicator sits until that first
	/// projection runs.
	/// </summary>
	private readonly Vector3 kVIPTapPos = new Vector3(3.24f, -1.4f, 0.85f);
	private readonly Vector3 kOffScreenTapPos = new Vector3(-0.5f, 0.75f, 2f);
	/// <summary>
	/// Offset from the jester's position at which StartTaskMode creates the task timer text.
	/// </summary>
	private readonly Vector3 kTaskTimerOffset = new Vector3(0f, 2f, 0.75f);

	/// <summary>
	/// States of the delivery loop driven by UpdateFloor. IsElevatorActive compares these by
	/// declaration order, so inserting or reordering members changes which states count as an
	/// active ride.
	/// </summary>
	public enum DeliveryState {
		Idle,
		DoorKnocking,
		Selected,
		DoorOpening,
		PickUpChar,
		CharToOnDeck,
		VIPAcknowledge,
		VIPPopup,
		CharToElevator,
		StartElevator,
		StartWaitElevator,
		ElevatorActive,
		DeliverTriggered,
		EndWaitElevator,
		CharLeaveElevator,
		ReturnElevator
	};

	/// <summary>
	/// Delivery is the normal door visitor ride, Pickup carries a citizen fetched by PickUp, and
	/// Task carries the jester after StartTaskMode. Pickup and Task rides end by restoring the
	/// state saved before they began, and ReturnElevator resets the mode to Delivery.
	/// </summary>
	public enum ElevatorMode {
		Delivery,
		Pickup,
		Task
	};

	// Exposed in inspector
	public Animation mDoor;
	public float m2DKnockVolume = 0.75f;

	// Members
	private CitizenManager.CitizenType mForcedNextKnockerType = CitizenManager.CitizenType.None;
	/// <summary>
	/// The forced next-visitor settings are set by SetForcedNextDoorKnocker, saved per floor index
	/// and consumed in the Selected state. A subtype of -1 means no specific forced character is
	/// built.
	/// </summary>
	private int mForcedNextKnockerSubType = -1;
	private VIP.VIPAbility mForcedNextKnockerVIPAbility = VIP.VIPAbility.None;
	/// <summary>
	/// Number of visitors still to be forced. It is decremented per forced visitor, and all forced
	/// fields are cleared when it reaches zero. A negative count is never decremented and never
	/// equals zero, so it keeps forcing indefinitely.
	/// </summary>
	private int mForcedNextKnockerTypeCount = 0;

	/// <summary>
	/// Chest prop parented to the jester's prop transform when a task bonus is earned. It is
	/// destroyed once the task end animation stops.
	/// </summary>
	private GameObject mJesterChest = null;
	public CitizenController mJester;

	private ElevatorControl mElevator;
	private CameraScroll mCameraScroll;
	private DoorController mKnockEffect;
	/// <summary>
	/// Tap indicator shown during VIPAcknowledge. It is instantiated at the scene root rather than
	/// under the floor, so OnDestroy, PickUp, StartTaskMode and OnPlayerSelected destroy it
	/// explicitly.
	/// </summary>
	private Transform mTapTransform = null;

	/// <summary>
	/// Visitor standing at the door side before boarding. It moves into mDeliveryChar once it
	/// starts walking to the elevator.
	/// </summary>
	private CitizenController mDeliveryCharOnDeck;
	/// <summary>
	/// Whoever is riding or about to ride the elevator: a door visitor, a citizen fetched by
	/// PickUp, or the jester in Task mode. It is cleared when the ride finishes or a task is
	/// canceled.
	/// </summary>
	private CitizenController mDeliveryChar;

	private float mNextKnockerMinTime = kNextKnockerMinTime;
	private float mNextKnockerMaxTime = kNextKnockerMaxTime;
	private CourtYardFloor.ElevatorMode mElevatorMode;
	private CourtYardFloor.DeliveryState mDeliveryState;
	private CourtYardFloor.DeliveryState mPrevDeliveryState;
	/// <summary>
	/// Reused by several states. Idle counts it down to the next knock, and the two wait states use
	/// it as a short delay. ElevatorActive counts ride time upward, and CharLeaveElevator counts
	/// down the hop-off pause. Starting at 1 makes the first knock come one second after a
	/// residential floor exists.
	/// </summary>
	private float mDeliveryStateTimer = 1f;
	/// <summary>
	/// Saved together with mPrevDeliveryState by PickUp and StartTaskMode. Both are restored in
	/// ReturnElevator so an interrupted knock or VIP wait picks up where it left off.
	/// </summary>
	private float mPrevDeliveryStateTimer;
	private UIButton mDeliverFloorNumberSprite = null;

	/// <summary>
	/// Floor number the rider is headed to. For VIPs it is overwritten with the floor the elevator
	/// stopped at.
	/// </summary>
	private int mDestFloorNum = 0;
	/// <summary>
	/// Last floor that already produced a reaction during a ride (a VIP prompt or the jester's
	/// "nope"), so stopping at that floor again does nothing. It is set to 1 on a knock, to the
	/// courtyard's floor number for tasks, and to the elevator's closest floor when a VIP boards.
	/// </summary>
	private int mIgnoreFloorNum = 0;
	private string mTaskEndAnimName = string.Empty;
	/// <summary>
	/// Latched true the first time any residential floor is built. The Idle countdown does not run
	/// before that.
	/// </summary>
	private bool mBuiltMinResidentialFloors = false;
	/// <summary>
	/// Set when a normal ride lasted more than 15 seconds, so that ReturnElevator may show the
	/// elevator upgrade reminder once.
	/// </summary>
	private bool mShowUpgradeElevatorPR = false;
	/// <summary>
	/// Set by CancelTask so that ReturnElevator also walks the jester back to the lane.
	/// </summary>
	private bool mTaskCanceled = false;
	/// <summary>
	/// Seconds left before the upgrade reminder logs its custom event. It is started at
	/// FloorManager.kPurchaseReminderTime when the reminder is shown.
	/// </summary>
	public float mUpgradeElevatorPRTimer = 0;

	protected override void OnDestroy() {
        if (mDeliverFloorNumberSprite != null) {
			// The number sprite is not a child of the floor, so it won't be destroyed with it.
			Object.Destroy(mDeliverFloorNumberSprite.gameObject);
        }
		// The tap indicator is also created at the scene root, so it is destroyed here as well.
		if(mTapTransform != null) {
			Object.Destroy(mTapTransform.gameObject);
			mTapTransform = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Clears any forced visitor, then caches the elevator, camera scroll and knock effect
	/// components and creates the hidden floor-number sprite. The jester gets its own Citizen
	/// record bound to this floor, and it only starts wandering here if the tutorial has already
	/// started.
	/// </summary>
	public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details) {
		base.InitFloor(floorType, floorNumber, details);

		mForcedNextKnockerType = CitizenManager.CitizenType.None;
		mForcedNextKnockerSubType = -1;
		mForcedNextKnockerVIPAbility = VIP.VIPAbility.None;
		mForcedNextKnockerTypeCount = 0;

		// The 3 is an initial list capacity, not a limit.
		mCitizens = new List<Citizen>(3);

		mElevator = GetComponentInChildren<ElevatorControl>();
		mCameraScroll = UIHelper.instance.GetCameraScroll;

		mKnockEffect = GetComponentInChildren<DoorController>();

		// Instantiated at the scene root rather than under this floor. EnableDeliverFloorSprite
		// later parents it to the rider.
		GameObject numberSprite = Object.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.DeliverFloorNumber]) as GameObject;
		mDeliverFloorNumberSprite = numberSprite.GetComponentInChildren<UIButton>();
		EnableDeliverFloorSprite(false);

		if(mJester != null) {
			Citizen citizen = new Citizen(mJester, CitizenManager.CitizenType.Jester);
			citizen.CurrentFloor = this;
			mJester.Citizen = citizen;

			if(PlayerData.instance[PlayerData.TutorialFlag.TutorialStarted]) {
				mJester.WanderJester();
			}
		}
	}

	/// <summary>
	/// Percent chance that a delivery tip is a gem instead of soft money, read from the dynamic
	/// value "PercentChanceGemTip" with a fallback of 5. CharLeaveElevator compares it with
	/// Random.Range(0, 100), which yields 0 to 99, so the value is a direct percentage.
	/// </summary>
	public int GetPercentChanceGemForTip() {
		DynamicIntInfo diInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceGemTip", "IntValues");
		if(diInfo != null) {
			return diInfo.mValue;
		}
		return 5;
	}

	/// <summary>
	/// Same lookup pattern, used for the VIP roll in the Selected state, with kPercentVIPChance as
	/// the fallback.
	/// </summary>
	public int GetPercentChanceVIP() {
		DynamicIntInfo diInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceVIP", "IntValues");
		if(diInfo != null) {
			return diInfo.mValue;
		}
		return kPercentVIPChance;
	}

	/// <summary>
	/// Chance used in Selected to redirect a normal visitor to a floor with free residency. It is
	/// tested as Random.Range(1, 101) &lt;= value, which over 1 to 100 is also a direct percentage.
	/// </summary>
	public int GetPercentChanceMoveInCitizen() {
		DynamicIntInfo diInfo  = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceMoveInCitizen", "IntValues");
		if(diInfo != null) {
			return diInfo.mValue;
		}
		return 5;
	}

	/// <summary>
	/// Price handed to MerchantMenu when a SellCollectible VIP arrives. It falls back to 5 when no
	/// dynamic value exists.
	/// </summary>
	public int GetMerchantCollectibleCost() {
		DynamicIntInfo diInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("MerchantCollectibleCost", "IntValues");
		if(diInfo != null) {
			return diInfo.mValue;
		} else {
			return 5;
		}
	}

	/// <summary>
	/// When the floor's geometry is restored, the door Animation is fetched again from the new
	/// geometry. Its clip is then set to match the current state, so a pending knock keeps playing.
	/// </summary>
	public override bool AddGeometryBackToFloor() {
		bool retVal = base.AddGeometryBackToFloor();

		if(mGeoGob) {
			mDoor = mGeoGob.GetComponent<Animation>();
			if(mDoor) {
				switch(mDeliveryState) {
				case DeliveryState.DoorKnocking:
					mDoor.Play("knock_court");
					break;

				default:
					mDoor.Play("idle");
					break;
				}
			}
		}

		return retVal;
	}

	/// <summary>
	/// Clearing mDoor makes every door animation call in this class skip while the geometry is
	/// gone, since each one checks mDoor first.
	/// </summary>
	public override bool RemoveGeometryFromFloor() {
		mDoor = null;

		return base.RemoveGeometryFromFloor();
	}

	/// <summary>
	/// The soft-money tip is (floorNumber * multiplier) raised to the exponent, truncated to an
	/// int. With the fallbacks 2 and 1.5, floor 8 gives 16^1.5 = 64, and floor 3 gives 6^1.5 ≈
	/// 14.7, paid as 14. The dynamic float values replace either fallback when present.
	/// </summary>
	public int CalculateDeliveryTip(int floorNumber) {
		float tipMulti = 2f;
		float tipPower = 1.5f;

		DynamicFloatValue dfv = DynamicValueGrabber.instance.GetDynamicFloatValue("ElevatorTipMultiplier", "FloatValues");
		if(dfv != null) {
			tipMulti = dfv.GetCurrentValue();
		}

		dfv = DynamicValueGrabber.instance.GetDynamicFloatValue("ElevatorTipExponent", "FloatValues");
		if(dfv != null) {
			tipPower = dfv.GetCurrentValue();
		}

		return (int)Mathf.Pow(floorNumber * tipMulti, tipPower);
	}

	/// <summary>
	/// Runs one step of the delivery state machine per frame. Most states either wait for a
	/// condition (elevator stopped, rider idle, timer elapsed) and then advance, or do one-shot
	/// work and advance at once.
	/// </summary>
	public override void UpdateFloor(bool isVisible) {
		base.UpdateFloor(isVisible);

		// After the latch is set, NumberOfBuiltFloorType is no longer queried.
		if(!mBuiltMinResidentialFloors && (FloorManager.instance.NumberOfBuiltFloorType(Floor.FloorType.Residential) > 0)) {
			mBuiltMinResidentialFloors = true;
		}

		switch(mDeliveryState) {
			case DeliveryState.Idle:
				if(mDeliveryStateTimer >= 0.0f && mBuiltMinResidentialFloors) {
					mDeliveryStateTimer -= Time.deltaTime;
					// On expiry, listeners are told a knock is offered, the door and HUD show it,
					// and the courtyard's elevator lights turn to Correct. The floor then waits in
					// DoorKnocking until OnPlayerSelected moves it to Selected.
					if(mDeliveryStateTimer <= 0.0f) {
						GameEventHandler.GameMessageBase msg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.KnockOffered);
						GameEventHandler.instance.HandleEvent(msg);

						if(mDoor && mDoor["knock_court"]) {
							mDoor.Play("knock_court");
							mDoor["knock_court"].time = 0.001f; // necessary when switching animation containers
						}

						if(mKnockEffect) {
							mKnockEffect.EmitKnock(true);
						}

						AudioSource knockSound = AudioManager.PlayThemeEvent("SFXTheme_UI", "DoorReady");
						if(knockSound) {
							knockSound.volume = m2DKnockVolume * AudioManager.instance.SFXVolume;
						}

						Hud.instance.AddNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);

						ToggleElevatorLights(Floor.LightState.Correct);

						// Reset for the coming ride. VIP boarding and StartTaskMode overwrite it
						// with their own starting floor.
						mIgnoreFloorNum = 1;

						mDeliveryState = DeliveryState.DoorKnocking;
					}
				}
				break;
			// Nothing happens in this state; OnPlayerSelected, PickUp or StartTaskMode move the
			// floor out of it.
			case DeliveryState.DoorKnocking:
				break;
			// One-shot frame after the player taps a knocking door: it decides who the visitor is,
			// places them at the door and opens it.
			case DeliveryState.Selected:
				// Random.Range(0, 100) yields 0 to 99, so the chance is a direct percentage. A VIP
				// is never rolled while there are no product floors.
				bool createVIP = (Random.Range(0, 100) < GetPercentChanceVIP());
				if(FloorManager.instance.NumberOfProductFloors() < 1) {
					createVIP = false;
				}

				int forcedTypeSubType = -1;
				VIP.VIPAbility forcedVIPAbility = VIP.VIPAbility.None;
				// A forced Worker blocks the VIP roll, and a forced VIP forces it on. A forced
				// subtype of -1 still falls through to a random character of the chosen kind.
				switch(mForcedNextKnockerType) {
				case CitizenManager.CitizenType.VIP:
					createVIP = true;
					forcedTypeSubType = mForcedNextKnockerSubType;
					forcedVIPAbility = mForcedNextKnockerVIPAbility;
					break;
				case CitizenManager.CitizenType.Worker:
					forcedTypeSubType = mForcedNextKnockerSubType;
					createVIP = false;
					break;
				}

				GameObject deliveryCharGob;
				if(forcedTypeSubType != -1) {
					if(createVIP) {
						deliveryCharGob = CitizenManager.instance.MakeNewVIP(
							(CitizenManager.VIPType)forcedTypeSubType,
							forcedVIPAbility);
					} else {
						deliveryCharGob = CitizenManager.instance.MakeNewCitizen((CitizenManager.WorkerType)forcedTypeSubType);
					}

					// Only positive counts are consumed. The forced fields are cleared when the
					// count is zero after this step, so a count of 1 forces exactly one visitor.
					if(mForcedNextKnockerTypeCount > 0) {
						--mForcedNextKnockerTypeCount;
					}
					if(mForcedNextKnockerTypeCount == 0) {
						mForcedNextKnockerType = CitizenManager.CitizenType.None;
						mForcedNextKnockerSubType = -1;
						mForcedNextKnockerVIPAbility = VIP.VIPAbility.None;
					}
				} else {
					deliveryCharGob = CitizenManager.instance.MakeNewRandomCharacter(createVIP);
				}

				if(deliveryCharGob) {
					mDeliveryCharOnDeck = deliveryCharGob.GetComponent<CitizenController>();

					if(mDeliveryCharOnDeck) {
						Vector3 doorNPCPosition = new Vector3();
						// Falls back to the elevator's position when the floor has no DoorEntrance
						// marker.
						if(!GetMarkerPosition(Marker.MarkerType.DoorEntrance, ref doorNPCPosition)) {
							doorNPCPosition = mElevator.transform.position;
						}

						Transform deliveryCharTransform = mDeliveryCharOnDeck.transform;
						// Reparented under the courtyard floor so the visitor belongs to this
						// floor until it boards.
						deliveryCharTransform.parent = this.transform;
						deliveryCharTransform.position = doorNPCPosition;
						mDeliveryCharOnDeck.SetWalkingToElevatorFromDoor(true);
					}
				}

				GameEventHandler.GameMessageBase knockAcceptedMsg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.KnockAccepted);
				GameEventHandler.instance.HandleEvent(knockAcceptedMsg);

				ToggleElevatorLights(Floor.LightState.Off);
				mJester.QueuePlayAnimAndWaitToFinish("dooropen");
				mJester.WanderJester();

				if(mDoor && mDoor["open_court"]) {
					mDoor.Play("open_court");
				}

				if(mKnockEffect) {
					mKnockEffect.EmitKnock(false);
				}
				AudioManager.PlayThemeEvent("SFXTheme_Floor_Generic", "DoorOpen");

				// Normal visitors board straight away with a random destination. VIPs first walk
				// to the on-deck spot and wait in CharToOnDeck.
				if(!createVIP) {
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);

					// Note: This code block is a little bonus feature to make testing easier and
					// more interesting.  Otherwise there's a pretty good chance that they will be
					// going to a floor that has no residency available.
					mDestFloorNum = FloorManager.instance.GetRandomFloorNum();

					// With the fallback of 5, Random.Range(1, 101) gives 1 to 100, and only 1 to 5
					// redirect, a 5% chance. The redirect happens only when the random floor is
					// not residential or is full, and only if some floor still has residency.
					if(Random.Range(1,101) <= GetPercentChanceMoveInCitizen()) {
						// Replace mDestFloorNum with a destination floor that can be moved into.

						Floor destFloor = FloorManager.instance.GetFloor(mDestFloorNum);
						if(destFloor != null) {
							if(destFloor.GetFloorType != Floor.FloorType.Residential || !destFloor.CanAddCitizen()) {
								List<Floor> residentialFloors = FloorManager.instance.GetFloorsWithAvailableResidency();
								if(residentialFloors.Count > 0) {
									mDestFloorNum = residentialFloors[Random.Range(0,residentialFloors.Count)].GetFloorNumber;
								}
							}
						}
					}

					// From here the camera follows the elevator. The visitor becomes the rider and
					// the on-deck slot is emptied.
					mCameraScroll.FollowElevator(mElevator);

					mDeliveryCharOnDeck.QueueWalkToMarker(Marker.MarkerType.Elevator, this);
					mDeliveryChar = mDeliveryCharOnDeck;
					mDeliveryCharOnDeck = null;

					mDeliveryState = DeliveryState.CharToElevator;
				} else {
					// Camera input stays off while the VIP walks in; CharToOnDeck restores it once
					// the VIP is idle.
					mCameraScroll.DisableUserCameraControl();

					mDeliveryCharOnDeck.QueueWalkToMarker(Marker.MarkerType.ElevatorExit, this);
					mDeliveryState = DeliveryState.CharToOnDeck;
				}
				break;
			case DeliveryState.PickUpChar:
				// Wait until the elevator stops before we requeue it's users on the deck
				// (to avoid doing more animation work than is necessary).
				if(mElevator.IsStopped() && mDeliveryChar && mDeliveryChar.IsIdling()) {
					// The pickup floor's lights, turned on by PickUp, go off as the citizen starts
					// walking to the elevator there.
					Floor destFloor = FloorManager.instance.GetFloor(mDestFloorNum);
					destFloor.ToggleElevatorLights(Floor.LightState.Off);

					mDeliveryChar.QueueWalkToMarker(Marker.MarkerType.Elevator, destFloor);
					mElevatorMode = ElevatorMode.Pickup;
					mDeliveryState = DeliveryState.CharToElevator;
				}
				break;
			// Waits for the VIP to finish walking in, then shows the arrival dialog. A
			// SellCollectible VIP opens the merchant menu and parks in VIPPopup until
			// MerchantExit; any other VIP waits in VIPAcknowledge for a tap.
			case DeliveryState.CharToOnDeck:
				if(mDeliveryCharOnDeck && mDeliveryCharOnDeck.IsIdling()) {
					MusicManager.instance.PlayerStinger(MusicManager.StingerID.HeroArrive);
					mCameraScroll.EnableUserCameraControl();
					mCameraScroll.GoToHeight(kVIPArriveHeight, 0.25f);

					ShowVIPEnterDialog();

					if(mDeliveryCharOnDeck.Citizen.vip.Ability == VIP.VIPAbility.SellCollectible) {
						mDeliveryState = DeliveryState.VIPPopup;

						mDeliveryCharOnDeck.QueuePlayAnimAndWaitToFinish("offer");
						Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);
					} else {
						mDeliveryState = DeliveryState.VIPAcknowledge;
					}
				}
				break;
			// Boarding happens once the rider is idle at the elevator marker. Only non-VIP
			// Delivery rides show the destination number, since a VIP has no preset destination.
			case DeliveryState.CharToElevator:
				if(mDeliveryChar && mDeliveryChar.IsIdling()) {
					switch(mElevatorMode) {
					case ElevatorMode.Delivery:
						if(!mDeliveryChar.IsVIP()) {
							EnableDeliverFloorSprite(true);
						}
						break;
					case ElevatorMode.Pickup:
						break;
					case ElevatorMode.Task:
						mCameraScroll.FollowElevator(mElevator);
						break;
					}

					if(mDeliveryChar.IsVIP()) {
						mCameraScroll.EnableUserCameraControl();
						mCameraScroll.FollowElevator(mElevator);
						// Recording the boarding floor keeps ElevatorActive from prompting the VIP
						// at the floor it started from.
						mIgnoreFloorNum = mElevator.GetClosestFloor();
					}

					mDeliveryState = DeliveryState.StartElevator;
					// Parenting the rider to the elevator carries it along during the ride.
					mDeliveryChar.transform.parent = mElevator.transform;
				}
				break;
			case DeliveryState.VIPAcknowledge:
				// Each frame the VIP tap point is projected to the screen and converted: y becomes
				// a 0 to 1 fraction of screen height, and x is rescaled around the center by the
				// aspect ratio. On a 1920x1080 screen, a point at x = 1440 gives 0.5 + 0.25 * 1.78
				// ≈ 0.94. The first frame only creates the indicator off screen.
				if(mTapTransform) {
					Vector3 tapPosition = UIHelper.instance.mMainCamera.WorldToScreenPoint(kVIPTapPos);
					tapPosition.x = 0.5f + ((tapPosition.x / Screen.width) - 0.5f) * ((float)Screen.width / (float)Screen.height);
					tapPosition.y = tapPosition.y / (float)Screen.height;
					tapPosition.z = kTapIndicatorFloorDepth;
					mTapTransform.position = tapPosition;
				} else {
					GameObject tapObject = Object.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]) as GameObject;
					if(tapObject != null) {
						mTapTransform = tapObject.transform;
						mTapTransform.position = kOffScreenTapPos;
					}
				}
				break;
			// Waits for MerchantExit to return the floor to Idle.
			case DeliveryState.VIPPopup:
				break;
			// Level Five elevators play an activate animation and get a 0.1 second delay before
			// the player takes control. Other levels continue on the next frame.
			case DeliveryState.StartElevator:
				if(PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five) {
					mElevator.PlayAnim("activate");
					mDeliveryStateTimer = 0.1f;
				} else {
					mDeliveryStateTimer = 0f;
				}
				mDeliveryState = DeliveryState.StartWaitElevator;

				GameEventHandler.GameMessageBase startMsg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.ElevatorModeStart);
				GameEventHandler.instance.HandleEvent(startMsg);
				break;
			// After the delay the player drives the elevator. With a Level Five elevator the rider
			// is hidden, but the floor-number sprite and, in Task mode, any EarningsFadeOut under
			// the rider stay visible.
			case DeliveryState.StartWaitElevator:
				mDeliveryStateTimer -= Time.deltaTime;
				if(mDeliveryStateTimer <= 0f) {
					mElevator.SetControlState(ElevatorControl.ControlState.User);

					if(PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five) {
						Utils.SetGOBVisibility(mDeliveryChar.gameObject, false);
						if(mElevatorMode == ElevatorMode.Task) {
							EarningsFadeOut fadeout = mDeliveryChar.GetComponentInChildren<EarningsFadeOut>();
							if(fadeout != null) {
								Utils.SetGOBVisibility(fadeout.gameObject, true);
							}
						}
						Utils.SetGOBVisibility(mDeliverFloorNumberSprite.gameObject, true);
					}

					// From here the timer counts ride time upward, and DeliverTriggered compares
					// it with 15 seconds.
					mDeliveryStateTimer = 0f;
					mDeliveryState = DeliveryState.ElevatorActive;
				}
				break;
			// Reacts only when the elevator is stopped, and only once per floor because of
			// mIgnoreFloorNum.
			case DeliveryState.ElevatorActive:
				mDeliveryStateTimer += Time.deltaTime;

				if(mElevator && mElevator.IsStopped()) {
					// A VIP has no fixed destination, so each new floor the elevator stops at
					// freezes control and asks yes or no. Yes moves to DeliverTriggered, and No
					// hands control back. A floor that cannot use the VIP's ability gets a
					// different prompt text.
					if(mDeliveryChar.IsVIP()) {
						if(mElevator.GetClosestFloor() != mIgnoreFloorNum) {
							mIgnoreFloorNum = mElevator.GetClosestFloor();
							mElevator.SetControlState(ElevatorControl.ControlState.Idle);

							Floor floor = FloorManager.instance.GetFloor(mIgnoreFloorNum);

							Color floorColor = FloorData.instance.GetFloorTypeColor((int)floor.GetFloorType);
							FloorUnderConstruction underConstFloor = floor as FloorUnderConstruction;
							// Residential floors use white. A floor under construction uses the
							// color of the type it is being built into.
							if(floor as ResidentialFloor != null) {
								floorColor = Color.white;
							}
							if(underConstFloor) {
								floorColor = underConstFloor.GetBuiltFloorTypeColor();
							}
							string floorColorString = floorColor + floor.GetFloorName + "RGBA(0.0, 0.0, 0.0, 1.0)";

							string gotoFloorText = GameText.BuildString(GameText.ID.ElevatorDeliverToThisFloor, floorColorString);
							if(mDeliveryChar.Citizen.vip != null && !floor.CanUseVIP(mDeliveryChar.Citizen.vip.Ability)) {
								gotoFloorText = GameText.GetString(GameText.ID.ElevatorDeliverVIPToUnusableFloor);
							}

							Popup.CreateYesNo(
								gotoFloorText,
								new Popup.PopupDelegate(OnPopupYes_Deliver),
								new Popup.PopupDelegate(OnPopupNo_Deliver)
							);
						}
					} else
					if(mElevator.GetClosestFloor() == mDestFloorNum) {
						// Normal riders are delivered automatically when the elevator stops at
						// their number.
						mElevator.SetControlState(ElevatorControl.ControlState.Idle);
						mDeliveryState = DeliveryState.DeliverTriggered;
					} else
					if(mElevatorMode == CourtYardFloor.ElevatorMode.Task &&
					   mIgnoreFloorNum != mElevator.GetClosestFloor() &&
					   !mJester.IsAnimPlaying("nope")) {
						// In Task mode, stopping at any other new floor makes the jester play
						// "nope" once for that floor.
						mJester.QueuePlayAnimAndWaitToFinish("nope");
						mIgnoreFloorNum = mElevator.GetClosestFloor();
					}
				}

				// Lights are set when the elevator is within one frame's travel of a floor, and
				// Task rides skip this. Correct means the destination for normal riders, or a
				// floor able to use the ability for VIPs. The second argument is 5 / (|speed| +
				// 5): a stopped elevator gives 1, speed 5 gives 0.5 and speed 15 gives 0.25.
				if(mElevatorMode != ElevatorMode.Task && mElevator && mElevator.GetDistToClosestFloor() <= Mathf.Abs(mElevator.GetSpeed() * Time.deltaTime)) {
					int closestFloorIndex = mElevator.GetClosestFloor();
					Floor closestFloor = FloorManager.instance.GetFloor(closestFloorIndex);
					if(closestFloor) {
						Floor.LightState lightState = Floor.LightState.Incorrect;
						if(mDeliveryChar.IsVIP()) {
							if(mDeliveryChar.Citizen.vip != null && closestFloor.CanUseVIP(mDeliveryChar.Citizen.vip.Ability)) {
								lightState = Floor.LightState.Correct;
							}
						} else {
							if(closestFloorIndex == mDestFloorNum) {
								lightState = Floor.LightState.Correct;
							}
						}

						closestFloor.TurnOnElevatorLights(lightState, 5f / (Mathf.Abs(mElevator.GetSpeed()) + 5f));
					}
				}
				break;
			// Waits for the elevator to stop. On any level but Five, a ride longer than 15 seconds
			// flags the upgrade reminder; Level Five instead replays the activate animation with a
			// 0.1 second delay.
			case DeliveryState.DeliverTriggered:
				if(mElevator && mElevator.IsStopped()) {
					if(PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five) {
						mElevator.PlayAnim("activate");
						mDeliveryStateTimer = 0.1f;
					} else if(mDeliveryStateTimer > 15f) {
						mDeliveryStateTimer = 0f;
						mShowUpgradeElevatorPR = true;
					} else {
						mDeliveryStateTimer = 0f;
					}
					mDeliveryState = DeliveryState.EndWaitElevator;
				}
				break;
			case DeliveryState.EndWaitElevator:
				mDeliveryStateTimer -= Time.deltaTime;
				if(mDeliveryStateTimer <= 0f) {
					if(PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five) {
						Utils.SetGOBVisibility(mDeliveryChar.gameObject, true);
					}

					// For a VIP, the floor where Yes was chosen becomes the destination now.
					// Normal riders lose the number sprite.
					if(mDeliveryChar.IsVIP()) {
						mCameraScroll.DisableUserCameraControl();
						mDestFloorNum = mElevator.GetClosestFloor();
					} else {
						EnableDeliverFloorSprite(false);
					}
					string elevatorSFXTheme = mElevator.GetThemeString();
					if(elevatorSFXTheme != null) {
						AudioManager.PlayThemeEvent(elevatorSFXTheme, "Arrive");
					}

					Floor destFloor = FloorManager.instance.GetFloor(mDestFloorNum);
					Transform charTransform = mDeliveryChar.transform;
					// Reparented to the destination floor so the rider no longer moves with the
					// elevator.
					charTransform.parent = destFloor.transform;

					switch(mElevatorMode) {
					case ElevatorMode.Delivery:
						mDeliveryChar.HopOffElevator(destFloor);
						// Citizens get one second to hop off before CharLeaveElevator settles
						// them.
						mDeliveryStateTimer = 1f;
						break;
					case ElevatorMode.Pickup:
						mDeliveryChar.HopOffElevator(destFloor);
						mDeliveryStateTimer = 1f;
						break;
					case ElevatorMode.Task:
						// The jester plays "fail" unless the task bonus was earned, in which case
						// it holds a chest prop and plays "yep". CharLeaveElevator waits for this
						// animation to stop.
						mTaskEndAnimName = "fail";

						if(Princess.instance != null) {
							if(Princess.instance.BonusEarned()) {
								mJesterChest = Object.Instantiate(CitizenManager.instance.mCarryObjectPrefabs[1]) as GameObject;
								if(mJesterChest != null) {
									Transform chestTransform = mJesterChest.transform;
									chestTransform.parent = mJester.PropTransform;
									chestTransform.localPosition = Vector3.zero;
									chestTransform.localRotation = Quaternion.identity;
									chestTransform.localScale = Vector3.one;
								}
								mTaskEndAnimName = "yep";
							}
						}
						// The jester's current behavior is interrupted so the end animation plays
						// right away.
						if(!mJester.IsIdling()) {
							mJester.InteruptCurrBehavior();
						}
						mJester.PlayAnim(mTaskEndAnimName);
						mJester.QueueWaitForAnimToFinish(mTaskEndAnimName);
						break;
					}

					mCameraScroll.StopElevatorFollow();

					mDeliveryState = DeliveryState.CharLeaveElevator;

					GameEventHandler.GameMessageBase msg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.ElevatorModeStop);
					GameEventHandler.instance.HandleEvent(msg);
				}
				break;
			// Settles the rider on the destination floor. In Delivery or Pickup mode, once the
			// hop-off timer ends, a citizen moves in if it is a normal rider on a residential
			// floor that allows it, or a VIP on a DungeonFloor, and the floor has room. Otherwise
			// the rider visits: a VIP's ability activates there, and a normal rider passes through
			// and tips.
			case DeliveryState.CharLeaveElevator:
				bool charTaskCompleted = false;
				switch(mElevatorMode) {
				case ElevatorMode.Delivery:
				case ElevatorMode.Pickup:
					mDeliveryStateTimer -= Time.deltaTime;
					if(mDeliveryStateTimer <= 0f) {
						charTaskCompleted = true;

						Citizen deliveryCitizen = mDeliveryChar.Citizen;

						Floor destFloor = FloorManager.instance.GetFloor(mDestFloorNum);
						// The && inside the parentheses binds before ||, so the VIP branch also
						// requires a DungeonFloor, and CanAddCitizen applies to both branches.
						if(((!mDeliveryChar.IsVIP() &&
						    destFloor.GetFloorType == Floor.FloorType.Residential &&
						    destFloor.IsCitizenAllowedToMoveIn(deliveryCitizen)) || (mDeliveryChar.IsVIP()) && destFloor.gameObject.GetComponent<DungeonFloor>() != null) &&
						   destFloor.CanAddCitizen()) {

							// A citizen that moves in joins the global citizen list and records
							// its current floor. LiveFloor takes destFloor only if it is a
							// ResidentialFloor; otherwise the "as" cast leaves it null.
							CitizenManager.instance.GetCitizenList().Add(deliveryCitizen);

							destFloor.AddCitizen(deliveryCitizen, Floor.CitizenAddedMethod.ElevatorVisitor);
							deliveryCitizen.CurrentFloor = destFloor;
							deliveryCitizen.LiveFloor = destFloor as ResidentialFloor;

							if(destFloor.GetFloorType == Floor.FloorType.Residential) {

								// We will not let jester show up during the tutorial is we have introduction elements active.
								if(Princess.instance == null || !Princess.instance.IsInTutorial()) {
									Popup.CharacterDialog(GameText.BuildString(GameText.ID.ResidentialMoveIn, deliveryCitizen.Name, destFloor.GetFloorName),
									                      null,
									                      Popup.CharacterDialogID.Jester);
								}
								MusicManager.instance.PlayerStinger(MusicManager.StingerID.DenizenMoveIn);
							} else {
								mCameraScroll.EnableUserCameraControl();

								Popup.CharacterDialog(GameText.BuildString(GameText.ID.LuxurySuiteDelivery, deliveryCitizen.Name),
								                      null,
								                      Popup.CharacterDialogID.Jester);
							}
							mDeliveryChar.Wander(Marker.MarkerType.MoveIn, destFloor);
						} else {
							deliveryCitizen.CurrentFloor = destFloor;
							if(mDeliveryChar.IsVIP()) {
								mCameraScroll.EnableUserCameraControl();
								destFloor.ActivateVIP(mDeliveryChar);
							} else {
								mDeliveryChar.PassThroughFromElevator(destFloor);
							}

							// Only normal riders tip. A gem is paid with GetPercentChanceGemForTip
							// percent chance; otherwise CalculateDeliveryTip for the destination
							// floor is paid in soft money and shown with an effect and floating
							// text.
							if(!mDeliveryChar.IsVIP()) {
								if(Random.Range(0, 100) < GetPercentChanceGemForTip()) {
									PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Tip, "Delivery Tip", "CREDIT_IN_GAME_AWARD");

									Popup.CharacterDialog(GameText.BuildString(GameText.ID.TippedGemPopup, mDeliveryChar.Citizen.Name),
									                      null,
									                      Popup.CharacterDialogID.Gem);
								} else {
									int tipAmount = CalculateDeliveryTip(mDestFloorNum);
									PlayerData.instance.AddSoftMoney(tipAmount);
									Vector3 flyPos = mDeliveryChar.transform.position;
									Object.Instantiate(CitizenManager.instance.mEffectPrefabs[0], flyPos, Quaternion.identity);
									AudioManager.PlayUIEvent("GainSoftCurrency");

									flyPos.y += kEarningsYBaseOffset;
									flyPos.z += kEarningsZBaseOffset;
									EarningsFadeOut.Create(flyPos, kEarningsLifeTime, tipAmount.ToString());
								}
							}
						}
					}
					break;
				// The jester's task ends when its end animation stops. It then drops the chest and
				// is moved back to this floor's Lane marker.
				case ElevatorMode.Task:
					if(!mJester.IsAnimPlaying(mTaskEndAnimName)) {
						charTaskCompleted = true;
						if(mJesterChest != null) {
							Object.Destroy(mJesterChest);
							mJesterChest = null;
						}

						// put the jester back to normal
						Vector3 returnPosition = Vector3.zero;
						GetMarkerPosition(Marker.MarkerType.Lane, ref returnPosition);
						Transform prinTransform = mJester.transform;
						prinTransform.position = returnPosition;
						prinTransform.parent = this.transform;

						mJester.QueuePlayAnimAndWaitToFinish("intro");
						mJester.WanderJester();
					}
					break;
				}

				if(charTaskCompleted) {
					// The elevator is sent back to this floor before the rider reference is
					// cleared; ReturnElevator waits for that GoTo to finish.
					mElevator.SetControlState(ElevatorControl.ControlState.GoTo, mFloorNumber);

					GameEventHandler.GameMessageBase msg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.ElevatorDeliveredCitizen);
					GameEventHandler.instance.HandleEvent(msg);

					mDeliveryChar = null;
					mDeliveryState = DeliveryState.ReturnElevator;
				}
				break;
			// Waits for the GoTo back to this floor to end. A Delivery ride then schedules the
			// next knock with a random delay between the live min and max times and returns to
			// Idle. The upgrade reminder shows once if the ride was flagged, its tutorial flag is
			// unset and the tower is deep enough.
			case DeliveryState.ReturnElevator:
				if(mElevator.GetControlState() != ElevatorControl.ControlState.GoTo) {
					switch(mElevatorMode) {
					case ElevatorMode.Delivery:
						mDeliveryStateTimer = Random.Range(mNextKnockerMinTime, mNextKnockerMaxTime);
						mDeliveryState = DeliveryState.Idle;

						if(!PlayerData.instance[PlayerData.TutorialFlag.PRElevatorUpgrade] &&
						   mShowUpgradeElevatorPR &&
						   FloorManager.instance.GetFloorDepth() >= FloorManager.kPurchaseReminderStartFloor) {

							PlayerData.instance[PlayerData.TutorialFlag.PRElevatorUpgrade] = true;
							mShowUpgradeElevatorPR = false;
							Popup.CreatePurchaseReminderSlideInMenu(GameText.GetString(GameText.ID.PRElevatorText),
							                                        GameText.GetString(GameText.ID.PRElevatorButton),
							                                        null,
							                                        new Popup.PopupDelegate(OnPopup_UpgradeElevator),
							                                        Popup.PopupType.OKWithElevatorButton,
							                                        Popup.BannerMenuType.Elevator);
							mUpgradeElevatorPRTimer = FloorManager.kPurchaseReminderTime;
						}
						break;
					// Pickup and Task rides resume the state and timer saved before they started,
					// with the mode reset to Delivery. A resumed knock restarts its door
					// animation, effect and HUD notification, and a resumed VIP wait gets its
					// notification back.
					case ElevatorMode.Pickup:
					case ElevatorMode.Task:
						mDeliveryState = mPrevDeliveryState;
						mPrevDeliveryState = DeliveryState.Idle;

						mDeliveryStateTimer = mPrevDeliveryStateTimer;
						mElevatorMode = ElevatorMode.Delivery;

						switch(mDeliveryState) {
						case DeliveryState.DoorKnocking:
							if(mDoor && mDoor["knock_court"]) {
								mDoor.Play("knock_court");
							}

							if(mKnockEffect) {
								mKnockEffect.EmitKnock(true);
							}

							Hud.instance.AddNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);
							break;
						case DeliveryState.VIPAcknowledge:
							Hud.instance.AddNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);
							break;
						default: break;
						}

						// After CancelTask the jester is still parented to the elevator. It is
						// shown again on Level Five, reparented to this floor and walked back to
						// the lane.
						if(mTaskCanceled) {
							if(PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five) {
								mElevator.PlayAnim("activate");
								Utils.SetGOBVisibility(mJester.gameObject, true);
							}
							mJester.transform.parent = this.transform;
							mJester.QueueWalkToMarker(Marker.MarkerType.Lane, this);
							mJester.WanderJester();
							mTaskCanceled = false;
						}
						break;
					}
				}
				break;
		}

		// Counts down after the reminder is shown and logs one custom event when it runs out. It
		// stays at or below zero afterwards, so the log fires once.
		if(mUpgradeElevatorPRTimer > 0) {
			mUpgradeElevatorPRTimer -= Time.deltaTime;
			if(mUpgradeElevatorPRTimer <= 0) {
				CFlurry.LogCustomEvent("PurchaseReminder", "Upgrade Elevator", 0, FloorManager.instance.GetFloorCount());
			}
		}
	}

	/// <summary>
	/// Interrupts the current door state to send the elevator to pickUpFloor for character. A
	/// knocking door is silenced and a VIP tap indicator removed, and the current state and timer
	/// are saved for ReturnElevator to restore. The citizen walks to its floor's MoveIn and then
	/// ElevatorExit markers, and PickUpChar waits for both this walk and the elevator's arrival.
	/// </summary>
	public void PickUp(CitizenController character, Floor pickUpFloor) {
		switch(mDeliveryState) {
		case DeliveryState.DoorKnocking:
			if(mDoor && mDoor["idle"]) {
				mDoor.Play("idle");
			}

			if(mKnockEffect) {
				mKnockEffect.EmitKnock(false);
			}
			break;
		case DeliveryState.VIPAcknowledge:
			if(mTapTransform) {
				Object.Destroy(mTapTransform.gameObject);
				mTapTransform = null;
			}
			break;
		default: break;
		}
		mPrevDeliveryState = mDeliveryState;
		mPrevDeliveryStateTimer = mDeliveryStateTimer;
		mDeliveryState = DeliveryState.PickUpChar;

		mCameraScroll.DisableUserCameraControl();

		mDestFloorNum = pickUpFloor.GetFloorNumber;
		// Lit here, and switched off again when PickUpChar sends the citizen to board.
		pickUpFloor.ToggleElevatorLights(Floor.LightState.Correct);

		mElevator.SetControlState(ElevatorControl.ControlState.GoTo, mDestFloorNum);

		mDeliveryChar = character;
		mDeliveryChar.InteruptCurrBehavior();
		mDeliveryChar.QueueWalkToMarker(Marker.MarkerType.MoveIn, pickUpFloor);
		mDeliveryChar.QueueWalkToMarker(Marker.MarkerType.ElevatorExit, pickUpFloor);
	}

	/// <summary>
	/// Sends the jester on a Task ride to destFloorNum and returns the task timer text tied to the
	/// jester. Like PickUp, it saves the current state for ReturnElevator, after silencing a knock
	/// or VIP wait and removing its HUD notification.
	/// </summary>
	public EarningsFadeOut StartTaskMode(int destFloorNum) {
		switch(mDeliveryState) {
		case DeliveryState.DoorKnocking:
			if(mDoor && mDoor["idle"]) {
				mDoor.Play("idle");
			}

			if(mKnockEffect) {
				mKnockEffect.EmitKnock(false);
			}
			Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);
			break;
		case DeliveryState.VIPAcknowledge:
			if(mTapTransform) {
				Object.Destroy(mTapTransform.gameObject);
				mTapTransform = null;
			}
			Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);
			break;
		// A pending return is finished at once. The elevator jumps to its target, one UpdateFloor
		// pass runs against it, and the state is forced to Idle before it is saved below.
		case DeliveryState.ReturnElevator:
			mElevator.TeleportToSeekHeight();
			UpdateFloor(this.IsInView);
			mDeliveryState = DeliveryState.Idle;
			break;
		}

		mDestFloorNum = destFloorNum;

		// Stopping at the courtyard itself never triggers the jester's "nope".
		mIgnoreFloorNum = mFloorNumber;

		Transform jesterTransform = mJester.transform;
		Vector3 newJesterPosition = Vector3.zero;
		if(GetMarkerPosition(Marker.MarkerType.Elevator, ref newJesterPosition)) {
			jesterTransform.position = newJesterPosition;
		}

		mJester.InteruptCurrBehavior();
		mJester.QueueIdle();
		// An active thought is ended; an inactive one is only paused.
		if(mJester.Thought) {
			if(mJester.Thought.Active) {
				mJester.Thought.KillThought(false);
			} else {
				mJester.Thought.Pause = true;
			}
		}

		mDeliveryChar = mJester;

		mPrevDeliveryState = mDeliveryState;
		mPrevDeliveryStateTimer = mDeliveryStateTimer;
		mDeliveryState = DeliveryState.CharToElevator;
		mElevatorMode = ElevatorMode.Task;

		Vector3 taskTimerPosition = jesterTransform.position + kTaskTimerOffset;
		// The float.MaxValue lifetime keeps the timer text until something else removes it.
		// Passing the jester's transform ties the text to the jester, where StartWaitElevator
		// finds it as a child.
		return EarningsFadeOut.Create(taskTimerPosition, float.MaxValue, string.Empty, jesterTransform);
	}

	/// <summary>
	/// Acts only during the ride itself. It sends the elevator home, drops the rider reference and
	/// sets the cancel flag, so ReturnElevator restores the saved state and recovers the jester.
	/// Calls in any other state do nothing.
	/// </summary>
	public void CancelTask() {
		if(mDeliveryState == DeliveryState.ElevatorActive) {
			mCameraScroll.EnableUserCameraControl();
			mElevator.SetControlState(ElevatorControl.ControlState.GoTo, mFloorNumber);
			mDeliveryChar = null;
			mDeliveryState = DeliveryState.ReturnElevator;
			mTaskCanceled = true;
		}
	}

	public CourtYardFloor.DeliveryState GetDeliveryState() {
		return mDeliveryState;
	}

	public CourtYardFloor.ElevatorMode GetElevatorMode() {
		return mElevatorMode;
	}

	/// <summary>
	/// True from boarding through leaving the elevator: CharToElevator, StartElevator,
	/// StartWaitElevator, ElevatorActive, DeliverTriggered, EndWaitElevator and CharLeaveElevator.
	/// ReturnElevator is excluded.
	/// </summary>
	public bool IsElevatorActive {
		get { return mDeliveryState >= DeliveryState.CharToElevator && mDeliveryState < DeliveryState.ReturnElevator; }
	}

	public ElevatorControl GetElevatorControl {
		get { return mElevator; }
	}

	/// <summary>
	/// Random.Range with floats includes both ends. Called during Idle, it rerolls the pending wait
	/// right away; otherwise the new bounds apply from the next ReturnElevator or MerchantExit.
	/// </summary>
	public void SetNextKnockerTimes(float min = kNextKnockerMinTime, float max = kNextKnockerMaxTime) {
		mNextKnockerMinTime = min;
		mNextKnockerMaxTime = max;

		if(mDeliveryState == CourtYardFloor.DeliveryState.Idle) {
			mDeliveryStateTimer = Random.Range(mNextKnockerMinTime, mNextKnockerMaxTime);
		}
	}

	public void UpgradeElevator(PlayerData.ElevatorLevel level) {
		mElevator.SetElevatorLevel(level);
	}

	public CitizenController DeliveryCharOnDeck {
		get { return mDeliveryCharOnDeck; }
	}

	/// <summary>
	/// Overwrites any earlier forced visitor. A count of 1 affects the next visitor only; the
	/// Selected state consumes the count.
	/// </summary>
	public void SetForcedNextDoorKnocker(CitizenManager.CitizenType citizenType, int subType, VIP.VIPAbility vipAbility, int count = 1) {
		mForcedNextKnockerType = citizenType;
		mForcedNextKnockerSubType = subType;
		mForcedNextKnockerVIPAbility = vipAbility;
		mForcedNextKnockerTypeCount = count;
	}

	/// <summary>
	/// Shows the arrival dialog for the on-deck VIP's ability. SellCollectible opens the merchant
	/// menu instead, and abilities not listed show nothing.
	/// </summary>
	public void ShowVIPEnterDialog() {
		if(mDeliveryCharOnDeck.Citizen.vip != null) {
			switch(mDeliveryCharOnDeck.Citizen.vip.Ability) {
			case VIP.VIPAbility.ChampionWorker:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.ChampionWorkerEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Champion);
				break;
			case VIP.VIPAbility.ChampionDragonEgg:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.ChampionDragonEggEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Champion);
				break;
			case VIP.VIPAbility.ChampionUnicornEgg:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.ChampionUnicornEggEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Champion);
				break;
			case VIP.VIPAbility.ElfWorkerBonus:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.ElfWorkerBonusEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Elf);
				break;
			case VIP.VIPAbility.WizardInstaStocking:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.WizardGoldTransferEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Wizard);
				break;
			case VIP.VIPAbility.InstantBuild:
				Popup.CharacterDialog(GameText.GetString(GameText.ID.InstantBuildEnterDialog),
				                      null,
				                      Popup.CharacterDialogID.Dwarf);
				break;
			case VIP.VIPAbility.SellCollectible:
				new MerchantMenu(GetMerchantCollectibleCost());
				break;
			}
		}
	}

	/// <summary>
	/// A knocking door becomes Selected and is processed on the next UpdateFloor. A waiting VIP
	/// boards: its notification and tap indicator go away, and it becomes the rider walking to the
	/// elevator.
	/// </summary>
	public override void OnPlayerSelected() {
		if(mDeliveryState == CourtYardFloor.DeliveryState.DoorKnocking) {
			mDeliveryState = CourtYardFloor.DeliveryState.Selected;
		}
		if(mDeliveryState == CourtYardFloor.DeliveryState.VIPAcknowledge) {
			Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Door, mFloorNumber);

			mDeliveryCharOnDeck.QueueWalkToMarker(Marker.MarkerType.Elevator, this);
			mDeliveryChar = mDeliveryCharOnDeck;
			mDeliveryCharOnDeck = null;

			if(mTapTransform) {
				Object.Destroy(mTapTransform.gameObject);
			}

			mCameraScroll.FollowElevator(mElevator);

			mDeliveryState = DeliveryState.CharToElevator;
		}
	}

	/// <summary>
	/// Shows the destination number above the rider, parented so it moves with them, or hides and
	/// detaches it. Enabling needs mDeliveryChar set, so it is called only after boarding.
	/// </summary>
	private void EnableDeliverFloorSprite(bool enabled) {
		if(enabled) {
			Transform numIndicatorTransform = mDeliverFloorNumberSprite.transform;

			numIndicatorTransform.parent = mDeliveryChar.transform;
			if(mDeliveryChar.Citizen.WorkerType == CitizenManager.WorkerType.Ogre) {
				numIndicatorTransform.localPosition = kDeliveryNumYOffsetTall;
			} else {
				numIndicatorTransform.localPosition = kDeliveryNumYOffsetNormal;
			}

			mDeliverFloorNumberSprite.Text = mDestFloorNum.ToString();
		} else {
			mDeliverFloorNumberSprite.transform.parent = null;
		}

		mDeliverFloorNumberSprite.gameObject.SetActiveRecursively(enabled);
	}

	public void OnSFXVolumeChange(float volume) {
		if(mElevator) {
			mElevator.OnSFXVolumeChange(volume);
		}
	}

	/// <summary>
	/// Yes on the VIP floor prompt delivers to the floor just stopped at, and EndWaitElevator reads
	/// that floor from the elevator. The answer is ignored if the ride has moved past
	/// ElevatorActive.
	/// </summary>
	public void OnPopupYes_Deliver(Popup popup) {
		if(mDeliveryState == CourtYardFloor.DeliveryState.ElevatorActive) {
			mDeliveryState = CourtYardFloor.DeliveryState.DeliverTriggered;
		}
	}

	/// <summary>
	/// No gives control back so the player can keep riding. mIgnoreFloorNum stops the same floor
	/// from asking again until another floor is visited.
	/// </summary>
	public void OnPopupNo_Deliver(Popup popup) {
		if(mDeliveryState == CourtYardFloor.DeliveryState.ElevatorActive) {
			mElevator.SetControlState(ElevatorControl.ControlState.User);
		}
	}

	public void OnPopup_UpgradeElevator(Popup popup) {
		popup.Close();
		new ElevatorMenu();
	}

	/// <summary>
	/// Called when the merchant menu closes. The merchant either leaves to the left after a reject
	/// animation or passes through, and the floor returns to Idle with a fresh knock delay. Does
	/// nothing without an on-deck character.
	/// </summary>
	public void MerchantExit(bool offerAccepted) {
		if(mDeliveryCharOnDeck != null) {
			if(!offerAccepted) {
				mDeliveryCharOnDeck.QueuePlayAnimAndWaitToFinish("offerreject");
				mDeliveryCharOnDeck.PassThroughToLeft(this);
			} else {
				mDeliveryCharOnDeck.PassThroughFromElevator(this);
			}

			mDeliveryStateTimer = Random.Range(mNextKnockerMinTime, mNextKnockerMaxTime);
			mDeliveryState = DeliveryState.Idle;
		}
	}

	/// <summary>
	/// Creates a dragon pet with fixed index and type values and places it at the ElevatorExit
	/// marker as a paid joiner. It then refreshes the pet count and starts the pet wandering.
	/// </summary>
	public Pet CreatePolkaDragon() {
		int type = 6;
		int dragonIndex = 1;

		GameObject deliveryCitizen = CitizenManager.instance.MakeNewPet(
			CitizenManager.PetType.Dragon,
			dragonIndex,
			float.MinValue,
			float.MinValue,
			float.MinValue,
			-1,
			type);
		AddCharacterToFloor(deliveryCitizen, Marker.MarkerType.ElevatorExit, Floor.CitizenAddedMethod.PaidToJoinFloor, 0f, true);
		CitizenManager.instance.UpdatePetCount();
		CitizenController citizenController = deliveryCitizen.GetComponent<CitizenController>();
		citizenController.WanderPet(true);
		return citizenController.Citizen as Pet;
	}

	/// <summary>
	/// petIndex is passed both as the flywacket index and as the last MakeNewPet argument.
	/// </summary>
	public Pet CreateFlywacket(int petIndex = 0) {
		int flywacketIndex = petIndex;
		GameObject deliveryCitizen = CitizenManager.instance.MakeNewPet(
										 CitizenManager.PetType.Flywacket,
										 flywacketIndex,
										 float.MinValue,
										 float.MinValue,
										 float.MinValue,
										 -1,
										 petIndex);
		AddCharacterToFloor(deliveryCitizen, Marker.MarkerType.ElevatorExit, Floor.CitizenAddedMethod.PaidToJoinFloor, 0f, true);
		CitizenManager.instance.UpdatePetCount();
		CitizenController citizenController = deliveryCitizen.GetComponent<CitizenController>();
		citizenController.WanderPet(true);
		return citizenController.Citizen as Pet;
	}

	/// <summary>
	/// Only the forced-visitor fields are saved, in PlayerPrefs under keys suffixed with
	/// floorIndex; saveData is not written.
	/// </summary>
	public override void Save(SaveData saveData, int floorIndex) {
		PlayerPrefs.SetInt("ForcedNextKnockerTypeAtFloorIndex_" + floorIndex, (int)mForcedNextKnockerType);
		PlayerPrefs.SetInt("ForcedNextKnockerSubTypeAtFloorIndex_" + floorIndex, mForcedNextKnockerSubType);
		PlayerPrefs.SetInt("ForcedNextKnockerVipAbilityAtFloorIndex_" + floorIndex, (int)mForcedNextKnockerVIPAbility);
		PlayerPrefs.SetInt("ForcedNextKnockerTypeCountAtFloorIndex_" + floorIndex, mForcedNextKnockerTypeCount);
	}

	/// <summary>
	/// Reads the same four keys. Unity's PlayerPrefs.GetInt returns 0 for a missing key, so absent
	/// data yields 0 for every field, including the count.
	/// </summary>
	public override void LoadFromPlayerPrefs(SaveData saveData, int floorIndex) {
		mForcedNextKnockerType = (CitizenManager.CitizenType)PlayerPrefs.GetInt("ForcedNextKnockerTypeAtFloorIndex_" + floorIndex);
		mForcedNextKnockerSubType = PlayerPrefs.GetInt("ForcedNextKnockerSubTypeAtFloorIndex_" + floorIndex);
		mForcedNextKnockerVIPAbility = (VIP.VIPAbility)PlayerPrefs.GetInt("ForcedNextKnockerVipAbilityAtFloorIndex_" + floorIndex);
		mForcedNextKnockerTypeCount = PlayerPrefs.GetInt("ForcedNextKnockerTypeCountAtFloorIndex_" + floorIndex);

	}

	/// <summary>
	/// Reads the forced-visitor fields from saveData as four ints, in the order type, subtype, VIP
	/// ability, count.
	/// </summary>
	public override void Load(SaveData saveData) {

		mForcedNextKnockerType = (CitizenManager.CitizenType)saveData.ReadData_Int();
		mForcedNextKnockerSubType = saveData.ReadData_Int();
		mForcedNextKnockerVIPAbility = (VIP.VIPAbility)saveData.ReadData_Int();
		mForcedNextKnockerTypeCount = saveData.ReadData_Int();
	}
}
