/*
 * Moves one citizen (a worker, VIP, pet or special character) through a queue of small steps, each
 * a CitizenBehavior holding a type and optionally a marker, floor, animation name or delay. Public
 * methods such as GoToFloor, Wander, PassThrough, WanderPet and ActivatePet mostly enqueue steps
 * and set mMetaBehavior, the longer mode that later requests check to unwind correctly (leave the
 * bed, end boredom, release a wander lane). Update runs the queue each frame as a state machine
 * over mMoveState. In Idle it counts down mIdleTimer and then picks a walk target or performs an
 * instant step; in Walk it moves toward mWalkToPoint, kept relative to the floor; in
 * WaitingForAnimToFinish it holds until the clip stops. A body is borrowed from CitizenManager
 * only while the citizen is in view, so mAnimation and mCitizenBody are often null. Awake must run
 * before any queueing method, since it creates mBehaviorQueue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CitizenController : MonoBehaviour
{
	/// <summary>
	/// When true, Update skips UpdateInView, so the body is never swapped in or out and mInView
	/// keeps whatever value it last had.
	/// </summary>
	public bool mDontDestroyBody = false;	// don't destroy the body when out of the view

	/// <summary>
	/// Update tests these members by ordinal range: Jester through PetSleep (Jester, Dwarf,
	/// PetWander, PetActive, PetSleep) count as wander-like steps that give way to queued work and
	/// get the longer 8 to 12 second pause. Inserting or reordering members changes which steps
	/// fall in that range.
	/// </summary>
	public enum BehaviorType
	{
		Idle,
		StartWander,
		Wander,
		EndWander,
		Die,
		WalkToMarker,
		TeleportToFloor,
		Princess,
		Jester,
		Dwarf,
		PetWander,
		PetActive,
		PetSleep,
		PlayAnim,
		PlayLoopingAnimInPlace,
		WaitForAnimToFinish,
		PlaySaleAnim,
		WorkingOnProject,
		Sleep,
		WaitForTimeDelay,
		Bored,
		/// <summary>
		/// Doubles as the "no meta behavior" value of mMetaBehavior, which is also its starting
		/// value.
		/// </summary>
		Num
	}

	/// <summary>
	/// Per-frame mode of Update: Walk moves toward mWalkToPoint, Idle counts down mIdleTimer and
	/// then acts on the current step, WaitingForAnimToFinish polls the current clip, and None does
	/// nothing.
	/// </summary>
	public enum MoveState
	{
		Walk,
		Idle,
		WaitingForAnimToFinish,
		None
	}

	protected MoveState mMoveState = MoveState.Idle;

	/// <summary>
	/// Checked only when a walk ends with nothing queued; if the roll fails, or fidgeting is not
	/// allowed, the idle clip plays instead.
	/// </summary>
	public const int kFidgetPercent = 40; // chances out of 100 of fidgeting

	/// <summary>
	/// Speeds in units per second, scaled by mSpeedMultiplier and Time.deltaTime in the Walk state.
	/// The door speed applies while mWalkingToElevatorFromCourtyardDoor is set, the dragon speed
	/// applies to dragon pets, and the normal speed applies to everyone else. A hop off the
	/// elevator overrides all three.
	/// </summary>
	public const float kDoorEnterMoveSpeed = 2.2f;
	public const float kNormalMoveSpeed = 1.1f;
	public const float kDragonMoveSpeed = 1.5f;

	/// <summary>
	/// Range in seconds of mStateTimer while idle. It is re-rolled each time the idle fidget check
	/// fires, and whenever a PlayAnim step finds the queue empty.
	/// </summary>
	private const float kMinTimeTillDance = 20.0f;
	private const float kMaxTimeTillDance = 30.0f;

	/// <summary>
	/// Lane x limits around the floor origin. Wander picks a new x in [0.2, 2.8] on the side
	/// opposite the current x, StartWander enters at plus or minus 3.0, and EndWander walks to
	/// -2.8.
	/// </summary>
	private const float kLaneMax = 2.8f;
	private const float kLaneMin = 0.2f;
	private const float kLaneEnter = 3.0f;
	
	/// <summary>
	/// Heights added above the citizen's position for the tap indicator: dragons use 3.0 and every
	/// other pet uses 2.2. DisplayPetTimer uses 2.2 for all pets.
	/// </summary>
	private const float kTapIndicatorPetYOffset = 3.0f;
	private const float kTapIndicatorUnicornYOffset = 2.2f;
	/// <summary>
	/// Added to the pet's position to give the camera close-up target during activation.
	/// </summary>
	private readonly Vector3 kActivatePetOffset = new Vector3(0.0f, 0.8f, 8.0f);

	/// <summary>
	/// Fixed z given to the tap indicator after its position is converted to screen coordinates.
	/// </summary>
	private const float kTapIndicatorPetDepth = 8.8f;

	// How long to think before the pet goes to sleep?
	private const float kMinPetSleepSeconds = 40.0f;
	/// <summary>
	/// SleepPet draws mIdleTimer from this range. When it runs out, the PetSleep step sends the pet
	/// back to wandering.
	/// </summary>
	private const float kMaxPetSleepSeconds = 90.0f;

	// How long to wander before the pet should timeout
	private const float kMinPetWanderSeconds = 20.0f;
	/// <summary>
	/// WanderPet draws mStateTimer from this range. Update decrements it during PetWander, and once
	/// it is negative the next expired idle wait calls WanderPet again.
	/// </summary>
	private const float kMaxPetWanderSeconds = 30.0f;

	/// <summary>
	/// Fallback x for a WalkToMarker step when no floor or marker position is found; the citizen
	/// keeps its y and z and walks to this x.
	/// </summary>
	private const float kOffScreenPos = -6.5f;

	/// <summary>
	/// Visibility as last seen by UpdateInView, so OnInView and OnNotInView run only when it
	/// changes.
	/// </summary>
	protected bool mInView = false;
	/// <summary>
	/// Last clip name passed to PlayAnim, or the idle clip queued by PlayFidget. OnInView replays
	/// it on a newly borrowed body, and BoredToWander changes its playback speed.
	/// </summary>
	protected string mCurrAnimName;
	protected Animation mAnimation;
	/// <summary>
	/// Optional component fetched in Awake. When it is present and knows the clip, PlayAnim and
	/// IsAnimPlaying go through it instead of mAnimation.
	/// </summary>
	protected TaggedAnimPlayer mTaggedAnimPlayer;
	/// <summary>
	/// One slot shared by the sleep effect, head effects and the fairy sparkle. DestroyEffect,
	/// which OnNotInView also calls, clears whatever it holds.
	/// </summary>
	protected GameObject mEffect;
	/// <summary>
	/// Tap indicator created during PetWander once the pet can be activated. KillTapIndicator
	/// destroys it, and UpdateTapTransformPosition keeps it above the pet.
	/// </summary>
	protected Transform mTapTransform;
	protected Transform mTransform;
	protected Transform mCameraTransform;		// cache camera transform
	/// <summary>
	/// Pooled body borrowed in OnInView and returned in OnNotInView; it is null while the citizen
	/// is out of view.
	/// </summary>
	protected CitizenBody mCitizenBody;
	/// <summary>
	/// Step being executed. Null means none; Update replaces null with a fresh Idle step and
	/// re-rolls the dance timer.
	/// </summary>
	protected CitizenBehavior mCurrBehavior;
	protected Queue<CitizenBehavior> mBehaviorQueue;

	/// <summary>
	/// Seconds to wait in the Idle state before acting on the current step, scaled by
	/// mSpeedMultiplier. PetActive sets it to float.MaxValue to park the pet there indefinitely.
	/// </summary>
	protected float mIdleTimer;
	/// <summary>
	/// Longer-running timer whose meaning depends on the step: the fidget countdown while Idle, the
	/// time left to wander before sleeping or getting bored, the pet wander time, or the sleep and
	/// bored duration.
	/// </summary>
	protected float mStateTimer;

	/// <summary>
	/// Walk target. Cases pick it in world space, then the direction step subtracts the floor's
	/// position so Walk can add it back each frame and follow a moving floor.
	/// </summary>
	protected Vector3 mWalkToPoint = new Vector3();
	/// <summary>
	/// Scales timers, movement and clip speed. BoredToWander sets it, and it is reset to 1 when a
	/// wander turns into sleep or boredom.
	/// </summary>
	protected float mSpeedMultiplier = 1.0f;
	protected float mMoveSpeed;
	/// <summary>
	/// Unit direction toward the target, fixed when a walk starts. A zero vector makes Walk snap
	/// straight to the target; ActivatePet reads its x sign to pick the breath order.
	/// </summary>
	protected Vector3 mToDest;
	/// <summary>
	/// One-frame request, cleared at the end of Update. It ends an idle wait early, stops the
	/// current walk in place, or ends an animation wait.
	/// </summary>
	protected bool mInteruptCurrBehavior;

	/// <summary>
	/// Mode that spans several queued steps (Sleep, Bored, Wander, TeleportToFloor or a pet mode),
	/// or Num when there is none. GoToFloor, PassThrough and BoredToWander switch on it to unwind
	/// the mode before queueing new steps.
	/// </summary>
	protected BehaviorType mMetaBehavior = BehaviorType.Num;
	/// <summary>
	/// While set, each walk-direction getter returns the door-walk clip and the walk speed is
	/// kDoorEnterMoveSpeed. It is cleared when a StartWander, EndWander or WalkToMarker walk ends.
	/// </summary>
	protected bool mWalkingToElevatorFromCourtyardDoor;
	/// <summary>
	/// Set by HopOffElevator. The next walk plays the hop clip at a speed that spans its length,
	/// fidgets are blocked, and the flag is cleared when any walk ends.
	/// </summary>
	protected bool mWalkingOffElevator;
	/// <summary>
	/// Records that a HUD notification was added for this pet, so it is added only once and can be
	/// removed by ActivatePet or PassThrough.
	/// </summary>
	protected bool mNotificationAdded = false;

	/// <summary>
	/// Number of sleep or bored timeouts left before a worker is sent to its other floor. Wander
	/// sets it to 3 or 4 when it is zero, since the int overload of Random.Range excludes its upper
	/// bound.
	/// </summary>
	protected int mCycleCounter;

	protected Citizen mCitizen = null;
	public Citizen Citizen	// public accessor for Citizen
	{
		get { return mCitizen; }
		set { mCitizen = value; }
	}

	/// <summary>
	/// Target used once by PlaySpellEffect, which clears it.
	/// </summary>
	protected CitizenController mSpellTarget;

	protected CitizenThought mThought = null;		// cache thought
	public CitizenThought Thought {					// accessor for mThought
		get { return mThought; }
		set { mThought = value; }
	}

	/// <summary>
	/// Floating text reused by DisplayPetTimer, so repeated taps refresh it rather than stacking
	/// copies.
	/// </summary>
	protected EarningsFadeOut mDisplayTimer;

	// --------------------------------
	public void OnReset()
	{
		// Only removes the tap indicator; queued steps and timers are untouched.
		KillTapIndicator();
	}

	// --------------------------------
	public void OnPlayerSelected()
	{
		// Reacts to a tap according to the type of the current step; any other step type ignores
		// the tap.
		if (mCurrBehavior != null)
		{
			switch (mCurrBehavior.mBehaviorType)
			{
			case BehaviorType.Jester:
				// A poke on a jester plays fidget01, fidget02 or fidget03 (Random.Range(1, 4)
				// yields 1 to 3), unless one of them is already playing.
				if (mAnimation != null && !IsAnimPlaying("fidget01") && !IsAnimPlaying("fidget02") && !IsAnimPlaying("fidget03"))
				{
					string animName = "fidget0" + Random.Range(1, 4);
					PlayAnim(animName);
					mMoveState = MoveState.Idle;
					// Putting the jester in Idle with a timer holds it in place until the fidget
					// ends, then it walks again. The 2 second default applies when the clip is
					// missing.
					mIdleTimer = 2.0f;
					if (mAnimation[animName])
					{
						mIdleTimer = mAnimation[animName].length;		// set idle time till animation is done
					}

					// Random.Range(0, 1000) < 1 is a 1 in 1000 chance per poke.
					if (Random.Range(0, 1000) < 1)
					{
						Popup popup = Popup.CharacterDialog(GameText.GetString(GameText.ID.JesterPokeGem), null, Popup.CharacterDialogID.Jester);
						// The popup is given one hard-currency unit to award on open, and the
						// event logged below records the same amount.
						popup.mHardCurrenyParameterOnOpen = 1;
						popup.mHardCurrencyAwardDescription = "Random loot from thoughts";

						if (popup.mHardCurrenyParameterOnOpen > 0)
						{
							CFlurry.LogCustomEvent("GemsEarned", PlayerData.HardMoneySource.JesterPoke.ToString(), popup.mHardCurrenyParameterOnOpen, FloorManager.instance.GetFloorDepth());
						}
					}
				}
				break;
			case BehaviorType.PetWander:
				// A tap on a wandering pet activates it only when the pet allows it; the remaining
				// time is shown in either case.
				if (mCitizen && mCitizen.pet && mCitizen.pet.CanBeActivated())
				{
					ActivatePet();
				}
				DisplayPetTimer();
				break;
			case BehaviorType.PetActive:
			case BehaviorType.PetSleep:
				DisplayPetTimer();
				break;
			}
		}
	}

	/// <summary>
	/// Shows the minutes left in the pet's active-plus-rest cycle, counted from TimeActivated and
	/// clamped at zero. For example, 2 active hours plus 4 rest hours with activation 1.5 hours ago
	/// gives (6 - 1.5) * 60 = 270 minutes. The existing floating text is refreshed if there is one;
	/// otherwise new text is created above the pet and parented to it.
	/// </summary>
	private void DisplayPetTimer()
	{
		if (mCitizen && mCitizen.pet)
		{
			PetData.PetEntry petEntry = PetData.instance.GetPetEntry(mCitizen.pet.PetType, mCitizen.pet.Index);
			System.TimeSpan duration = System.DateTime.Now.Subtract(mCitizen.pet.TimeActivated);

			float minutes = ((petEntry.GetActiveHours(mCitizen.pet.PetType) + petEntry.GetRestHours(mCitizen.pet.PetType)) - (float)duration.TotalHours) * 60.0f;
			if (minutes < 0.0f)
			{
				minutes = 0.0f;
			}

			if (mDisplayTimer != null)
			{
				mDisplayTimer.Init(5, Utils.TimeToStringWithColons(minutes, true));
			}
			else
			{
				Vector3 pos = mTransform.position;
				pos.y += kTapIndicatorUnicornYOffset;
				mDisplayTimer = EarningsFadeOut.Create(pos, 5, Utils.TimeToStringWithColons(minutes, true), mTransform);
			}
		}
	}

	/// <summary>
	/// Queues a trip to another floor: walk inside the door, walk to the door, teleport to the
	/// matching door marker on the target floor, then wander or stand inside. A null floor is
	/// allowed for pets; the teleport step resolves it on arrival.
	/// </summary>
	public void GoToFloor(Floor floor, bool wander = true, bool useLeft = false, bool skipInsideDoorMarker = false)
	{
		// Unwinds the current mode first. Sleep queues bedout and a walk to the bed exit, Bored
		// queues boredend and EndWander, and Wander releases the lane.
		switch (mMetaBehavior)
		{
		case BehaviorType.Sleep:
			EndSleep();
			QueueWalkToMarker(Marker.MarkerType.BedExit01);
			break;
		case BehaviorType.Bored:
			EndBored(BehaviorType.EndWander);
			break;
		case BehaviorType.Wander:
			mCitizen.CurrentFloor.UnclaimWanderLane(mCitizen);
			break;
		// Retargets the pending teleport step instead of queueing a second trip. The lane claimed
		// on the old target is released, along with any claim on the new floor, and nothing else
		// is queued.
		case BehaviorType.TeleportToFloor:	// being told to go to a different floor while already teleporting to a floor...just change floors in the queue
			foreach (CitizenBehavior behavior in mBehaviorQueue)
			{
				if (behavior.mBehaviorType == BehaviorType.TeleportToFloor)
				{
					behavior.mFloor.UnclaimWanderLane(mCitizen);
					floor.UnclaimWanderLane(mCitizen);
					behavior.mFloor = floor;
					return;
				}
			}
			break;
		}

		// A thought that is not active is discarded before leaving the floor.
		if (mThought && !mThought.Active)
		{
			mThought.KillThought();
			mThought = null;
		}

		// default is the right door
		Marker.MarkerType insideDoorMarker = Marker.MarkerType.JustInsideRightDoor;
		Marker.MarkerType doorMarker = Marker.MarkerType.LiveWorkEntrance;
		// Picks the left-hand entrance markers instead of the right-hand default.
		if (useLeft)
		{
			insideDoorMarker = Marker.MarkerType.MoveIn;
			doorMarker = Marker.MarkerType.LeftSideFloorEntrance;
		}

		// Set before queueing so a later GoToFloor, PassThrough or BoredToWander call sees the
		// pending teleport and edits it.
		mMetaBehavior = BehaviorType.TeleportToFloor;
		if (!skipInsideDoorMarker)
		{
			QueueWalkToMarker(insideDoorMarker);
		}
		QueueWalkToMarker(doorMarker);
		CitizenBehavior behaviorTeleport = new CitizenBehavior(BehaviorType.TeleportToFloor);
		// The teleport step keeps the door marker, so on arrival the citizen is placed at the same
		// marker on the destination floor.
		behaviorTeleport.mMarker = doorMarker;
		behaviorTeleport.mFloor = floor;
		mBehaviorQueue.Enqueue(behaviorTeleport);
		if (wander)
		{
			// Wander claims a lane on the target floor right away, at queue time. Its walk to the
			// inside marker carries no floor, so the marker is resolved on whatever floor is
			// current when that walk starts, which is the new floor after the teleport.
			Wander(insideDoorMarker, floor);
		}
		else
		{
			QueueWalkToMarker(insideDoorMarker);
		}
	}

	/// <summary>
	/// Queues a walk to the marker on the floor that is current when the walk starts, followed by a
	/// step that starts the clip and moves on as soon as anything else is queued.
	/// </summary>
	public void GoToMarkerAndPlayLoopingAnim(Floor floor, Marker.MarkerType markerType, string animName)
	{
		QueueWalkToMarker(markerType);

		CitizenBehavior behavior = new CitizenBehavior(BehaviorType.PlayLoopingAnimInPlace);
		behavior.mAnimName = animName;
		mBehaviorQueue.Enqueue(behavior);
	}

	public void ClearAllBehaviors()
	{
		// Update turns the null into an Idle step on its next frame. mMoveState is left alone, so
		// a walk in progress still finishes.
		mCurrBehavior = null;	// wait for the current behavior to end
		mBehaviorQueue.Clear();
	}

	/// <summary>
	/// Puts a worker to bed only when it stands on its own residential floor, that floor allows
	/// sleeping, and a bed is free. A ClaimedBed of Num after ClaimBed means no bed was free. On
	/// success it queues a walk to the bed, the bedin clip and its wait, the looping bedidle clip,
	/// and a Sleep step timed at 10 seconds.
	/// </summary>
	private bool StartSleep()
	{
		if (!mCitizen || !mCitizen.worker)
		{
			return false;
		}

		ResidentialFloor residentialFloor = mCitizen.LiveFloor as ResidentialFloor;
		if (residentialFloor == null || (Floor)residentialFloor != mCitizen.CurrentFloor || !residentialFloor.AllowSleeping())
		{
			return false;
		}

		Worker worker = mCitizen.worker;
		residentialFloor.ClaimBed(worker);
		if (worker.ClaimedBed == Marker.MarkerType.Num)
		{
			return false;
		}

		mMetaBehavior = BehaviorType.Sleep;
		// The lane is released because a sleeping worker is no longer wandering.
		residentialFloor.UnclaimWanderLane(worker);

		QueueWalkToMarker(worker.ClaimedBed);
		QueuePlayAnimAndWaitToFinish("bedin01");
		QueuePlayAnim("bedidle01");
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Sleep));
		mStateTimer = 10.0f;
		return true;
	}

	/// <summary>
	/// Only workers have a bed to leave. The bedout clip is queued with a wait; Update unpauses the
	/// thought when that wait ends.
	/// </summary>
	private void EndSleep()
	{
		if (mCitizen.worker != null)
		{
			DestroyEffect();
			QueuePlayAnimAndWaitToFinish("bedout01");
			mCitizen.worker.ClaimedBed = Marker.MarkerType.Num;		// not claiming bed anymore
			mMetaBehavior = BehaviorType.Num;
		}
	}

	private void StartBored()
	{
		// The timer is reset even when the citizen cannot get bored, so the caller's wander timer
		// restarts either way.
		mStateTimer = 10.0f;

		// The clip check only applies when a body is loaded; out of view, mAnimation is null and
		// the citizen still enters Bored.
		if (mAnimation && mAnimation["boredidle"] == null)
		{
			return;		// if no bored animations, don't bother going bored
		}

		mMetaBehavior = BehaviorType.Bored;
		QueuePlayAnimAndWaitToFinish("boredstart");
		QueuePlayAnim("boredidle");
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Bored));
	}

	/// <summary>
	/// The argument picks what follows the boredend clip. EndWander releases the lane and walks to
	/// the lane end; Wander keeps the lane and resumes pacing.
	/// </summary>
	private void EndBored(BehaviorType wanderOrEndWander)
	{
		QueuePlayAnimAndWaitToFinish("boredend");
		if (wanderOrEndWander == BehaviorType.EndWander)
		{
			mCitizen.CurrentFloor.UnclaimWanderLane(mCitizen);
		}
		mBehaviorQueue.Enqueue(new CitizenBehavior(wanderOrEndWander));
		mMetaBehavior = BehaviorType.Num;
	}

	/// <summary>
	/// Queues three steps: the pre-hop clip, a walk to ElevatorExit on the given floor (played with
	/// the hop clip, because of mWalkingOffElevator), and the post-hop clip. Setting the flag now
	/// is safe because the first step is a clip, not a walk.
	/// </summary>
	public void HopOffElevator(Floor floor)
	{
		string animName;
		
		// Hop back onto floor.
		animName = GetHopStartAnimName();
		QueuePlayAnimAndWaitToFinish(animName);
		
		// Walk to final position.
		QueueWalkToMarker(Marker.MarkerType.ElevatorExit, floor);
		
		// Hop off elevator.
		animName = GetHopEndAnimName();
		QueuePlayAnimAndWaitToFinish(animName);

		mWalkingOffElevator = true;
	}

	public void PassThrough()
	{
		Floor floor = mCitizen.CurrentFloor;	// citizen might need to lose floor, so remember it for Passthrough marker
		switch (mMetaBehavior)
		{
		case BehaviorType.Sleep:
			EndSleep();
			QueueWalkToMarker(Marker.MarkerType.BedExit01);
			break;
		case BehaviorType.Bored:
			EndBored(BehaviorType.EndWander);
			break;
		case BehaviorType.TeleportToFloor:	// new floor doesn't matter if passing through, set floortype to num so dest will stay the same
			// Turns the pending teleport into a Die step, so the citizen is destroyed at the door
			// instead of changing floor, and nothing more is queued.
			foreach (CitizenBehavior behavior in mBehaviorQueue)
			{
				if (behavior.mBehaviorType == BehaviorType.TeleportToFloor)
				{
					behavior.mBehaviorType = BehaviorType.Die;
					return;
				}
			}
			break;
		default:
			// Any other mode, including none, releases the lane on the current floor.
			mCitizen.CurrentFloor.UnclaimWanderLane(mCitizen);
			break;
		}

		KillTapIndicator();
		// Removes the notification whose type matches the pet kind, mirroring how Update added it.
		if (mNotificationAdded)
		{
			switch (mCitizen.PetType)
			{
				case CitizenManager.PetType.Dragon:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Pet, 0, mCitizen);
					break;

				case CitizenManager.PetType.Unicorn:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.UnicornActivate, 0, mCitizen);
					break;

				case CitizenManager.PetType.Flywacket:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.FlywacketActivate, 0, mCitizen);
					break;

				default:
					break;
			}
			mNotificationAdded = false;
		}

		QueueWalkToMarker(Marker.MarkerType.JustInsideRightDoor, floor);
		QueueWalkToMarker(Marker.MarkerType.LiveWorkEntrance, floor);
		// A Die step has no target, so it walks to its own position, finishes on its first Walk
		// frame, and destroys the object.
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Die));
	}

	/// <summary>
	/// Exits from the elevator through the PassThrough01 marker and the right door, then is
	/// destroyed.
	/// </summary>
	public void PassThroughFromElevator(Floor floor)
	{
		QueueWalkToMarker(Marker.MarkerType.PassThrough01, floor);
		QueueWalkToMarker(Marker.MarkerType.JustInsideRightDoor, floor);
		QueueWalkToMarker(Marker.MarkerType.LiveWorkEntrance, floor);
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Die));
	}

	public void PassThroughToLeft(Floor floor)
	{
		QueueWalkToMarker(Marker.MarkerType.LeftSideFloorEntrance, floor);
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Die));
	}

	/// <summary>
	/// Princess, Jester and Dwarf steps are not dequeued when their walks end. Update keeps
	/// choosing new x targets for them, with a pause of 8 to 12 seconds between walks.
	/// </summary>
	public void WanderPrincess()
	{
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Princess));
	}

	public void WanderJester()
	{
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Jester));
	}

	/// <summary>
	/// Sends a pet back to wandering: it walks out through the door and teleports to the floor
	/// CitizenManager picks for it (GoToFloor with a null floor), walks back inside, and then paces
	/// as a PetWander step for 20 to 30 seconds.
	/// </summary>
	public void WanderPet(bool skipInsideDoorMarker = false)
	{	
		if (mCitizen && mCitizen.pet)
		{
			switch (mMetaBehavior)
			{
				// The existing comment refers to the floor the pet worked on while active; it is
				// cleared here.
				case BehaviorType.PetSleep:	// a sleeping pet no longer works on its floor
					mCitizen.pet.WorkFloor = null;
					break;

				default:
					break;
			}

			KillTapIndicator();
			mCitizen.pet.State = Pet.PetState.Wandering;
			mMetaBehavior = BehaviorType.PetWander;
			GoToFloor(null, false, false, skipInsideDoorMarker);
			mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.PetWander));
			mStateTimer = Random.Range(kMinPetWanderSeconds, kMaxPetWanderSeconds);

			// Pets sleep if they wander for too long.
			float petWanderDuration = float.MaxValue;
			
			if (mCitizen && mCitizen.pet)
			{
				PetData.PetEntry petEntry = PetData.instance.GetPetEntry(mCitizen.pet.PetType, mCitizen.pet.Index);
				System.TimeSpan duration = System.DateTime.Now.Subtract(mCitizen.pet.TimeActivated);
				
				// Seconds until the active-plus-rest cycle ends, so the pet can be made to sleep
				// right after it.
				petWanderDuration = (petEntry.GetActiveHours(mCitizen.pet.PetType) + petEntry.GetRestHours(mCitizen.pet.PetType)) - (float)duration.TotalHours;
				petWanderDuration *= 3600.0f;
			}

			const float kTimeOff = 10.0f;
			// If the cycle ends after the wander timer would run out but within 10 seconds of it,
			// the timer is stretched by 10 seconds. For example, a timer of 25 and 30 seconds left
			// gives 30 < 35 and 25 < 30, so the timer becomes 35.
			if (petWanderDuration < mStateTimer + kTimeOff && mStateTimer < petWanderDuration)
			{
				// The pet should sleep right after it wanders for 10 sec.
				mStateTimer += kTimeOff;
			}
		}
	}

	public void WanderDwarf()
	{
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Dwarf));
	}

	public void Wander(Marker.MarkerType startMarker, Floor floor)
	{
		// 3 or 4 sleep or bored timeouts are allowed before the worker is sent off.
		if (mCycleCounter == 0)
		{
			mCycleCounter = Random.Range(3, 5);
		}

		// The lane is claimed immediately, even if the walk to it is still queued behind other
		// steps.
		floor.ClaimWanderLane(mCitizen);

		if (startMarker != Marker.MarkerType.Num)	// walk to the marker first (for example, jester's don't have to walk into the castle)
		{
			QueueWalkToMarker(startMarker);
		}

		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.StartWander));
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Wander));
	}

	/// <summary>
	/// Applies a worker's speed boost by steering it toward its work floor. A bored worker already
	/// on that floor resumes wandering, a worker elsewhere is sent there unless a teleport is
	/// pending, and a pending teleport is cancelled if the worker is already there. In every case
	/// except the first with no work floor, the multiplier is applied at once to the current clip
	/// too.
	/// </summary>
	public void BoredToWander(float speedMultiplier)
	{
		if (mCitizen.worker)
		{
			bool updateMultiplier = false;
			Floor workFloor = mCitizen.worker.WorkFloor;
			Floor currFloor = mCitizen.CurrentFloor;
			if (mMetaBehavior == BehaviorType.Bored && workFloor == currFloor)
			{
				EndBored(BehaviorType.Wander);
				updateMultiplier = true;
			}
			else if (workFloor != null)
			{
				if (workFloor != currFloor && mMetaBehavior != BehaviorType.TeleportToFloor)
				{
					GoToFloor(workFloor);
				}
				else if (workFloor == currFloor && mMetaBehavior == BehaviorType.TeleportToFloor)
				{
					foreach (CitizenBehavior behavior in mBehaviorQueue)
					{
						if (behavior.mBehaviorType == BehaviorType.TeleportToFloor)
						{
							// Turns the teleport into an Idle step, which gives way to the next
							// queued step.
							behavior.mBehaviorType = BehaviorType.Idle;	// no need to teleport to the floor again...
							break;
						}
					}
				}
				updateMultiplier = true;
			}

			if (updateMultiplier)
			{
				mSpeedMultiplier = speedMultiplier;
				if ((mAnimation != null) && (mAnimation[mCurrAnimName] != null))
				{
					mAnimation[mCurrAnimName].speed = mSpeedMultiplier;
				}
			}
		}
	}

	/// <summary>
	/// Starts a pet's active period. With loading set, the visual part is skipped: the modifier is
	/// applied without delay and TimeActivated is kept. Otherwise it clears the HUD notice, plays
	/// the breath clips with a camera close-up, applies the modifier once the first breath ends,
	/// and restamps the activation time.
	/// </summary>
	public void ActivatePet(bool loading = false)
	{
		if (!loading)
		{
			if (mNotificationAdded)
			{
				switch (mCitizen.PetType)
				{
				case CitizenManager.PetType.Dragon:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.Pet, 0, mCitizen);
					break;

				case CitizenManager.PetType.Unicorn:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.UnicornActivate, 0, mCitizen);
					break;

				case CitizenManager.PetType.Flywacket:
					Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.FlywacketActivate, 0, mCitizen);
					break;

				default:
					break;
				}
				mNotificationAdded = false;
			}

			float priBreathDuration = 0.0f;
			// A walk in progress is cut short so the queued breath clips start on the next frames.
			if (mMoveState == MoveState.Walk)
			{
				mInteruptCurrBehavior = true;
			}

			switch (mCitizen.PetType)
			{
			case CitizenManager.PetType.Dragon:
				// Look left and right
				if (mToDest.x > 0.0f)
				{
					QueuePlayAnimAndWaitToFinish("breath01l");
					QueuePlayAnimAndWaitToFinish("breath01r");
					if (mAnimation != null)
					{
						priBreathDuration = mAnimation["breath01l"].length;
					}
				}
				else
				{
					QueuePlayAnimAndWaitToFinish("breath01r");
					QueuePlayAnimAndWaitToFinish("breath01l");
					if (mAnimation != null)
					{
						priBreathDuration = mAnimation["breath01r"].length;
					}
				}
				break;

			case CitizenManager.PetType.Unicorn:
			case CitizenManager.PetType.Flywacket:
				QueuePlayAnimAndWaitToFinish("breath01");
				if (mAnimation != null)
				{
					priBreathDuration = mAnimation["breath01"].length;

					// Play Retina effect.
					GameObject retinaEffect = PlayRetinaEffect();
					if (retinaEffect)
					{
						// The retina effect is destroyed when the breath clip ends.
						Destroy(retinaEffect, priBreathDuration);
					}
				}
				break;
			}
			
			CameraScroll camScroll = UIHelper.instance.GetCameraScroll;
			if (camScroll != null)
			{
				camScroll.DisableUserCameraControl();
				// ApplyModifier turns camera control back on after twice this delay.
				camScroll.StartTimedCloseUp(mTransform.position + kActivatePetOffset, priBreathDuration);
			}

			StartCoroutine(ApplyModifier(priBreathDuration));

			if (mCitizen && mCitizen.pet)
			{
				// In order for the pet bonus to apply, the activation time has to match when the FireManager and CandyCaneManager reset the bonuses.
				// Thus, cache the current time in case there is a clock drift.
				mCitizen.pet.TimeActivated = System.DateTime.Now;
			}

			// Activation changes saved pet state, so an autosave is scheduled.
			SaveManager.ScheduleAutoSave();
		}
		else
		{
			StartCoroutine(ApplyModifier(0.0f));
		}

		KillTapIndicator();
		// The PetActive step parks the pet in Idle with an endless idle timer until its active
		// hours have passed, when SleepPet runs.
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.PetActive));
		mMetaBehavior = BehaviorType.PetActive;
		// This floor is where the modifier applies and where SleepPet later removes it.
		mCitizen.pet.WorkFloor = mCitizen.CurrentFloor;
		mCitizen.pet.WorkFloor.UsedPetOnFloor(mCitizen.PetType);
	}

	/// <summary>
	/// After the delay, marks the pet Active and applies its bonus. A coin bonus pays the modifier
	/// value, truncated to int, with an effect and text. Any other bonus is added to the current
	/// product floor, and its ID is stored so SleepPet can remove it. After a second wait of the
	/// same length, camera control is re-enabled; this also happens when loading, where it was
	/// never disabled.
	/// </summary>
	public IEnumerator ApplyModifier(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);

		if (mCitizen)
		{
			Pet pet = mCitizen.pet;
			if (pet)
			{
				ProductFloor prodFloor = mCitizen.CurrentFloor as ProductFloor;
				PetData.PetEntry entry = PetData.instance.GetPetEntry(pet.PetType, pet.Index);

				if (entry != null)
				{
					pet.State = Pet.PetState.Active;

					switch (entry.mModifierType)
					{
						case ProductModifier.Type.GenerateCoins:
						{
							int amt = (int)entry.GetModifierValue(pet.PetType);
							AudioManager.PlayUIEvent("GainSoftCurrency");
							PlayerData.instance.AddSoftMoney(amt);

							Vector3 moneyPos = mTransform.position + Vector3.up;
							Instantiate(CitizenManager.instance.mEffectPrefabs[0], moneyPos, Quaternion.identity);

							EarningsFadeOut.Create(mTransform.position + Vector3.up,
												   5,
												   GameText.BuildString(GameText.ID.TaskRewardMenu, amt.ToString()),
												   null);
							break;
						}

						default:
						{
							if (prodFloor)
							{
								// Off a product floor no modifier is added, and ModifierID is left
								// as it was.
								pet.ModifierID = prodFloor.AddModifier(entry.mModifierType, entry.GetModifierValue(pet.PetType));
								prodFloor.UpdateForModifierChange();
							}
							break;
						}
					}
				}
			}
		}

		yield return new WaitForSeconds(delayTime);

		UIHelper.instance.GetCameraScroll.EnableUserCameraControl();
	}

	/// <summary>
	/// Ends a pet's active period. Flywackets skip sleeping and go straight back to wandering.
	/// Other pets play tiredstart, lose their floor modifier if one was recorded, and wait 40 to 90
	/// seconds as a PetSleep step, which then calls WanderPet.
	/// </summary>
	public void SleepPet()
	{
		if (mCitizen.pet.PetType == CitizenManager.PetType.Flywacket)
		{
			WanderPet();
			return;
		}

		PlayAnim("tiredstart");
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.PetSleep));
		mMetaBehavior = BehaviorType.PetSleep;

		Pet pet = mCitizen.pet;
		if (pet)
		{
			PetData.PetEntry entry = PetData.instance.GetPetEntry(mCitizen.pet.PetType, mCitizen.pet.Index);
			ProductFloor prodFloor = pet.WorkFloor as ProductFloor;
			switch (entry.mModifierType)
			{
				// Coins were paid once at activation, so there is nothing to take back.
				case ProductModifier.Type.GenerateCoins:
					break;

				default:
				{
					if (prodFloor && pet.ModifierID >= 0)
					{
						prodFloor.ProductManager.RemoveModifier(pet.ModifierID);
						prodFloor.UpdateForModifierChange();
					}
					break;
				}
			}

			pet.State = Pet.PetState.Sleeping;
		}
		mIdleTimer = Random.Range(kMinPetSleepSeconds, kMaxPetSleepSeconds);
	}

	/// <summary>
	/// Interrupts plain wandering, only when nothing is queued, to play the money clip. The current
	/// step becomes the sale step, a wait and a Wander step follow it, and a zero idle timer makes
	/// the next frame play the clip and the sale effect.
	/// </summary>
	public void PlaySaleAnim()
	{
		if (mCurrBehavior != null && mCurrBehavior.mBehaviorType == BehaviorType.Wander && mBehaviorQueue.Count == 0)
		{
			CitizenBehavior behavior = new CitizenBehavior(BehaviorType.PlaySaleAnim);
			behavior.mAnimName = "money01";
			mCurrBehavior = behavior;
			QueueWaitForAnimToFinish("money01");
			mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Wander));

			mMoveState = MoveState.Idle;
			mIdleTimer = 0.0f;
		}
	}

	/// <summary>
	/// Same as PlaySaleAnim, but restricted to workers and using a plain PlayAnim step for the
	/// dance clip.
	/// </summary>
	public void PlayDanceAnim()
	{
		if (mCurrBehavior != null && mCurrBehavior.mBehaviorType == BehaviorType.Wander && mBehaviorQueue.Count == 0 && mCitizen.worker != null)
		{
			CitizenBehavior behavior = new CitizenBehavior(BehaviorType.PlayAnim);
			behavior.mAnimName = "dance";
			mCurrBehavior = behavior;
			QueueWaitForAnimToFinish("dance");
			mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Wander));

			mMoveState = MoveState.Idle;
			mIdleTimer = 0.0f;
		}
	}

	public void QueueIdle()
	{
		mBehaviorQueue.Enqueue(new CitizenBehavior(BehaviorType.Idle));
	}

	/// <summary>
	/// The PlayAnim step dequeues its wait step in the same frame, so the wait starts as soon as
	/// the clip does.
	/// </summary>
	public void QueuePlayAnimAndWaitToFinish(string animName)
	{
		QueuePlayAnim(animName);
		QueueWaitForAnimToFinish(animName);
	}

	public void QueuePlayAnim(string animName)
	{
		CitizenBehavior behavior = new CitizenBehavior(BehaviorType.PlayAnim);
		behavior.mAnimName = animName;
		mBehaviorQueue.Enqueue(behavior);
	}

	public void QueueWaitForAnimToFinish(string animName)
	{
		CitizenBehavior behavior = new CitizenBehavior(BehaviorType.WaitForAnimToFinish);
		behavior.mAnimName = animName;
		mBehaviorQueue.Enqueue(behavior);
	}

	public void QueueWalkToMarker(Marker.MarkerType markerType, Floor floor = null)
	{
		CitizenBehavior behavior = new CitizenBehavior(BehaviorType.WalkToMarker);
		behavior.mMarker = markerType;
		// With a null floor, the marker is resolved on the floor that is current when the walk
		// starts, not when it is queued.
		behavior.mFloor = floor;	// floor can be null, when walking to a marker on another floor, set the floor here
		mBehaviorQueue.Enqueue(behavior);
	}

	public void InteruptCurrBehavior()
	{
		// Takes effect on the next Update and is cleared at its end.
		mInteruptCurrBehavior = true;
	}

	public bool IsVIP()
	{
		return (mCitizen && mCitizen.vip != null);
	}

	// Return anim name of hop animation as part of hopping off elevator.
	public string GetHopStartAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggprehop";
			else if (vip.IsCarryingWorker()) return "carryprehop";
		}

		return "prehop";
	}

	public string GetHopAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "egghop";
			else if (vip.IsCarryingWorker()) return "carryhop";
		}

		return "hop";
	}

	// Return anim name of hop animation as part of hopping off elevator.
	public string GetHopEndAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggposthop";
			else if (vip.IsCarryingWorker()) return "carryposthop";
		}

		return "posthop";
	}

	/// <summary>
	/// Each walk getter returns the door-walk clip while mWalkingToElevatorFromCourtyardDoor is
	/// set, then a carry variant for VIPs carrying something, then the plain clip.
	/// </summary>
	public string GetWalkForwardAnimName()
	{
		if (mWalkingToElevatorFromCourtyardDoor)
		{
			return GetWalkToElevatorFromDoorAnimName();
		}

		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggdoorwalk01";
			else if (vip.IsCarryingWorker()) return "carrydoorwalk01";
		}
		
		return "walk01f";
	}

	public string GetWalkBackAnimName()
	{
		if (mWalkingToElevatorFromCourtyardDoor)
		{
			return GetWalkToElevatorFromDoorAnimName();
		}

		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggwalk01r";
			else if (vip.IsCarryingWorker()) return "carrywalk01r";
		}

		return "walk01b";
	}

	public string GetWalkLeftAnimName()
	{
		if (mWalkingToElevatorFromCourtyardDoor)
		{
			return GetWalkToElevatorFromDoorAnimName();
		}

		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggwalk01l";
			else if (vip.IsCarryingWorker()) return "carrywalk01l";
		}

		return "walk01l";
	}

	public string GetWalkRightAnimName()
	{
		if (mWalkingToElevatorFromCourtyardDoor)
		{
			return GetWalkToElevatorFromDoorAnimName();
		}

		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggwalk01r";
			else if (vip.IsCarryingWorker()) return "carrywalk01r";
		}

		return "walk01r";
	}

	public string GetWalkToElevatorFromDoorAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggdoorwalk01";
			else if (vip.IsCarryingWorker()) return "carrydoorwalk01";
		}

		return "doorwalk01";
	}

	public string GetIdleAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggidle01";
			else if (vip.IsCarryingWorker()) return "carryidle01";
		}

		return "idle";
	}

	/// <summary>
	/// Carry variants win. Otherwise Random.Range(0, 3) gives 0, 1 or 2: 0 picks fidget02 and 1
	/// picks dance when those clips exist, and any other outcome falls back to fidget01.
	/// </summary>
	public string GetFidgetAnimName()
	{
		if (mCitizen && mCitizen.vip != null)
		{
			VIP vip = mCitizen.vip;
			if (vip.IsCarryingIncubatorObject()) return "eggfidget01";
			else if (vip.IsCarryingWorker()) return "carryfidget01";
		}

		if (mAnimation)
		{
			switch (Random.Range(0, 3))
			{
				case 0:
					if (mAnimation["fidget02"])
					{
						return "fidget02";
					}
					break;
				case 1:
					if (mAnimation["dance"])
					{
						return "dance";
					}
					break;
			}
		}

		return "fidget01";
	}

	/// <summary>
	/// Fidgets are blocked while carrying an object, while steps are queued, while the door-walk
	/// clip plays, and during an elevator hop.
	/// </summary>
	public bool CanFidget()
	{
		if (!mCitizen || (mCitizen.vip && mCitizen.vip.CarryObject != null))
		{
			return false;
		}
		if (mBehaviorQueue.Count > 0)	// if i have things to queue up that would be more important than fidgeting
		{
			return false;
		}
		if (IsAnimPlaying(GetWalkToElevatorFromDoorAnimName()))
		{
			return false;
		}
		if (mWalkingOffElevator)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Without the tagged player, the fidget is cross-faded and the idle clip queued behind it.
	/// Recording idle as the current name makes OnInView replay idle rather than the fidget.
	/// </summary>
	public void PlayFidget()
	{
		if (mTaggedAnimPlayer != null)
		{
			PlayAnim(GetFidgetAnimName());
		}
		else
		{
			mAnimation.CrossFade(GetFidgetAnimName());
			string idleAnim = GetIdleAnimName();
			mAnimation.CrossFadeQueued(idleAnim);
			mCurrAnimName = idleAnim;		// I want to go back to the idle anim
		}
	}

	//---------------------------------------------------
	// MonoBehaviour Functions
	//---------------------------------------------------
	void Awake()
	{
		// Whatever Animation exists at spawn is used until OnInView swaps in a borrowed body.
		mAnimation = GetComponentInChildren<Animation>();

		// All citizens start in the idle state
		PlayAnim(GetIdleAnimName());

		mTransform = GetComponent<Transform>();
		mTransform.rotation = Quaternion.identity;
		// A short first wait before the first step is acted on.
		mIdleTimer = 0.25f;
		mWalkingToElevatorFromCourtyardDoor = false;
		mWalkingOffElevator = false;
		mCurrBehavior = new CitizenBehavior(BehaviorType.Idle);
		mBehaviorQueue = new Queue<CitizenBehavior>();

		mTaggedAnimPlayer = this.gameObject.GetComponent<TaggedAnimPlayer>();
		if (mTaggedAnimPlayer)
		{
			// Automatic return is turned off so that Update decides which clip follows.
			mTaggedAnimPlayer.autoReturnToBaseAnim = false;
		}
	}

	void Start()
	{
		// A Citizen assigned through the property before Start is kept; otherwise a new one is
		// made around this controller.
		if (mCitizen == null)
		{
			mCitizen = new Citizen(this);
		}

		mCameraTransform = UIHelper.instance.mMainCamera.transform;
		mCitizenBody = GetComponentInChildren<CitizenBody>();
	}

	void Update()
	{
		if (!mDontDestroyBody)
		{
			UpdateInView();
		}

		// Let worker move their carried object.
		if (mCitizen.worker && mCitizen.worker.Carried)
		{
			return;
		}

		if (mCurrBehavior == null)
		{
			mCurrBehavior = new CitizenBehavior(BehaviorType.Idle);
			mStateTimer = Random.Range(kMinTimeTillDance, kMaxTimeTillDance);
		}
		BehaviorType currBehavior = mCurrBehavior.mBehaviorType;

		// updated state timer
		switch (currBehavior)
		{
		case BehaviorType.Idle:
		case BehaviorType.Wander:
		case BehaviorType.PetWander:
			if (mStateTimer >= 0.0f)
			{
				mStateTimer -= Time.deltaTime * mSpeedMultiplier;
			}
			break;
		default:
			break;
		}

		// Perform the task at hand.
		switch (mMoveState)
		{
		case MoveState.WaitingForAnimToFinish:
			bool waitForAnimDone = false;

			// The wait ends when the tagged player reports done, on interrupt, or when the clip is
			// not playing. Out of view IsAnimPlaying returns false, so waits end at once.
			if ((mTaggedAnimPlayer != null && mTaggedAnimPlayer.IsDone()) || mInteruptCurrBehavior)
			{
				waitForAnimDone = true;
			}

			if (waitForAnimDone || !IsAnimPlaying(mCurrBehavior.mAnimName))
			{
				// restart the state thought timer when we are done with bed out animation
				if (mThought && mCurrBehavior.mAnimName == "bedout01")
				{
					mThought.Pause = false;
				}

				mMoveState = MoveState.Idle;
				// Clearing the step makes the next frame start an Idle step, which picks up any
				// queued work.
				mCurrBehavior = null;
				mIdleTimer = 0.0f;
			}
			break;

		// Waiting to do something.
		case MoveState.Idle:
			// if in stop mode and there is another behavior queued, dequeue it here
			if ((currBehavior == BehaviorType.Idle) || (currBehavior == BehaviorType.Wander) ||
				((currBehavior >= BehaviorType.Jester) && (currBehavior <= BehaviorType.PetSleep)))
			{
				if (mBehaviorQueue.Count > 0)
				{
					if (currBehavior == BehaviorType.Wander)
					{
						mCurrBehavior = new CitizenBehavior(BehaviorType.EndWander);
					}
					else
					{
						mCurrBehavior = mBehaviorQueue.Dequeue();
						currBehavior = mCurrBehavior.mBehaviorType;
					}
					// A PetSleep step keeps its sleep timer; every other dequeued step acts on the
					// next countdown.
					if (currBehavior != BehaviorType.PetSleep)
					{
						mIdleTimer = 0.0f;
					}
				}
			}

			if (currBehavior == BehaviorType.Idle)
			{
				// if state is idle, playing idle animation again and again isn't necessary unless a fidget or dance animation is in progress
				string idleAnimName = GetIdleAnimName();
				if (!IsAnimPlaying(idleAnimName) && !IsAnimPlaying("fidget01") && !IsAnimPlaying("fidget02") && !IsAnimPlaying("dance"))
				{
					PlayAnim(idleAnimName);
				}
			}

			// PlayAnim and PlaySaleAnim steps are instant: the clip starts and the next queued
			// step becomes current in the same frame.
			if (currBehavior == BehaviorType.PlayAnim || currBehavior == BehaviorType.PlaySaleAnim)
			{
				if (currBehavior == BehaviorType.PlaySaleAnim && mCitizen.worker)
				{
					GameObject effect = Instantiate(CitizenManager.instance.mEffectPrefabs[0], mTransform.position, Quaternion.identity) as GameObject;
					effect.transform.parent = mTransform;	// new Transform

					AudioManager.PlayUIEvent("GainSoftCurrency");

					ProductFloor prodFloor = mCitizen.worker.WorkFloor as ProductFloor;
					if (prodFloor)
					{
						int workNum = prodFloor.GetWorkerNumber(mCitizen);
						ParticleEmitter emitter = effect.GetComponent<ParticleEmitter>();
						// Particle count is the worker number plus one for worker numbers 0 to 2;
						// for example, worker 1 emits 2 particles. Other numbers keep the prefab's
						// emission.
						if (emitter != null && workNum < 3)
						{
							workNum += 1;

							emitter.minEmission = workNum;
							emitter.maxEmission = workNum;
						}
					}
				}

				mIdleTimer = 0.0f;
				if (mCurrBehavior.mAnimName == "intro")
				{
					// The intro clip starts without a cross-fade.
					PlayAnim(mCurrBehavior.mAnimName, false);
				}
				else
				{
					PlayAnim(mCurrBehavior.mAnimName);
				}

				// adding this for the next only if there's something in the queue
				if (mBehaviorQueue.Count > 0)
				{
					mCurrBehavior = mBehaviorQueue.Dequeue();
					currBehavior = mCurrBehavior.mBehaviorType;
				}
				else	// start wander idle behavior again since we are in animation mode
				{
					// With nothing queued the clip keeps playing; the next frame starts an Idle
					// step with a fresh dance timer.
					mCurrBehavior = null;
					currBehavior = BehaviorType.Idle;
					mStateTimer = Random.Range(kMinTimeTillDance, kMaxTimeTillDance);
				}

				if (mMetaBehavior == BehaviorType.Sleep)
				{
					// pause the state thought timer when we pop in the bed animation
					if (mThought && mCurrBehavior.mAnimName == "bedin01")
					{
						mThought.Pause = true;
					}

					// The sleep effect appears once the Sleep step itself is current and a body is
					// loaded.
					if (currBehavior == BehaviorType.Sleep && mInView)
					{
						CreateSleepEffect();
					}
				}
			}

			if (currBehavior == BehaviorType.WaitForAnimToFinish)
			{
				mMoveState = MoveState.WaitingForAnimToFinish;
				return;
			}
			else if (mIdleTimer >= 0.0f && currBehavior != BehaviorType.Idle)
			{
				// Wait until the wait has passed.
				mIdleTimer -= Time.deltaTime * mSpeedMultiplier;

				if (mIdleTimer < 0.0f || mInteruptCurrBehavior)
				{
					if (mInteruptCurrBehavior && (currBehavior == BehaviorType.Wander))
					{
						mCitizen.CurrentFloor.UnclaimWanderLane(mCitizen);
					}

					// Each case starts from a walk to the current position. Cases that do not walk
					// set mMoveState back to Idle.
					mMoveState = MoveState.Walk;
					mWalkToPoint = mTransform.position;

					switch (currBehavior)
					{
					case BehaviorType.StartWander:
							mMetaBehavior = BehaviorType.Wander;

							Floor currFloor = mCitizen.CurrentFloor;
							Vector3 lanePos = currFloor.GetClaimedLanePosition(mCitizen);
							// An x of float.MaxValue means no lane is claimed, and the walk ends
							// in place. Otherwise the citizen enters the lane at x = -3 when it is
							// left of the lane position and at +3 otherwise; for example, from x =
							// -4 with the lane at 0 the target is (-3, lane y, lane z).
							if (lanePos.x != float.MaxValue)
							{
								if (mWalkToPoint.x < lanePos.x)
								{
									mWalkToPoint.x = -kLaneEnter;
								}
								else
								{
									mWalkToPoint.x = kLaneEnter;
								}

								mWalkToPoint.y = lanePos.y;
								mWalkToPoint.z = lanePos.z;
							}
							break;

						case BehaviorType.Wander:
							mMetaBehavior = BehaviorType.Wander;

							// Pacing alternates sides: from x = 1.5 the next target is random in
							// [-2.8, -0.2], and from there it goes back into [0.2, 2.8].
							if (mWalkToPoint.x > 0.0f)
							{
								mWalkToPoint.x = Random.Range(-kLaneMax, -kLaneMin);
							}
							else
							{
								mWalkToPoint.x = Random.Range(kLaneMin, kLaneMax);
							}
							break;

						case BehaviorType.EndWander:
							// Only x changes; y and z stay where the citizen stands.
							mWalkToPoint.x = -kLaneMax;
							break;

						case BehaviorType.Princess:
							mWalkToPoint.x = Random.Range(-0.27f, 0.27f);
							break;

						case BehaviorType.Jester:
							// Right of x = -1 the jester heads to [-2.8, -1); otherwise it heads
							// back to [-1, 1).
							if (mWalkToPoint.x > -1.0f)
							{
								mWalkToPoint.x = Random.Range(-kLaneMax, -1.0f);
							}
							else
							{
								mWalkToPoint.x = Random.Range(-1.0f, 1.0f);
							}

							// restart the state thought timer
							if (mThought)
							{
								mThought.Pause = false;
							}

							break;

						case BehaviorType.PetWander:
							// Pet can be activated.
							if (mCitizen && mCitizen.pet && mCitizen.pet.CanBeActivated())
							{
								if (mTapTransform == null)
								{
									GameObject go = Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]) as GameObject;
									if (go != null)
									{
										HoppingUIController hoppingController = go.GetComponent<HoppingUIController>();
										if (hoppingController != null)
										{
											hoppingController.SetToExclaimPoint();
										}
										mTapTransform = go.transform;
									}

									// pause the state thought timer
									if (mThought)
									{
										mThought.Pause = true;
									}
								}

								if (!mNotificationAdded)
								{
									switch (mCitizen.PetType)
									{
										case CitizenManager.PetType.Dragon:
											Hud.instance.AddNotification(HudNotificationManager.NotificationType.Pet, 0, mCitizen);
											break;

										case CitizenManager.PetType.Unicorn:
											Hud.instance.AddNotification(HudNotificationManager.NotificationType.UnicornActivate, 0, mCitizen);
											break;

										case CitizenManager.PetType.Flywacket:
											Hud.instance.AddNotification(HudNotificationManager.NotificationType.FlywacketActivate, 0, mCitizen);
											break;

										default:
											break;
									}

									mNotificationAdded = true;
								}
							}

							UpdateTapTransformPosition();
							// When the wander timer has run out, the pet starts a fresh WanderPet
							// trip instead of pacing, and stays Idle so the queued steps take
							// over.
							if (mStateTimer < 0.0f)
							{
								WanderPet();
								mMoveState = MoveState.Idle;
								mIdleTimer = 0.0f;
							}
							else if (mWalkToPoint.x > 0.0f)
							{
								mWalkToPoint.x = Random.Range(-kLaneMax, -kLaneMin);
							}
							else
							{
								mWalkToPoint.x = Random.Range(kLaneMin, kLaneMax);
							}
							break;

						case BehaviorType.PetActive:
							// float.MaxValue parks the pet in Idle; the waiting branch below
							// checks its active hours each frame.
							mMoveState = MoveState.Idle;
							mIdleTimer = float.MaxValue;

							// restart the state thought timer
							if (mThought)
							{
								mThought.Pause = false;
							}
							break;

						case BehaviorType.PetSleep:
							// The sleep wait is over, so the pet goes back to wandering.
							WanderPet();
							mMoveState = MoveState.Idle;
							mIdleTimer = 0.0f;
							break;

						case BehaviorType.Dwarf:
							if (mWalkToPoint.x > -1.0f)
							{
								mWalkToPoint.x = Random.Range(-kLaneMax, -1.0f);
							}
							else
							{
								mWalkToPoint.x = Random.Range(-1.0f, 1.0f);
							}
							break;

						case BehaviorType.WalkToMarker:
							Floor floor = null;
							if (mCurrBehavior.mFloor != null)
							{
								floor = mCurrBehavior.mFloor;
							}
							else if (mCitizen.CurrentFloor != null)
							{
								floor = mCitizen.CurrentFloor;
							}

							// With no usable floor or marker, the citizen walks toward
							// kOffScreenPos at its current height and depth.
							if (floor == null || !floor.GetMarkerPosition(mCurrBehavior.mMarker, ref mWalkToPoint))
							{
								mWalkToPoint = mTransform.position;
								mWalkToPoint.x = kOffScreenPos;
							}
							break;

						case BehaviorType.TeleportToFloor:
							Floor floorTo = mCurrBehavior.mFloor;
							// A null floor, left by WanderPet, is resolved for pets only.
							if (floorTo == null && mCitizen.pet)
							{
								floorTo = CitizenManager.instance.GetFloorForPet(mCitizen.pet);
							}

							if (floorTo != null)
							{
								Vector3 pos = new Vector3();
								// When the marker is missing on the destination, the local
								// position is kept across the reparent.
								if (floorTo.GetMarkerPosition(mCurrBehavior.mMarker, ref pos))
								{
									mTransform.parent = floorTo.transform;
									mTransform.position = pos;
								}
								else
								{
									Vector3 localPos = mTransform.localPosition;
									mTransform.parent = floorTo.transform;
									mTransform.localPosition = localPos;
								}

								if (mThought)
								{
									mThought.KillThought();
									mThought = null;
								}

								mCitizen.CurrentFloor = floorTo;
								mMetaBehavior = BehaviorType.Num;
								// GoToFloor always queues a step after the teleport, so the queue
								// holds the next step here. If no destination floor is found, the
								// teleport step stays current and is retried after the next idle
								// wait.
								mCurrBehavior = mBehaviorQueue.Dequeue();
								mIdleTimer = 0.0f;
								mMoveState = MoveState.Idle;
							}
							break;

						case BehaviorType.PlayLoopingAnimInPlace:
							// The clip starts and the step gives way as soon as anything is
							// queued.
							mMoveState = MoveState.Idle;
							mIdleTimer = 0.0f;
							PlayAnim(mCurrBehavior.mAnimName);
							if (mBehaviorQueue.Count > 0)
							{
								mCurrBehavior = mBehaviorQueue.Dequeue();
							}
							break;

						case BehaviorType.WaitForTimeDelay:
							mMoveState = MoveState.Idle;
							// Resetting the idle timer to zero makes this case run every frame, so
							// the step's own delay counts down in real time.
							mIdleTimer = 0.0f;
							mCurrBehavior.mTimeDelay -= Time.deltaTime * mSpeedMultiplier;
							if (mCurrBehavior.mTimeDelay <= 0.0f && mBehaviorQueue.Count > 0)
							{
								mCurrBehavior = mBehaviorQueue.Dequeue();
							}
							break;

						case BehaviorType.Sleep:
						case BehaviorType.Bored:
							// Runs every frame for the same reason. For example, with a counter of
							// 3, the third timeout sends a worker from home to work, or from work
							// to home.
							mStateTimer -= Time.deltaTime * mSpeedMultiplier;
							if (mStateTimer <= 0.0f)
							{
								if (mCycleCounter > 0)
								{
									--mCycleCounter;
								}

								bool sentOnWorkshift = false;
								// after finishing wandering for X times, go to work or back home
								if (mCycleCounter == 0 && mCitizen.worker)
								{
									Worker worker = mCitizen.worker;
									if (worker.CurrentFloor == worker.LiveFloor && worker.WorkFloor != null)
									{
										GoToFloor(worker.WorkFloor);
										sentOnWorkshift = true;
									}
									else if (worker.CurrentFloor == worker.WorkFloor)
									{
										GoToFloor(worker.LiveFloor);
										sentOnWorkshift = true;
									}
								}

								if (!sentOnWorkshift)
								{
									switch (currBehavior)
									{
									case BehaviorType.Sleep:
										// look at your bed, yawn...then back to wander
										EndSleep();
										Wander(Marker.MarkerType.Num, mCitizen.CurrentFloor);
										break;

									case BehaviorType.Bored:
										if (mCitizen.worker && mCitizen.CurrentFloor != mCitizen.worker.WorkFloor)
										{
											EndBored(BehaviorType.Wander);
										}
										else
										{
											// A bored worker already on its work floor stays bored
											// for another 10 seconds.
											mStateTimer = 10.0f;	// if already at work don't head home
										}
										break;
									}
								}
							}

							mMoveState = MoveState.Idle;
							mIdleTimer = 0.0f;
							// The next queued step (for example the bedout clip) becomes current
							// at once.
							if (mBehaviorQueue.Count > 0)
							{
								mCurrBehavior = mBehaviorQueue.Dequeue();
							}

							break;
						}

					// Set direction.
					if (mMoveState == MoveState.Walk)
					{
						// The direction is taken in world space before the target is made relative
						// to the floor.
						Vector3 diffV3 = mWalkToPoint - mTransform.position;
						
						Floor floor = mCitizen.CurrentFloor != null ? mCitizen.CurrentFloor : mCurrBehavior.mFloor;
						if (floor)
						{
							mWalkToPoint -= floor.GetTransform.position;
						}
						
						mToDest = Vector3.Normalize(diffV3);
						// signedAngle is the unsigned angle to +x, from 0 to 180. Within 30
						// degrees of +x the left-walk clip plays, within 30 degrees of -x the
						// right-walk clip plays, and in between yAngle to -z chooses the back or
						// forward clip. For example, moving along +x gives angle 0, the walk01l
						// clip and no rotation; moving along normalized (1, 0, -1) gives 45
						// degrees, the back clip and a -45 degree turn.
						float signedAngle = Vector3.Angle(mToDest, Vector3.right);
						float yAngle = Vector3.Angle(mToDest, Vector3.back);

						mTransform.rotation = Quaternion.identity;
						if (signedAngle < 30.0f)		// left up should be walk right (set the angle to opposite when going down at an angle)
						{
							PlayAnim(GetWalkLeftAnimName());
							if (yAngle > 90.0f)			// switch to going down and right ( remove the above down and left is left)
							{
								signedAngle = -signedAngle;
							}
							mTransform.rotation = Quaternion.identity * Quaternion.AngleAxis(signedAngle, Vector3.up);
						}
						else if (signedAngle > 150.0f)	// right up should be walk right (set the angle to opposite when going down at an angle)
						{
							PlayAnim(GetWalkRightAnimName());
							if (yAngle > 90.0f)			// switch to going down and right ( remove the above down and left is left)
							{
								signedAngle = -signedAngle;
							}
							mTransform.rotation = Quaternion.identity * Quaternion.AngleAxis(180.0f + signedAngle, Vector3.up);
						}
						else
						{
							if (yAngle < 90.0f)			// up should be walk back angle is smaller because it's closer to back
							{
								PlayAnim(GetWalkBackAnimName());
								mTransform.rotation = Quaternion.identity * Quaternion.AngleAxis(signedAngle - 90.0f, Vector3.up);
							}
							else						// down should be walk forward angle is larger because it's closer to forward
							{
								PlayAnim(GetWalkForwardAnimName());
								mTransform.rotation = Quaternion.identity * Quaternion.AngleAxis(90.0f - signedAngle, Vector3.up);
							}
						}

						if (mWalkingToElevatorFromCourtyardDoor)
						{
							mMoveSpeed = CitizenController.kDoorEnterMoveSpeed;
						}
						else if (mWalkingOffElevator)
						{
							// Play hopoff animation for as long as it takes to make sense coming off the elevator.
							string animName = GetHopAnimName();
							if (mAnimation && mAnimation[animName])
							{
								PlayAnim(animName);
								// The speed makes the walk last exactly one hop clip; for example,
								// 2.2 units with a 1.1 second clip gives 2 units per second. If
								// the hop clip is missing, the previous speed is kept.
								mMoveSpeed = diffV3.magnitude / mAnimation[animName].length;
							}
						}
						else
						{
							if (mCitizen.PetType == CitizenManager.PetType.Dragon)
							{
								mMoveSpeed = CitizenController.kDragonMoveSpeed;
							}
							else
							{
								mMoveSpeed = CitizenController.kNormalMoveSpeed;
							}
						}
					}
				}
				else
				{
					switch (currBehavior)
					{
					case BehaviorType.PetWander:
						UpdateTapTransformPosition();
						break;

					case BehaviorType.PetActive:
						if (mCitizen && mCitizen.pet)
						{
							PetData.PetEntry petEntry = PetData.instance.GetPetEntry(mCitizen.pet.PetType, mCitizen.pet.Index);
							System.TimeSpan duration = System.DateTime.Now.Subtract(mCitizen.pet.TimeActivated);
		
							// For example, with 2 active hours the pet falls asleep once 2 hours
							// have passed since TimeActivated.
							if (duration.TotalHours >= petEntry.GetActiveHours(mCitizen.pet.PetType))
							{
								SleepPet();
							}
						}
						break;

					case BehaviorType.PetSleep:
						// tiredstop starts once the remaining sleep time is no longer than the
						// clip, so the clip finishes around when the sleep ends.
						if (mCitizen && mCitizen.pet
							&& mAnimation != null
							&& !IsAnimPlaying("tiredstop")
							&& mIdleTimer <= mAnimation["tiredstop"].length)
						{
							PlayAnim("tiredstop");
						}
						break;
					default:
						break;
					}
				}
			}
			else if (currBehavior == BehaviorType.Idle && (mStateTimer <= 0.0f))
			{
				// if you're done waiting to fidget, then start dance timer
				if (CanFidget() && mAnimation && mAnimation[GetFidgetAnimName()])
				{
					PlayFidget();
				}

				// set a dance up
				mStateTimer = Random.Range(kMinTimeTillDance, kMaxTimeTillDance);
			}
			break;

		// Walking towards a goal.
		case MoveState.Walk:
			bool bDone = false;
			Vector3 currPos = mTransform.position;
			Vector3 toDestination;
			Vector3 parentPosition = Vector3.zero;
			// The step's floor is used when the citizen has no current floor, matching how the
			// target was made relative to a floor.
			Floor floor2 = mCitizen.CurrentFloor != null ? mCitizen.CurrentFloor : mCurrBehavior.mFloor;
			if (floor2)
			{
				parentPosition = floor2.GetTransform.position;
			}
			toDestination = mWalkToPoint + parentPosition - currPos;

			float sqrMagToDest = toDestination.sqrMagnitude;
			float moveSpeed = (mMoveSpeed * mSpeedMultiplier);
			float sqrMoveOffset = (moveSpeed * moveSpeed) * (Time.deltaTime * Time.deltaTime);
			// Squared lengths avoid a square root. The citizen snaps to the target when it is
			// within one frame's step: at speed 1.1 and dt 0.02 the step is 0.022 (squared
			// 0.000484), so a target 0.01 away is reached this frame. A zero direction also snaps.
			if (sqrMagToDest > sqrMoveOffset && mToDest != Vector3.zero)
			{
				currPos += (mToDest * moveSpeed) * Time.deltaTime;
			}
			else
			{
				currPos = mWalkToPoint + parentPosition;
				bDone = true;
			}

			mTransform.position = currPos;	// move me!
 
			// An interrupt stops the walk where the citizen stands and runs the same end-of-walk
			// logic.
			if (bDone || mInteruptCurrBehavior)
			{
				if (mBehaviorQueue.Count == 0)	// if I'm not doing anything, idle
				{
					// If I'm not doing anything, selectively start playing a fidget animation instead of an idle animation.
					if (CanFidget() && mAnimation && mAnimation[GetFidgetAnimName()] && (Random.Range(0, 100) < kFidgetPercent))
					{
						PlayFidget();
					}
					else if (!mWalkingOffElevator)
					{
						PlayAnim(GetIdleAnimName());
					}
				}
				mWalkingOffElevator = false;

				// Princess and wander-like steps pause 8 to 12 seconds before their next walk;
				// everything else pauses 2 to 6 seconds.
				if (currBehavior == BehaviorType.Princess || ((currBehavior >= BehaviorType.Jester) && (currBehavior <= BehaviorType.PetSleep)))
				{
					mIdleTimer = Random.Range(8.0f, 12.0f);
				}
				else
				{
					mIdleTimer = Random.Range(2.0f, 6.0f);
				}

				switch (currBehavior)
				{
				case BehaviorType.Die:
					if (mThought)
					{
						mThought.KillThought();
						mThought = null;
					}
					Destroy(this.gameObject);
					break;

				case BehaviorType.Wander:
					bool workerWorkTimerDone = false;
					bool workerNeedsToWorkNow = false;
					if (mCitizen.worker)
					{
						ProductFloor prodFloor = mCitizen.worker.WorkFloor as ProductFloor;
						// A worker standing on its own product floor does not end its wander on
						// the timer. It ends the wander only when its slot is neither being
						// stocked nor selling, and its number is not 3.
						if (prodFloor && prodFloor == mCitizen.CurrentFloor)
						{
							workerWorkTimerDone = true;

							int workNum = prodFloor.GetWorkerNumber(mCitizen);
							FloorProductManager prodManager = prodFloor.ProductManager;
							if (workNum != prodManager.ProductStockingIndex() 
								&& workNum != 3
								&& !prodManager.IsProductSelling(workNum))
							{
								workerNeedsToWorkNow = true;	// not done a stocking or selling action & not in plumbing house
							}
						}
					}

					if ((mStateTimer <= 0.0f && !workerWorkTimerDone) || workerNeedsToWorkNow)
					{
						if (mMetaBehavior == BehaviorType.Wander)
						{
							// my speed shouldn't be sped up anymore, as I'm heading back to bed
							mSpeedMultiplier = 1.0f;
							
							// Sleep is tried first and boredom is the fallback; the first step of
							// whichever was queued starts immediately.
							if (!StartSleep())
							{
								StartBored();
							}
							if (mBehaviorQueue.Count > 0)
							{
								mCurrBehavior = mBehaviorQueue.Dequeue();
							}
						}
					}
					break;

				case BehaviorType.StartWander:
				case BehaviorType.EndWander:
				case BehaviorType.WalkToMarker:
					if (currBehavior == BehaviorType.StartWander)
					{
						// Starts the 10 second wander period that the Wander step counts down.
						mStateTimer = 10.0f;
					}
					else if (currBehavior != BehaviorType.EndWander)
					{
						// the end wander will be the start wander marker orientation
						if (mCurrBehavior != null && mCitizen && mCitizen.CurrentFloor != null)
						{
							Quaternion newRot = Quaternion.identity;
							mCitizen.CurrentFloor.GetMarkerRotation(mCurrBehavior.mMarker, ref newRot);
							mTransform.rotation = newRot;
						}
					}

					if (mBehaviorQueue.Count > 0)
					{
						mCurrBehavior = mBehaviorQueue.Dequeue();
					}
					else
					{
						mCurrBehavior = null;
					}
					// The door-walk override lasts for one marker walk only.
					mWalkingToElevatorFromCourtyardDoor = false;
					mIdleTimer = 0.0f;
					break;

				case BehaviorType.Dwarf:
					// Half the time, a dwarf queues a work cycle and another Dwarf step. Because
					// Dwarf steps give way to queued work, the cycle starts on the next Idle
					// frame.
					if (Random.Range(0, 100) < 50)
					{
						QueuePlayAnimAndWaitToFinish("workstart");
						QueuePlayAnimAndWaitToFinish("workidle");
						QueuePlayAnimAndWaitToFinish("workend");
						WanderDwarf();		// something for the dwarf to do after his work shift is done
					}
					break;

				case BehaviorType.PetWander:
					// Calculate how long till pet should sleep again.
					float petWanderShortDuration = float.MaxValue;
					if (mCitizen && mCitizen.pet)
					{
						PetData.PetEntry petEntry = PetData.instance.GetPetEntry(mCitizen.pet.PetType, mCitizen.pet.Index);
						System.TimeSpan duration = System.DateTime.Now.Subtract(mCitizen.pet.TimeActivated);

						petWanderShortDuration = (petEntry.GetActiveHours(mCitizen.pet.PetType) + petEntry.GetRestHours(mCitizen.pet.PetType)) - (float)duration.TotalHours;
						petWanderShortDuration *= 3600.0f;
					}

					// If there are less than 15 seconds till pet sleeps again, make the pet wander wait till right before it's tired to start walking again.
					if (petWanderShortDuration < 15.0f && petWanderShortDuration >= 0.0f)
					{
						mIdleTimer = petWanderShortDuration + 0.05f;
					}

					UpdateTapTransformPosition();
					break;
				}

				mMoveState = MoveState.Idle;
			}
			else
			{
				switch (currBehavior)
				{
				case BehaviorType.PetWander:
					UpdateTapTransformPosition();
					break;

				default:
					break;
				}
			}
			break;
		case MoveState.None:
			break;
		}

		// Interrupts last one frame; steps that return early above leave the flag set until a
		// later frame clears it.
		mInteruptCurrBehavior = false;
	}

	private void KillTapIndicator()
	{
		if (mTapTransform != null)
		{
			Destroy(mTapTransform.gameObject);
			mTapTransform = null;
		}
	}

	/// <summary>
	/// Projects the point above the pet to the screen, converts x with Utils.ScreenXToOrthoCamX,
	/// turns y into a fraction of the screen height, and sets z to a fixed depth.
	/// </summary>
	private void UpdateTapTransformPosition()
	{
		if (mTapTransform != null)
		{
			Vector3 pos = mTransform.position;
            pos.y += mCitizen.PetType == CitizenManager.PetType.Dragon ? kTapIndicatorPetYOffset : kTapIndicatorUnicornYOffset;

			Camera mainCamera = UIHelper.instance.mMainCamera;
			pos = mainCamera.WorldToScreenPoint(pos);
			pos.x = Utils.ScreenXToOrthoCamX(pos.x);
			pos.y = pos.y / Screen.height;
			pos.z = kTapIndicatorPetDepth;
			mTapTransform.position = pos;
		}
	}

	/// <summary>
	/// A citizen on a floor follows the floor's visibility. A citizen with no floor counts as in
	/// view when it is less than 12 units above or below the camera.
	/// </summary>
	private void UpdateInView()
	{
		bool inView = false;
		Floor floor = mCitizen.CurrentFloor;
		if (floor != null)
		{
			inView = floor.IsInView;
		}
		else
		{
			inView = (Mathf.Abs(mCameraTransform.position.y - mTransform.position.y) < 12.0f);
		}

		// if view hasn't changed...return
		if (inView && !mInView)
		{
			OnInView();
		}
		else if (!inView && mInView)
		{
			OnNotInView();
		}
	}

	/// <summary>
	/// Borrows a body and head from CitizenManager, points the tagged player at the new Animation,
	/// and parents both under this transform. It then replays mCurrAnimName without a cross-fade
	/// and restores the sleep effect and particles. mInView is set even if no body is available.
	/// </summary>
	public void OnInView()
	{
		mInView = true;

		// Get new citizen body and head.
		mCitizenBody = CitizenManager.instance.GetBody(mCitizen);

		if (mCitizenBody != null)
		{
			mAnimation = mCitizenBody.GetComponent<Animation>();
			if (mTaggedAnimPlayer)
			{
				mTaggedAnimPlayer.jointAnimation = mAnimation;
			}

			// Parent new body.
			Transform tBody = mCitizenBody.transform;
			tBody.parent = mTransform;
			tBody.localPosition = Vector3.zero;
			tBody.rotation = mTransform.rotation;

            CitizenPart head = CitizenManager.instance.GetHead(mCitizen);
            if (head != null)
            {
                // Set shared material
                MeshRenderer bodyRenderer = head.GetComponentInChildren<MeshRenderer>();
                if (bodyRenderer)
                {
                    // The head is given the body's material so the two match.
                    bodyRenderer.material = mCitizenBody.mSMRenderer.material;
                }

                mCitizenBody.mHead = head;

                Transform tHead = head.transform;
                tHead.parent = mCitizenBody.mHeadTransform;
                tHead.localPosition = Vector3.zero;
                tHead.rotation = mCitizenBody.mHeadTransform.rotation;

                if (mCitizen.vip)
                {
                    mCitizen.vip.AttachObjects(mCitizenBody.gameObject, head.gameObject);
                }


                // Restart current animation.
                PlayAnim(mCurrAnimName, false);

                // Restart sleeping effect.
                if (mCurrBehavior != null && mCurrBehavior.mBehaviorType == BehaviorType.Sleep && mMetaBehavior == BehaviorType.Sleep)
                {
                    CreateSleepEffect();
                }

                if (Citizen.WorkerType == CitizenManager.WorkerType.Fairy)
                {
                    mCitizenBody.gameObject.SetParticleEmittersEmit(true);
                }
            }
            else
            {
                // Restart current animation.
                PlayAnim(mCurrAnimName, false);

                if (Citizen.PetType == CitizenManager.PetType.Unicorn)
                {
                    mCitizenBody.gameObject.SetParticleEmittersEmit(true);
                }
            }
        }
	}

	/// <summary>
	/// Stops everything tied to the body and returns it to the pool; mAnimation becomes null, which
	/// the animation helpers check.
	/// </summary>
	private void OnNotInView()
	{
		mInView = false;

		DestroyEffect();

		// Reset particle.
		if (Citizen.WorkerType == CitizenManager.WorkerType.Fairy
			|| Citizen.PetType == CitizenManager.PetType.Unicorn)
		{
			// Emitters are left enabled but not emitting, so OnInView can restart them with emit
			// alone.
			mCitizenBody.gameObject.SetParticleEmittersEnabled(true);
			mCitizenBody.gameObject.SetParticleEmittersEmit(false);
		}

		// Stop animation.
		if (mAnimation != null)
		{
			mAnimation.Stop();
		}

		// Free body.
		CitizenManager.instance.FreeBodyAndHead(mCitizenBody);
		mCitizenBody = null;
		mAnimation = null;

		if (mTaggedAnimPlayer)
		{
			mTaggedAnimPlayer.jointAnimation = null;
		}
	}

	//---------------------------------------------------
	// Animation Helpers
	//---------------------------------------------------
	private void CreateSleepEffect()
	{
		// Only one sleep effect at a time, and only with a body. The prefab's local offset is kept
		// after parenting.
		if (mEffect == null && mCitizenBody != null)
		{
			mEffect = Instantiate(CitizenManager.instance.mEffectPrefabs[1]) as GameObject;
		
			Transform tEffect = mEffect.transform;
			Vector3 zLocalPos = tEffect.localPosition;
			tEffect.parent = mTransform;
			tEffect.localPosition = zLocalPos;
		}
	}

	private void DestroyEffect()
	{
		if (mEffect != null)
		{
			Destroy(mEffect);
			mEffect = null;
		}
	}

	/// <summary>
	/// Returns false when no body is loaded, which makes animation waits end immediately while out
	/// of view.
	/// </summary>
	public bool IsAnimPlaying(string animName)
	{
		if (mTaggedAnimPlayer)
		{
			return mTaggedAnimPlayer.IsPlaying(animName);
		}
		else if (mAnimation)
		{
			return mAnimation.IsPlaying(animName);
		}
		else
		{
			return false;
		}
	}

	public void PlayAnimation(string animName)
	{
		PlayAnim(animName, false);
	}

	public void PlayAnim(string animName)
	{
		PlayAnim(animName, true);
	}

	/// <summary>
	/// Prefers the tagged player when it knows the clip. Clips of 0.4 seconds or less, or calls
	/// without cross-fade, start instantly. On the plain Animation path the clip speed follows
	/// mSpeedMultiplier.
	/// </summary>
	public void PlayAnim(string animName, bool useCrossFade)
	{
		if (mTaggedAnimPlayer && mAnimation && mTaggedAnimPlayer[animName])
		{
			if (useCrossFade && mAnimation[animName].length > 0.4f)
			{
				mTaggedAnimPlayer.PlayAnim(animName);
			}
			else
			{
				mTaggedAnimPlayer.PlayAnim(animName, 0);
			}
		}
		else if (mAnimation && mAnimation[animName])
		{
			if (useCrossFade && mAnimation[animName].length > 0.4f)
			{
				mAnimation.CrossFade(animName);
				mAnimation[animName].speed = mSpeedMultiplier;
			}
			else
			{
				mAnimation.Play(animName);
				mAnimation[animName].speed = mSpeedMultiplier;
			}
		}

		// changed the anim leave a specific state so the idle animation kicks in
		mCurrAnimName = animName;

		// Carried Worker animation.
		if (mCitizen && mCitizen.vip && mCitizen.vip.IsCarryingWorker())
		{
			CitizenController carriedCitizen = mCitizen.vip.CarryObject.GetComponent<CitizenController>();

			if (carriedCitizen)
			{
				carriedCitizen.PlayAnim(animName);
			}
		}
	}

	/// <summary>
	/// Only on retina devices. It picks a resource under Retina/ from the VIP's ability or the
	/// pet's type and spawns it at the citizen. VIP effects destroy themselves after 2 seconds; pet
	/// effects are left to the caller. Returns null when nothing matches or the resource is
	/// missing.
	/// </summary>
	public GameObject PlayRetinaEffect()
	{
		if (!Utils.IsRetinaDevice)
		{
			return null;
		}

		// Get the source object.
		GameObject retinaEffect = null;
		string effectSourceObjectName = null;
		bool isVip = mCitizen.vip != null;

		// Determine building name that matches to retina effect name from which citizen was spawned.
		if (isVip)
		{
			switch (mCitizen.vip.Ability)
			{
				case VIP.VIPAbility.ChampionDragonEgg:
				case VIP.VIPAbility.ChampionUnicornEgg:
				case VIP.VIPAbility.ChampionWorker:
					effectSourceObjectName = "Knight";
					break;

				case VIP.VIPAbility.ElfWorkerBonus:
					effectSourceObjectName = "Elf";
					break;

				case VIP.VIPAbility.WizardInstaStocking:
					effectSourceObjectName = "Wizard";
					break;

				case VIP.VIPAbility.InstantBuild:
					effectSourceObjectName = "Dwarf";
					break;

				case VIP.VIPAbility.SellCollectible:
					effectSourceObjectName = "Merchant";
					break;
			}
		}
		else if (mCitizen.pet != null)
		{
			switch (mCitizen.pet.PetType)
			{
				case CitizenManager.PetType.Dragon:
					effectSourceObjectName = "Dragon";
					break;

				case CitizenManager.PetType.Unicorn:
					effectSourceObjectName = "Unicorn";
					break;

				case CitizenManager.PetType.Flywacket:
					effectSourceObjectName = "Flywacket";
					break;
			}
		}

		// Instantiate the retina effect.
		if (effectSourceObjectName != null)
		{
			GameObject retinaEffectSource = Resources.Load("Retina/" + effectSourceObjectName, typeof(GameObject)) as GameObject;
			if (retinaEffectSource != null)
			{
				retinaEffect = Instantiate(retinaEffectSource, mTransform.position, Quaternion.identity) as GameObject;
				if (isVip)
				{
					Destroy(retinaEffect, 2);
				}
			}
		}

		return retinaEffect;
	}

	public void PlayEffect(GameObject effectPrefab)	// Does not parent to the citizen, so this action can outlast the citizen
	{
		if (effectPrefab != null)
		{
			// Placed at the citizen's current position, with its emitter switched on.
			GameObject gameObject = Instantiate(effectPrefab) as GameObject;
			if (gameObject)
			{
				gameObject.transform.position = this.transform.position;
				ParticleEmitter emitter = gameObject.GetComponent<ParticleEmitter>();
				if (emitter != null)
				{
					emitter.emit = true;
				}
			}
		}
	}

	public void PlaySpellEffect(GameObject effectPrefab)	// Plays the effect on the target of the spell, not parented to your wizard but the target of the spell...in case it moves
	{
		// The target is used once; it is cleared after the effect is spawned.
		if (mSpellTarget)
		{
			GameObject gameObject = Instantiate(effectPrefab) as GameObject;
			if (gameObject)
			{
				gameObject.transform.parent = mSpellTarget.transform;	// parent to the target
				gameObject.transform.localPosition = Vector3.zero;

				ParticleEmitter emitter = gameObject.GetComponent<ParticleEmitter>();
				if (emitter != null)
				{
					emitter.emit = true;
				}
			}
			mSpellTarget = null;
		}
	}

	/// <summary>
	/// Only while in view and with a body: the effect is parented to the head, a retina effect is
	/// added beside it, and StopHeadEffect is started to shake the screen and fade the effect out.
	/// </summary>
	public void PlayHeadEffect(GameObject effectPrefab)
	{
		// Remove the old effect if it exists.
		StopHeadEffect();

		if (mInView)
		{
			mEffect = Instantiate(effectPrefab) as GameObject;
			if (mEffect && mCitizenBody != null)
			{
				// Parent the new effect.
				Transform tHead = mEffect.transform;
				tHead.parent = mCitizenBody.mHeadTransform;
				tHead.localPosition = Vector3.zero;
				tHead.localRotation = Quaternion.identity;

				GameObject retinaEffect = PlayRetinaEffect();
				if (retinaEffect != null)
				{
					Transform tRetinaEffect = retinaEffect.transform;
					tRetinaEffect.parent = tHead.parent;
					tRetinaEffect.localPosition = Vector3.zero;
					tRetinaEffect.localRotation = Quaternion.identity;

					StartCoroutine(StopRetinaEffect(retinaEffect));
				}

				StartCoroutine(StopHeadEffect());
			}
		}
	}

	/// <summary>
	/// Shakes the screen, waits 0.7 seconds, stops emission, and waits for the longest particle
	/// life before destroying the effect. mEffect is checked again after each wait because
	/// OnNotInView can clear it in the meantime.
	/// </summary>
	public IEnumerator StopHeadEffect()
	{
		if (mEffect != null)
		{
			UIHelper.instance.DoScreenShakeY(0.7f, -1.0f/40.0f, 1.0f/40.0f);
			
			yield return new WaitForSeconds(0.7f);
			
			if (mEffect != null)
			{
				ParticleEmitter emitter = mEffect.GetComponentInChildren<ParticleEmitter>();
				if (emitter)
				{
					emitter.emit = false;
					yield return new WaitForSeconds(emitter.maxEnergy);
				}
			}
			
			if (mEffect != null)
			{
				Destroy(mEffect);
				mEffect = null;
			}
		}
	}

	private IEnumerator StopRetinaEffect(GameObject effect)	// stop Particles, wait for the max energy value to pass
	{
		if (effect != null)
		{
			// Emission stops after 0.7 seconds, and the effect is destroyed a second after that.
			yield return new WaitForSeconds(0.7f);

			ParticleEmitter[] emitter = effect.GetComponentsInChildren<ParticleEmitter>();
			
			for (int i = 0; i < emitter.Length; ++i)
			{
				emitter[i].emit = false;
			}

			yield return new WaitForSeconds(1.0f);
			
			Destroy(effect);
		}
	}

	/// <summary>
	/// Asks the event handler to run the wizard spell on the citizen's current floor.
	/// </summary>
	public void SendWizardSpellMsg()
	{
		GameEventHandler.FloorMsg msg = new GameEventHandler.FloorMsg(GameEventHandler.MessageID.DoWizardSpellThing, mCitizen.CurrentFloor);
		GameEventHandler.instance.HandleEvent(msg);
	}

	public void SendDwarfConstructionMsg()
	{
		// Only InstantBuild VIPs send the construction message.
		if ((mCitizen != null) && (mCitizen.vip != null) && mCitizen.vip.Ability == VIP.VIPAbility.InstantBuild)
		{
			GameEventHandler.CitizenFloorMsg msg = new GameEventHandler.CitizenFloorMsg(GameEventHandler.MessageID.DoDwarfConstruction, mCitizen.CurrentFloor, mCitizen);
			GameEventHandler.instance.HandleEvent(msg);
		}
	}

	public void SetSpellTarget(CitizenController spellTarget)
	{
		mSpellTarget = spellTarget;
	}

	/// <summary>
	/// True when nothing is queued and the current step is either absent or Idle.
	/// </summary>
	public bool IsIdling()
	{
		return (mBehaviorQueue.Count == 0) && (mCurrBehavior == null || (mCurrBehavior.mBehaviorType == BehaviorType.Idle));
	}

	public void SetWalkingToElevatorFromDoor(bool walkingToDoor)
	{
		mWalkingToElevatorFromCourtyardDoor = walkingToDoor;
	}

	/// <summary>
	/// An argument of 1 attaches the fairy sparkle to the prop point, slightly offset; any other
	/// value destroys whatever mEffect holds.
	/// </summary>
	public void AttachFairySparkle(int attach)
	{
		// Fairy dust.
		if (attach == 1)
		{
			mEffect = Instantiate(CitizenManager.instance.mEffectPrefabs[5]) as GameObject;
			Transform tPropTransform = mEffect.transform;
			tPropTransform.parent = PropTransform;
			tPropTransform.localPosition = new Vector3(0, 0.1f, 0.1f);
		}
		else if (mEffect)
		{
			Destroy(mEffect);
			mEffect = null;
		}
	}

	/// <summary>
	/// Null while out of view, since the prop point belongs to the borrowed body.
	/// </summary>
	public Transform PropTransform
	{
		get { return mCitizenBody != null ? mCitizenBody.mPropTransform : null; }
	}

	public BehaviorType MetaBehavior
	{
		get { return mMetaBehavior; }
	}
}
