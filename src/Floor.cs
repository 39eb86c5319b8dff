/*
 * Models one tower floor as a Unity component. InitFloor must run first: it records the type,
 * number and catalog details, builds the overhang add-ons and status flag, caches marker offsets
 * and starts the floor out of view. An external caller then drives UpdateFloor each frame; it
 * shows or hides emitters and the status sprite as visibility changes, times out elevator lights
 * and steps a VIP worker drop-off through its animations. The floor also holds a capped citizen
 * list and wander lanes, raises game events as residents change, and handles gem-paid upgrades,
 * removable geometry and a packed save value.
 */
using UnityEngine;
using System.Collections.Generic;

public class Floor : MonoBehaviour
{
	/// <summary>
	/// Counts the FloorType values Food through Residential (0 to 5); only these floor types get a
	/// citizen list in InitFloor.
	/// </summary>
	public const int				kNumStandardFloorTypes	= 6;
	public const int				kMaxFloorUpgradeLevel	= 99;
	public const float				kIconSlamInTime			= 0.2f;

	/// <summary>
	/// One slot per Marker.MarkerType value, filled in InitFloor; a null slot means this floor had
	/// no marker of that type.
	/// </summary>
	protected LiteTransform[]		mMarkerTransforms		= new LiteTransform[18];
	protected Renderer				mElevatorRenderer		= null;
	/// <summary>
	/// Seconds left before the elevator lights switch back off; UpdateFloor only counts it down
	/// while it is above zero.
	/// </summary>
	protected float					mElevatorLightsTimer	= 0.0f;
	protected LightState			mElevatorLightState		= LightState.Off;
	public    enum LightState
	{
		Off,
		Correct,
		Incorrect,
		Num
	};

	public enum CitizenAddedMethod
	{
		Unspecified,
		ElevatorVisitor,
		AssignedJob,
		PaidToJoinFloor,
		HatchedAddition,
		HatchedSentToDwelling,
		ChampionDropOff,
		TrappedVIP,
		ViaPurchaseReminder
	};

	public enum FloorType
	{
		Food,
		Service,
		Recreation,
		Retail,
		Creative,
		Residential,
		/// <summary>
		/// These three aliases all equal Residential (5), so Lobby is 6, CourtYard 7, Empty 8,
		/// Construction 9, Special 10 and NumFloorTypes 11.
		/// </summary>
		NUM_PRODUCTFLOORTYPE = Residential,
		Restaurant = Residential,
		Bonus = Residential,
		Lobby,
		FloorLobby = Lobby,
		CourtYard,
		Empty,
		Construction,
		Special,
		NumFloorTypes
	};

	public enum UpgradeLevel
	{
		One,
		Two,
		Three
	};

	protected int					mFloorNumber;
	protected FloorData.FloorDetails	mFloorDetails;
	protected int					mUpgradeLevel;
	/// <summary>
	/// Bit flags for UsedPetOnFloor: 1 means a dragon was used here and 2 means a unicorn was.
	/// </summary>
	protected int					mUsedDragonUnicorn;
	public    Transform				mFloorNumberFlagTran;
	protected FloorStatusSprites	mFloorStatusSprite;
	protected List<Citizen>			mCitizens;
	protected Citizen[]				mWanderLanes;
	protected Transform				mTransform;
	protected Camera				mMainCamera;
	protected Color					mTextColor;
	protected bool					mInView;
	/// <summary>
	/// Set while a champion VIP plays its drop-off animation on this floor; UpdateFloor clears it
	/// once that animation stops.
	/// </summary>
	protected CitizenController		mVIPDroppingWorkerOff;
	/// <summary>
	/// The worker the VIP just set down; UpdateFloor finishes its hand-off once its own drop-off
	/// animation ends.
	/// </summary>
	protected CitizenController		mWorkerDroppedOffByVIP;
	protected ParticleEmitter[]		mEmitters;
	public    GameObject			mGeoGob;
	public    string				mGeoName;
	/// <summary>
	/// Local position of the geometry when it was last removed, so AddGeometryBackToFloor can put
	/// the rebuilt copy back in the same place.
	/// </summary>
	private   Vector3				mPrevLocalFloorPos;
	
