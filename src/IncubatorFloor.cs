/*
 * Runs a hatchery floor that takes eggs, tracks their incubation and hatches them into dragon or
 * unicorn pets. InitFloor picks the egg pricing data for the floor type and creates the incubator
 * manager and the status-icon manager. Each frame, UpdateFloor advances the incubator and copies
 * its progress and time left onto the status icon. State changes go through IncubatorStateChange
 * to the status manager. A static egg counter is shared by every hatchery floor and, with the pet
 * count, limits how many more eggs may start.
 */
using UnityEngine;

public class IncubatorFloor : SpecialFloor
{
    /// <summary>
    /// Effect prefab assigned in the editor.
    /// </summary>
    public GameObject mHatcherObjectPlacementEffectPrefab = null;
    public GameObject mIncubationObjectPrefab = null;

    /// <summary>
    /// Created in InitFloor, so every other member that dereferences it needs InitFloor to have run
    /// first.
    /// </summary>
    protected FloorIncubatorManager mFloorIncubatorManager = null;
    private IncubatorFloorStatusMgr mIncubatorFloorStatusMgr = null;
    /// <summary>
    /// Goes up on AddEggIncubating and down on SubtractEggIncubating or after a hatch in
    /// CreateIncubatedCharacter. CanIncubateAnotherPet reads it.
    /// </summary>
    private static int mEggsIncubating = 0; // static count of all eggs incubating on all IncubatorFloors
    private bool mGotFreeEgg = false; // flag set once a player gets a free egg for the floor

    /// <summary>
    /// Stays null when no dynamic pricing is found; the egg price and incubation-time getters then
    /// use fixed defaults.
    /// </summary>
    private PricingInfo mDynamicPricingInfo = null;

