/*
 * Runs one egg slot through a fixed cycle. An object placed in it starts Incubating with a
 * countdown, and when the countdown reaches zero it becomes ReadyToHatch. A tap on the object
 * starts Hatching, and when the hatch animation ends the slot reports Hatched and resets to Empty.
 * Every transition goes through SetState, which notifies the owning FloorIncubatorManager. Update
 * drives the countdown, tap indicator and hatch progress each frame, while UpdateSinceLastPlay
 * subtracts offline time. The class also handles gem-paid hurrying, egg purchase popups, and
 * saving its state and timer to PlayerPrefs per floor index or to a SaveData stream.
 */
using UnityEngine;

public class Incubator
{
    public enum ObjectType
    {
        DragonEgg,
        FairyCocoon,
        OgreMuck,
    };

    public enum IncubatorState
    {
        Empty, 
        Incubating,
        Cooling,
        ReadyToHatch,
        Hatching,
        Hatched
    };

	private const float kHatchCloseUpYOffset = 0.6f;
	private const float kHatchCloseUpZ       = 6.2f;
	private const float kTapYOffset = 1.6f;
    private readonly Vector3 kOffScreenTapPos = new Vector3(-0.5f, 0.75f, 2f);

    /// <summary>
    /// Current stage; change it only through SetState so the manager is told.
    /// </summary>
    public IncubatorState mState;
    /// <summary>
    /// Seconds of incubation left; it counts down only while Incubating and may drop below zero
    /// before the hatch is triggered.
    /// </summary>
    public float mTimer;
    public Marker.MarkerType mMarkerType;
    public IncubatorObject mIncubationObject;

    private FloorIncubatorManager mManager;
    /// <summary>
    /// Cached full incubation time; -1 means not fetched yet, and Reset puts it back to -1 so the
    /// next egg asks the floor again.
    /// </summary>
    private float mIncubationTime = -1f;
    private GameObject mHatchedCharacter;
    protected Transform mTapTransform;
    /// <summary>
    /// Where the hatched character is moved once it has been hatching for more than 0.8 seconds.
    /// </summary>
    private Vector3 mTempLocalPos;
 	/// <summary>
 	/// Seconds spent in Hatching, compared against 0.8 in Update.
 	/// </summary>
 	private float mHatchingCount;
    /// <summary>
    /// Counts down each frame in Update after HurryPRShown sets it.
    /// </summary>
    public float mHurryPRTimer;

    public Incubator(FloorIncubatorManager manager)
	{
        mTapTransform = null;
        // Reset runs before mManager is set. This works because mState starts at its default,
        // Empty, so SetState sees no change and never calls the manager, and with no incubation
        // object there is nothing to destroy.
        Reset();
        mManager = manager;
        mMarkerType = Marker.MarkerType.Incubator2;
	}

    public IncubatorObject IncubationObject { get { return mIncubationObject; } set { mIncubationObject = value; } }
    public GameObject HatchedCharacter { get { return mHatchedCharacter; } }

    public void SetState(IncubatorState newState)
    {
        // Same-state calls are ignored, so the manager hears only real transitions.
        if (mState != newState)
        {
            mState = newState;

            mManager.IncubatorStateChange(mState);
        }
    }

    public bool ReadyToIncubate()
    {
        return (mState == IncubatorState.Empty);
    }

    public void Reset()
    {
        SetState(IncubatorState.Empty);

        mHatchedCharacter = null;
        mTimer = 0;
        mIncubationTime = -1f;

        DestroyIncubationObject();
    }

    public void DestroyIncubationObject()
    {
        if (mIncubationObject)
        {   
            GameObject.Destroy(mIncubationObject.transform.root.gameObject);
            mIncubationObject = null;
        }
    }