	/// <summary>
	/// Holds NumFloorTypes until InitFloor assigns the real type.
	/// </summary>
	protected FloorType				mFloorType	= FloorType.NumFloorTypes;
	public virtual void InitFloor(FloorType floorType, int floorNumber, FloorData.FloorDetails details)
	{
		mFloorType		= floorType;
		mFloorNumber	= floorNumber;
		mFloorDetails	= details;
		
		mTextColor		= FloorData.instance.GetFloorTypeColor((int)floorType);
		
		mTransform		= this.transform;
		mMainCamera		= UIHelper.instance.mMainCamera;
		
		// Only Food through Residential floors hold citizens. The list's starting capacity is also
		// the resident limit that CanAddCitizen and AddCitizen enforce: 5 for Residential, 3
		// otherwise. The null check keeps an existing list if InitFloor runs again.
		if ((int)mFloorType < kNumStandardFloorTypes && mCitizens == null)
		{
			int maxResidents = (mFloorType == FloorType.Residential) ? 5 : 3;
			mCitizens		= new List<Citizen>(maxResidents);
			mWanderLanes	= new Citizen[maxResidents];
		}
		
		switch (mFloorType)
		{
		case FloorType.Lobby:
		case FloorType.Construction:
			break;
		// The courtyard gets no add-ons, so its elevator lights are looked up on the floor prefab
		// itself.
		case FloorType.CourtYard:
			Transform elevatorLight = mTransform.Find("elevator_lights");
			if (elevatorLight)
				mElevatorRenderer = elevatorLight.renderer;
			break;
		default:
			// Every other type gets the overhang add-ons, which may also supply mElevatorRenderer
			// and the status flag.
			CreateFloorAddOns(mFloorType);
			if (UIHelper.instance.GetCameraScroll.GetControlState() == CameraScroll.ControlState.TransitionToPoint)
				mFloorStatusSprite.mSpriteGob.SetActiveRecursively(false);
			break;
		}

		// The first floor that has elevator lights seeds the shared elevator materials, so every
		// floor swaps between the same material set.
		if (mElevatorRenderer && FloorManager.instance.NeedToCreateElevatorMaterials)
			FloorManager.instance.InitElevatorMaterials(mElevatorRenderer.material);

		ToggleElevatorLights(LightState.Off);

		// Each marker's position is stored as an offset from the floor root, so GetMarkerPosition
		// stays correct after the floor moves. The rotation is stored in world space. The marker
		// objects are then destroyed at once.
		Marker[] markers = (Marker[])gameObject.GetComponentsInChildren<Marker>();
		foreach (Marker marker in markers)
		{
			Transform tran = marker.transform;
			mMarkerTransforms[(int)marker.mMarkerType] = new LiteTransform();
			mMarkerTransforms[(int)marker.mMarkerType].position = tran.position - mTransform.position;
			mMarkerTransforms[(int)marker.mMarkerType].rotation = tran.rotation;
			DestroyImmediate(marker.gameObject);
		}
		
		mEmitters = gameObject.GetComponentsInChildren<ParticleEmitter>();
		
		// Starting hidden means the first UpdateFloor call with isVisible true runs OnInView and
		// switches emitters and sprites on.
		OnNotInView();
	}

