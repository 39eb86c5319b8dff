/*
 * Builds several debug menus and the resident and citizen menus, all on top of BaseMenu, whose
 * constructor registers the menu with MenuManager and loads its prefab before each constructor
 * body here runs. Buttons are found by name ("Menu"+index, "pnocit"+index and so on), and each
 * button's Data holds its index so one shared tap handler can map the tap back to an enum value or
 * list slot. The cheat menus keep their choices in fields, cycle them on tap and rewrite the
 * button labels. ResidentsMenu shows five resident slots of a floor and sells move-ins for hard
 * currency; a portrait opens CitizenDetailsMenu, which can evict or lead to CitizenJobMenu, and
 * DenzinMenu lists citizens and re-checks the chosen one when it is restored. BuildAllFloorsCheat
 * is a component that creates every unbuilt floor in a coroutine and then destroys its own
 * GameObject.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class handles the debug menu that launches the tribute menu for a chosen day
/// </summary>
public class TributeCheatMenu : BaseMenu
{
	/// <summary>
	/// Values double as button indices: Day is "Menu0" and Launch is "Menu1", and Num (2) is how
	/// many prefab buttons are used.
	/// </summary>
	private enum CheatButton
	{
		Day = 0,
		Launch,

		Num
	}

	/// <summary>
	/// Zero-based day index; the label shows mDay + 1 and the tap handler keeps it in 0..4, so
	/// labels run from "day 1" to "day 5".
	/// </summary>
	private int mDay = 0;

	public TributeCheatMenu() : base( UIHelper.MenuPrefab.BuildFloorCheat )
	{
		// The prefab has four "Menu" slots; the first Num (2) get the tap handler, their index as
		// Data and a label, and Menu2 and Menu3 are hidden.
		for ( int i = 0; i < 4; ++i )
		{
			if ( i < (int)CheatButton.Num )
			{
				UIButton entry = mPrefabSprite.ButtonEntry( "Menu" + i.ToString() );
				entry.AddInputDelegate( InputDelegate_CheatButton );
				entry.Data = i;

				updateCheatButton( (CheatButton) i );
			}
			else
				mPrefabSprite.SetButtonVisible( "Menu" + i.ToString(), false );
		}
	}
	
	/// <summary>
	/// Rewrites one button's label from current state; the lookup uses the same "Menu"+index naming
	/// as the constructor, and the check skips the update when no button is found.
	/// </summary>
	private void updateCheatButton( CheatButton cheatButton )
	{
		int id = (int)cheatButton;
		UIButton button = mPrefabSprite.ButtonEntry( "Menu" + id.ToString() );
		if ( button )
		{
			switch ( cheatButton )
			{
			case CheatButton.Day:
				button.Text = "day " + ( mDay + 1 );
				break;
			case CheatButton.Launch:
				button.Text = "Launch Tribute";
				break;
			}
		}
	}

	private void InputDelegate_CheatButton( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent( "Accept" );
			// Data was stored as an int in the constructor, so it is unboxed to int before the
			// enum cast.
			CheatButton button = (CheatButton) (int) ptr.targetObj.Data;
			switch ( button )
			{
			case CheatButton.Day:
				// Wraps after the fifth day: 4 steps to 5, which is reset to 0.
				++mDay;
				if ( mDay > 4 )
					mDay = 0;
				updateCheatButton( CheatButton.Day );
				break;
			case CheatButton.Launch:
				{
					// Every open menu, this one included, is closed before the tax menu opens for
					// the chosen day index.
					MenuManager.instance.CloseAllMenus();
					new TaxesMenu( mDay );				
				}
				break;
			}
		}
	}
}

/// <summary>
/// This class handles setting which citizen will show up at the next door
/// </summary>
public class NextDoorKnockerCheatMenu : BaseMenu
{
	/// <summary>
	/// Type is "Menu0", Character "Menu1", VIPAbility "Menu2", Apply "Menu3"; Num is 4, so the
	/// prefab's "Menu4" is hidden in the constructor.
	/// </summary>
	private enum CheatButton
	{
		Type = 0,
		Character,
		VIPAbility,
		Apply,

		Num
	}

	

	private CitizenManager.CitizenType mCheatNextKnockerType;
	/// <summary>
	/// Index whose meaning depends on mCheatNextKnockerType: a WorkerType value for workers, a
	/// VIPType value for VIPs.
	/// </summary>
	private int mCheatNextKnockerSubType;
	private VIP.VIPAbility mAbility = VIP.VIPAbility.None;

	/// <summary>
	/// Shares the Cheat prefab with OpenFeintCheatMenu but needs only four entries, so the fifth
	/// entry and the Next/Prev paging buttons are hidden.
	/// </summary>
	public NextDoorKnockerCheatMenu() : base( UIHelper.MenuPrefab.Cheat )
	{

		mPrefabSprite.SetText( "Title", "Next Door Knocker" );

		for ( int i = 0; i < (int)CheatButton.Num; ++i )
		{
			UIButton entry = mPrefabSprite.ButtonEntry( "Menu" + i.ToString() );
			entry.AddInputDelegate( InputDelegate_CheatButton );
			entry.Data = i;

			updateCheatButton( (CheatButton) i );
		}

		var btn = mPrefabSprite.ButtonEntry( "Menu4" );
		btn.Hide(true);

		btn = mPrefabSprite.ButtonEntry( "Next" );
		btn.Hide(true);

		btn = mPrefabSprite.ButtonEntry( "Prev" );
		btn.Hide(true);

	}

	private void updateCheatButton( CheatButton button )
	{
		UIButton btn = mPrefabSprite.ButtonEntry( "Menu" + ((int)button).ToString() );
		switch( button )
		{
		case CheatButton.Type:
			btn.Text = mCheatNextKnockerType.ToString();
			break;
		case CheatButton.Character:
			// The subtype is printed through whichever enum matches the chosen type; any other
			// type shows the None name.
			if ( mCheatNextKnockerType == CitizenManager.CitizenType.Worker )
			{
				btn.Text = ( (CitizenManager.WorkerType)mCheatNextKnockerSubType ).ToString();
			}
			else if ( mCheatNextKnockerType == CitizenManager.CitizenType.VIP )
			{
				btn.Text = ( (CitizenManager.VIPType)mCheatNextKnockerSubType ).ToString();
			}
			else
				btn.Text = CitizenManager.CitizenType.None.ToString();
			break;
		case CheatButton.VIPAbility:
			btn.Text = mAbility.ToString();
			break;
		case CheatButton.Apply:
			btn.Text = "Apply";
			break;
		}
	}
	private void InputDelegate_CheatButton( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent( "Accept" );
			CheatButton button = (CheatButton) (int) ptr.targetObj.Data;
			switch ( button )
			{
			case CheatButton.Type:
				// Steps through CitizenType in enum order and returns to None after Worker.
				if ( mCheatNextKnockerType == CitizenManager.CitizenType.Worker )
					mCheatNextKnockerType = CitizenManager.CitizenType.None;
				else
					++mCheatNextKnockerType;
				updateCheatButton( button );
				// The subtype is reset because the same index means a different enum once the type
				// changes, and the Character label is redrawn to match.
				mCheatNextKnockerSubType = 0;		// reset the subtype
				updateCheatButton( CheatButton.Character );
				break;
			case CheatButton.Character:
				if ( mCheatNextKnockerType == CitizenManager.CitizenType.Worker )
				{
					// The subtype steps 0, 1, 2, 3, 4, then -1, then back to 0.
					if ( mCheatNextKnockerSubType == 4 ) 
						mCheatNextKnockerSubType = -1;
					else
						++mCheatNextKnockerSubType;
				}
				else
				{
					if ( mCheatNextKnockerSubType == 4 ) 
						mCheatNextKnockerSubType = -1;
					else
						++mCheatNextKnockerSubType;
				}
				updateCheatButton( button );
				break;
			case CheatButton.VIPAbility:
				// From None the cycle starts at InstantBuild; any other value steps to the next
				// enum value.
				if ( mAbility == VIP.VIPAbility.None )
					mAbility = VIP.VIPAbility.InstantBuild;
				else
					++mAbility;
				updateCheatButton( button );
				break;
			case CheatButton.Apply:
				{
					CourtYardFloor floor = FloorManager.instance.GetCourtYardFloor;
					// Hands the current choices to the courtyard floor; Apply leaves this menu
					// open.
					floor.SetForcedNextDoorKnocker( mCheatNextKnockerType, mCheatNextKnockerSubType, mAbility, 1 );
				}
				break;
			}
		}
	}
}


/// <summary>
///  This class handles the debug menu for the leaderboard and friend score features.
/// </summary>
public class OpenFeintCheatMenu : BaseMenu
{
    /// <summary>
    /// Number of "Menu" slots in the prefab, and so the number of cheats shown per page.
    /// </summary>
    const int kNumCheatsPerPage = 5; // fill the body of the menu

    /// <summary>
    /// Both score loaders belong to this menu and are destroyed in Delete.
    /// </summary>
    OpenFeintFriendLeaderboardScores mFriendLeaderboardScoresOF = new OpenFeintFriendLeaderboardScores();
    GameCenterFriendLeaderboardScores mFriendLeaderboardScoresGC = new GameCenterFriendLeaderboardScores();

    enum CheatButton
    {
        Dashboard=0,
        LoadFriendScoresOF,
        LoadFriendScoresGC,
        DungeonCompare,
        Leaderboard,

        Num
    }
    /// <summary>
    /// Button labels indexed by cheat index; the order must match CheatButton.
    /// </summary>
    string[] s_Names = new string[]{ 
        "Dashboard",
        "LoadFriendScoresOF",
        "LoadFriendScoresGC",
        "DungeonCompare",
        "Leaderboard",

    };

    /// <summary>
    /// -1 makes the first UpdateCheatsForPage(0) call get past its same-page early return.
    /// </summary>
    private int                 mCheatPage = -1; // use -1 to force the initial display

    public OpenFeintCheatMenu() : base( UIHelper.MenuPrefab.Cheat )
    {
        for ( int i = 0; i < kNumCheatsPerPage; ++i )
        {
            UIButton entry = mPrefabSprite.ButtonEntry( "Menu" + i.ToString() );
            entry.AddInputDelegate(InputDelegate_CheatButton);
            entry.Data = i;

            mPrefabSprite.SetInputDelegate("Next", InputDelegate_CheatNext);
            mPrefabSprite.SetInputDelegate("Prev", InputDelegate_CheatPrev);

            // Only the first pass draws page 0; later passes hit the same-page return because
            // mCheatPage is then 0.
            UpdateCheatsForPage( 0 );
        }
    }

    /// <summary>
    /// Destroys the two score loaders and drops the references.
    /// </summary>
    public override void Delete() {
        mFriendLeaderboardScoresGC.Destroy();
        mFriendLeaderboardScoresGC = null;

        mFriendLeaderboardScoresOF.Destroy();
        mFriendLeaderboardScoresOF = null;
    }

    public override void Update() {
        base.Update();
    }

    /// <summary>
    /// Page p shows cheats p*5 to p*5+4 in slots Menu0..Menu4; slots past the last cheat are
    /// hidden. With five cheats, page 0 fills every slot.
    /// </summary>
    private void UpdateCheatsForPage( int page )
    {
        if ( mCheatPage == page )
            return;
        int currButton = 0;
        int currCheat = page * kNumCheatsPerPage;
        while (currButton < kNumCheatsPerPage)
        {
            bool cheatForButton = currCheat < (int)CheatButton.Num;
        
            UIButton button = mPrefabSprite.ButtonEntry("Menu" + currButton.ToString());
        
            if (cheatForButton)
            {
                button.Text = s_Names[currCheat]; 
            }

            mPrefabSprite.SetButtonVisible(button, cheatForButton);

            ++currButton;
            ++currCheat;
        }

        mCheatPage = page;
    }

	private void InputDelegate_CheatButton( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
            // Turns the slot index into a cheat index, e.g. page 0, slot 3 gives 3, which is
            // DungeonCompare.
            int cheatIndex = (mCheatPage * kNumCheatsPerPage) + (int)ptr.targetObj.Data;

			CheatButton button = (CheatButton) cheatIndex;
			switch ( button )
			{
            case CheatButton.Dashboard:
            {
                CloseMenu();
                OpenFeint.LaunchDashboard();
                break;
            }

            case CheatButton.LoadFriendScoresOF:
            {
                mFriendLeaderboardScoresOF.LoadScores();
                break;
            }

            case CheatButton.LoadFriendScoresGC:
            {
                mFriendLeaderboardScoresGC.LoadScores();
                break;
            }

            case CheatButton.DungeonCompare:
                {
                    CloseMenu();
                    new FriendDungeonCompareMenu(DungeonNeighborhood.Type.OpenFeint);
                    break;
                }

            case CheatButton.Leaderboard:
            {
                // A score of 1 is set before the leaderboard view is shown.
                GrOpenFeint.instance.SetScore(1);
                GrOpenFeint.instance.showLeaderboards();
                break;
            }
			}
		}
	}

    private void InputDelegate_CheatNext( ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            int newPage = mCheatPage + 1;
            // Advances only if the new page's first cheat exists: from page 0, 1 * 5 < 5 fails, so
            // with five cheats Next does nothing.
            if ((newPage * kNumCheatsPerPage) < (int)CheatButton.Num)
                UpdateCheatsForPage( newPage );
        }
    }

    private void InputDelegate_CheatPrev( ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Page 0 is the lowest page, so Prev stops there.
            if (mCheatPage == 0)
                return;

            UpdateCheatsForPage( mCheatPage - 1 );
        }
    }

}


/// <summary>
/// This class builds every floor that has not been built yet
/// </summary>
public class BuildAllFloorsCheat : MonoBehaviour
{
	/// <summary>
	/// Set by the coroutine when every floor has been processed; Update polls it to finish on a
	/// later frame.
	/// </summary>
	bool mIsDone = false;

	void Start()
	{
		StartCoroutine( BuildFloors() );
	}

	IEnumerator BuildFloors()
	{
		int numFloorsBuilt=0;
		// Walks floor types 0 to 5 as Floor.FloorType values, and every index of each type.
		for( int typeItr = 0; typeItr < 6; ++typeItr )
		{
			int numFloors = FloorData.instance.NumFloorsOfType( (Floor.FloorType) typeItr );
			for( int floorItr = 0; floorItr < numFloors; ++floorItr )
			{
				if ( FloorData.instance.HasFloorBeenBuilt( (Floor.FloorType) typeItr, floorItr ) == false )
				{
					FloorManager.instance.CreateFloor( (Floor.FloorType) typeItr, floorItr );
					++numFloorsBuilt;
				}

				// After every fifth new floor (5, 10, ...) the coroutine waits, one fixed update
				// at a time, for unused assets to unload. The check runs for every index, so while
				// the count sits on a multiple of five each already-built floor triggers another
				// unload.
				if ( numFloorsBuilt > 0 && (numFloorsBuilt%5)==0)
				{
					AsyncOperation async = Resources.UnloadUnusedAssets();
					while (!async.isDone)
					{
						yield return new WaitForFixedUpdate();
					}
				}
			}
		}

		mIsDone = true;

	}

	void OnDestroy() 
	{
	}

	/// <summary>
	/// Once done: floor stats are recomputed, the HUD gets a BuiltAFloor event and the component's
	/// GameObject is destroyed, which ends its updates.
	/// </summary>
	void Update( )
	{
		if ( mIsDone )
		{
			FloorManager.instance.UpdateFloorStats();
			Hud.instance.HandleGameEvent( new GameEventHandler.GameMessageBase( GameEventHandler.MessageID.BuiltAFloor ) );
			GameObject.Destroy( this.gameObject );
		}
	}
}




public class ResidentsMenu : BaseMenu
{
	private ResidentialFloor mFloor;

	/// <summary>
	/// Five portrait toggles taken from the prefab in child order, skipping any whose name contains
	/// "Happiness"; slot i of this array pairs with "Name"+i, "Job"+i and "pnocit"+i.
	/// </summary>
	private UIStateToggleBtn[] mPortBtn;

	/// <summary>
	/// Built at the end of the constructor and updated every frame in Update.
	/// </summary>
	protected readonly MoveFloorButtonHelper mMoveFloorButtonHelper = null;

	public ResidentsMenu( ResidentialFloor floor ) : base( UIHelper.MenuPrefab.Residents )
	{
		mFloor = floor;
	
		SpriteText title = mPrefabSprite.SpriteTextEntry( "ptitle");
		if ( title != null )
		{
			// The floor's colour prefix is prepended to its name.
			title.Text = mFloor.FloorTextColor + mFloor.GetFloorName;
			Utils.ScaleSpriteText( title );
		}
	
		// find the portraits and splices out the extra ones
		UIStateToggleBtn[] toggleButtonComp = mPrefabSprite.mGob.GetComponentsInChildren<UIStateToggleBtn>();
		// The prefab needs exactly five non-happiness toggles: more would not fit this array, and
		// fewer would leave null slots that the next loop uses.
		mPortBtn = new UIStateToggleBtn[5];
		int idx = 0;
		foreach( UIStateToggleBtn button in toggleButtonComp )
		{
			if ( button.name.Contains( "Happiness" ) )
				continue;
			mPortBtn[idx] = button;
			++idx;
		}

		for( int i = 0; i < 5; ++i )
		{
			// create input for the portraits - which are really just buttons in this case
			mPortBtn[i].AddInputDelegate( InputDelegate_CitizenDetailsButton );
			// Data is the slot index; both the portrait and move-in handlers read it.
			mPortBtn[i].Data = i;

			UIButton moveInButton = mPrefabSprite.ButtonEntry( "pnocit" + i.ToString() );		// move in buttons
			// Move-in buttons are optional; a missing one is skipped.
			if ( moveInButton )
			{
				moveInButton.AddInputDelegate( InputDelegate_CitizenMoveInButton );
				moveInButton.Data = i;
			}

		}

		// need to render these based on how many citizens there are in the object
		UpdateCitizens();

		// Helper for the "MoveFloor" button, driven each frame from Update.
		mMoveFloorButtonHelper = new MoveFloorButtonHelper( floor, mPrefabSprite.ButtonEntry( "MoveFloor" ) );
	}

	/// <summary>
	/// Redraws the slots when the menu is shown again, e.g. after a details menu closes or a
	/// citizen moves in.
	/// </summary>
	public override void OnMenuRestore()
	{
		UpdateCitizens();
	}

	public override void Update()
	{
		base.Update();
		mMoveFloorButtonHelper.Update();
	}

	public static int GetMoveInCost()
	{
		// Reads the move-in price from the dynamic "MoveInCost" value; with no entry the price is
		// 2.
		DynamicIntInfo cost = DynamicValueGrabber.instance.GetDynamicIntInfo( "MoveInCost", "IntValues", -1 );
		if ( cost != null )
			return cost.mValue;

		return 2;
	}

	private void UpdateCitizens()
	{
		int mNumResidents = mFloor.NumCitizens();

		for ( int i = 0; i < 5; i++)
		{
			SpriteText name = mPrefabSprite.SpriteTextEntry("Name" + i.ToString());
			SpriteText job = mPrefabSprite.SpriteTextEntry("Job" + i.ToString());
			Worker worker = null;
	
			// Slots at or past the resident count stay empty; a citizen without a Worker, such as
			// a pet, is shown as an empty slot too.
			if (i < mNumResidents)
			{
				Citizen citizen = mFloor.GetCitizen(i);
				worker = (citizen) ? citizen.worker : null;	// resolve pets that won't have a Worker
			}
	
			UIStateToggleBtn happinessToggle = mPrefabSprite.ToggleButtonEntry("Happiness" + i);
	
			// Filled slots show name, job, happiness state from the happy rating, and the worker's
			// portrait.
			if ( worker )
			{
				// citizen details
				name.Text = worker.Name;
				name.Hide(false);
				job.Text = worker.JobName;
				job.Hide(false);
	
				if ( happinessToggle )
				{
					happinessToggle.SetState( (int)worker.GetHappyRating() );
					happinessToggle.Hide(false);
				}

				// got to confgure the portraits for the worker
				worker.ConfigureUIPortrait( mPortBtn[i] );
			}
			else
			{
				// move the citizen
				if ( happinessToggle )
				{
					happinessToggle.Hide(true);
				}

				name.Text = GameText.GetString( GameText.ID.MoveNewCitizenIn );
				Utils.ScaleSpriteText( name );

				// Empty slots show the '½' glyph, a space and the price, e.g. "½ 2" with the
				// default price.
				job.Text = '½' + " " + GetMoveInCost();
			}

			// enable/disable the portraits
			mPortBtn[i].Hide( worker == null );
			
			// enable the plus buttons
			mPrefabSprite.SetButtonVisible("pnocit"+i.ToString(), worker == null );
		}
	}
	/// <summary>
	/// Opens the details menu for the citizen in the tapped slot, then sets the event to NO_CHANGE.
	/// </summary>
	private void InputDelegate_CitizenDetailsButton( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent( "Select" );
			Citizen citizen = mFloor.GetCitizen( (int)ptr.targetObj.Data );
			new CitizenDetailsMenu( citizen.worker as Denizen, false );
			ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		}
	}

	private void InputDelegate_CitizenMoveInButton( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent( "Select" );

			// The price is shown in a currency check popup; OnPopupYes_MoveIn runs on
			// confirmation.
			int cost = GetMoveInCost();
			PlayerData.instance.ValidateHardCurrencyPopup( cost,
				GameText.BuildString( GameText.ID.MoveNewCitizenInPrice, new object[]{ cost } ),
				OnPopupYes_MoveIn );
		}
	}

	/// <summary>
	/// Reads the price again at confirm time, takes it from hard currency, moves a paid citizen in,
	/// reports one gem-paid move-in and redraws the slots.
	/// </summary>
	public void OnPopupYes_MoveIn( Popup popup )
	{
		int cost = GetMoveInCost();
		PlayerData.instance.SubtractHardMoney( cost, "Moved in citizen", "DEBIT_IN_APP_PURCHASE" );
		mFloor.MoveInNewCitizen( Floor.CitizenAddedMethod.PaidToJoinFloor, null );
		GameEventHandler.IntMsg msg = new GameEventHandler.IntMsg( GameEventHandler.MessageID.UsedGemsToMoveInResident, 1 );
		GameEventHandler.instance.HandleEvent( msg );
		OnMenuRestore();			// this will update all the buttons
	}
}


public class CitizenDetailsMenu : BaseMenu
{
	private Denizen mDenizen;
	/// <summary>
	/// When true, job menus opened from here are given this menu as their calling menu; otherwise
	/// they get null.
	/// </summary>
	private bool mCalledFromProductMenu = false;

	public CitizenDetailsMenu( Denizen denizen, bool calledFromProductMenu = false ) : base( UIHelper.MenuPrefab.Citizen  )
	{
		mDenizen = denizen;

		mCalledFromProductMenu = calledFromProductMenu;
		
		mPrefabSprite.SetText( "Name", mDenizen.Name );

		SpriteText evictText = mPrefabSprite.SpriteTextEntry("EvictText");
		evictText.Text = GameText.GetString( GameText.ID.EvictText );
		Utils.ScaleSpriteText( evictText );

		// Workers get stats, dream job and the job button; pets get breed, power and wait time,
		// with the worker fields hidden. A denizen that is neither gets only the shared fields
		// below.
		if ( mDenizen.worker )
		{
			// show the facts for this denizen
			// ideal floor
			mPrefabSprite.SetText( "DreamJobTitle", GameText.GetString( GameText.ID.IdealFloorText ) );
			SpriteText dreamJob = mPrefabSprite.SpriteTextEntry( "DreamJob" );
			if ( dreamJob != null )
			{
				dreamJob.Text = Color.black + GameText.GetString( GameText.ID.DreamJobHeading ) + " " + mDenizen.worker.DreamJobName;
				Utils.ScaleSpriteText( dreamJob );
			}
			// pets won't have this
			mPrefabSprite.SetTextVisible( "PetPowerTitle", false );
			mPrefabSprite.SetTextVisible( "PetPower", false );

			// pets won't have this
			mPrefabSprite.SetText( "JobText", GameText.GetString( GameText.ID.JobText ) );

			// Five stats, each tinted with the colour of the floor type at the same index.
			for( int i = 0; i < 5; ++i )
			{
				Color col = FloorData.instance.GetFloorTypeColor( i );
				mPrefabSprite.SetText( "StatName" + i.ToString(), col + mDenizen.worker.mStats.StatName( i ) );
				mPrefabSprite.SetText( "Stat" + i.ToString(), col + mDenizen.worker.mStats[i].ToString() );
			}

			mPrefabSprite.SetInputDelegate( "JobIcon", InputDelegate_Button );

			// workers won't have this
			mPrefabSprite.SetTextVisible( "PetPowerTime", false );
		}
		else if ( mDenizen.pet )
		{
			PetData.PetEntry pettie = PetData.instance.GetPetEntry( mDenizen.pet.PetType, mDenizen.pet.Index );
			// Unicorn and Flywacket pick their own species text; every other pet type uses the
			// dragon one.
			GameText.ID baseID = mDenizen.PetType == CitizenManager.PetType.Unicorn ? GameText.ID.UnicornSpeciesName : 
											mDenizen.PetType == CitizenManager.PetType.Flywacket ? GameText.ID.FlywacketSpeciesName : GameText.ID.DragonSpeciesName;
			
			mPrefabSprite.SetText( "PetPower", mDenizen.pet.GetPowerString(Color.white) );
			mPrefabSprite.SetText( "DreamJobTitle", GameText.GetString( GameText.ID.BreedText ) );
			// Breed text ID is baseID + Index * 2 + 1, e.g. Index 2 gives baseID + 5.
			mPrefabSprite.SetText( "DreamJob",GameText.GetString( baseID + mDenizen.pet.Index * 2 + 1 ) );
			
			mPrefabSprite.SetText( "PetPowerTitle", GameText.GetString( GameText.ID.SpecialPowerText ) );
			// Wait time is the pet's active hours plus its rest hours.
			mPrefabSprite.SetText( "PetPowerTime", GameText.BuildString( GameText.ID.WaitTimeText, new object[] { pettie.GetActiveHours( mDenizen.PetType ) + pettie.GetRestHours( mDenizen.PetType ) } ) );

			// hide the floor stat names
			for( int i = 0; i < 5; ++i )
			{
				mPrefabSprite.SetTextVisible( "StatName" + i.ToString(), false );
				mPrefabSprite.SetTextVisible( "Stat" + i.ToString(), false );
			}

			mPrefabSprite.SetTextVisible( "EmployedAt", false );
			mPrefabSprite.SetTextVisible( "Job", false );
			mPrefabSprite.SetButtonVisible( "JobIcon", false );

			// pets won't have this
			mPrefabSprite.SetTextVisible( "JobText", false );
			UIButton evictButton = mPrefabSprite.ButtonEntry("Evict");
			if(evictButton)
			{
				// With the job icon hidden for pets, the evict button is moved to x = 0, keeping
				// its y and z.
				evictButton.transform.localPosition = new Vector3(0,evictButton.transform.localPosition.y,evictButton.transform.localPosition.z);
			}


		}

		// Evict and JobIcon share one handler, which tells them apart by object name.
		mPrefabSprite.SetInputDelegate( "Evict", InputDelegate_Button );

		UIStateToggleBtn portButton = mPrefabSprite.ToggleButtonEntry("pcit0");
		if ( portButton )
		{
			portButton.customCollider = true;
			mDenizen.ConfigureUIPortrait( portButton );
		}

		// Month names are text IDs that follow MonthNamesStart, and BirthMonth is added to that.
		int birthMonth = (int)GameText.ID.MonthNamesStart + mDenizen.BirthMonth;
		mPrefabSprite.SetText( "Bday", GameText.BuildString(GameText.ID.BirthdayText, new object[]{ GameText.GetString( (GameText.ID)birthMonth ), mDenizen.BirthDay } ) );
		mPrefabSprite.SetText( "Home", GameText.BuildString(GameText.ID.HomeText, new object[]{ mDenizen.LiveFloor.GetFloorName } ) );

		// Fills the job or location fields for the first display.
		OnMenuRestore();
	}

	public void DisableEvictButton()
	{
		// Disables the control without hiding it.
		mPrefabSprite.ButtonEntry("Evict").controlIsEnabled = false;
	}

	public void DisableJobButton()
	{
		mPrefabSprite.ButtonEntry("JobIcon").controlIsEnabled = false;
	}

	/// <summary>
	/// Refreshes the fields that can change while another menu covers this one: a worker's job, or
	/// a pet's current floor.
	/// </summary>
	public override void OnMenuRestore()
	{
		if ( mDenizen.worker )
		{
			mPrefabSprite.SetText( "EmployedAt", GameText.GetString(GameText.ID.CurrentJobText) );
			mPrefabSprite.SetText( "Job", mDenizen.worker.JobName );			
		}
		else if ( mDenizen.pet )
		{
			mPrefabSprite.SetText( "EmployedAt", GameText.GetString(GameText.ID.CurrentLocationText) );
			mPrefabSprite.SetText( "Job", mDenizen.CurrentFloor.FloorTextColor + mDenizen.CurrentFloor.GetFloorName );							
		}
	}

	private void InputDelegate_Button( ref POINTER_INFO ptr )
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent( "Select" );

			// don't allow buttons if this worker cannot be adjusted
			if ( mDenizen.worker && mDenizen.worker.CanReassignJob(true) == false )
				return;
		
			if ( ptr.targetObj.name == "Evict" )
			{
				Popup popup = Popup.CreateYesNo( 
					GameText.BuildString( GameText.ID.EvictCitizen, new object[]{ mDenizen.Name } ), OnEvictCitizenConfirm, null, false );
				// The denizen is carried on the popup so the confirm handler knows whom to evict.
				popup.mPopupCitizenParameter = mDenizen;
			}
			else if ( mDenizen.worker )
			{
				// An employed worker is asked to confirm first; one with no job goes straight to
				// the job menu.
				if ( mDenizen.worker.HasJob )
				{
					Popup popup = Popup.CreateYesNo( GameText.BuildString( GameText.ID.AssignCitizenNewJob, new object[]{ mDenizen.Name } ), OnAssignCitizenNewJobConfirm, null, false );
					popup.mPopupCitizenParameter = mDenizen;
				}
				else
				{
					new CitizenJobMenu( mDenizen.worker, CitizenJobMenu.MenuMode.AssignJob, mCalledFromProductMenu ? this : null );
				}
			}
		}
	}

	/// <summary>
	/// Broadcasts the eviction before removing the citizen, updates the pet count for pets, then
	/// closes this menu.
	/// </summary>
	private void OnEvictCitizenConfirm( Popup popup )
	{					
		if ( popup.mPopupCitizenParameter != null )
		{
			GameEventHandler.CitizenMsg msg = new GameEventHandler.CitizenMsg( GameEventHandler.MessageID.CitizenEvicted, popup.mPopupCitizenParameter );
			GameEventHandler.instance.HandleEvent( msg );
			CitizenManager.RemoveCitizen( popup.mPopupCitizenParameter );
			if ( popup.mPopupCitizenParameter.pet )
			{
				CitizenManager.instance.UpdatePetCount();
			}
			CloseMenu();
		}
	}

	private void OnAssignCitizenNewJobConfirm( Popup popup )
	{
		if ( popup.mPopupCitizenParameter != null )
		{
			new CitizenJobMenu( popup.mPopupCitizenParameter.worker, CitizenJobMenu.MenuMode.AssignJob, mCalledFromProductMenu ? this : null );
		}
	}
}


public class CitizenJobMenu : JobMenu
{
	public enum MenuMode
	{
		AssignJob=0,
	}

	/// <summary>
	/// AssignJob is the only mode, so every mode check below takes that branch.
	/// </summary>
	private MenuMode mMenuMode = MenuMode.AssignJob;
	private Worker mCitizen;

	/// <summary>
	/// Stays AssignCitizenJob, so InitSortButtons below is passed false.
	/// </summary>
	private GameText.ID mAssignFloorID = GameText.ID.AssignCitizenJob;

	public CitizenJobMenu( Worker citizen, MenuMode menuMode, BaseMenu callingMenu )
	{
		mCitizen = citizen;
		mMenuMode = menuMode;

		InitSortButtons(mAssignFloorID == GameText.ID.AssignCitizenResidence);

		if (mMenuMode == MenuMode.AssignJob)
		{
			// prepare the citizen stats
			mPrefabSprite.SetText( "ptitle", GameText.BuildString( GameText.ID.DenzinJobMenuTitle, new object[]{ citizen.Name } ) );
			for( int i = 0; i < 5; ++i )
			{
				// Labels are named "foodText1" to "foodText5" while stats are indexed 0 to 4,
				// hence i+1.
				SpriteText statTextComp = mPrefabSprite.SpriteTextEntry("foodText"+(i+1));
				statTextComp.Color = Color.white;
				statTextComp.Text = citizen.mStats[i].ToString();
				statTextComp.transform.localScale = Vector3.one;
			}

			SpriteText noJobText =  mPrefabSprite.SpriteTextEntry("noJobText");
			noJobText.Color = Color.white;
		}

		List<Floor> floorList=null;

		SpriteText sortText =  mPrefabSprite.SpriteTextEntry("sortText");

		if (mMenuMode == MenuMode.AssignJob)
		{
			// floorList is set only in AssignJob mode, the one mode the enum defines.
			floorList = FloorManager.instance.GetFloorsWithAvailableJobs();
			if (sortText)
				sortText.Text = GameText.BuildString(GameText.ID.CitizenSkills, new object[]{ mCitizen.FirstName} );
		}
			
		CitizenJobEntry.Mode floorOrJobName =  CitizenJobEntry.Mode.FloorJob;

		if (mMenuMode == MenuMode.AssignJob)
			mCitizenEntryList.Add( new CitizenJobEntry( null, floorOrJobName ) );

		foreach( Floor floorInList in floorList )
		{
			mCitizenEntryList.Add( new CitizenJobEntry( floorInList, floorOrJobName ) );			
		}

		// The job list item is the scroll template, and the residents list item is removed from
		// the prefab.
		GameObject goTemplateListItem = mPrefabSprite.ButtonEntry( "ResidentsJobListItem1" ).gameObject;
		GameObject.Destroy(mPrefabSprite.ButtonEntry("ResidentsListItem1").gameObject);


		// set up the scroll list
		mMenuScrollManager = new MenuScrollManager();
		// The scroll manager builds one item per entry from the template; each item's Data is a
		// ScrollEntry whose EntryIndex points back into mCitizenEntryList.
		mMenuScrollManager.Init(goTemplateListItem,
								mCitizenEntryList,
								InputDelegate_Button); 

		mMenuScrollManager.ParentScrollItemsToGob( mPrefabSprite.mGob );
	}

	private void InputDelegate_Button( ref POINTER_INFO ptr )
	{
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			AudioManager.PlayUIEvent( "Select" );
			ScrollEntry entry = (ScrollEntry)ptr.targetObj.Data;
			int i = entry.EntryIndex;

			// if this is the no job button, there is no floor
			Floor floor = mCitizenEntryList[i].mFloor;
			// The no-job entry sets no floor parameter on its popup, so the confirm handler gets
			// no floor.
			if ( floor == null )
			{
				Popup.CreateYesNo( GameText.BuildString( GameText.ID.AssignCitizenNoJob, new object[] { mCitizen.Name } ), OnCitizenHireConfirm, null, false );
				return;
			}
			// The floor's coloured name is passed with the citizen's name to the assignment text.
			Popup popup = Popup.CreateYesNo( GameText.BuildString( mAssignFloorID, new object[]{ mCitizen.Name, floor.FloorTextColor + floor.GetFloorName } ), OnCitizenHireConfirm, null, false );
			popup.mPopupFloorParameter = floor;
		}

	}
	private void OnCitizenHireConfirm( Popup popup )
	{
		Floor floor = popup.mPopupFloorParameter;

		// A null floor (no job) skips the capacity check; a full floor makes the confirmation do
		// nothing and leaves the menus open.
		if ( floor == null || floor.CanAddCitizen() )
		{
			MenuManager.instance.CloseAllMenus();

			switch( mMenuMode )
			{
			case MenuMode.AssignJob:
				{
					// The floor is cast to ProductFloor; any other kind of floor yields null.
					mCitizen.AssignJob( floor as ProductFloor );
				}
				break;
			}
		}
	}
}



public class DenzinMenu : JobMenu
{
	/// <summary>
	/// Denizen whose details menu was opened, so OnMenuRestore knows which entry to re-check;
	/// cleared after that check.
	/// </summary>
	private Denizen mCitizenForDetailsMenu = null;
	
	public DenzinMenu()
	{
		mPrefabSprite.SetText( "ptitle", GameText.GetString( GameText.ID.DenzinMenuTitle ) );

		InitSortableJobMenu( DenzinInputDelegate_Button, false );

		if ( mCitizenEntryList.Count > 0 )	// protect against index out of bounds error
			mMenuScrollManager.ParentScrollItemsToGob( mPrefabSprite.mGob );		
	}

	public override void OnMenuRestore()
	{
		// someone might have been killed, remove things if we have to
		if ( mCitizenForDetailsMenu != null )
		{
			// Stops at the matching entry; the break right after a possible removal matters, since
			// continuing a foreach over a list that RemoveEntryFromList changed would throw.
			foreach( CitizenJobEntry entery in mCitizenEntryList )
			{
				if ( entery.mDenizen == mCitizenForDetailsMenu )
				{
					if ( mCitizenForDetailsMenu.IsKilled == true )
					{
						// remove it
						RemoveEntryFromList( entery );
					}

					// The sprite is shown again and the scroll entries are redrawn to reflect any
					// removal.
					mPrefabSprite.Visible = true;
					mMenuScrollManager.RefreshCitizenEntries();
					break;
				}
			}
			mCitizenForDetailsMenu = null;
		}
	}

	private void DenzinInputDelegate_Button( ref POINTER_INFO ptr )
	{
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			AudioManager.PlayUIEvent( "Select" );
			ScrollEntry entry = (ScrollEntry)ptr.targetObj.Data;
			int i = entry.EntryIndex;
			// open up the citizen details dialog
			mCitizenForDetailsMenu = mCitizenEntryList[i].mDenizen;

			// An entry with no denizen leaves the field unset, so no details menu opens.
			if ( mCitizenForDetailsMenu )
			{
				new CitizenDetailsMenu( mCitizenForDetailsMenu );
			}
		}
	}

}