    public float GetFullIncubationTime()
    {
        // Example: the first call fetches, say, 600 from the floor, and later calls return 600
        // until Reset clears the cache.
        if(mIncubationTime == -1f)
        {
            mIncubationTime = mManager.mFloor.GetDynamicEggIncubationTime();
        }

        return mIncubationTime;
    }

    public void HandlePlacedInIncubator()
    {
        SetState(IncubatorState.Incubating);

        // The countdown starts at the full time, so PercentIncubated begins at 0.
        mTimer = GetFullIncubationTime();
    }

    public void HandleIncubatorObjectSelected()
    {   
        // Taps are ignored unless the countdown has finished. The state moves to Hatching before
        // the animation check, so a second tap does nothing.
        if(mState == IncubatorState.ReadyToHatch)
        {
            SetState(IncubatorState.Hatching);

            Animation anim = mIncubationObject.GetComponentInChildren<Animation>();
            if (anim)
            {
                anim.Play("open");

                switch(mManager.mFloor.GetSpecialFloorType)
                {
                    case SpecialFloor.SpecialFloorType.DragonHatchery:
                        AudioManager.PlayThemeEvent("SFXTheme_Floor_DragonHatchery1", "Hatch", false);
                        break;
                }

                // Only when the object has an Animation is the character created from the floor.
                // It is first parked 50 units along x and 0.389 down, away from the egg, while
                // eggopen02 plays. After 0.8 seconds of hatching, Update moves it to
                // mTempLocalPos, which is z +2.009 and y -0.289 from the spawn point.
                mHatchedCharacter = mManager.mFloor.CreateIncubatedCharacter(this);
                CitizenController cc = mHatchedCharacter.GetComponent<CitizenController>();
                cc.OnInView();

                mTempLocalPos = mHatchedCharacter.transform.localPosition;

                Vector3 tmpLocalPos = mTempLocalPos;
                mTempLocalPos.z += 2.009f;
                mTempLocalPos.y -= 0.289f;
				mHatchingCount = 0;

                tmpLocalPos.z += 2.009f;
                tmpLocalPos.y -= 0.389f;
                tmpLocalPos.x += 50f;
                mHatchedCharacter.transform.localPosition = tmpLocalPos;

                if (cc)
                {
                    cc.PlayAnim("eggopen02", false);
                    cc.QueueWaitForAnimToFinish("eggopen02");
                }

				Vector3 closeUpPos = new Vector3();
				
				// The camera targets the incubator marker if the floor has one, otherwise the
				// floor's own position, raised by 0.6 with z fixed at 6.2.
				if (!mManager.mFloor.GetMarkerPosition(mMarkerType, ref closeUpPos))
				{
					closeUpPos = mManager.mFloor.GetTransform.position;
				}	
				
				closeUpPos.y += kHatchCloseUpYOffset;
				closeUpPos.z = kHatchCloseUpZ;
				CameraScroll camScroll = UIHelper.instance.GetCameraScroll;
				camScroll.StartTimedCloseUp(closeUpPos, camScroll.EggHatchCloseupTime);

				// Pets get a description dialog that waits for the close-up to finish before
				// showing.
				Pet pet = cc.Citizen as Pet;
				if (pet != null)
				{
					Popup popup = Popup.CharacterDialog(GameText.GetString(GameText.ID.PetDescriptionIntro) + " " + pet.GetPowerString(Color.black), null, Popup.CharacterDialogID.Jester);
					popup.mInitDelay = camScroll.EggHatchCloseupTime;
				}

          }
        }
    }

    public void CreateEggForIncubator(bool onLoad)
    {
        // Nothing happens if the floor has no incubation prefab.
        if(mManager.mFloor.mIncubationObjectPrefab)
        {
            GameObject obj = GameObject.Instantiate(mManager.mFloor.mIncubationObjectPrefab) as GameObject;
            PlaceIncubatorObjectInIncubator(obj, onLoad);
        }
    }

