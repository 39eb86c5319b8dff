/// <summary>
/// Dispatches game events from one place. Callers build a message, either the base class or a
/// nested subclass carrying a payload, and pass it to HandleEvent on the singleton, which is
/// created on first access. HandleEvent switches on the message ID, casts the message with as to
/// the subclass that ID expects, and forwards the data to achievements, analytics, the HUD,
/// tutorial popups or the floor involved. If the object's type does not match its ID, the cast
/// yields null and the payload work is skipped, although several branches still autosave. Paired
/// IDs store a start time in PlayerData that the matching later event reads back.
/// </summary>
public class GameEventHandler
{
	// Definitions
    public enum MessageID
    {
        BuiltAFloor,
        FinishedConstructingFloor,
        UpgradedAFloor,
        ResidentCitizenCountChanged,
		IncubatorObjectCreated,
        ObjectPlacedInIncubator,
        IncubatedObjectReadyToHatch,
        IncubatedObjectHatched,
		UpgradedElevator,
		MadePurchaseWithGems,
		UsedGemsToHurryConstruction,
		UsedGemsToMoveInResident,
		UsedGemsToHurryEggIncubation,
        UsedGemsToUpgradeFloor,
        UsedGemsToHurryStocking,
        UsedGemsToHurrySelling,
        UsedGemsToBuyGold,
		PurchaseNewFloor,
		PurchasedStock,
        FloorTypeSelected,
        InAppPurchase,
		HeroUsedSuccessfully,
        CitizenAddedToFloor,
        CitizenEvicted,
        ElevatorModeStart,
        ElevatorModeStop,
        ElevatorDeliveredCitizen,
        KnockOffered,
        KnockAccepted,
        FinishedInitialTutorial,
        DoWizardSpellThing,
        DoDwarfConstruction,
        StockedItemForFirstTime,
        TurnedMusicOff,
        TurnedMusicOn,
        TurnedSFXOff,
        TurnedSFXOn
    };

    public class GameMessageBase
    {
        /// <summary>
        /// Selects the HandleEvent branch. The message's runtime type must match what that branch
        /// casts to, or the branch's payload handling is silently skipped.
        /// </summary>
        public MessageID   mID;        

        public GameMessageBase(MessageID id)
        {
            mID = id;
        }
    }

    public class IntMsg : GameMessageBase
    {
        public int  mValue;

        public IntMsg(MessageID id, int value) : base(id)
        {
            mValue = value;
        }
    }

    public class FloatMsg : GameMessageBase
    {
        public float mValue;

        public FloatMsg(MessageID id, float value) : base(id)
        {
            mValue = value;
        }
    }

    public class FloorMsg : GameMessageBase
    {
        public Floor   mFloor;

        public FloorMsg(MessageID id, Floor floor) : base(id)
        {
            mFloor = floor;
        }
    }

    public class FloorTypeMsg : GameMessageBase
    {
        public Floor.FloorType  mType;
        public SpecialFloor.SpecialFloorType mSpecialType;
        public bool mIsPowerFloor;

        /// <summary>
        /// isPowerFloor is optional and defaults to false.
        /// </summary>
        public FloorTypeMsg(MessageID id, Floor.FloorType type, SpecialFloor.SpecialFloorType specialType, bool isPowerFloor = false) : base(id)
        {
            mType = type;
            mSpecialType = specialType;
            mIsPowerFloor = isPowerFloor;
        }
    }

	public class GemPurchaseMsg : GameMessageBase
	{
		public int mGemsSpent;
		public string mItemPurchased;

		public GemPurchaseMsg( MessageID id, int gemsSpent, string itemPurchased ) : base(id)
		{
			mGemsSpent = gemsSpent;
			mItemPurchased = itemPurchased;
		}
	}

    /// <summary>
    /// Derives from FloorMsg, so branches that cast to FloorMsg also accept it, and mFloor carries
    /// the floor where the hatch happened.
    /// </summary>
    public class DenizenHatchedMsg : FloorMsg
    {
        public UnityEngine.GameObject mHatchedObject;
        public DenizenHatchedMsg( MessageID id, Floor floor, UnityEngine.GameObject hatchedObject ) : base(id, floor)
        {
            mHatchedObject = hatchedObject;
        }
    }