	protected void CreateFloorAddOns(FloorType type)
	{
		GameObject addon = null;
		switch (type)
		{
		case FloorType.Lobby:
		case FloorType.CourtYard:
			return; // these floors don't have this dumb overhang
		case FloorType.Residential:
			addon = Instantiate(FloorData.instance.mFloorAddOnsResidential) as GameObject;
			break;
		default:
			// Non-residential floors pick the power overhang when their catalog entry is flagged
			// mNotToBeBuildRandomly, and the product overhang otherwise.
			if (mFloorDetails.mEntry.mNotToBeBuildRandomly)
				addon = Instantiate(FloorData.instance.mFloorAddOnsPower) as GameObject;
			else
				addon = Instantiate(FloorData.instance.mFloorAddOnsProduct) as GameObject;
			break;
		}
		
		if (addon)
		{
			Transform tran = addon.transform;
			tran.parent = mTransform;
			tran.localPosition = Vector3.zero;
			
			// The base add-on is created only after a type-specific overhang; it carries the
			// elevator lights and the floor number flag.
			addon = Instantiate(FloorData.instance.mFloorAddOnsBase) as GameObject;
			if (addon)
			{
				Transform baseTran = addon.transform;
				baseTran.parent = mTransform;
				baseTran.localPosition = Vector3.zero;
		
				Transform flag = baseTran.Find("elevator_lights");
				if (flag)
					mElevatorRenderer = flag.renderer;
		
				flag = baseTran.Find("floor_number_flag/floor_number_flag");
				if (flag)
				{
					mFloorNumberFlagTran = flag;
					Renderer renderer = flag.renderer;
					if (renderer)
					{
						Material material = renderer.material;
						// The flag's material is swapped for one that FloorManager provides for
						// this floor type, passed the instanced material by ref.
						renderer.sharedMaterial = FloorManager.instance.GetFlagMaterial(ref material, (int)type);
					}
					// The status sprites are built around the flag transform and the overhang
					// transform.
					mFloorStatusSprite = new FloorStatusSprites(this, flag, tran);
				}
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (mFloorStatusSprite != null)
		{
			mFloorStatusSprite.Delete();
			mFloorStatusSprite = null;
		}
	}
	
	public virtual void UpdateFloor(bool isVisible)
	{
		bool wasJustNotInView = false;
		// Acts only when visibility changes, so OnInView and OnNotInView run once per change and
		// not every frame.
		if (isVisible && mInView == false)
			OnInView();
		else if (!isVisible && mInView == true)
		{
			OnNotInView();
			wasJustNotInView = true;
		}
		
		// The sprite is updated once more on the frame the floor leaves view, so it receives its
		// final position as it hides.
		if (mInView || wasJustNotInView)
		{
			if (mFloorStatusSprite != null)
			{
				Vector3 scrPos = mMainCamera.WorldToScreenPoint(mFloorNumberFlagTran.position);
				// This is the flag's height on screen as a fraction, with 0 at the bottom and 1 at
				// the top; a flag at y 480 on a 960-pixel-high camera gives 0.5.
				float pos01 = scrPos.y / mMainCamera.pixelHeight;
				mFloorStatusSprite.Update(pos01);
			}
		}
		
		if (mElevatorLightsTimer > 0.0f)
		{
			mElevatorLightsTimer -= Time.deltaTime;
			if (mElevatorLightsTimer <= 0.0f)
				ToggleElevatorLights(LightState.Off);
		}
		
		// The VIP waits until its drop-off animation has finished, then walks off to the left,
		// ending the sequence that DropWorker started.
		if (mVIPDroppingWorkerOff && !mVIPDroppingWorkerOff.IsAnimPlaying("carrydeliver01"))
		{
			mVIPDroppingWorkerOff.PassThroughToLeft(this);
			mVIPDroppingWorkerOff = null;
		}
		
		if (mWorkerDroppedOffByVIP && !mWorkerDroppedOffByVIP.IsAnimPlaying("carrydeliver01"))
		{
			(mWorkerDroppedOffByVIP.Citizen as Worker).Carried = false;
			
			// have to do this GameObject hack so we can move the worker after they get sent to their workplace WAY off screen
			Vector3 p = new Vector3();
			// A new Vector3 starts at zero, so the worker's new parent sits at x -1.59.
			p.x -= 1.59f; // also want him a little farther away from the car
			mWorkerDroppedOffByVIP.transform.parent = new GameObject().transform;
			mWorkerDroppedOffByVIP.transform.parent.transform.localPosition = p;
			
			mWorkerDroppedOffByVIP.PlayAnim("idle", false);
			// Called before the field is cleared, because the handler reads
			// mWorkerDroppedOffByVIP.
			HandleChampionDroppedOffWorkerOnFloor();
			mWorkerDroppedOffByVIP = null;
		}
	}
	
	protected virtual void OnInView()
	{
		mInView = true;
		// Courtyards leave their emitters and status sprite alone in both visibility states.
		if (mFloorType != Floor.FloorType.CourtYard)
		{
			int numEmitters = (mEmitters != null) ? mEmitters.Length : 0;
			for (int i = 0; i < numEmitters; ++i)
				mEmitters[i].enabled = true;
			if (mFloorStatusSprite != null)
				mFloorStatusSprite.Hide = false;
		}
	}
	
	protected virtual void OnNotInView()
	{
		mInView = false;
		if (mFloorType != Floor.FloorType.CourtYard)
		{
			int numEmitters = (mEmitters != null) ? mEmitters.Length : 0;
			for (int i = 0; i < numEmitters; ++i)
				mEmitters[i].enabled = false;
			if (mFloorStatusSprite != null)
				mFloorStatusSprite.Hide = true;
		}
	}
	
	public bool IsInView
	{
		get { return mInView; }
	}
	
	/// <summary>
	/// Geometry can only be restored on regular, courtyard or special floors whose geometry is
	/// currently gone.
	/// </summary>
	public bool CanAddGeometryBackToFloor()
	{
		return (mFloorType != FloorType.Empty &&
				mFloorType != FloorType.Construction &&
				mFloorType != FloorType.Lobby &&
				mGeoGob == null);
	}
	
	/// <summary>
	/// The mirror of CanAddGeometryBackToFloor: the same excluded types, but the geometry must be
	/// present.
	/// </summary>
	public bool CanRemoveGeometryFromFloor()
	{
		return (mFloorType != FloorType.Empty &&
				mFloorType != FloorType.Construction &&
				mFloorType != FloorType.Lobby &&
				mGeoGob != null);
	}
	
	/// <summary>
	/// Rebuilds the removed geometry. It reloads the floor's prefab from Resources, makes a full
	/// temporary copy, moves the child named mGeoName under this floor, and destroys what is left
	/// of the copy. Returns false if the prefab or the child cannot be found.
	/// </summary>
	public virtual bool AddGeometryBackToFloor()
	{
		if (CanAddGeometryBackToFloor())
		{
			string floorName = gameObject.name;
			if (floorName.Contains("(Clone)"))
				floorName = floorName.Remove(floorName.Length - 7, 7); // remove the "(Clone)"
			GameObject floorGob = Resources.Load("Floors/" + floorName, typeof(GameObject)) as GameObject;
			if (floorGob)
			{
				GameObject newGeoGob = Instantiate(floorGob) as GameObject;
				Transform newGeoGobTran = newGeoGob.transform.Find(mGeoName);
				if (newGeoGobTran)
				{
					mGeoGob = newGeoGobTran.gameObject;
					newGeoGobTran.parent = mTransform;
					newGeoGobTran.localPosition = mPrevLocalFloorPos;
					// Emitters are gathered again from the new geometry, because
					// RemoveGeometryFromFloor cleared the array.
					mEmitters = mGeoGob.GetComponentsInChildren<ParticleEmitter>();
					// The geometry was already reparented, so destroying the temporary root does
					// not take it along.
					DestroyImmediate(newGeoGob);
					return true;
				}
				else
				{
					DestroyImmediate(newGeoGob);
					newGeoGob = null;
					floorGob = null;
				}
			}
		}
		return false;
	}
	
	public virtual bool RemoveGeometryFromFloor()
	{
		if (CanRemoveGeometryFromFloor())
		{
			// The local position is saved first so that AddGeometryBackToFloor can restore it.
			mPrevLocalFloorPos = mGeoGob.transform.localPosition;
			DestroyImmediate(mGeoGob, true);
			// Clearing the emitter array stops OnInView and OnNotInView from touching emitters
			// that were destroyed with the geometry.
			mEmitters = null;
			mGeoGob = null;
			return true;
		}
		return false;
	}
	
	public void SetGeoName(string geoName)
	{
		mGeoName = geoName;
		// Looks up the object by name across the whole scene, not only under this floor.
		mGeoGob = GameObject.Find(mGeoName);
	}
	
	public virtual void OnPlayerSelected()
	{
	}
	
	/// <summary>
	/// Opening the floor menu goes through OnPlayerSelected, which is empty here and left to
	/// derived floors to fill in.
	/// </summary>
	public virtual void OpenFloorMenu()
	{
		OnPlayerSelected();
	}
	
	public bool GetMarkerPosition(Marker.MarkerType markerType, ref Vector3 position)
	{
		if (mMarkerTransforms[(int)markerType] != null)
		{
			// Adds the stored offset to the floor's current position to give a world position.
			position = mMarkerTransforms[(int)markerType].position + mTransform.position;
			return true;
		}
		return false;
	}

	public bool GetMarkerRotation(Marker.MarkerType markerType, ref Quaternion rotation)
	{
		if (mMarkerTransforms[(int)markerType] != null)
		{
			rotation = mMarkerTransforms[(int)markerType].rotation;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Starts the champion drop-off. It detaches the carried worker from the VIP, starts the same
	/// drop-off animation on both, and makes the VIP wait for its animation. UpdateFloor then polls
	/// both animations to finish the hand-off.
	/// </summary>
	private void DropWorker()
	{
		// Returns early when no VIP has been assigned.
		if (mVIPDroppingWorkerOff == false)
			return;
		
		VIP heroCitizen = mVIPDroppingWorkerOff.Citizen as VIP;
		GameObject carryObject = heroCitizen.CarryObject;
		mWorkerDroppedOffByVIP = carryObject.GetComponent<CitizenController>();
		carryObject.transform.parent = null; // unparent the object from the hero
		mWorkerDroppedOffByVIP.PlayAnim("carrydeliver01"); // set the worker animation
		// clear the carryObject of the hero citizen
		heroCitizen.CarryObject = null;
		mVIPDroppingWorkerOff.PlayAnim("carrydeliver01"); // set the VIP hero to play the drop off anim
		mVIPDroppingWorkerOff.QueueWaitForAnimToFinish("carrydeliver01");
	}
	
	/// <summary>
	/// Makes this the worker's current floor and moves them in from the elevator; derived floors
	/// may override this to treat the worker differently.
	/// </summary>
	public virtual void HandleChampionDroppedOffWorkerOnFloor()
	{
		mWorkerDroppedOffByVIP.Citizen.CurrentFloor = this;
		mWorkerDroppedOffByVIP.PassThroughFromElevator(this);
	}

	/// <summary>
	/// The base floor accepts no VIP ability; derived floors override this to allow the elf or
	/// wizard spells.
	/// </summary>
	public virtual bool CanUseVIP(VIP.VIPAbility ability)
	{
		return false;
	}

	public virtual void ActivateVIP(CitizenController vipController)
	{
		if (vipController.Citizen.vip)
		{
			VIP vip = vipController.Citizen.vip;
			
			// A champion returns without passing through, because UpdateFloor sends it on with
			// PassThroughToLeft once the drop-off animation ends.
			if (vip.Ability == VIP.VIPAbility.ChampionWorker)
			{
				UIHelper.instance.GetCameraScroll.StartVIPCloseUp(this, vip.Ability);
				mVIPDroppingWorkerOff = vipController;
				DropWorker();
				vipController.PlayRetinaEffect();
				return;
			}
			else if (vip.Ability == VIP.VIPAbility.ElfWorkerBonus)
			{
				if (CanUseVIP(vip.Ability))
				{
					UIHelper.instance.GetCameraScroll.StartVIPCloseUp(this, vip.Ability);
					CastElfSpell(vipController);
				}
			}
			else if (vip.Ability == VIP.VIPAbility.WizardInstaStocking)
			{
				if (CanUseVIP(vip.Ability))
				{
					UIHelper.instance.GetCameraScroll.StartVIPCloseUp(this, vip.Ability);
					CastWizardSpell(vipController);
				}
			}
		}
		// Reached by non-champion VIPs whether or not their ability was used: after any spell is
		// queued, the VIP continues out from the elevator.
		vipController.PassThroughFromElevator(this);
	}
	
	public bool IsCitizenAllowedToMoveIn(Citizen citizen)
	{
		// A floor with no residence restriction accepts any worker type; otherwise the citizen's
		// worker type must match it.
		if (mFloorDetails.mEntry.mResidenceRestriction == CitizenManager.WorkerType.None)
			return true;
		return (citizen.WorkerType == mFloorDetails.mEntry.mResidenceRestriction);
	}
	
	public bool HasThisCitizenTypeRestriction(CitizenManager.WorkerType type)
	{
		return (mFloorDetails.mEntry.mResidenceRestriction == type);
	}

	/// <summary>
	/// Raises one skill of a worker picked by GetRandomCitizenForSkillIncrease, reports the hero
	/// use, and shows an elf popup after a 4-second delay. The spell target is set only when the
	/// worker is on the VIP's current floor. The cast animation is queued even when no worker was
	/// found.
	/// </summary>
	private void CastElfSpell(CitizenController vipController)
	{
		Citizen citizen = GetRandomCitizenForSkillIncrease();
		Worker worker = null;
		if (citizen)
			worker = citizen.worker;
		if (worker)
		{
			// The spell target is set only when the worker is present on the VIP's own floor.
			if (worker.CurrentFloor == vipController.Citizen.CurrentFloor)
				vipController.SetSpellTarget(worker.Controller);
			int skillIncreased = worker.IncreaseSkill();
			GameEventHandler.CitizenMsg msg = new GameEventHandler.CitizenMsg(GameEventHandler.MessageID.HeroUsedSuccessfully, vipController.Citizen);
			GameEventHandler.instance.HandleEvent(msg);
			int level = worker.mStats[skillIncreased];
			Popup popup = Popup.CharacterDialog(GameText.BuildString(GameText.ID.ElfBuffedCitizenSkillPopup, worker.Name, worker.mStats.StatName(skillIncreased), level.ToString()), null, Popup.CharacterDialogID.Elf);
			if (popup != null)
				popup.mInitDelay = 4.0f;
		}
		vipController.QueuePlayAnimAndWaitToFinish("cast01");
	}
	
	public virtual void HandleWizardSpellCast()
	{
	}
	
	public virtual void HandleDwarfConstruction(Citizen citizen)
	{
	}
	
	private void CastWizardSpell(CitizenController vipController)
	{
		vipController.QueuePlayAnimAndWaitToFinish("cast01");
	}
	
	protected const float kWanderLaneOffset = 0.5f; // in real world units (meters)
	/// <summary>
	/// Gives the citizen the first free lane. When all lanes are taken nothing happens, and no
	/// check is made for a lane the citizen already holds.
	/// </summary>
	public void ClaimWanderLane(Citizen citizen)
	{
		for (int i = 0; i < mWanderLanes.Length; ++i)
		{
			if (mWanderLanes[i] == null)
			{
				mWanderLanes[i] = citizen;
				break;
			}
		}
	}

	/// <summary>
	/// Lane i sits kWanderLaneOffset times i along z from the Lane marker, so slot 2 is 1.0 m out.
	/// Without a Lane marker the elevator exit is used for every lane. A citizen with no lane gets
	/// a vector of float.MaxValue.
	/// </summary>
	public Vector3 GetClaimedLanePosition(Citizen citizen)
	{
		for (int i = 0; i < mWanderLanes.Length; ++i)
		{
			if (mWanderLanes[i] == citizen)
			{
				Vector3 position = Vector3.zero;
				if (GetMarkerPosition(Marker.MarkerType.Lane, ref position))
					position.z += (kWanderLaneOffset * (float)i);
				else
					GetMarkerPosition(Marker.MarkerType.ElevatorExit, ref position);
				return position;
			}
		}
		return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	}

	public void UnclaimWanderLane(Citizen citizen)
	{
		// Pets keep their lane here.
		if (citizen.pet)
			return;
		// Clears every slot holding this citizen, not only the first one.
		for (int i = 0; i < mWanderLanes.Length; ++i)
			if (mWanderLanes[i] == citizen)
				mWanderLanes[i] = null;
	}

	public virtual void GetNextEventInfo(ref int secondsTillEvent, ref string eventMessage, ref string messageType)
	{
	}

	/// <summary>
	/// The material is swapped only when the state changes, but the timer is always reset. A time
	/// of zero or less leaves the lights on until they are turned off directly.
	/// </summary>
	public void TurnOnElevatorLights(LightState state, float time)
	{
		if (mElevatorLightState != state)
			ToggleElevatorLights(state);
		mElevatorLightsTimer = time;
	}

	public void ToggleElevatorLights(LightState state)
	{
		// Floors without elevator lights ignore the call and keep their recorded state.
		if (mElevatorRenderer)
		{
			mElevatorRenderer.sharedMaterial = FloorManager.instance.GetElevatorMaterial(state);
			mElevatorLightState = state;
		}
	}

	public int NumCitizens()
	{
		if (mCitizens != null)
			return mCitizens.Count;
		return 0;
	}

	public virtual bool CanAddCitizen()
	{
		// Non-citizen floors have a null list and always refuse; the others refuse once the count
		// reaches the capacity set in InitFloor.
		if (mCitizens != null && mCitizens.Count < mCitizens.Capacity)
			return true;
		return false;
	}
	
	public virtual void AddCitizen(Citizen citizen, CitizenAddedMethod addMethod)
	{
		// A full or non-citizen floor drops the citizen without telling the caller.
		if (mCitizens != null && mCitizens.Count < mCitizens.Capacity)
		{
			mCitizens.Add(citizen);
			if (mFloorType == FloorType.Residential)
			{
				if (mFloorStatusSprite != null)
					mFloorStatusSprite.SetNumResidents(mCitizens.Count, false);

				// Residential floors keep the status sprite's resident count in step and report a
				// change of +1 to the resident total.
				GameEventHandler.IntMsg housingCountChanged = new GameEventHandler.IntMsg(GameEventHandler.MessageID.ResidentCitizenCountChanged, 1);
				GameEventHandler.instance.HandleEvent(housingCountChanged);
			}
			// No added-citizen event is raised while a save is loading, so restoring citizens does
			// not count as new arrivals.
			if (!SaveManager.IsLoadingSavedGame)
			{
				GameEventHandler.CitizenAddedMsg msg = new GameEventHandler.CitizenAddedMsg(citizen, this, addMethod);
				GameEventHandler.instance.HandleEvent(msg);
			}
		}
	}

	public Citizen GetCitizen(int index)
	{
		if (index < mCitizens.Count)
			return mCitizens[index];
		return null;
	}

	public virtual void RemoveCitizen(Citizen citizen)
	{
		if (mCitizens != null)
		{
			mCitizens.Remove(citizen);
			if (mFloorType == FloorType.Residential)
			{
				if (mFloorStatusSprite != null)
					mFloorStatusSprite.SetNumResidents(mCitizens.Count, false);
				
				// A change of -1 is reported for a residential floor whenever this runs.
				GameEventHandler.IntMsg housingCountChanged = new GameEventHandler.IntMsg(GameEventHandler.MessageID.ResidentCitizenCountChanged, -1);
				GameEventHandler.instance.HandleEvent(housingCountChanged);
			}
		}
	}
	
	public void DestroyFloor()
	{
		if (mCitizens != null)
		{
			// Nothing in this loop shrinks mCitizens directly, so it depends on
			// CitizenManager.RemoveCitizen taking mCitizens[0] out of this list.
			while (mCitizens.Count > 0)
			{
				Destroy(mCitizens[0].Controller.gameObject);
				CitizenManager.RemoveCitizen(mCitizens[0]);
			}
			mCitizens = null;
		}
		// Any VIP or worker still in the middle of a drop-off is killed and destroyed together
		// with the floor.
		if (mVIPDroppingWorkerOff != null)
		{
			mVIPDroppingWorkerOff.Citizen.Kill();
			Destroy(mVIPDroppingWorkerOff.gameObject);
		}
		if (mWorkerDroppedOffByVIP != null)
		{
			mWorkerDroppedOffByVIP.Citizen.Kill();
			Destroy(mWorkerDroppedOffByVIP.gameObject);
		}
		OnNotInView();
		Destroy(gameObject);
	}

	public int NumCitizensInDreamJob()
	{
		int numCitizens = 0;
		if (mCitizens != null)
		{
			for (int cIdx = 0; cIdx < mCitizens.Count; ++cIdx)
			{
				if (mCitizens[cIdx].worker && mCitizens[cIdx].worker.InDreamJob)
					++numCitizens;
			}
		}
		return numCitizens;
	}

	public void GetFloorMenuStats(ref int numCitizens, ref int numDreamJobs, ref int jobStatDiscount)
	{
		numCitizens     = 0;
		numDreamJobs    = 0;
		jobStatDiscount = 0;
		
		if (mCitizens != null)
		{
			numCitizens = mCitizens.Count;
			for (int cIdx = 0; cIdx < mCitizens.Count; ++cIdx)
			{
				Worker worker = mCitizens[cIdx].worker;
				if (worker)
				{
					if (worker.InDreamJob)
						++numDreamJobs;
					// Adds each worker's stat at this floor type's index, so on a Retail floor (3)
					// it is the sum of the workers' stat 3.
					jobStatDiscount += worker[(int)mFloorType];
				}
			}
		}
	}

	public Citizen MoveInNewCitizen(CitizenAddedMethod addedMethod = CitizenAddedMethod.Unspecified, Citizen.CitizenSaveData citizenSaveData = null)
	{
		// Non-citizen floors cannot take residents and return null.
		if (mCitizens == null)
			return null;
		
		GameObject citizenGob;
		if (citizenSaveData == null)
		{
			// A restricted floor always makes a citizen of its required worker type; unrestricted
			// floors get a random character, and save data recreates a stored one.
			if (mFloorDetails.mEntry.mResidenceRestriction != CitizenManager.WorkerType.None)
				citizenGob = CitizenManager.instance.MakeNewCitizen(mFloorDetails.mEntry.mResidenceRestriction);
			else
				citizenGob = CitizenManager.instance.MakeNewRandomCharacter(false);
		}
		else
		{
			citizenGob = CitizenManager.instance.MakeLoadedCharacter(citizenSaveData);
		}
		// The citizen appears at the living and working entrance, joins the global and floor
		// lists, then wanders to just inside the right door.
		CitizenController newCharController = AddCharacterToFloor(citizenGob, Marker.MarkerType.LiveWorkEntrance, addedMethod, 0.0f, true);
		newCharController.Wander(Marker.MarkerType.JustInsideRightDoor, this);
		return newCharController.Citizen;
	}

	public virtual CitizenController AddCharacterToFloor(GameObject gob, Marker.MarkerType markerType, CitizenAddedMethod addMethod, float xOffset = 0.0f, bool moveIn = true)
	{
		Transform tran = gob.transform;
		Vector3 pos = new Vector3();
		// Without the marker, the object keeps its current position but is still parented to this
		// floor.
		if (GetMarkerPosition(markerType, ref pos))
		{
			pos.x += xOffset;
			tran.position = pos;
		}
		tran.parent = mTransform;
		CitizenController controller = gob.GetComponent<CitizenController>();
		Citizen citizen = controller.Citizen;
		// Moving in registers the citizen globally, adds them to this floor's list and sets this
		// as their living floor; a visitor only gets CurrentFloor.
		if (moveIn)
		{
			CitizenManager.instance.GetCitizenList().Add(citizen);
			AddCitizen(citizen, addMethod);
			citizen.LiveFloor = this;
		}
		citizen.CurrentFloor = this;
		return controller;
	}
	
	/// <summary>
	/// Picks a worker and a skill for the elf. Floors below Residential try their own skill first;
	/// Residential and higher types roll a random skill from 0 to 4 and skip that step. Next comes
	/// each worker's dream-job skill. Last, up to five skills are tried in turn. Each pass checks
	/// workers on this floor before the others and returns the first one below the maximum, with
	/// SkillForElfToIncrease set.
	/// </summary>
	public Citizen GetRandomCitizenForSkillIncrease()
	{
		if (NumCitizens() == 0)
			return null;
		
		int firstSkillToCheck = (int)GetFloorType;
		bool haveDreamJobCheck = false;
		if (firstSkillToCheck >= 5)
		{
			haveDreamJobCheck = true;
			firstSkillToCheck = UnityEngine.Random.Range(0, 5);
		}
		
		List<Worker> resWorkers		= new List<Worker>();
		List<Worker> nonResWorkers	= new List<Worker>();
		
		// The scan starts at a random citizen and wraps around, so with 3 citizens and a start of
		// 2 the order is 2, 0, 1, which varies who wins ties.
		int randomCitizenStart = UnityEngine.Random.Range(0, NumCitizens());
		for (int i = 0; i < NumCitizens(); ++i)
		{	
			Worker worker = GetCitizen(randomCitizenStart).worker;
			if (worker)
			{
				if (worker.CurrentFloor == this)
					resWorkers.Add(worker);
				else
					nonResWorkers.Add(worker);
			}
			
			++randomCitizenStart;
			if (randomCitizenStart >= NumCitizens())
				randomCitizenStart = 0;
		}
		
		List<Worker> workerList = new List<Worker>();
		Worker foundWorker = null;
		
		if (!haveDreamJobCheck)
		{
			workerList.AddRange(resWorkers);
			workerList.AddRange(nonResWorkers);
			
			while (workerList.Count > 0)
			{
				foundWorker = workerList[0];
				if (foundWorker.mStats[firstSkillToCheck] < foundWorker.mStats.GetMaxSkillForIndex(firstSkillToCheck, foundWorker.WorkerType))
				{
					foundWorker.SkillForElfToIncrease = firstSkillToCheck;
					return foundWorker;	
				}
				
				workerList.RemoveAt(0);
			}
		}
		
		// The dream-job pass runs for every floor type; any worker whose dream job is outside 0 to
		// 4 is skipped.
		int dreamJobSkill = -1;
		
		//if wizard and elves didn't find citizen worker that I needed to increase check for dream jobs
		workerList.AddRange(resWorkers);
		workerList.AddRange(nonResWorkers);
		while (workerList.Count > 0)
		{
			foundWorker = workerList[0];
			if ((int)foundWorker.DreamJobType >= 0 &&
				(int)foundWorker.DreamJobType < 5)
			{
				dreamJobSkill = (int)foundWorker.DreamJobType;
				if (foundWorker.mStats[(int)dreamJobSkill] < foundWorker.mStats.GetMaxSkillForIndex((int)dreamJobSkill, foundWorker.WorkerType))
				{
					foundWorker.SkillForElfToIncrease = (int)dreamJobSkill;
					return foundWorker;
				}
			}
			
			workerList.RemoveAt(0);
		}
		
		// Floors that already had a rolled skill keep it; others roll a new start. Starting at 3,
		// the loop tries skills 3, 4, 0, 1 and 2.
		if (!haveDreamJobCheck)
			firstSkillToCheck = UnityEngine.Random.Range(0, 5);
		for (int checkCount = 0; checkCount < 5; ++checkCount)
		{
			workerList.AddRange(resWorkers);
			workerList.AddRange(nonResWorkers);
		
			while (workerList.Count > 0)
			{
				foundWorker = workerList[0];
				if (foundWorker.mStats[firstSkillToCheck] < foundWorker.mStats.GetMaxSkillForIndex(firstSkillToCheck, foundWorker.WorkerType))
				{
					foundWorker.SkillForElfToIncrease = firstSkillToCheck;
					return foundWorker;	
				}
				
				workerList.RemoveAt(0);
			}
			
			++firstSkillToCheck;
			if (firstSkillToCheck >= 5)
				firstSkillToCheck = 0;
		}
		
		return null;
	}

	public Transform GetTransform
	{
		get { return mTransform; }
	}
	
	public int GetFloorNumber
	{
		get { return mFloorNumber; }
	}

	public virtual void ChangeFloorNumber(int newFloorNumber)
	{
		mFloorNumber = newFloorNumber;
		// Text slot 0 of the status sprite shows the floor number, so it is unhidden and refreshed
		// here.
		if (mFloorStatusSprite != null && mFloorStatusSprite.mSpriteText[0] != null)
		{
			mFloorStatusSprite.mSpriteText[0].Hide(false);
			mFloorStatusSprite.mSpriteText[0].Text = mFloorNumber.ToString();
		}
	}
	
	public FloorType GetFloorType
	{
		get { return mFloorType; }
	}
	
	public string GetFloorTypeName
	{
		get { return FloorData.GetFloorTypeName(mFloorType); }
	}
	
	public string GetFloorName
	{
		get { return mFloorDetails.mEntry.Name; }
	}

	public virtual string GetFloorConstructionCompleteDescription()
	{
		return null;
	}
	
	public FloorData.FloorDetails GetFloorDetails()
	{
		return mFloorDetails;
	}

	public void SetFloorSpritesEnabled(bool enabled)
	{
		if (mFloorStatusSprite != null)
			mFloorStatusSprite.mSpriteGob.SetActiveRecursively(enabled);
	}
	
	public FloorStatusSprites GetFloorStatusSprites
	{
		get { return mFloorStatusSprite; }
	}
	
	protected virtual void OnFloorUpgrade()
	{
	}
	
	public int FloorUpgradeLevel
	{
		get { return mUpgradeLevel; }
	}
	
	public void SetFloorUpgradeLevel(int upgradeLevel)
	{
		// OnFloorUpgrade runs only when the level actually changes.
		if (upgradeLevel != mUpgradeLevel)
		{
			mUpgradeLevel = upgradeLevel;
			OnFloorUpgrade();
		}
	}

	public bool CanUpgrade()
	{
		// Special floors stop upgrading at level 2; all others stop at kMaxFloorUpgradeLevel.
		if (mFloorType == Floor.FloorType.Special)
			return (mUpgradeLevel < 2);
		return (mUpgradeLevel < kMaxFloorUpgradeLevel);
	}
	
	public virtual int GetUpgradeCost()
	{
		// Without dynamic pricing, level 3 costs (3 + 1) * 2 = 8. With pricing data, a current
		// cost of 2 and an item count of 4 give (3 + 2) * 4 = 20.
		int cost = (mUpgradeLevel + 1) * 2;
		PricingInfo floorUpgradePurchaseItem = DynamicValueGrabber.instance.GetDynamicPricingInfo("FloorUpgradeValues", "OtherPricing", -1);
		if (floorUpgradePurchaseItem != null)
			cost = (mUpgradeLevel + floorUpgradePurchaseItem.GetCurrentCost()) * floorUpgradePurchaseItem.GetCurrentPurchaseItemCount();
		return cost;
	}

	public void UsedPetOnFloor(CitizenManager.PetType type)
	{
		// Once the achievement is earned, pet use is no longer recorded.
		if (GrSingleton<Achievements>.instance[Achievements.eType.UseDragonAndUnicornOnSameFloor] == false)
		{
			if (type == CitizenManager.PetType.Dragon)
				mUsedDragonUnicorn |= 1;
			else if (type == CitizenManager.PetType.Unicorn)
				mUsedDragonUnicorn |= 2;
			
			// Dragon sets bit 1 and unicorn sets bit 2; only both together reach 3 and earn the
			// achievement.
			if (mUsedDragonUnicorn == 3) // 1 | 2 == 3
				GrSingleton<Achievements>.instance.earn(Achievements.eType.UseDragonAndUnicornOnSameFloor, false);
		}
	}
	
	public void OnPopup_UpgradeFloor(Popup popup)
	{
		popup.Close();
		
		int upgradeCost = GetUpgradeCost();
		int additionalStockPerLvl = 0;
		// Only ProductFloor instances report extra stock per level; other floors show 0.
		ProductFloor floor = this as ProductFloor;
		if (floor != null)
			additionalStockPerLvl = floor.GetStockUpgradePerLevel();
		
		// mUpgradeLevel + 2 is passed as the level shown, so level 0 puts 2 in the text.
		string popupText = GameText.BuildString(GameText.ID.UpgradeFloor, GetFloorName, (mUpgradeLevel + 2), additionalStockPerLvl, upgradeCost);
		// The currency check shows the confirmation and calls OnPopupUpgradeFloor_OnYes if the
		// player accepts.
		PlayerData.instance.ValidateHardCurrencyPopup(upgradeCost, popupText, OnPopupUpgradeFloor_OnYes);
	}
	
	public void OnPopupUpgradeFloor_OnYes(Popup popup)
	{
		// The cost is read before the level goes up; raising the level first would charge the
		// price of the following level.
		int upgradeCost = GetUpgradeCost();
		PlayerData.instance.SubtractHardMoney(upgradeCost, "Floor upgrade", "DEBIT_IN_APP_PURCHASE");
		FloorManager.instance.AddUpgradePRGems(upgradeCost);
		
		GameEventHandler.IntMsg msg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToUpgradeFloor, upgradeCost);
		GameEventHandler.instance.HandleEvent(msg);
		
		SetFloorUpgradeLevel(mUpgradeLevel + 1);
		GameEventHandler.instance.HandleEvent(new GameEventHandler.FloorMsg(GameEventHandler.MessageID.UpgradedAFloor, this));
		
		MenuManager.instance.CloseMenus(3);
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.FloorUpgrade);
		
		// After the menus close, the floor menu is opened again so it shows the new level.
		OpenFloorMenu();
	}

	public Color FloorTextColor
	{
		get { return mTextColor; }
	}
	
	public virtual int UpdateSinceLastPlay(int seconds, bool projection = false)
	{
		return 0;
	}
	
	#region Save & Load
	
	public virtual void Save(SaveData saveData, int floorIndex)
	{
		PlayerPrefs.SetInt("FloorTypeAtFloorIndex_" + floorIndex, (int)mFloorType);
		PlayerPrefs.SetInt("FloorEntryIndexAtFloorIndex_" + floorIndex, mFloorDetails.mIndex);
		// The upgrade level goes in the low 16 bits and the pet flags in the high bits. Level 5
		// with both pets (3) stores 5 | 196608 = 196613.
		int floorSaveVal = mUpgradeLevel | (mUsedDragonUnicorn << 16);
		PlayerPrefs.SetInt("FloorSaveValAtFloorIndex_" + floorIndex, floorSaveVal);
	}
	
	public virtual void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
	{
		int floorSaveVal = PlayerPrefs.GetInt("FloorSaveValAtFloorIndex_" + floorIndex);
		// Unpacks the value written by Save: 196613 gives level 5 and pet flags 3.
		mUpgradeLevel = (floorSaveVal & 0xFFFF);
		mUsedDragonUnicorn = (floorSaveVal >> 16) & 0xFFFF;
		// When memory saving is on, floors numbered above 24 have their geometry removed right
		// after loading.
		if (FloorManager.instance.UseGeometryRemovalToSaveMemory && GetFloorNumber > 24)
			RemoveGeometryFromFloor();
	}

	public virtual void Load(SaveData saveData)
	{
		// Reads one packed int from the save stream, laid out like the PlayerPrefs value.
		int floorSaveVal = saveData.ReadData_Int();
		mUpgradeLevel = (floorSaveVal & 0xFFFF);
		mUsedDragonUnicorn = (floorSaveVal >> 16) & 0xFFFF;
		if (FloorManager.instance.UseGeometryRemovalToSaveMemory && GetFloorNumber > 24)
			RemoveGeometryFromFloor();
	}
	#endregion
	
	/// <summary>
	/// Lets a Floor be used directly in conditions such as if (floor), by comparing it with null.
	/// </summary>
	public static implicit operator bool (Floor floor)
	{
		return (floor != null);
	}
}