    public void PlaceIncubatorObjectInIncubator(GameObject incubatorObj, bool onLoad)
    {
        if(!incubatorObj)
            return;

        if(incubatorObj)
            mIncubationObject = incubatorObj.GetComponentInChildren<IncubatorObject>();

        if(mIncubationObject)
        {
            Vector3 pos = new Vector3();

            // The object is placed at the marker position with no parent and no rotation.
            if(mManager.mFloor.GetMarkerPosition(mMarkerType, ref pos))
            {
                Transform t = incubatorObj.transform;
                t.parent = null;
                t.localPosition = pos;
                t.localRotation = Quaternion.identity;
                
                Animation anim = incubatorObj.GetComponentInChildren<Animation>();
                anim.Play("idle");
                
                mIncubationObject.SetOwner(this);

                // The collider stays off while incubating so the object cannot be tapped;
                // SetReadyToHatch turns it back on.
                BoxCollider collider = mIncubationObject.GetComponent<BoxCollider>();
                if(collider != null)
                {
                    collider.enabled = false;
                }

                // On load, the placement event, effect and HandlePlacedInIncubator are skipped.
                // The caller then sets the state itself, and the saved timer is not overwritten
                // with the full time.
                if(!onLoad)
                {
                    GameEventHandler.FloorMsg msg = new GameEventHandler.FloorMsg(GameEventHandler.MessageID.ObjectPlacedInIncubator, mManager.mFloor);
                    GameEventHandler.instance.HandleEvent(msg);

                    ShowPlacementEffect();
                    HandlePlacedInIncubator();
                }

                // Counted for both fresh and loaded eggs.
                IncubatorFloor.AddEggIncubating();
            }
        }

		// Any open egg purchase banner is removed, even when no object was placed.
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.EggPurchase);
    }

    public bool IsIncubating()
    {
        return (mState == IncubatorState.Incubating) ? true : false;
    }

    public IncubatorState GetState()
    {
        return mState;
    }

    private void ShowPlacementEffect()
    {
        // The effect sits at the incubation object's position, pushed 0.6 along z, and its emitter
        // is switched on if it has one.
        GameObject obj = GameObject.Instantiate(mManager.mFloor.mHatcherObjectPlacementEffectPrefab) as GameObject;
        if(obj && mIncubationObject)
        {
            Vector3 pos = new Vector3();
            pos = mIncubationObject.transform.position;
            pos.z += kHatchCloseUpYOffset;
            obj.transform.position = pos;
            ParticleEmitter particleEmitter = obj.GetComponent<ParticleEmitter>();

            if (particleEmitter == null)
            {
                return;
            }

            particleEmitter.emit  = true;
        }
    }

    public float PercentIncubated()
    {
        // Example: with a full time of 600 and 150 seconds left, the result is 1 - 150/600 = 0.75.
        // A timer at or below zero gives 1, and an empty slot gives 0.
        if(mState == IncubatorState.Empty)
        {
            return 0f;
        }

        if(mTimer <= 0f)
        {
            return 1f;
        }
        
        return 1f - (mTimer / GetFullIncubationTime());
    }

    public void HurryIncubation()
    {
        // Only zeroes the timer; the next Update while Incubating then calls SetReadyToHatch.
        mTimer = 0f;
    }

    public void SetReadyToHatch()
    {
        // The timer is zeroed so a hurried or loaded egg reads as fully incubated.
        mTimer = 0f;

        SetState(IncubatorState.ReadyToHatch);

        // The music, shake animation, re-enabled tap collider and ready event happen only when an
        // object is present. The event is suppressed while visiting.
        if(mIncubationObject)
        {
            MusicManager.instance.PlayerStinger(MusicManager.StingerID.EggHatch);

            Animation anim = mIncubationObject.GetComponentInChildren<Animation>();
            if (anim)
            {
                anim.Play("shake");
            }

            BoxCollider collider = mIncubationObject.GetComponent<BoxCollider>();
            if(collider != null)
            {
                collider.enabled = true;
            }

            if (!FloorManager.instance.IsVisiting)
            {
                GameEventHandler.FloorMsg msg = new GameEventHandler.FloorMsg(GameEventHandler.MessageID.IncubatedObjectReadyToHatch, mManager.mFloor);
                GameEventHandler.instance.HandleEvent(msg);
            }
        }
    }

    public void DestroyTapIndicator()
    {
        if(mTapTransform)
        {
            GameObject.Destroy(mTapTransform.gameObject);
            mTapTransform = null;
        }
    }

    public void HideTapIndicator()
    {
        if(mTapTransform)
        {
            // Hiding moves the indicator to a fixed off-screen spot instead of destroying it, so
            // CreateTapIndicator can reuse it.
            mTapTransform.position = kOffScreenTapPos;
        }
    }

    protected void CreateTapIndicator()
    {
        if(!mTapTransform)
        {
            GameObject go = GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]) as GameObject;
            if(go != null)
            {
                mTapTransform = go.transform;
            }
        }

        if(mTapTransform)
        {
            Vector3 worldPos = new Vector3();

            // The indicator goes 1.6 above the marker, or above the floor position if there is no
            // marker. That point is projected with the main camera, then x is converted with
            // Utils.ScreenXToOrthoCamX and y is divided by the screen height.
            if(!mManager.mFloor.GetMarkerPosition(mMarkerType, ref worldPos))
            {
                worldPos = mManager.mFloor.GetTransform.position;
            }	

            worldPos.y += kTapYOffset;
            Vector3 pos = UIHelper.instance.mMainCamera.WorldToScreenPoint(worldPos);

            pos.x = Utils.ScreenXToOrthoCamX(pos.x);
            pos.y /= Screen.height;
            
            pos.z = 8.8f;
            
            mTapTransform.position = pos;
        }
    }

    protected void UpdateTapIndicator()
    {
        switch (mState)
        {

            case IncubatorState.Empty:
            {
                // An empty slot shows the indicator only when the camera is not moving to a point
                // and the floor allows another pet. States other than Empty and Incubating leave
                // the indicator as it is.
                if (UIHelper.instance.GetCameraScroll.GetControlState() != CameraScroll.ControlState.TransitionToPoint &&
                    IncubatorFloor.CanIncubateAnotherPet())
                {
                    CreateTapIndicator();
                }
                else
                {
                    HideTapIndicator();
                }
                break;
            }
            case IncubatorState.Incubating:
            {
                DestroyTapIndicator();
                break;
            }
        }
    }

    public void Update()
	{
        // The free egg is granted once: the floor flag is set before the egg is created, so later
        // frames skip this.
        if(!mManager.mFloor.GotFreeEgg())
        {
            mManager.mFloor.SetGotFreeEgg(true);
            CreateEggForIncubator(false);
        }
        
        UpdateTapIndicator();

        if(mState == IncubatorState.Empty)
        {
            return;
        }

        if(mState == IncubatorState.Hatching)
        {
            // Hatching ends when the character's TaggedAnimPlayer is no longer playing eggopen02.
            // The character then wanders, the Hatched event is sent with it, and Reset empties the
            // slot in the same frame.
            TaggedAnimPlayer taggedAnimPlayer = (mHatchedCharacter == null) ? null : mHatchedCharacter.GetComponentInChildren<TaggedAnimPlayer>();
            if(taggedAnimPlayer && !taggedAnimPlayer.IsPlaying("eggopen02"))
            {
                if(mHatchedCharacter)
                {
                    CitizenController cc = mHatchedCharacter.GetComponent<CitizenController>();
                    if(cc)
                    {
                        cc.WanderPet(false);
                    }
                }

                SetState(IncubatorState.Hatched);
                GameEventHandler.DenizenHatchedMsg msg = new GameEventHandler.DenizenHatchedMsg(GameEventHandler.MessageID.IncubatedObjectHatched, mManager.mFloor, mHatchedCharacter);
                GameEventHandler.instance.HandleEvent(msg);

                Reset();
            }
            else
            {
            	// Until then, once 0.8 seconds have passed, the character is snapped to its hatch
            	// position each frame.
            	mHatchingCount += Time.deltaTime;
            	if( mHatchedCharacter != null && mHatchingCount > 0.8f )
            	{
                	mHatchedCharacter.transform.localPosition = mTempLocalPos;
            	}
            }
        }

        if(mState == IncubatorState.Incubating)
        {
            mTimer -= Time.deltaTime;
            
            // While the courtyard elevator is active, the hatch is held back and the timer keeps
            // falling below zero; it fires on the first frame the elevator is idle.
            if (mTimer <= 0)
            {
                if (!FloorManager.instance.GetCourtYardFloor.IsElevatorActive)
                {
                    SetReadyToHatch();
                }
            }
        }

        if (mHurryPRTimer > 0f)
        {
            mHurryPRTimer -= Time.deltaTime;
        }
	}

	public void UpdateSinceLastPlay(int seconds)
	{
        // Offline seconds count only for an incubating egg. The timer can go negative, and Update
        // then moves the egg to ReadyToHatch.
        if(mState != IncubatorState.Incubating)
        {
            return;
        }

		mTimer -= seconds;
	}

    public void HurryPRShown()
    {
        mHurryPRTimer = FloorManager.kPurchaseReminderTime;
    }

    public int GetHurryCost()
    {
        // The cost is the remaining fraction of the full time rounded up, with a minimum of 1.
        // Example: 600 full and 150 left gives ceil(0.25) = 1, and a timer at or below zero gives
        // 0, which is raised to 1.
        float timeRemaining = (mTimer < 0) ? 0   : mTimer;
        int   gemsNeeded    = Mathf.CeilToInt(timeRemaining / GetFullIncubationTime());

        if (gemsNeeded < 1)
        {
            gemsNeeded = 1;
        }

        return gemsNeeded;
    }

    public void ChangeFloorNumber(int newFloorNumber)
    {
        if (mIncubationObject != null)
        {
            Vector3 pos = Vector3.zero;

            // The object is moved to the floor's incubator marker only if one is found.
            if (mManager.mFloor.GetMarkerPosition(mMarkerType, ref pos))
            {
                mIncubationObject.transform.root.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// The cost is recomputed for the check, the message and the later charge, each from the
    /// current timer.
    /// </summary>
    public void OnPopup_HurryIncubationYes(Popup popup)
    {
        // Make sure we have the gems
        PlayerData.instance.ValidateHardCurrencyPopup(GetHurryCost(),
                                                      GameText.BuildString(GameText.ID.HurryIncubatorObjectProduction, GameText.GetString(mManager.mFloor.GetIncubationObjectTextID()), GetHurryCost()),
                                                      OnPopupHurryIncubation_OnYes);
    }

    public void OnPopupHurryIncubation_OnYes(Popup popup)
    {
        // Pay the toll
        PlayerData.instance.SubtractHardMoney(GetHurryCost(), "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");
        CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Egg Incubation", GetHurryCost(), FloorManager.instance.GetFloorCount());

        // Do it
        HurryIncubation();
        MenuManager.instance.CloseMenus(2);
    }

    public void OnPopup_PurchaseEgg(Popup popup)
    {
        popup.Close();

        // The dragon egg text is the default; only a unicorn hatchery picks different text.
        GameText.ID message = GameText.ID.PurchaseDragonEgg;

        switch (mManager.mFloor.GetSpecialFloorType)
        {
            case SpecialFloor.SpecialFloorType.UnicornHatchery:
                message = GameText.ID.PurchaseUnicornEgg;
                break;
        }

        PlayerData.instance.ValidateHardCurrencyPopup(mManager.mFloor.GetEggPurchasePrice(),
                                                     GameText.BuildString(message, mManager.mFloor.GetEggPurchasePrice()),
                                                     OnPopupPurchaseEgg_OnYes);
    }

    public void OnPopupPurchaseEgg_OnYes(Popup popup)
    {
        int gemsRequired = mManager.mFloor.GetEggPurchasePrice();

        PlayerData.instance.SubtractHardMoney(gemsRequired, "Egg", "DEBIT_IN_APP_PURCHASE");

        // After being charged, the price is also passed to FloorManager.AddEggPRGems.
        FloorManager.instance.AddEggPRGems(gemsRequired);

        CreateEggForIncubator(false);

        // The analytics item is "Egg: " plus Dragon or Unicorn, and just "Egg: " for any other
        // floor type.
        string itemString = "Egg: ";
        switch (mManager.mFloor.GetSpecialFloorType)
        {
            case SpecialFloor.SpecialFloorType.DragonHatchery:
                itemString += "Dragon";
                break;
            
            case SpecialFloor.SpecialFloorType.UnicornHatchery:
                itemString += "Unicorn";
                break;
        }

        // fire off our gem purchase event
        GameEventHandler.GemPurchaseMsg gempurchase = new GameEventHandler.GemPurchaseMsg(GameEventHandler.MessageID.MadePurchaseWithGems, gemsRequired, itemString);
        GameEventHandler.instance.HandleEvent(gempurchase);

        MenuManager.instance.CloseMenus(2);
    }

    public void Save(SaveData saveData, int floorIndex)
    {
        // The keys carry the floor index, so each floor's incubator has its own entries;
        // LoadFromPlayerPrefs must build the same keys.
        PlayerPrefs.SetInt("FloorIncubatorManagerStateAtFloorIndex_" + floorIndex, (int)mState);
        PlayerPrefs.SetFloat("FloorIncubatorManagerTimerAtFloorIndex_" + floorIndex, mTimer);
    }

    public void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
    {
        // Missing keys read as 0, which gives Empty and a zero timer.
        IncubatorState newState = (IncubatorState)PlayerPrefs.GetInt("FloorIncubatorManagerStateAtFloorIndex_" + floorIndex);
        mTimer = PlayerPrefs.GetFloat("FloorIncubatorManagerTimerAtFloorIndex_" + floorIndex);

        // mTimer is set before the switch so an incubating egg resumes with its saved time, and
        // eggs are created with onLoad true so that time is kept. A hatch in progress is not
        // restored: Hatching and Hatched reset to Empty.
        switch (newState)
        {
            case IncubatorState.Incubating:
            {
                CreateEggForIncubator(true);
                SetState(IncubatorState.Incubating);
                break;
            }
            case IncubatorState.ReadyToHatch:
            {
                CreateEggForIncubator(true);
                SetReadyToHatch();
                break;
            }
            case IncubatorState.Hatching:
            case IncubatorState.Hatched:
            {
                Reset();
                break;
            }
            case IncubatorState.Empty:
            default:
            {
                break;
            }
        }
    }

    public void Load(SaveData saveData)
    {
        // Reads an int state and then a float timer, so the write side must use the same order;
        // the cases mirror LoadFromPlayerPrefs.
        IncubatorState newState = (IncubatorState)saveData.ReadData_Int();
        mTimer = saveData.ReadData_Float();

        switch (newState)
        {
            case IncubatorState.Incubating:
            {
                CreateEggForIncubator(true);
                SetState(IncubatorState.Incubating);
                break;
            }
            case IncubatorState.ReadyToHatch:
            {
                CreateEggForIncubator(true);
                SetReadyToHatch();
                break;
            }
            case IncubatorState.Hatching:
            case IncubatorState.Hatched:
            {
                Reset();
                break;
            }
            default:
            {
                break;
            }
        }
    }
}
