/*
 * Owns the stack of castle floors: creates them, replaces them as construction starts and
 * finishes, swaps them, and destroys and reloads the whole set when the player visits another
 * dungeon, returns, reloads or resets. mFloorList is indexed by floor number and drives the
 * per-frame work in Update, which marks the floors near the camera as visible, updates the
 * construction prompt and, on low-end devices, adds or strips floor geometry in zones of four
 * floors. Asset unloading is requested through flags that Update turns into a
 * Resources.UnloadUnusedAssets operation. The class also computes floor costs, build times and
 * per-type demand, and raises offline-earnings popups, purchase reminders and local notifications
 * from each floor's state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FloorManager : MonoBehaviour
{
	public const float kStatusIconXOffset = 0.8f;				// horizontal offset of the status icon next to the citizen

	const int kStartFloorOffset = 2;							// the floor to start looking for floors to be visible on (calculated by dividing the camera Y position by how high each floor is)
	public const int kNumVisibleFloors = 5;						// how many floors are visible at one time (for calculating floors to pre-load/load)
	public const int kFloorGeometryBuffer = 6;					// the distance in floors that floor geometry should stay loaded in front of the camera (low-end devices only)
	public const int kUnloadCheckInterval  = 4;					// after how many geometry loading checks the game should check for unused assets
	public const int kGeoZoneFloorOffset = 3;					// the floor at which geo zone 0 starts loading (so that it's on screen at the start)
	/// <summary>
	/// Also used as the number of floors per geo zone in CalcGeoZoneForFloor and
	/// DoGeometryLoadingCheck.
	/// </summary>
	public const int kNumGeoZonesLoaded = 4;					// number of geo zones maintained in memory
	public const int kLeadingGeoZones = 3;						// # of geo zones to load down when the camera moves down
	public const int kTrailingGeoZones = 1;						// # of geo zones to load when the camera moves up
	public const int kCenteredGeoZones = 2;						// # of geo zones to load when the camera jumps to large spot
	
	/// <summary>
	/// Index of the first floor the player builds. CreateInitialFloors makes the lobby floor 0 and
	/// the courtyard floor 1, so the first user floor exists once mTotalFloorsBuilt reaches 3.
	/// </summary>
	public static int kUserFloorStart = 2;
	public static float kFirstFloorBuildTime = 15f;
	/// <summary>
	/// Vertical spacing between floors: floor n sits at y = -n * kFloorYOffset, so floor 4 is at y
	/// = -20.
	/// </summary>
	public static float kFloorYOffset = 5f;
	public static float kHalfFloorYOffset = 2.5f;
	/// <summary>
	/// Used here only as the initial capacity of mFloorList.
	/// </summary>
	public static int kMaxFloorCount = 130;
	/// <summary>
	/// Seconds a purchase-reminder timer counts down in Update before the reminder is logged.
	/// </summary>
	public static float kPurchaseReminderTime = 120f;
	/// <summary>
	/// Purchase reminders in UpdateSinceLastPlay start once GetFloorDepth reaches this value.
	/// </summary>
	public static int kPurchaseReminderStartFloor = 6;
	/// <summary>
	/// When the deepest floor has this number and StartConstruction begins building on it, the
	/// courtyard is told to send a VIP with the InstantBuild ability next.
	/// </summary>
	public static int kFloorDwarfCheat = 4;
	
	public ConstructionPrompt	mConstructionPrompt;		// reference to the construction bridge and button

	public Color mElevatorOffColor;
	public Color mElevatorCorrectColor;
	public Color mElevatorIncorrectColor;
	/// <summary>
	/// One material per Floor.LightState, built once by InitElevatorMaterials.
	/// </summary>
	Material[] mElevatorMaterial;
	/// <summary>
	/// Per-type flag material cache filled lazily by GetFlagMaterial; it has eleven slots, so flag
	/// types must be 0 to 10.
	/// </summary>
	Material[] mFloorFlagMaterial;
	
	/// <summary>
	/// Indexed by floor number: CreateFloor appends at index mTotalFloorsBuilt - 1, and
	/// replacements and SwapFloors write back into the matching slot.
	/// </summary>
	List<Floor> mFloorList;
	int mTotalFloorsBuilt;										// combined count of empty floors and built floors

	CameraScroll mCameraScroll;
	
	PricingInfo mDynamicFloorCost;
	bool mIsVisiting;
	/// <summary>
	/// Unload state: mUnloadUnusedAssets asks Update to start an unload, mUnloadAssetsAsync is the
	/// pending operation, and mJustUnloadUnusedAssets, set by the geometry check, makes Update skip
	/// the garbage collection when that unload finishes.
	/// </summary>
	bool mUnloadUnusedAssets;
	bool mJustUnloadUnusedAssets;
	/// <summary>
	/// Marks a camera jump; the geometry loading code centres the zone window on it, and
	/// DoGeometryLoadingCheck clears it.
	/// </summary>
	bool mCameraWarped;
	AsyncOperation mUnloadAssetsAsync;
	FriendsLoadingPopup mFriendsLoadingPopup;

	GameObject mConstructionFloorPrefab;
	GameObject mEmptyFloorPrefab;

	LobbyFloor mLobbyFloor;
	CourtYardFloor mCourtYardFloor;
	
	/// <summary>
	/// Purchase-reminder countdowns and gem totals: UpdateSinceLastPlay starts a timer and zeroes
	/// its gems, AddUpgradePRGems and AddEggPRGems add to them, and Update logs the total when the
	/// timer reaches zero.
	/// </summary>
	float mUpgradePRTimer = 0;
	int mUpgradePRGems = 0;
	float mEggPRTimer = 0;
	int mEggPRGems = 0;
	
	/// <summary>
	/// Demand weight per product floor type; 1 until UpdateFloorStats lowers over-represented
	/// types.
	/// </summary>
	float[] mFloorTypeDemand = new float[(int)Floor.FloorType.NUM_PRODUCTFLOORTYPE];
	Transform mCamTransform;
	/// <summary>
	/// Floor under the camera this frame and last frame, set by GetFloorVisibility; comparing them
	/// tells UpdateFloorGeometryLoading which way the camera moved.
	/// </summary>
	int mCenterViewFloor = 1;
	int mPrevCenterViewFloor = 1;
	
	/// <summary>
	/// Offline earnings add into mCoinsEarned while the popup stays open, so a second
	/// UpdateSinceLastPlay updates the same popup's text instead of opening another.
	/// </summary>
	Popup mCoinsEarnedPopup;
	int mCoinsEarned;
	
	static FloorManager s_instance = null;		// Used by the instance property: see that for more details
	
	/// <summary>
	/// Window of geo zones whose floors keep their geometry; it starts as zones 0 to 4.
	/// </summary>
	int mPrevGeoZone = 0;
	int mMinGeoZoneLoaded = 0;
	int mMaxGeoZoneLoaded = kNumGeoZonesLoaded;
	
	Action<int> mOnLoadDungeonComplete;			// a callback function that will be invoked once at the following events: 0: all data is loaded and ready, 1: full load is done
	
	AsyncOperation UnloadUnusedAssets ()
	{
		return Resources.UnloadUnusedAssets();
	}
	
	public bool CameraWarped {
		get {
			return mCameraWarped;
		}
		set {
			mCameraWarped = value;
		}
	}
	
	/// <summary>
	/// Geometry stripping is enabled only on devices Utils reports as low-end; Update checks this
	/// every frame.
	/// </summary>
	public bool UseGeometryRemovalToSaveMemory {
		get {
			return Utils.IsLowEndDevice;
		}
	}
	
	public int MinGeoZoneLoaded {
		get {
			return mMinGeoZoneLoaded;
		}
	}
	
	public int MaxGeoZoneLoaded {
		get {
			return mMaxGeoZoneLoaded;
		}
	}
	
	//Calculate what geometry zone a floor falls within
	public int CalcGeoZoneForFloor (int floor)
	{
		// Example: floor 10 gives (10 - 3) / 4 = 1.75, floored to zone 1; floor 2 gives -0.25,
		// floored to -1 and clamped to 0.
		int geoZone = Mathf.FloorToInt ((floor - kGeoZoneFloorOffset) / (float)kNumGeoZonesLoaded);
		if (geoZone < 0) { //if camera is near 0, geozone for floor will be negative.  Clamp to 0
			geoZone = 0;
		}
		return geoZone;
	}
	
	/// <summary>
	/// Runs each frame on low-end devices after GetFloorVisibility. The window moves only when the
	/// centre floor enters a new zone outside it, past mMaxGeoZoneLoaded while floor numbers rise
	/// or past mMinGeoZoneLoaded while they fall; moving within the loaded range only updates
	/// mPrevGeoZone.
	/// </summary>
	void UpdateFloorGeometryLoading ()
	{
		bool isChangingFloors = false;
		
		int geoZone = CalcGeoZoneForFloor (mCenterViewFloor);
		// Example without a warp: at zone 8 with max 7, the window becomes 7 to 11, one zone
		// behind and three ahead.
		if (mCenterViewFloor > mPrevCenterViewFloor && geoZone != mPrevGeoZone) {
			if (geoZone > mMaxGeoZoneLoaded) {
				isChangingFloors = true;
				if (mCameraWarped) {
					mMinGeoZoneLoaded = geoZone - kCenteredGeoZones;
					mMaxGeoZoneLoaded = geoZone + kCenteredGeoZones;
				} else {
					mMinGeoZoneLoaded = geoZone - kTrailingGeoZones;
					mMaxGeoZoneLoaded = geoZone + (kNumGeoZonesLoaded - kTrailingGeoZones);
				}
			} 
		} else if (mCenterViewFloor < mPrevCenterViewFloor && geoZone != mPrevGeoZone) {
			// Example without a warp: at zone 5 with min 6, the window becomes 2 to 6. After a
			// camera warp either direction uses zone - 2 to zone + 2.
			if (geoZone < mMinGeoZoneLoaded) {
				isChangingFloors = true;
				if (mCameraWarped) {
					mMinGeoZoneLoaded = geoZone - kCenteredGeoZones;
					mMaxGeoZoneLoaded = geoZone + kCenteredGeoZones;
				} else {
					mMinGeoZoneLoaded = geoZone - kLeadingGeoZones;
					mMaxGeoZoneLoaded = geoZone + (kNumGeoZonesLoaded - kLeadingGeoZones);
				}
			}
		}
		
		mPrevGeoZone = geoZone;
		
		if (isChangingFloors) {
			// The window fields are already updated here; the coroutine clamps them and applies
			// them to the floors.
			StartCoroutine (DoGeometryLoadingCheck());
		}
	}
	
	IEnumerator DoGeometryLoadingCheck ()
	{
		bool unloadAssets = false;
		
		//Clamp the zones so the last zone is always loaded
		int maxZone = Mathf.CeilToInt ((mFloorList.Count - kStartFloorOffset - kGeoZoneFloorOffset) / (float)kNumGeoZonesLoaded) - 1;
		// maxZone is the last zone that holds floors: with 50 floors, (50 - 2 - 3) / 4 = 11.25
		// rounds up to 12, minus 1 gives 11, so min is clamped to 0..7 and max to 4..11.
		mMinGeoZoneLoaded = Mathf.Clamp (mMinGeoZoneLoaded, 0, maxZone - kNumGeoZonesLoaded);
		mMaxGeoZoneLoaded = Mathf.Clamp (mMaxGeoZoneLoaded, kNumGeoZonesLoaded, maxZone);
		
		// These bounds simplify to min * 4 and max * 4 + 9. With zones 2 to 6 they are 8 and 33,
		// and the strict comparisons below keep geometry on floors 9 to 32 and strip it from the
		// rest.
		int minFloorNum = (mMinGeoZoneLoaded * kNumGeoZonesLoaded + kGeoZoneFloorOffset) - kFloorGeometryBuffer + kGeoZoneFloorOffset;
		int maxFloorNum = (mMaxGeoZoneLoaded * kNumGeoZonesLoaded + kGeoZoneFloorOffset) + kFloorGeometryBuffer;
		
		// A warp skips the scan and the wait and requests the unload whether or not any floor
		// changes.
		if (mCameraWarped) {
			mCameraWarped = false;
			unloadAssets = true;
		} else {
			// The first pass only asks whether any floor would change, so the loading indicator
			// appears before the work starts; it stops at the first such floor.
			for (int i = 0; i < mFloorList.Count; i++) {
				Floor floor = mFloorList [i];
				
				if (floor.GetFloorNumber < maxFloorNum && floor.GetFloorNumber > minFloorNum) {
					if (floor.CanAddGeometryBackToFloor ()) {
						unloadAssets = true;
						break;
					}
				} else {
					if (floor.CanRemoveGeometryFromFloor()) {
						unloadAssets = true;
						break;
					}
				}
			}
			
			if (unloadAssets) {
				Hud.instance.SetLoadingIndicatorVisible(true);
			}
			//Stagger changes over a fixed update
			yield return new WaitForFixedUpdate ();
		}
		
		// The second pass calls add or remove on every floor, not only on the one found by the
		// scan.
		for (int i = 0; i < mFloorList.Count; i++) {
			Floor floor = mFloorList [i];
			
			if (floor.GetFloorNumber < maxFloorNum && floor.GetFloorNumber > minFloorNum) {
				floor.AddGeometryBackToFloor ();
			} else {
				floor.RemoveGeometryFromFloor ();
			}
		}
		
		//Need to unload assets in case anyone went off screen (requesting their geo) right as this triggered
		if (unloadAssets) {
			mUnloadUnusedAssets = true;
			// Marks this unload as coming from the geometry check, so Update skips the garbage
			// collection when it finishes.
			mJustUnloadUnusedAssets = true;
		}
	}
	
	void Awake ()
	{
		// Sets the singleton so the instance property needs no scene search.
		s_instance = this;
		
		if (mFloorList == null) {
			mFloorList = new List<Floor>(kMaxFloorCount);
		}
		
		// Every product type starts at full demand until UpdateFloorStats runs.
		for (int i = 0; i < (int)Floor.FloorType.NUM_PRODUCTFLOORTYPE; i++) {
			mFloorTypeDemand[i] = 1;
		}
		mFloorFlagMaterial = new Material[11];
		
		mCameraScroll = UIHelper.instance.GetCameraScroll;
		// Fixes the camera's upper scroll limit; CreateFloor lowers the lower limit as floors are
		// added.
		mCameraScroll.SetMaxHeight(9f);
		mCamTransform = UIHelper.instance.mMainCamera.transform;
	}
	
	/// <summary>
	/// Destroys every floor, clears the list and counter, and resets the construction prompt, floor
	/// data, notifications, slide menu, camera height and citizens, leaving the empty state that
	/// CreateInitialFloors or a save load starts from. Each visit, return, reload and reset calls
	/// it first.
	/// </summary>
	public void DestroyAllFloors ()
	{
		for (int i = 0; i < mFloorList.Count; i++) {
			mFloorList [i].DestroyFloor ();
		}
		
		mLobbyFloor = null;
		mCourtYardFloor = null;
		
		mFloorList.Clear ();
		mTotalFloorsBuilt = 0;
		mConstructionPrompt.Reset();
		FloorData.instance.ResetFloorData ();
		Hud.instance.RemoveAllNotifications ();
		MenuManager.instance.RemoveSlideMenu ();
		
		Vector3 temp = mCamTransform.position;
		temp.y = 0;
		mCamTransform.position = temp;
		
		CitizenManager.instance.Reset ();
	}
	
	/// <summary>
	/// Needs an empty list: the lobby becomes floor 0 and the courtyard floor 1 because CreateFloor
	/// appends.
	/// </summary>
	public void CreateInitialFloors()
	{
		mConstructionPrompt.Init();
		
		mLobbyFloor = (LobbyFloor)CreateFloor (Floor.FloorType.Lobby);
		mCourtYardFloor = (CourtYardFloor)CreateFloor (Floor.FloorType.CourtYard);
	}

	/// <summary>
	/// Floors sit at negative y, so the distance from y = 5 in floor heights gives the floor: y = 0
	/// gives 1, y = -10 gives 3, and y = 7 gives 0.
	/// </summary>
	public int CalcFloorAtPosition (float yPos)
	{
		return Mathf.Clamp (Mathf.FloorToInt(Mathf.Abs (yPos - kFloorYOffset) / kFloorYOffset), 0, int.MaxValue);
	}
	
	/// <summary>
	/// Also shifts mCenterViewFloor into mPrevCenterViewFloor, so it has to run once per frame
	/// before UpdateFloorGeometryLoading.
	/// </summary>
	public void GetFloorVisibility (ref int start, ref int end)
	{
		start = 0;
		end = 1; //make sure everything is off by default
		
		float camHeight = mCamTransform.position.y;
		mPrevCenterViewFloor = mCenterViewFloor;
		mCenterViewFloor = CalcFloorAtPosition (camHeight);
		
		// Above y = 7 the range stays 0 to 1. Example: a camera at y = -20 gives centre floor 5,
		// so floors 3 to 7 are visible, with end exclusive.
		if (camHeight <= 7f) {
			start = mCenterViewFloor - kStartFloorOffset;
			if (start < 0) {
				start = 0;
			}
			end = start + kNumVisibleFloors;
		}
	}
	
	void Update ()
	{
		int start = 0, end = 1;
		GetFloorVisibility (ref start, ref end);
		
		//update all castle floors for automatic congregation
		int count = mFloorList.Count;
		for (int i = 0; i < count; i++) {
			// Visibility uses the list index, which equals the floor number.
			bool isPlayerSeeingFloor = i >= start && i < end;
			mFloorList [i].UpdateFloor (isPlayerSeeingFloor);
		}
		
		//check for unloading unused geometry
		if (UseGeometryRemovalToSaveMemory) {
			UpdateFloorGeometryLoading ();
		}
		
		// The construction prompt counts as seen when the visible range reaches past the last
		// floor.
		mConstructionPrompt.UpdateFloor (end >= count);
		
		//update fireworks
		FireworkManager.instance.Update();
		
		//Unload unused assets
		if (mUnloadAssetsAsync != null) {
			if (mUnloadAssetsAsync.isDone) {
				if (!mJustUnloadUnusedAssets) {
					System.GC.Collect ();
				}
				
				mJustUnloadUnusedAssets = false;
				mUnloadAssetsAsync = null;
				Hud.instance.SetLoadingIndicatorVisible(false);
			}
		} else if (mUnloadUnusedAssets) {
			mUnloadUnusedAssets = false;
			mUnloadAssetsAsync = UnloadUnusedAssets();
		}
		
		// Each reminder is logged once, on the frame its timer drops to zero or below, with the
		// gems added since it started and the floor count.
		if (mUpgradePRTimer > 0) {
			mUpgradePRTimer -= Time.deltaTime;
			if (mUpgradePRTimer <= 0) {
				CFlurry.LogCustomEvent("PurchaseReminder", "Floor Upgrade", mUpgradePRGems, instance.GetFloorCount());
			}
		}
		if (mEggPRTimer > 0) {
			mEggPRTimer -= Time.deltaTime;
			if (mEggPRTimer <= 0) {
				CFlurry.LogCustomEvent("PurchaseReminder", "Purchase Egg", mEggPRGems, instance.GetFloorCount());
			}
		}
	}
	
	public void ForceUnloadUnusedAssets () {
		mUnloadUnusedAssets = true;
	}
	
	/// <summary>
	/// Starts an unload at once instead of waiting for Update; Update still clears it and hides the
	/// indicator when it finishes.
	/// </summary>
	public void BeingUnloadUnusedAssets () {
		mUnloadAssetsAsync = UnloadUnusedAssets();
	}
	
	public void AddUpgradePRGems (int num) {
		mUpgradePRGems += num;
	}
	
	public void AddEggPRGems (int num) {
		mEggPRGems += num;
	}

	public List<Floor> FloorList
	{
		get {
			return mFloorList;
		}
	}
	
	/// <summary>
	/// Counts every floor in the tower, including the lobby, the courtyard, empty floors and floors
	/// under construction.
	/// </summary>
	public int GetFloorCount ()
	{
		return mTotalFloorsBuilt;
	}

	/// <summary>
	/// Number of the deepest floor.
	/// </summary>
	public int GetFloorDepth ()
	{
		return mTotalFloorsBuilt - 1;
	}
	
	public LobbyFloor GetLobbyFloor {
		get {
			return mLobbyFloor;
		}
	}
	
	public CourtYardFloor GetCourtYardFloor {
		get {
			return mCourtYardFloor;
		}
	}
	
	public Transform MainCameraTransform {
		get {
			return mCamTransform;
		}
	}
	
	// this excludes floors that are under construction
	public int NumberOfCompletedFloors ()
	{		
		// Construction floors are counted from the list, and the lobby and courtyard are removed
		// by subtracting kUserFloorStart. Example: 10 floors with one under construction gives 10
		// - 2 - 1 = 7.
		int floorsUnderConstruction = NumberOfBuiltFloorType(Floor.FloorType.Construction, false);

		return mTotalFloorsBuilt - kUserFloorStart - floorsUnderConstruction;
	}
	
	public Floor GetFloor (int num)
	{
		// The bound is mTotalFloorsBuilt rather than the list count. CreateFloor keeps these
		// equal by rolling back the counter when FinishFloor fails.
		if (num < 0 || num >= mTotalFloorsBuilt) {
			return null;
		}
		return mFloorList [num];
	}
	
	public int GetRandomFloorNum ()
	{
		// Integer Random.Range excludes the upper bound, so the result is a user floor from 2 to
		// mTotalFloorsBuilt - 1 and never the lobby or courtyard.
		return UnityEngine.Random.Range (kUserFloorStart, mTotalFloorsBuilt);
	}
	
	public bool HaveFloorWithThisCitizenTypeRestriction (CitizenManager.WorkerType type)
	{
		foreach (Floor floor in mFloorList) {
			if (floor.HasThisCitizenTypeRestriction(type)) {
				return true;
			}
		}
		return false;
		
	}
	
	public SpecialFloor GetSpecialFloor(SpecialFloor.SpecialFloorType specialFloorType)
	{
		SpecialFloor specialFloor = null;
		// Returns the first match in floor order, or null.
		foreach (Floor floor in mFloorList) {
			if (floor.GetFloorType == Floor.FloorType.Special) {
				specialFloor = floor as SpecialFloor;
				if (specialFloor != null && specialFloor.GetSpecialFloorType == specialFloorType) {
					return specialFloor;
				}
			}
		}
		
		return null;
		
	}
	
	public List<Floor> GetFloorsWithAvailableJobs ()
	{
		List<Floor> list = new List<Floor> ();
		foreach (Floor floor in mFloorList) {
			Floor.FloorType floorType = floor.GetFloorType;
			// Product types are the enum values below NUM_PRODUCTFLOORTYPE, the same test used
			// throughout this class.
			if (floorType < Floor.FloorType.NUM_PRODUCTFLOORTYPE && floor.CanAddCitizen ()) {
				list.Add (floor);
			}
		}
		return list;
	}
	
	public List<Floor> GetFloorsWithAvailableResidency ()
	{
		List<Floor> list = new List<Floor> ();
		foreach (Floor floor in mFloorList) {
			Floor.FloorType floorType = floor.GetFloorType;
			if (floorType == Floor.FloorType.Residential && floor.CanAddCitizen ()) {
				list.Add (floor);
			}
		}
		return list;
	}
	
	public List<Floor> GetProductFloors ()
	{
		List<Floor> list = new List<Floor> ();
		foreach (Floor floor in mFloorList) {
			Floor.FloorType floorType = floor.GetFloorType;
			if (floorType < Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
				list.Add (floor);
			}
		}
		return list;
	}
	
	public List<Floor> GetFloorsOfType (Floor.FloorType type)
	{
		List<Floor> list = new List<Floor> ();
		foreach (Floor floor in mFloorList) {
			if (floor.GetFloorType == type) {
				list.Add (floor);
			}
		}
		return list;
	}
	
	public int NumberOfProductFloors (bool includeUnderConstruction = false)
	{
		int count = 0;
		for (int i = 0; i < (int)Floor.FloorType.NUM_PRODUCTFLOORTYPE; i++) {
			if (includeUnderConstruction) {
				count += FloorData.instance.GetNumberOfFloorTypeBuilt ((Floor.FloorType)i);
			} else {
				count += FloorData.instance.GetNumberOfFloorTypeFinished ((Floor.FloorType)i);
			}
		}
		
		return count;
	}
	
	public int NumberOfBuiltFloorType (Floor.FloorType type, bool includeUnderConstruction = false)
	{
		int count = 0;
		// For Construction the count comes from scanning the list and includeUnderConstruction is
		// ignored; every other type is read from FloorData.
		if (type == Floor.FloorType.Construction) {
			foreach (Floor floor in mFloorList) {
				if (floor.GetFloorType == type) {
					count++;
				}
			}
		} else {
			if (includeUnderConstruction) {
				count = FloorData.instance.GetNumberOfFloorTypeBuilt (type);
			} else {
				count = FloorData.instance.GetNumberOfFloorTypeFinished (type);
			}
		}
		return count;
	}
	
	public void SetFloorSpritesEnabled (bool enabled)
	{
		foreach (Floor floor in mFloorList) {
			floor.SetFloorSpritesEnabled (enabled);
		}
		
		mConstructionPrompt.SetBuildingFloorsEnabled (enabled);
	}
	
	public ConstructionPrompt GetConstructionPrompt ()
	{
		return mConstructionPrompt;
	}
	
	public int GetFloorConstructionCostMultiplier ()
	{
		// The pricing entry is fetched lazily and cached; while the fetch returns null it is
		// retried on each call and kBuildCostMultiplier is used instead.
		if (mDynamicFloorCost == null) {
			mDynamicFloorCost = DynamicValueGrabber.instance.GetDynamicPricingInfo("FloorConstructionCostMultiplier", "OtherPricing", -1);
		}
		if (mDynamicFloorCost != null) {
			return mDynamicFloorCost.GetCurrentCost ();
		}
		return kBuildCostMultiplier;
	}
	
	public static int kBuildCostMultiplier = 155;
	
	public int GetNextFloorCost ()
	{
		if (mConstructionPrompt != null) {
			return mConstructionPrompt.GetFloorCost ();
		} else {
			return int.MaxValue;
		}
	}

	/// <summary>
	/// Adds a floor of the given type below the current bottom and updates what depends on the
	/// floor count: the camera scroll limit, the construction prompt's next floor number and cost,
	/// and the start of princess tasks and citizen thoughts.
	/// </summary>
	public Floor CreateFloor (Floor.FloorType type, int floorIndex = -1)
	{		
		// The counter is incremented before the floor exists, because the new floor's number is
		// mTotalFloorsBuilt - 1. The counter is rolled back if FinishFloor returns null.
		mTotalFloorsBuilt++;
		
		Floor addedFloor = FinishFloor (new FloorManager.ConstructFloorDetails (type, floorIndex, mTotalFloorsBuilt - 1,true));
		if (addedFloor == null) {
			mTotalFloorsBuilt--;
			return addedFloor;
		}
		
		if (mCameraScroll) {
			// Lets the camera scroll down to the new bottom floor: with 5 floors the limit is -20,
			// the y of floor 4.
			mCameraScroll.SetMinHeight ((-mTotalFloorsBuilt + 1) * kFloorYOffset);
		}
		
		// The built-a-floor event fires only for new empty floors outside save loading.
		if (!SaveManager.IsLoadingSavedGame && type == Floor.FloorType.Empty) {
			GameEventHandler.instance.HandleEvent (new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.BuiltAFloor));
		}

		//calculate the cost of the next floor
		int nextFloorCost;
		// At a count of 3 the first user floor exists and the next floor costs a flat 500.
		// Otherwise the cost is (count - 1) squared times the multiplier: with 5 floors and the
		// default 155, 16 * 155 = 2480.
		if (mTotalFloorsBuilt == (kUserFloorStart + 1)) {
			nextFloorCost = 500;
		} else {
			nextFloorCost = (int)Mathf.Pow (mTotalFloorsBuilt - 1, 2) * GetFloorConstructionCostMultiplier ();
		}
		
		mConstructionPrompt.SetFloorNumber (mTotalFloorsBuilt);
		mConstructionPrompt.SetFloorCost (nextFloorCost);

		//If we've discovered enough floors, get the Princess going!
		if (mTotalFloorsBuilt == Princess.kStartTasksAtFloor && !mIsVisiting && Princess.instance != null) {
			Princess.instance.StartTasks ();
		}

		//If we've added 6 floors, get citizen thoughts going!
		if (mTotalFloorsBuilt == 6 && !mIsVisiting) {
			CitizenManager.instance.StartCitizenThought();
		}
		
		return addedFloor;
		
	}
	
	/// <summary>
	/// Replaces an empty floor with a construction floor at the same number and list slot and
	/// carries its citizens over. mTotalFloorsBuilt is not changed, because the empty floor is
	/// already counted.
	/// </summary>
	public void StartConstruction (EmptyFloor emptyFloor, Floor.FloorType type, int floorIndex = -1, float forcedBuildTime = -1)
	{		
		//Get the correct construction floor type
		FloorData.FloorDetails constructionDetails = FloorData.instance.GetFloorDetails (Floor.FloorType.Construction, -1);
		// The construction prefab is loaded once and cached; if it cannot be loaded, nothing
		// changes and the empty floor stays.
		if (mConstructionFloorPrefab == null) {
			mConstructionFloorPrefab = Resources.Load ("Floors/" + constructionDetails.mEntry.mPreFabName, typeof(GameObject)) as GameObject;
			if (mConstructionFloorPrefab == null) {
				return;
			}
		}
		
		GameObject instantiatedFloor = Instantiate (mConstructionFloorPrefab, 
			new Vector3 (0, -emptyFloor.GetFloorNumber * kFloorYOffset, 0), Quaternion.identity) as GameObject;
		
		FloorUnderConstruction conFloor = instantiatedFloor.GetComponent<FloorUnderConstruction> ();
		if (conFloor) {
			FloorData.FloorDetails builingDetails = FloorData.instance.GetFloorDetails (type, floorIndex);
			conFloor.SetFloorToBuildType (type, builingDetails.mIndex);
			conFloor.InitFloor (Floor.FloorType.Construction, emptyFloor.GetFloorNumber, constructionDetails);
			float s_buildTime;
			// With three floors, the floor being built is the first user floor and gets the fixed
			// 15 seconds. Later floors take the multiplier times (count - 3): with 8 floors, five
			// times the multiplier.
			if (mTotalFloorsBuilt == kUserFloorStart + 1) {
				//Give the first floor a default of 15 seconds
				s_buildTime = kFirstFloorBuildTime;
			} else {
				//Otherwise get the build time factor from the DynamicValueGrabber
				s_buildTime = DynamicValueGrabber.instance.GetFloorBuildTimeMultiplier() * (mTotalFloorsBuilt - 1 - kUserFloorStart);			
			}
			//have forced build times (0 for instant). -1 for not in use
			if (forcedBuildTime > -1) {
				s_buildTime = forcedBuildTime;
				if (forcedBuildTime == 0) {
					conFloor.ShowGeneralCompletionDialog(false);	//No pop-up for insta-builds
				}
			}
			conFloor.SetBuildTime (s_buildTime);
			
			//Move the characters over
			MoveCitizensOnOldFloorToNewFloor (mFloorList [emptyFloor.GetFloorNumber], conFloor);
			
			// Citizens are reparented before the slot is overwritten, because the old floor is
			// found through that slot.
			mFloorList [emptyFloor.GetFloorNumber] = conFloor;
			
			// A depth of 4 means floor 4 is the bottom floor, so this triggers when construction
			// begins there.
			if (GetFloorDepth () == kFloorDwarfCheat && conFloor.GetFloorNumber == kFloorDwarfCheat && mCourtYardFloor != null) {
				mCourtYardFloor.SetForcedNextDoorKnocker (CitizenManager.CitizenType.VIP, 2, VIP.VIPAbility.InstantBuild, 1);
			}
		}
		
		// The empty floor's object is destroyed last, after its citizens have moved.
		Destroy (emptyFloor.gameObject);
	}

	/// <summary>
	/// Builds a floor object from FloorData details. With mCreatedImmediate it appends to the list,
	/// as CreateFloor does; otherwise it replaces the floor at mFloorNumber and moves its citizens,
	/// as when a construction floor completes. Returns null when FloorData has no floor of the type
	/// left or the prefab cannot be loaded.
	/// </summary>
	public Floor FinishFloor (FloorManager.ConstructFloorDetails constructFloorDetails)
	{		
		Floor.FloorType floorType = constructFloorDetails.mType;
		int floorTypeIndex = constructFloorDetails.mFloorTypeIndex;
		
		FloorData.FloorDetails floorToBuild = FloorData.instance.GetFloorDetails (floorType, floorTypeIndex);
		// An index of -1 from FloorData means no floor of this type is left, and nothing is
		// recorded or created.
		if (floorToBuild.mIndex == -1) {
			print ("Floor Manager: No More floors of this type are availible");
			return null;
		}

		FloorData.instance.RecordFloorFinished (floorType);
		
		// Negated because floors stack downward from y = 0.
		int floornum = -constructFloorDetails.mFloorNumber;

		string floorStyle = null;
		// Empty floors reuse the cached prefab after the first load; every other type is loaded
		// from Resources each time.
		GameObject instantiableFloor = floorType == (Floor.FloorType.Empty) ? mEmptyFloorPrefab : null;
		if(instantiableFloor == null) {
			instantiableFloor = Resources.Load ("Floors/" + floorToBuild.mEntry.mPreFabName, typeof(GameObject)) as GameObject;
			if (instantiableFloor == null) {
				return null;
			}
			// The style name is the first child of the prefab not named FloorMarkers. It stays
			// null when the cached empty prefab is used, so SetGeoName is skipped then.
			foreach (Transform floorBase in instantiableFloor.transform) {
				if(!floorBase.name.Contains("FloorMarkers")) {
					floorStyle = floorBase.name;
					break;
				}
			}
		}

		GameObject instantiatedFloor = Instantiate (instantiableFloor, 
			new Vector3 (0, floornum * kFloorYOffset, 0), Quaternion.identity) as GameObject;
		
		// Every call except the one that first caches the empty prefab requests an asset unload,
		// unless a save is loading.
		if(floorType == Floor.FloorType.Empty && mEmptyFloorPrefab == null) {
			mEmptyFloorPrefab = instantiableFloor;
		} else {
			if (!SaveManager.IsLoadingSavedGame) {
				//Force unload assets so status meshes get correct UVs for arrow
				mUnloadUnusedAssets = true;
			}
		}

		instantiableFloor = null;

		Floor finishedFloor = instantiatedFloor.GetComponent<Floor> ();
		if (finishedFloor) {
			if(floorStyle != null && floorStyle.Length > 0) {
				finishedFloor.SetGeoName(floorStyle);
			}
			finishedFloor.InitFloor (floorType, constructFloorDetails.mFloorNumber, floorToBuild);
			
			if (!constructFloorDetails.mCreatedImmediate) {
				MoveCitizensOnOldFloorToNewFloor (mFloorList [constructFloorDetails.mFloorNumber], finishedFloor);
			
				//Works because they all have a reference to the transform, so they'll stay inactive
				mFloorList [constructFloorDetails.mFloorNumber] = finishedFloor;
			} else {
				mFloorList.Add (finishedFloor);
			}
			
			
		} else {
			print ("FloorManager: Floor Prefab didn't have a Floor script attached to it!");
		}
		
		
		//Update stats that are global to the playthrough, not this session
		if (!SaveManager.IsLoadingSavedGame) {
			UpdateFloorStats ();		
		}
		
		return finishedFloor;
	}
	
	/// <summary>
	/// Exchanges two floors' heights, numbers, list slots and HUD notifications, so that list
	/// index, floor number and height stay in step.
	/// </summary>
	public void SwapFloors (int floorNumberA, int floorNumberB)
	{
		Floor floorA = mFloorList[floorNumberA];
		Floor floorB = mFloorList[floorNumberB];
		//swap them on city tower
		floorA.GetTransform.localPosition = new Vector3 (0, -floorNumberB * kFloorYOffset, 0);
		floorA.ChangeFloorNumber (floorNumberB);
		floorB.GetTransform.localPosition = new Vector3 (0, -floorNumberA * kFloorYOffset, 0);
		floorB.ChangeFloorNumber (floorNumberA);
		//swap in the floor list
		mFloorList[floorNumberA] = floorB;
		mFloorList[floorNumberB] = floorA;
		//update notifications (swaps floor numbers)
		Hud.instance.SwapNotificationFloorNumber (floorNumberA, floorNumberB);
	}
	
	/// <summary>
	/// Sets per-type demand from how many floors of each product type exist, counting those under
	/// construction. A type at or below the truncated ideal share gets 1.
	/// </summary>
	public void UpdateFloorStats ()
	{
		int totalProductFloors = NumberOfProductFloors (true);
		float ideal = totalProductFloors / (float)Floor.FloorType.NUM_PRODUCTFLOORTYPE;
		// Guards the divisions below when no product floors exist.
		if (ideal <= 0) {
			ideal = 1;
		}
		int[] floorTypeTotals = new int[(int)Floor.FloorType.NUM_PRODUCTFLOORTYPE];
	
		for (int i = 0; i < (int)Floor.FloorType.NUM_PRODUCTFLOORTYPE; i++) {
			floorTypeTotals [i] = FloorData.instance.GetNumberOfFloorTypeBuilt ((Floor.FloorType)i);
			if (floorTypeTotals [i] <= (int)ideal) {
				mFloorTypeDemand [i] = 1;
			} else {
				// While there are fewer product floors than types, an over-represented type loses
				// 0.15 per floor: 2 floors gives 0.7. Otherwise demand is the ideal over its
				// count: an ideal of 2 with 4 floors gives 0.5.
				if (totalProductFloors < (int)Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
					mFloorTypeDemand[i] = 1 - floorTypeTotals[i] * 0.15f;
				} else {
					mFloorTypeDemand [i] = ideal / floorTypeTotals [i];
				}
			}
		}
	}
	
	/// <summary>
	/// Returns a value from 0 to 1. Product types read mFloorTypeDemand; types other than
	/// Residential and Special get 0.
	/// </summary>
	public float FloorDemand (Floor.FloorType type)
	{
		float demand = 0;
		if (type < Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
			demand = mFloorTypeDemand [(int)type];
		} else if (type == Floor.FloorType.Residential) {
			int d = this.NumberOfBuiltFloorType (type, true);
			if (d == 0)
				demand = 1f;
			else {
				// Residential demand rises with product floors and falls with residential ones: 2
				// residential and 4 product floors give (12 - 10 + 6) / 9 = 0.89. With no
				// residential floors it is 1.
				d *= 5;
				int n = 3 * this.NumberOfProductFloors (true);
				demand = (n - d + 6) / 9f;
				demand = Mathf.Clamp (demand, 0, 1);
			}
		} else if (type == Floor.FloorType.Special) {
			// Special floors get 0.7 when none can be built, 1 when none are built, and 0.9
			// otherwise.
			if (!SpecialFloor.CanBuildAnySpecialFloor ()) {
				demand = .7f; 
			} else if (NumberOfBuiltFloorType (type) == 0) {
				demand = 1f;
			} else {
				demand = 0.9f;
			}
		}
		return demand;
	}
	
	/// <summary>
	/// Maps demand to an offset from 1 to 6 above ZeroGoodAndBad. Types that are neither product,
	/// Residential nor Special get 1.
	/// </summary>
	public GameText.ID FloorDemandTextID (Floor.FloorType type, bool useInsaneText)
	{
		int d = 1;
		if (type < Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
			// Adding 0.01 keeps a value like 0.7 from truncating to the tenth below. Demand 0.7
			// gives 7 - 5 = 2, anything under 0.7 gives 1, and full demand gives 5, raised to 6
			// when no floor of the type is built or useInsaneText is set.
			d = (int)((mFloorTypeDemand [(int)type] + .01f) * 10) - 5;
			if (d < 1) {
				d = 1;
			} else if (d == 5) { //if want more floors, display 'Absent'
				if (NumberOfBuiltFloorType (type) == 0 || useInsaneText) {
					d++;
				}
			}
		} else if (type == Floor.FloorType.Residential || type == Floor.FloorType.Special) {
			// Full demand maps straight to 6, while 0.9 gives 4.
			float e = FloorDemand (type);
			if (e == 1f)
				d = 6;
			else {
				d = (int)((e + .01f) * 10) - 5;
				if (d < 1) {
					d = 1;
				}				
			}
		}

		return GameText.ID.ZeroGoodAndBad + d;
	}
	
	/// <summary>
	/// Moves the citizen objects under the old floor, skipping inactive ones as
	/// GetComponentsInChildren does by default, to the new floor and points each citizen's
	/// CurrentFloor at it.
	/// </summary>
	private void MoveCitizensOnOldFloorToNewFloor (Floor oldFloor, Floor newFloor)
	{
		CitizenController[] controllers = oldFloor.GetComponentsInChildren<CitizenController> ();
		foreach (CitizenController controller in controllers) {
			controller.transform.parent = newFloor.transform;
			if (controller.Citizen != null) {
				controller.Citizen.CurrentFloor = newFloor;
			}
		}
	}
	
	/// <summary>
	/// Scans every floor for its next event and every product floor for its next out-of-stock
	/// event, keeps the soonest of each, and schedules up to two notifications. thisSeconds is
	/// reset to int.MaxValue before each query, so a floor with nothing to report never wins.
	/// </summary>
	public void SetLocalNotification ()
	{
		int soonest = int.MaxValue;
		string message = String.Empty;
		string edit = "Unspecified";
		
		int outOfStockSoonest = int.MaxValue;
		string outOfStockMessage = String.Empty;
		string outOfStockedit = "Unspecified";
		
		int thisSeconds = soonest;
		string thisMessage = String.Empty;
		string thisEdit = "Unspecified";
		
		if (mFloorList != null) {
			foreach (Floor floor in mFloorList) {
				thisSeconds = int.MaxValue;
				floor.GetNextEventInfo (ref thisSeconds, ref thisMessage, ref thisEdit);
				if (thisSeconds < soonest) {
					soonest = thisSeconds;
					message = thisMessage;
					edit = thisEdit;
				}
				
				if (floor.GetFloorType < Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
					ProductFloor productFloor = floor as ProductFloor;
					if (productFloor != null) {
						thisSeconds = int.MaxValue;
						productFloor.GetNextOutOfStockEventInfo (ref thisSeconds, ref thisMessage, ref thisEdit);
						if (thisSeconds < outOfStockSoonest) {
							outOfStockSoonest = thisSeconds;
							outOfStockMessage = thisMessage;
							outOfStockedit = thisEdit;
						}
					}
				}
			}
		}
		
		// int.MaxValue here means no floor reported an event.
		if (soonest != int.MaxValue) {
			ANotificationManager.ScheduleNotificationSecFromNow (soonest, message);
		}
		if (outOfStockSoonest != int.MaxValue) {
			ANotificationManager.ScheduleNotificationSecFromNow (outOfStockSoonest, outOfStockMessage);
		}
	}
	
	/// <summary>
	/// Advances every floor by the time away, pays out the total gold and, from floor depth 6, may
	/// show one floor-upgrade reminder and one egg reminder, each at most once per seven days.
	/// </summary>
	public void UpdateSinceLastPlay (TimeSpan timeSinceLastPlay)
	{
		Floor lowestUpgradeLevelFloor = null;
		int lowestFloorLevel = 99;
		IncubatorFloor defaultIncubator = null;
		float lowestTypePercent = 1f;
		
		if (mFloorList != null) {
			int totalGold = 0;
			int totalSeconds = (int)timeSinceLastPlay.TotalSeconds;
			// A negative span is treated as no time away.
			if (totalSeconds < 0) {
				totalSeconds = 0;
			}
			int lowestProductStock = int.MaxValue;
			ProductFloor probLowestStockFloor = null;
			foreach (Floor floor in mFloorList) {
				totalGold += floor.UpdateSinceLastPlay (totalSeconds);
			
				if (floor.GetFloorType < Floor.FloorType.NUM_PRODUCTFLOORTYPE) {
					// Picks the product floor with the lowest upgrade level, and on a tie the one
					// with less stock. Example: levels 2, 1 and 1 with stock 30 and 10 on the
					// level-1 floors picks the one with 10.
					if (floor.FloorUpgradeLevel < lowestFloorLevel) {
						lowestFloorLevel = floor.FloorUpgradeLevel;
						lowestUpgradeLevelFloor = floor;
						probLowestStockFloor = floor as ProductFloor;
						if (probLowestStockFloor) {
							lowestProductStock = probLowestStockFloor.ProductManager.GetTotalProductQuantity ();
						}
					} else if (floor.FloorUpgradeLevel == lowestFloorLevel) {
						// if upgrade level is the same, take the one with the lowest stock (prioritize upgrading in stock order)
						int floorStock = int.MaxValue;
						ProductFloor productFloor = floor as ProductFloor;
						if (productFloor) {
							floorStock = productFloor.ProductManager.GetTotalProductQuantity (); 
							if (floorStock < lowestProductStock) {
								lowestFloorLevel = floor.FloorUpgradeLevel;
								lowestUpgradeLevelFloor = floor;
								lowestProductStock = floorStock;
								probLowestStockFloor = productFloor;
							}
						}
					}
				}
				
				if (floor.GetFloorType == Floor.FloorType.Special) {
					IncubatorFloor incubatorFloor = floor as IncubatorFloor;
					if (incubatorFloor != null) {
						// Only an empty hatchery scores below 1: its score is the share of
						// citizens of its pet type, and the hatchery with the lowest share becomes
						// the egg reminder candidate.
						float typePercent = 1f;
						
						switch( incubatorFloor.GetSpecialFloorType ) 
						{
							case SpecialFloor.SpecialFloorType.DragonHatchery:
								if (incubatorFloor.IncubatorManager().GetState() == Incubator.IncubatorState.Empty) {
									typePercent = CitizenManager.instance.GetNumCitizensOfType(CitizenManager.PetType.Dragon) / (float)CitizenManager.instance.GetNumberOfCitizens();
								}
								break;
							case SpecialFloor.SpecialFloorType.UnicornHatchery:
								if (incubatorFloor.IncubatorManager().GetState() == Incubator.IncubatorState.Empty) {
									typePercent = CitizenManager.instance.GetNumCitizensOfType(CitizenManager.PetType.Unicorn) / (float)CitizenManager.instance.GetNumberOfCitizens();
								}
								break;
						}
						if (typePercent < lowestTypePercent) {
							lowestTypePercent = typePercent;
							defaultIncubator = incubatorFloor;
						}
					}
				}
			}
			
			// Gold adds to an open popup's running total until OnCoinsEarnedPopupClosed clears it.
			if (totalGold > 0) {
				mCoinsEarned += totalGold;
				if (mCoinsEarnedPopup == null) {
					mCoinsEarnedPopup = Popup.CreateOK( GameText.BuildString( GameText.ID.CoinsMadeWhileAway, PlayerData.instance.CastleName, mCoinsEarned ), OnCoinsEarnedPopupClosed, true );
				} else {
					mCoinsEarnedPopup.SetText(GameText.BuildString( GameText.ID.CoinsMadeWhileAway, PlayerData.instance.CastleName, mCoinsEarned ));
				}
			}
			PlayerData.instance.AddSoftMoney (totalGold);

			if (GetFloorDepth () >= kPurchaseReminderStartFloor) {
				if (lowestUpgradeLevelFloor != null && lowestUpgradeLevelFloor.CanUpgrade ()) {
					// DateTime.Now is used both for the check and for the stored time.
					TimeSpan timeSinceLastPRTime = DateTime.Now.Subtract (PlayerData.instance.mLastFloorUpgradePR);
					if (timeSinceLastPRTime.TotalDays > 7) {
						PlayerData.instance.mLastFloorUpgradePR = DateTime.Now;
						Popup popup = Popup.CreatePurchaseReminderSlideInMenu(GameText.BuildString(GameText.ID.PRFloorUpgradeText, lowestUpgradeLevelFloor.GetFloorName, lowestUpgradeLevelFloor.GetUpgradeCost()),
	                        								GameText.GetString(GameText.ID.PRFloorUpgradeButton), null, lowestUpgradeLevelFloor.OnPopup_UpgradeFloor, Popup.PopupType.OKWithGeneralButton, Popup.BannerMenuType.FloorUpgrade,true);
						popup.mRemainOpenAfterMenuButton = true;
						// Starting the timer lets Update log the reminder after
						// kPurchaseReminderTime seconds with the gems added meanwhile.
						mUpgradePRTimer = kPurchaseReminderTime;
						mUpgradePRGems = 0;
					}
				}
				
				// The egg reminder needs a hatchery whose pet type makes up less than 10% of
				// citizens.
				if (defaultIncubator != null && lowestTypePercent < 0.1f) {
					TimeSpan timeSinceLastPRTime = DateTime.Now.Subtract (PlayerData.instance.mLastIncubatorPR);
					if (timeSinceLastPRTime.TotalDays > 7) {
						PlayerData.instance.mLastIncubatorPR = DateTime.Now;
						Incubator defaultIncubatorManager = defaultIncubator.IncubatorManager().GetAvailableIncubator();
						GameText.ID descriptionID = GameText.ID.PREggTextDragon;
						switch( defaultIncubator.GetSpecialFloorType )
						{
							case SpecialFloor.SpecialFloorType.DragonHatchery:	
								descriptionID = GameText.ID.PREggTextDragon;
								break;
							case SpecialFloor.SpecialFloorType.UnicornHatchery:
								descriptionID = GameText.ID.PREggTextUnicorn;
								break;
						}
						Popup popup = Popup.CreatePurchaseReminderSlideInMenu(GameText.GetString(descriptionID),
	                        								GameText.BuildString(GameText.ID.PREggButton, defaultIncubator.GetEggPurchasePrice()), null, defaultIncubatorManager.OnPopup_PurchaseEgg, Popup.PopupType.OKWithGeneralButton, Popup.BannerMenuType.EggPurchase,true);
						if (descriptionID == GameText.ID.PREggTextUnicorn) {
							popup.mPopupParameter = 1; //use parameter to indicate to fireworks that this is unicorn
						}
						popup.mRemainOpenAfterMenuButton = true;
						mEggPRTimer = kPurchaseReminderTime;
						mEggPRGems = 0;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sums what every floor returns for the given seconds, calling the same per-floor method as
	/// UpdateSinceLastPlay with its second argument true, and pays nothing out.
	/// </summary>
	public int ProjectIncome (int seconds)
	{
		int desiredMoney = 0;
		foreach (Floor floor in mFloorList) {
			desiredMoney += floor.UpdateSinceLastPlay (seconds, true);
		}
		return desiredMoney;
	}
	

	public bool NeedToCreateElevatorMaterials {
		get {
			return mElevatorMaterial == null;
		}
	}
	
	/// <summary>
	/// Creates three copies of the given material, tinted for Off, Correct and Incorrect, on the
	/// first call; later calls do nothing. GetElevatorMaterial needs this to have run.
	/// </summary>
	public void InitElevatorMaterials (Material material)
	{
		if (mElevatorMaterial == null) {
			mElevatorMaterial = new Material[(int)Floor.LightState.Num];
			Material temp = new Material (material);
			temp.SetColor ("_MainColor", mElevatorOffColor);
			mElevatorMaterial [(int)Floor.LightState.Off] = temp;
			temp = new Material (material);
			temp.SetColor ("_MainColor", mElevatorCorrectColor);
			mElevatorMaterial [(int)Floor.LightState.Correct] = temp;
			temp = new Material (material);
			temp.SetColor ("_MainColor", mElevatorIncorrectColor);
			mElevatorMaterial [(int)Floor.LightState.Incorrect] = temp;
		}
	}
	
	public Material GetElevatorMaterial (Floor.LightState state)
	{
		return mElevatorMaterial [(int)state];
	}
	
	/// <summary>
	/// The first material passed for a type is tinted with that type's text colour and cached;
	/// later calls return the cached one and leave mat untouched.
	/// </summary>
	public Material GetFlagMaterial (ref Material mat, int floorType)
	{
		if (mFloorFlagMaterial [floorType] == null) {
			mat.SetColor ("_MainColor", FloorData.instance.floorTextColors [floorType]);
			mFloorFlagMaterial [floorType] = mat;
		}
		return mFloorFlagMaterial [floorType];
	}
	
	public bool IsVisiting {
		get {
			return mIsVisiting;
		}
	}
	
	/// <summary>
	/// Saves, blocks further saves, shows the loading popup and overlay, clears the tower and loads
	/// the neighbour's save. Saves stay disabled while visiting; the load coroutine turns them back
	/// on after loading the main town or a reset.
	/// </summary>
	public void VisitDungeon ()
	{
		if (mIsVisiting == false) {
			SaveManager.AutoSave ();
			
			SaveManager.DisableSaves = true;
			if (mFriendsLoadingPopup == null) {
				mFriendsLoadingPopup = new FriendsLoadingPopup(false);
			}
			Main.instance.SetOverlayEnabled (true);
			
			DestroyAllFloors ();
			Hud.instance.ActivateVisitingButton(true);
			mIsVisiting = true;
			StartCoroutine (LoadDungeonForVisit (SaveManager.VisitingSavePath));
		}
	}
	
	/// <summary>
	/// mIsVisiting is cleared before the load starts, so the load coroutine treats the autosave as
	/// the main town.
	/// </summary>
	public void ReturnFromDungeonVisit ()
	{
		if (mIsVisiting == true) {
			if (mFriendsLoadingPopup == null) {
				mFriendsLoadingPopup = new FriendsLoadingPopup(false);
			}
			Main.instance.SetOverlayEnabled (true);
			
			DestroyAllFloors ();
			Hud.instance.ActivateVisitingButton(false);
			mIsVisiting = false;
			StartCoroutine (LoadDungeonForVisit (SaveManager.AutoSavePath));
		}
	}
	
	/// <summary>
	/// Reloads the autosave without menus. A VIP waiting at the courtyard door is recorded first,
	/// because DestroyAllFloors removes it, and is queued again once the courtyard exists.
	/// </summary>
	public void ReloadDungeon ()
	{
		if (mFriendsLoadingPopup == null) {
			mFriendsLoadingPopup = new FriendsLoadingPopup(false);
			if (mFriendsLoadingPopup != null) {
				mFriendsLoadingPopup.SetText(GameText.GetString(GameText.ID.Loading));
			}
		}
		Main.instance.SetOverlayEnabled (true);
		
		bool createDoorKnocker = false;
		CitizenManager.VIPType vipCharacter = CitizenManager.VIPType.None;
		VIP.VIPAbility vipAbility = VIP.VIPAbility.None;
		if (mCourtYardFloor != null) {
			CitizenController deliveryChar = mCourtYardFloor.DeliveryCharOnDeck;
			if (deliveryChar != null && deliveryChar.Citizen.vip) {
				createDoorKnocker = true;
				vipCharacter = deliveryChar.Citizen.vip.VIPType;
				vipAbility = deliveryChar.Citizen.vip.Ability;
			}
		}
		
		DestroyAllFloors ();
		StartCoroutine (LoadDungeonForVisit (SaveManager.AutoSavePath, true));
		
		if (createDoorKnocker) {
			StartCoroutine (QueueVIPAtCourtDoor(vipCharacter, vipAbility));
		}
	}
	
	private IEnumerator QueueVIPAtCourtDoor (CitizenManager.VIPType type, VIP.VIPAbility ability)
	{
		// Waits, checking each fixed update, until the load recreates the courtyard.
		while (mCourtYardFloor == null) {
			yield return new WaitForFixedUpdate ();
		}
		mCourtYardFloor.SetForcedNextDoorKnocker (CitizenManager.CitizenType.VIP, (int)type, ability, 1);
	}
	
	/// <summary>
	/// With reloadAutoSave false the name "reset" is passed, which makes the load coroutine build
	/// fresh initial floors instead of reading a save. The stored callback is invoked only when a
	/// save is loaded for the main town.
	/// </summary>
	public void ResetDungeon (bool reloadAutoSave, Action<int> onLoadDungeonComplete)
	{
		DestroyAllFloors ();
		
		string loadThisSave = null;
		if (reloadAutoSave) {
			loadThisSave = SaveManager.AutoSavePath;
		} else {
			loadThisSave = "reset";
		}
		mOnLoadDungeonComplete = onLoadDungeonComplete;
		
		StartCoroutine (LoadDungeonForVisit (loadThisSave, true));
	}

	/// <summary>
	/// Shared loader for visits, returns, reloads and resets.
	/// </summary>
	private IEnumerator LoadDungeonForVisit (string saveFile,bool skipMenus = false)
	{
		// Requests an unload and waits at least one fixed update, and until no unload operation is
		// pending, then two more fixed updates before loading.
		mUnloadUnusedAssets = true;
		
		do {
			yield return new WaitForFixedUpdate();
		} while( mUnloadAssetsAsync != null );
		
		yield return new WaitForFixedUpdate ();

		yield return new WaitForFixedUpdate ();
		Hud.instance.RemoveAllNotifications ();
		if (saveFile != "reset") {
			// SaveData is a component, so it is hosted on a temporary object that is destroyed
			// once its LoadGame coroutine finishes.
			GameObject go = new GameObject ("LoadData");
			SaveData sd = go.AddComponent<SaveData> ();
			yield return StartCoroutine (sd.LoadGame (saveFile));
			Destroy (go);

			if (!mIsVisiting && !SaveManager.DidLoadFail) { //Enable Hud only if this is the main town and the load has not failed, as this will otherwise be handled by the onloaddungeoncomplete method
				Hud.instance.SetVisible (true);
	
				SaveManager.DisableSaves = false;
				//Just loading the Main game (not visiting neighbor).  Full load happens after main menu exits
				if (mOnLoadDungeonComplete != null) {
					// Callback stage 0 runs before the time-away update and stage 1 after it; the
					// callback is then dropped so it fires once.
					mOnLoadDungeonComplete (0);
				}
	
				//Update time since played
				PlayerData.instance.UpdateTimeSinceLastPlay ();

				if (mOnLoadDungeonComplete != null) {
					mOnLoadDungeonComplete (1);
					mOnLoadDungeonComplete = null;
				}
	
				if (!skipMenus) { //For Reset Castle and Tutorial
					MainMenu mainMenu = new MainMenu ();
					FriendDungeonCompareMenu dungeonMenu = new FriendDungeonCompareMenu (DungeonNeighborhood.Type.OpenFeint);
				}
			} else if( mIsVisiting ) {
				// For a visited dungeon only citizens are updated, with zero elapsed time.
				CitizenManager.instance.UpdateSinceLastPlay(TimeSpan.Zero);
			}
		} else {
			CreateInitialFloors ();
			
			SaveManager.DisableSaves = false;
			Hud.instance.HandleGameEvent(new GameEventHandler.GameMessageBase( GameEventHandler.MessageID.BuiltAFloor ));
		}
		
		// On a failed load the flag is cleared, the tower is destroyed and a new run of this
		// coroutine starts with the same arguments; the loading popup and overlay stay up until a
		// run succeeds.
		if (SaveManager.DidLoadFail) {
			SaveManager.DidLoadFail = false;
			DestroyAllFloors ();
			StartCoroutine (LoadDungeonForVisit (saveFile, skipMenus));
		} else if (mFriendsLoadingPopup != null) {
			mFriendsLoadingPopup.Delete ();
			mFriendsLoadingPopup = null;
			Main.instance.SetOverlayEnabled (false);
		}
		
		yield return null;
	}
	
	void OnCoinsEarnedPopupClosed (Popup popup)
	{
		// Clearing the running total means the next time-away payout opens a fresh popup.
		if (mCoinsEarnedPopup != null) {
			mCoinsEarnedPopup = null;
		}
		mCoinsEarned = 0;
	}
	
	/// <summary>
	/// Debug helper that fills residential floors first, then every floor of the five listed
	/// product types.
	/// </summary>
	public void Debug_PopulateFloors ()
	{
		int doublesWalkingExtra = 0;
		foreach (Floor floor in mFloorList)
		{
			if (floor.GetFloorType == Floor.FloorType.Residential) {
				ResidentialFloor resFloor = floor as ResidentialFloor;
				resFloor.Debug_AddCitizens();
				doublesWalkingExtra++;
			}
		}
		
		foreach (Floor floor in mFloorList) {
			switch (floor.GetFloorType) {
			case Floor.FloorType.Food:
			case Floor.FloorType.Service:
			case Floor.FloorType.Recreation:
			case Floor.FloorType.Retail:
			case Floor.FloorType.Creative:
				ProductFloor retailFloor = floor as ProductFloor;
				retailFloor.Debug_AddCitizens();
				break;
			default:
				break;
			} 
		}
	}

	// Use this property any time you need a reference to this class
	public static FloorManager instance {
		get {
			// s_instance should always be set, unless no object of this type is found in the scene
			if (s_instance == null) {
				s_instance = FindObjectOfType(typeof(FloorManager)) as FloorManager;
			}
			return s_instance;
		}
	}
	
	/// <summary>
	/// Read-only parameters for FinishFloor. CreateFloor uses the first constructor with
	/// createdImmediatly true, which appends; the second copies a construction floor's target type,
	/// index and number with false, so the finished floor replaces it in place.
	/// </summary>
	public class ConstructFloorDetails
	{
		public readonly Floor.FloorType mType;
		public readonly int mFloorTypeIndex;
		public readonly int mFloorNumber;
		public readonly bool mCreatedImmediate;
		
		public ConstructFloorDetails(Floor.FloorType type, int floorTypeIndex, int floorNumber, bool createdImmediatly)
		{
			mType = type;
			mFloorTypeIndex = floorTypeIndex;
			mFloorNumber = floorNumber;
			mCreatedImmediate = createdImmediatly;
		}
		
		public ConstructFloorDetails (FloorUnderConstruction conFloor) : this (conFloor.GetFloorBuiltType(),
															   conFloor.GetFloorBuiltIndex(),
															   conFloor.GetFloorNumber,
													           false)
		{
		}
	}
}