    public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details)
    {
        base.InitFloor(floorType, floorNumber, details);

        string dynamicKey = string.Empty;
        // Only the two hatchery types get a pricing key.
        switch( GetSpecialFloorType )
        {
        case SpecialFloor.SpecialFloorType.DragonHatchery:
            {
                dynamicKey = "IncubatorEggPrice";
                break;
            }
        case SpecialFloor.SpecialFloorType.UnicornHatchery:
            {
                dynamicKey = "UnicornEggPrice";
                break;
            }
        }
        mDynamicPricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo(dynamicKey, "OtherPricing");
        mFloorIncubatorManager = new FloorIncubatorManager(this);

        // Check money and create IncubatorFloor Status icon
        if(mIncubatorFloorStatusMgr == null)
        {
            mIncubatorFloorStatusMgr = new IncubatorFloorStatusMgr(this);
        }

        // Set Incubator state
        IncubatorStateChange(mFloorIncubatorManager.mIncubator.GetState(), 0);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Both checks are needed because OnDestroy can run before InitFloor has created the
        // manager.
        if(mFloorIncubatorManager != null && mFloorIncubatorManager.Incubator != null)
        {
            mFloorIncubatorManager.Incubator.DestroyIncubationObject();
            mFloorIncubatorManager.Incubator.DestroyTapIndicator();
        }
    }

    public override string GetFloorConstructionCompleteDescription()
    {
        GameText.ID locID = GameText.ID.HatcheryFirstEggInHatchery;
        switch(GetSpecialFloorType)
        {
        case SpecialFloorType.UnicornHatchery:
            locID = GameText.ID.RanchFirstEggInHatchery;
            break;
        }

        return GameText.GetString(locID);
    }

    /************************************************************
    * ACCESSORS
    *///////////////////////////////////////////////////////////
    // called by an Incubator when an egg is placed in its shell
    // we need to be able to count eggs incubating overall so we
    // don't allow a user to build 7 egg floors without pets
    public static void AddEggIncubating() 
    { 
        ++mEggsIncubating;
    }

    // called by an Incubator when a character has been produced
    public static void SubtractEggIncubating()
    { 
        // Clamped at zero so an extra call can never push the count below zero.
        if ( mEggsIncubating > 0)
        {
            --mEggsIncubating;
        }
    }

    public bool GotFreeEgg()
    {
        return mGotFreeEgg;
    }

    public void SetGotFreeEgg(bool b)
    {
        mGotFreeEgg = b;
    }

    /************************************************************
    * FloorManager Interface
    *///////////////////////////////////////////////////////////
    public override void UpdateFloor(bool isVisible)
    {
        // The base update runs first because the existing comment notes the incubator update
        // depends on the observing check it performs.
        base.UpdateFloor(isVisible);

        // Update Floor Incubator after observing is checked
        mFloorIncubatorManager.Update();

        // Update Time left until hatched
        if(mInView && mFloorIncubatorManager[0].IsIncubating())
        {
            // Calculate Time Left
            float percentIncubated = mFloorIncubatorManager[0].PercentIncubated();

            // Update StockingBox Progress bar
            if(percentIncubated != mIncubatorFloorStatusMgr.mIcon.mBar.Value)
            {
                mIncubatorFloorStatusMgr.mIcon.mBar.Value = percentIncubated;

                // Calculate Time Left
                float timeLeft = mFloorIncubatorManager[0].mTimer;
                timeLeft /= 60f; // To Minutes

                // Update time left text
                string s = Utils.TimeToString(timeLeft, true);
                if(mIncubatorFloorStatusMgr.mIcon.mStockingBoxText.Text != s)
                {
                    mIncubatorFloorStatusMgr.mIcon.mStockingBoxText.Text = s;
                }
            }
        }
    }

    protected override void OnInView() 
    {
        base.OnInView();
        IncubatorStateChange( mFloorIncubatorManager.mIncubator.GetState(), 0 );
    }

    /// <summary>
    /// Only the icon is hidden here; HUD notifications stay until the next state change.
    /// </summary>
    protected override void OnNotInView() 
    {
        base.OnNotInView();
        if(mIncubatorFloorStatusMgr != null)
        {
            mIncubatorFloorStatusMgr.Visible = false;
        }
    }

    public override int UpdateSinceLastPlay(int seconds, bool projection = false)
    {
        // A projection returns without touching the incubator. Either way the method returns 0, so
        // this floor contributes 0 to the caller's total.
        if(projection == false)
        {
            mFloorIncubatorManager.UpdateSinceLastPlay(seconds);
        }
        
        return 0;
    }


    /************************************************************
    * QOL FUNCTIONS
    *///////////////////////////////////////////////////////////
    public static bool CanIncubateAnotherPet() 
    {
        // Pets plus eggs must stay below floor count minus 3. Example: 10 floors, 4 pets and 1 egg
        // gives 5 < 7, so another egg is allowed; at 8 pets it is not.
        bool can = ( (CitizenManager.instance.GetNumPets() + mEggsIncubating) < FloorManager.instance.GetFloorCount() - 3);
        return can;
    }

    public GameText.ID GetIncubationObjectTextID()
    {
        return GameText.ID.HatcheryIncubationObjectName;
    }

    /// <summary>
    /// Only the state is passed on; incubatorIndex is not read.
    /// </summary>
    public void IncubatorStateChange(Incubator.IncubatorState newState, int incubatorIndex)
    {
        if(mIncubatorFloorStatusMgr != null)
        {
            mIncubatorFloorStatusMgr.SetState( newState, IsInView );
        }
    }

    public bool DoesVIPActivateOnThisFloor(VIP.VIPAbility ability)
    {
        // Fails when the pet limit is reached or the floor type doesn't fit the ability. It also
        // needs a free incubator.
        bool result = CanUseVIP(ability);
        if( result == false )
        {
            return false;
        }

        result = mFloorIncubatorManager.GetAvailableIncubator() != null;
        return result;
    }

    public override bool CanUseVIP(VIP.VIPAbility ability)
    {
        // The pet limit is checked before the ability, so at the limit even a matching champion
        // egg is refused.
        if(!CanIncubateAnotherPet())
        {
            return false;
        }

        // Each champion egg ability is accepted only on its own hatchery type. Other abilities go
        // to the base class.
        switch(ability)
        {
        case VIP.VIPAbility.ChampionDragonEgg:
            {
                return (mSpecialFloorType == SpecialFloorType.DragonHatchery);
            }
        case VIP.VIPAbility.ChampionUnicornEgg:
            {
                return (mSpecialFloorType == SpecialFloorType.UnicornHatchery);
            }
        }

        return base.CanUseVIP(ability);
    }

    public override void ActivateVIP(CitizenController vipController)
    {
        // A citizen with no VIP data, or one whose ability cannot land here, gets only the base
        // activation.
        if(vipController.Citizen.vip == null || !DoesVIPActivateOnThisFloor(vipController.Citizen.vip.Ability))
        {
            base.ActivateVIP(vipController);
            return;
        }

        // Closes the egg purchase banner, since the VIP supplies the egg.
        MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.EggPurchase);

        // Activate VIP in the Incubator that a popup was presented for
        Incubator incubator = mFloorIncubatorManager.GetAvailableIncubator();

        // Send this message in case it should trigger a task.
        GameEventHandler.CitizenMsg heroMessage = new GameEventHandler.CitizenMsg(GameEventHandler.MessageID.HeroUsedSuccessfully, vipController.Citizen);
        GameEventHandler.instance.HandleEvent(heroMessage);

        // Notify player that VIP has delivered the egg
        Popup.CharacterDialog(GameText.BuildString(GameText.ID.ChampionDeliveredEggPopup, GameText.GetString(GetIncubationObjectTextID())), null, Popup.CharacterDialogID.Champion);

        // Offers to hurry the new egg; mRemainOpenAfterMenuButton keeps the popup open after its
        // menu button is pressed.
        Popup eggPRPopup = Popup.CreateOKWithMenuButton(GameText.BuildString(GameText.ID.PRHurryEggText, mFloorIncubatorManager.Incubator.GetHurryCost()),
            GameText.GetString(GameText.ID.PRHurryEggButton), null, incubator.OnPopup_HurryIncubationYes, Popup.PopupType.OKWithGeneralButton, true);
        eggPRPopup.mRemainOpenAfterMenuButton = true;
        incubator.HurryPRShown();

        // Take egg carried by VIP and place it in incubator
        incubator.PlaceIncubatorObjectInIncubator((vipController.Citizen as VIP).CarryObject, false);
        (vipController.Citizen as VIP).CarryObject = null;

        base.ActivateVIP(vipController);
    }

    /************************************************************
    * NOTIFICATIONS
    *///////////////////////////////////////////////////////////
    // Override to provide name of notifications and time till event
    public override void GetNextEventInfo(ref int secondsTillEvent, ref string eventMessage, ref string messageType)
    {
    }

    public override void OnPlayerSelected()
    {
        // If there are no incubated pets
        if (mFloorIncubatorManager.IsAnyHatching() == false)
        {
            // The limit dialog appears only when no egg is already incubating. With an egg in
            // progress the menu still opens so that egg can be managed.
            if (!CanIncubateAnotherPet() && !mFloorIncubatorManager.IsAnyIncubating())
            {
                Popup.CharacterDialog(GameText.GetString(GameText.ID.PetsReachedLimitNotification), null, Popup.CharacterDialogID.Jester);
                return;
            }

            switch(GetSpecialFloorType)
            {
            case SpecialFloorType.DragonHatchery:
                {
                    AudioManager.PlayThemeEvent("SFXTheme_Floor_" + GetSpecialFloorType.ToString() + "1", "SelectFloor", false);
                    break;
                }
            case SpecialFloorType.UnicornHatchery:
                {
                    AudioManager.PlayUIEvent("SelectPowerHouseFloor");
                    break;
                }
            }
            
            FloorIncubatorMenu.SpawnIncubatorMenu(mFloorIncubatorManager);
        }
    }

    public FloorIncubatorManager IncubatorManager()
    {
        return mFloorIncubatorManager;
    }

    public GameObject CreateIncubatedCharacter(Incubator incubator)
    {
        // What pet does this floor hatch?
        CitizenManager.PetType type = CitizenManager.PetType.None;
        int colorType = -1;
        int petIndex = -1;

        // Any floor type other than UnicornHatchery hatches a dragon with pet index 0. A unicorn
        // keeps index -1.
        switch(mSpecialFloorType)
        {
        case SpecialFloorType.DragonHatchery:
        default:
            {
                type = CitizenManager.PetType.Dragon;
                petIndex = 0;
                break;
            }
        case SpecialFloorType.UnicornHatchery:
            {
                type = CitizenManager.PetType.Unicorn;
                break;
            }
        }

        // A pending rare pet purchase picks a random rare color and is cleared at once, so it
        // applies to one hatch only.
        if(BundlePackManager.instance.PendingRarePetPurchase(type))
        {
            colorType = PetData.instance.GetRandomRareIndex(type);
            BundlePackManager.instance.ClearPendingRarePetPurchase(type);
        }

        GameObject petGob = CitizenManager.instance.MakeNewPet(type, petIndex, float.MinValue, float.MinValue, float.MinValue, -1, colorType);
        // After the pet is created it is placed at the incubator's marker, the pet count is
        // refreshed and the shared egg counter goes down by one.
        AddCharacterToFloor(petGob, incubator.mMarkerType, Floor.CitizenAddedMethod.HatchedAddition);
        CitizenManager.instance.UpdatePetCount();
        SubtractEggIncubating();
        return petGob;
    }

    public int GetEggPurchasePrice()
    {
        if(mDynamicPricingInfo != null)
        {
            return mDynamicPricingInfo.GetCurrentCost();
        }

        // Used when no dynamic pricing info was found in InitFloor.
        return 40;
    }

    public int GetDynamicEggIncubationTime()
    {
        if(mDynamicPricingInfo != null)
        {
            // The dynamic item count times 60. For example, a count of 30 gives 1800, and the
            // fallback is 3600.
            return mDynamicPricingInfo.GetCurrentPurchaseItemCount() * 60;
        }
        return 60*60;
    }

    public override void ChangeFloorNumber( int newFloorNumber )
    {
        base.ChangeFloorNumber(newFloorNumber);
        // Keeps the incubator's floor number in step with the floor's own.
        if(mFloorIncubatorManager.mIncubator != null)
        {
            mFloorIncubatorManager.mIncubator.ChangeFloorNumber(newFloorNumber);
        }
    }

    /////////////////////////////////////////////////////////////
    // IPersistantSavedData
    //////////////////////////////////////////////////////////////
    public override void Save(SaveData saveData, int floorIndex)
    {
        base.Save(saveData, floorIndex);

        // player's free egg flag
        PlayerPrefs.SetInt("FloorIncubatorGotFreeEggAtFloorIndex_" + floorIndex, (mGotFreeEgg == true) ? 1 : 0);

        mFloorIncubatorManager.Save(saveData, floorIndex);
    }

    public override void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
    {
        base.LoadFromPlayerPrefs(saveData, floorIndex);
        // A missing key reads as 0, so the flag loads as false.
        mGotFreeEgg = (PlayerPrefs.GetInt("FloorIncubatorGotFreeEggAtFloorIndex_" + floorIndex) == 1) ? true : false;
        mFloorIncubatorManager.LoadFromPlayerPrefs(saveData, floorIndex);
    }

    public override void Load( SaveData saveData )
    {
        base.Load(saveData);
        // Read order is base data, the flag, then the incubator data; it must match the stream's
        // layout.
        mGotFreeEgg = saveData.ReadData_Bool();
        mFloorIncubatorManager.Load( saveData );
    }
}