    public class CitizenFloorMsg : FloorMsg
    {
        public Citizen   mCitizen;

        public CitizenFloorMsg(MessageID id, Floor floor, Citizen citizen) : base(id, floor)
        {
            mCitizen = citizen;
        }
    }

    public class IAPMsg : GameMessageBase
    {
        public string mPurchaseDescription;
        public string mMoneySpent;

        /// <summary>
        /// The ID is fixed to InAppPurchase, so callers cannot send this payload under another ID;
        /// the amount spent is kept as a string.
        /// </summary>
        public IAPMsg(string itemDescription, string moneySpent) : base(GameEventHandler.MessageID.InAppPurchase)
        {
            mPurchaseDescription = itemDescription;
            mMoneySpent = moneySpent;
        }
    }

	public class GoldPurchaseMsg : IntMsg
	{
		public int mStockTier;

		/// <summary>
		/// The gold spent goes into the inherited mValue, so an IntMsg cast also accepts this
		/// message.
		/// </summary>
		public GoldPurchaseMsg( MessageID id, int goldSpent, int stockTier ) : base(id, goldSpent)
		{
			mStockTier = stockTier;
		}
	}

    public class CitizenMsg : GameMessageBase
    {
        public Citizen mCitizen;
        public CitizenMsg( MessageID id, Citizen citizen ) : base(id)
        {
            mCitizen = citizen;
        }
    }

    public class CitizenAddedMsg : CitizenMsg
    {
        public Floor mFloor;
        public Floor.CitizenAddedMethod mAddMethod;

        /// <summary>
        /// The ID is fixed to CitizenAddedToFloor, matching the branch that casts to this type.
        /// </summary>
        public CitizenAddedMsg(Citizen citizen, Floor floor, Floor.CitizenAddedMethod addMethod) : base(GameEventHandler.MessageID.CitizenAddedToFloor, citizen)
        {
            mFloor = floor;
            mAddMethod = addMethod;
        }
    }

	//
	// Singleton Pattern
	//	
    private GameEventHandler()
    {
		// Force singleton usage
    }
    private static GameEventHandler s_instance = null;
    /// <summary>
    /// Builds the single instance the first time it is read and returns that same object on every
    /// later read.
    /// </summary>
    public static GameEventHandler instance
    {
        get
        {
            if( s_instance == null)
                 s_instance = new GameEventHandler();

            return( s_instance );
        }
    }

    //
	// Public methods...
	//
    public void HandleEvent(GameMessageBase msg)
    {
        UnityEngine.Debug.Log("GameEventHandler::HandleEvent");

        // Declared once because switch sections share one scope; several cases reuse fmsg and
        // sfloor.
        FloorMsg fmsg;
        SpecialFloor    sfloor = null;
        bool    doAutoSave = false;

        switch(msg.mID)
        {
            case MessageID.BuiltAFloor:
                // Two is subtracted before the milestone checks, and each check needs an exact
                // match. A total of 7 floors gives 5 and earns Built6Floors; a build that skips
                // past a value earns nothing for it.
                int floorCount = FloorManager.instance.GetFloorCount() - 2;
                if (floorCount == 5)
                    GrSingleton<Achievements>.instance.earn(Achievements.eType.Built6Floors);
                if (floorCount == 30)
                    GrSingleton<Achievements>.instance.earn(Achievements.eType.Built30Floors);
                if (floorCount == 60)
                    GrSingleton<Achievements>.instance.earn(Achievements.eType.Built60Floors);
                if (floorCount == 90)
                    GrSingleton<Achievements>.instance.earn(Achievements.eType.Built90Floors);

                Hud.instance.HandleGameEvent(msg);
                SaveManager.AutoSave(false);
                break;

            case MessageID.FinishedConstructingFloor:
                fmsg = msg as FloorMsg;
                if (fmsg != null)
                {
                    // The achievement logic receives only the floor's type, not the floor object.
                    GrSingleton<Achievements>.instance.HandleFloorFinishedConstructing(fmsg.mFloor.GetFloorType);
                }
                break;
            case MessageID.UpgradedAFloor:
                fmsg = msg as FloorMsg;
                if (fmsg != null)
                {
                    ProductFloor productFloor = fmsg.mFloor as ProductFloor;
                    // The popup appears once, for the first upgrade of a ProductFloor; the flag is
                    // set before the popup so later upgrades skip it. Other floor types never set
                    // the flag.
                    if (productFloor != null && !PlayerData.instance[PlayerData.TutorialFlag.FirstFloorUpgrade])
                    {
                        PlayerData.instance[PlayerData.TutorialFlag.FirstFloorUpgrade] = true;
                        Popup.CreateOK(GameText.BuildString(GameText.ID.FirstFloorUpgrade, productFloor.GetStockUpgradePerLevel()));
                    }
                }
                SaveManager.AutoSave(false);
                break;

            case MessageID.ResidentCitizenCountChanged:
                // The HUD processes the message before its resident count is read for the
                // residence achievement.
                Hud.instance.HandleGameEvent(msg);
                GrSingleton<Achievements>.instance.HandleResidenceCountChange(Hud.instance.GetResidentCount());
                break;

            case MessageID.UpgradedElevator:
                IntMsg iMsg = msg as IntMsg;
                if( iMsg != null )
                {
                    // Chooses the achievement from the elevator level after the upgrade: level Two
                    // earns the first upgrade achievement, and so on up to Five. Any other level
                    // earns none.
                    if( PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Two )
                    {
                        GrSingleton<Achievements>.instance.earn( Achievements.eType.BoughtFirstElevatorUpgrade );
                    }
                    else if( PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Three )
                    {
                        GrSingleton<Achievements>.instance.earn( Achievements.eType.BoughtSecondElevatorUpgrade );
                    }
                    else if( PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Four )
                    {
                        GrSingleton<Achievements>.instance.earn( Achievements.eType.BoughtThirdElevatorUpgrade );
                    }
                    else if( PlayerData.instance.CurrentElevatorLevel == PlayerData.ElevatorLevel.Five )
                    {
                        GrSingleton<Achievements>.instance.earn( Achievements.eType.BoughtFourthElevatorUpgrade );
                    }
                    
                    // A value of zero or less sends no gem-spend report; the autosave below still
                    // runs, even when the message is not an IntMsg.
                    if( iMsg.mValue > 0 )
					{
						GrSingleton<GrFlurry>.instance.HandleGemsSpent( msg.mID, iMsg.mValue );
					}
                }
                SaveManager.AutoSave(false);
                break;

            case MessageID.ElevatorDeliveredCitizen:
                GrSingleton<Achievements>.instance.HandleCitizenDeliveredByElevator();
                break;

            case MessageID.InAppPurchase:
                IAPMsg iapMsg = msg as IAPMsg;
                if (iapMsg != null)
                {
                    GrSingleton<GrFlurry>.instance.handleRealMoneyPurchase(iapMsg);
                }
                SaveManager.AutoSave(false);
                break;

            case MessageID.ObjectPlacedInIncubator:
                // Camera animation on first egg placement
                FloorMsg efMsg = msg as FloorMsg;
                if (efMsg != null)
                    sfloor = efMsg.mFloor as SpecialFloor;

                if (!PlayerData.instance[PlayerData.TutorialFlag.Hatch3Shown] && sfloor != null)
                {
                    CameraScroll cp = UIHelper.instance.GetCameraScroll;
                    // Floor numbers start the scroll at 0 for floor 1 and go one negative
                    // kFloorYOffset per floor above it; floor 3, for example, scrolls to -2 ×
                    // kFloorYOffset. It runs once, guarded by Hatch3Shown.
                    cp.GoToHeight((sfloor.GetFloorNumber - 1) * -FloorManager.kFloorYOffset);
                    PlayerData.instance[PlayerData.TutorialFlag.Hatch3Shown] = true;
                }
                // Uses sfloor outside the guard above, so this line needs a FloorMsg whose floor
                // is a SpecialFloor.
                GrSingleton<GrFlurry>.instance.HandleEggPlaced(sfloor.GetSpecialFloorType);
                SaveManager.AutoSave(false);
                break;
            case MessageID.IncubatedObjectReadyToHatch:
                // A first-hatch tutorial shown once. It scrolls the camera to the incubating floor
                // and shows the jester dialog, with ranch text for a UnicornHatchery and hatchery
                // text for other floors.
                if (!PlayerData.instance[PlayerData.TutorialFlag.Hatch5Shown])
                {
                    FloorMsg rpfMsg = msg as FloorMsg;
                    if (rpfMsg != null)
                        sfloor = rpfMsg.mFloor as SpecialFloor;
                    CameraScroll cp = UIHelper.instance.GetCameraScroll;
                    cp.GoToHeight((sfloor.GetFloorNumber - 1) * -FloorManager.kFloorYOffset);
                    GameText.ID readyTextID = GameText.ID.HatcheryFirstHatchReady;
                    if (sfloor.GetSpecialFloorType == SpecialFloor.SpecialFloorType.UnicornHatchery)
                    {
                        readyTextID = GameText.ID.RanchFirstHatchReady;
                    }
                    Popup.CharacterDialog(GameText.GetString(readyTextID), null, Popup.CharacterDialogID.Jester);
                    PlayerData.instance[PlayerData.TutorialFlag.Hatch5Shown] = true;
                }
                break;

            case MessageID.IncubatedObjectHatched:
                GameEventHandler.DenizenHatchedMsg dhMsg = msg as GameEventHandler.DenizenHatchedMsg;
                if (dhMsg != null)
                {
                    sfloor = dhMsg.mFloor as SpecialFloor;
                    if (sfloor != null)
                    {
						// Analytics are told about every hatch on a special floor. Only dragon and
						// unicorn hatcheries also count toward an achievement.
						GrSingleton<GrFlurry>.instance.HandleEggHatched( sfloor.GetSpecialFloorType );
						
                        switch (sfloor.GetSpecialFloorType)
                        {
                            case SpecialFloor.SpecialFloorType.DragonHatchery:
                                GrSingleton<Achievements>.instance.IncubatedADragon();
                                break;

                            case SpecialFloor.SpecialFloorType.UnicornHatchery:
                                GrSingleton<Achievements>.instance.IncubatedAUnicorn();
                                break;

                            default:
                                break;
                        }
                    }
                }
                break;
            case MessageID.MadePurchaseWithGems:
                GemPurchaseMsg gpMsg = msg as GemPurchaseMsg;
                if (gpMsg != null)
                {
                    GrSingleton<GrFlurry>.instance.HandleGemsSpent(gpMsg);
                }
                SaveManager.AutoSave(false);
                break;
            // These gem uses share one handler; passing msg.mID lets the analytics call tell them
            // apart.
            case MessageID.UsedGemsToHurryConstruction:
            case MessageID.UsedGemsToMoveInResident:
            case MessageID.UsedGemsToHurryEggIncubation:
            case MessageID.UsedGemsToUpgradeFloor:
            case MessageID.UsedGemsToHurryStocking:
            case MessageID.UsedGemsToHurrySelling:
            case MessageID.UsedGemsToBuyGold:
                IntMsg imsg = msg as IntMsg;
                if (imsg != null)
                {
                    GrSingleton<GrFlurry>.instance.HandleGemsSpent(msg.mID, imsg.mValue);
                }
                SaveManager.AutoSave(false);
                break;
            case MessageID.PurchaseNewFloor:
            case MessageID.PurchasedStock:
                // Gold spending is reported only for GoldPurchaseMsg, and no autosave happens in
                // this case.
                GoldPurchaseMsg gdpMsg = msg as GoldPurchaseMsg;
				if ( gdpMsg != null )
				{
					GrSingleton<GrFlurry>.instance.HandleGoldSpent( gdpMsg );
				}
				break;
            case MessageID.CitizenAddedToFloor:
				CitizenAddedMsg caMsg = msg as CitizenAddedMsg;
				if ( caMsg != null )
				{
                    GrSingleton<GrFlurry>.instance.HandleCitizenAddedToFloor(caMsg);
                    // Here the autosave runs only when the cast succeeds, unlike the gem branches,
                    // which always save.
                    SaveManager.AutoSave(false);
                }
				break;
            case MessageID.CitizenEvicted:
                CitizenMsg evMsg = msg as CitizenMsg;
                if (evMsg != null)
                {
                    GrSingleton<Achievements>.instance.HandleCitizenEvicted();
                    GrSingleton<GrFlurry>.instance.HandleCitizenEvicted(evMsg.mCitizen);
                }
                break;
			case MessageID.IncubatorObjectCreated:
                CitizenMsg ioMsg = msg as CitizenMsg;
                if( ioMsg != null )
                {
                    GrSingleton<GrFlurry>.instance.HandleIncubatorObjectCreated(ioMsg.mCitizen);
                }
				break;
            case MessageID.ElevatorModeStart:
                // Stores local time as the start of an elevator session; ElevatorModeStop
                // subtracts it to report how long the mode was used. A stop without an earlier
                // start measures from whatever value is stored.
                PlayerData.instance.mElevatorStartTime = System.DateTime.Now;
                break;
            case MessageID.ElevatorModeStop:
                System.TimeSpan span = System.DateTime.Now - PlayerData.instance.mElevatorStartTime;
                GrSingleton<GrFlurry>.instance.HandleElevatorUsed(span);
                break;
            case MessageID.KnockOffered:
                // Works the same way as the elevator pair: the offer time is stored so
                // KnockAccepted can report how long the player took to open the door.
                PlayerData.instance.mDoorKnockStartTime = System.DateTime.Now;
                break;
            case MessageID.KnockAccepted:
                System.TimeSpan span2 = System.DateTime.Now - PlayerData.instance.mDoorKnockStartTime;
                GrSingleton<GrFlurry>.instance.HandleDoorOpened(span2);
                break;
            case MessageID.FloorTypeSelected:
                FloorTypeMsg floorTypeMsg = msg as FloorTypeMsg;
                if (floorTypeMsg != null)
                {
                    GrSingleton<GrFlurry>.instance.HandleFloorTypeSelected(floorTypeMsg);
                }
                break;
			case MessageID.HeroUsedSuccessfully:
				CitizenMsg heroMsg = msg as CitizenMsg;
				if( heroMsg != null )
				{
					// Falls back to Wizard when the message carries no citizen, so the hero
					// achievement still gets a type.
					CitizenManager.VIPType heroType = CitizenManager.VIPType.Wizard;
                    if( heroMsg.mCitizen != null )
                        heroType = heroMsg.mCitizen.VIPType;
					GrSingleton<Achievements>.instance.UsedHero(heroType);
				}
				break;
            case MessageID.FinishedInitialTutorial:
                GrSingleton<Achievements>.instance.earn(Achievements.eType.Apprenticed);
                break;
			case MessageID.DoWizardSpellThing:
				FloorMsg wandMsg = msg as FloorMsg;
				if( wandMsg != null )
				{
					// The floor carries out the spell's effect itself; this class only routes the
					// message.
					wandMsg.mFloor.HandleWizardSpellCast();
				}
				break;
			case MessageID.DoDwarfConstruction:
				CitizenFloorMsg hammerMsg = msg as CitizenFloorMsg;
				if( hammerMsg != null )
				{
					hammerMsg.mFloor.HandleDwarfConstruction(hammerMsg.mCitizen);
				}
                // Autosaves even when the message is not a CitizenFloorMsg and no construction
                // ran.
                SaveManager.AutoSave(false);
				break;
			case MessageID.StockedItemForFirstTime:
				GrSingleton<Achievements>.instance.HandleNewlyStockedItem();
				break;
            case MessageID.TurnedMusicOff:
                GrSingleton<GrFlurry>.instance.HandleMusicChange(false);
                break;
            case MessageID.TurnedMusicOn:
                GrSingleton<GrFlurry>.instance.HandleMusicChange(true);
                break;
            case MessageID.TurnedSFXOff:
                GrSingleton<GrFlurry>.instance.HandleSFXChange(false);
                break;
            case MessageID.TurnedSFXOn:
                GrSingleton<GrFlurry>.instance.HandleSFXChange(true);
                break;
            default:
                break;
        }

        if (doAutoSave)
            SaveManager.ScheduleAutoSave();
    }
    
}
