/*
 * Shows friends' dungeon towers from a leaderboard service side by side and, for the OpenFeint
 * variant, lets the player visit one. DungeonNeighborhood runs a login-and-load state machine over
 * a FriendLeaderboardScores backend and reports each stored state through mStateChangeDelegate.
 * FriendDungeonCompareMenu answers with popups, a loading overlay and, on Done, a scroll list of
 * FriendDungeon rows ordered by FriendSort. Both need Update called each frame, since login
 * timeouts and load polling advance only there. A visit fetches the friend's save into the
 * visiting save path, checks its version and hands off to FloorManager.
 */
using System;
using System.IO;
using UnityEngine;

public class DungeonNeighborhood
{
	public enum Type
	{
		OpenFeint,
		GameCenter,
		Num
	};

	/// <summary>
	/// IsOnline treats every value from LoggedIn onward as online, so declaration order matters.
	/// </summary>
	public enum State
	{
		Unavailable,
		LoggedOut,
		Login,
		LoggingIn,
		LoggedIn,
		LoggedIn_StartLoading,
		LoggedIn_Loading,
		LoggedIn_Loaded,
		Done,
		Failed
	};

	const float kLoginTimer = 5.0f;

	Type mType = Type.Num;
	State mState;
	int mLoadErrorCount;
	float mLoginTimer;

	public FriendLeaderboardScores mFriendLeaderboardScores;
	public delegate void OnStateChange( State state );
	public OnStateChange mStateChangeDelegate;

	/// <summary>
	/// mState starts at Unavailable, the enum default, so SetState(Unavailable) here stores and
	/// reports nothing, and no delegate is attached yet; callers read GetState afterwards.
	/// </summary>
	public DungeonNeighborhood( Type type )
	{
		mType = type;
		if( type == Type.GameCenter )
		{
			mFriendLeaderboardScores = new GameCenterFriendLeaderboardScores();
		}
		else
		{
			mFriendLeaderboardScores = new OpenFeintFriendLeaderboardScores();
			// Only the OpenFeint backend gets login events, which set LoggedIn or LoggedOut
			// outside Update.
			OpenFeint.OnUserLoggedIn += onUserLoggedIn_OF;
			OpenFeint.OnUserLoggedOut += onUserLoggedOut_OF;
		}

		if( !mFriendLeaderboardScores.IsAvailable() )
		{
			SetState( State.Unavailable );
		}
		else if( !mFriendLeaderboardScores.IsOnline() )
		{
			SetState( State.LoggedOut );
		}
		else
		{
			SetState( State.LoggedIn );
		}
	}
	/// <summary>
	/// Unsubscribes before destroying the backend; nulling the backend makes a second call a no-op.
	/// </summary>
	public void Delete()
	{
		if( mFriendLeaderboardScores != null )
		{
			if( mType == Type.GameCenter )
			{
				//GameCenter doesn't have a login screen.
			}
			else
			{
				OpenFeint.OnUserLoggedIn -= onUserLoggedIn_OF;
				OpenFeint.OnUserLoggedOut -= onUserLoggedOut_OF;
			}
			mFriendLeaderboardScores.Destroy();
			mFriendLeaderboardScores = null;
		}
	}

	public void Update()
	{
		switch( mState )
		{
			case State.LoggingIn:
				mLoginTimer -= Time.deltaTime;
				if( mLoginTimer <= 0.0f )
				{
					mLoginTimer = 0.0f;
					// If the backend is online when the timer ends, the state stays LoggingIn
					// until an event or another SetState moves it.
					if( !mFriendLeaderboardScores.IsOnline() )
					{
						SetState( State.LoggedOut );
					}
				}
				break;
			case State.LoggedIn_Loading:
				bool doneUnavailable = mFriendLeaderboardScores.IsDoneUnavailable;
				// A load flagged done but unavailable goes to the error branch, not to Loaded.
				if( !doneUnavailable && mFriendLeaderboardScores.DoneLoading )
				{
					SetState( State.LoggedIn_Loaded );
					GrSingleton<GrFlurry>.instance.ComparedDungeons( mFriendLeaderboardScores.GetFriends.Count );
				}
				else if( doneUnavailable || mFriendLeaderboardScores.DidFail )
				{
					if( !mFriendLeaderboardScores.IsOnline() )
					{
						SetState( State.LoggedOut );
					}
					else
					{
						// The count is read before incrementing: failures seen with count 0 and 1
						// reload, and the third (count 2) stores Failed, so there are three
						// attempts in all.
						if( mLoadErrorCount > 1 )
						{
							SetState( State.Failed );
						}
						else
						{
							// Passes the IsOnline check in LoadScores because LoggedIn_Loading
							// sorts after LoggedIn; SetState restarts the load because the request
							// differs from the stored state.
							LoadScores();
						}
						mLoadErrorCount++;
					}
				}
				break;
		}
	}
	/// <summary>
	/// Login, LoggedIn_StartLoading and LoggedIn_Loaded are requests: each runs its side effect and
	/// is swapped for LoggingIn, LoggedIn_Loading or Done before storing, so GetState and the
	/// delegate never see them.
	/// </summary>
	void SetState( State newState )
	{
		if( mState != newState )
		{
			switch( newState )
			{
				case State.Login:
					mFriendLeaderboardScores.PromptLogin();
					mLoginTimer = kLoginTimer;
					newState = State.LoggingIn;
					break;
				case State.LoggedIn_StartLoading:
					mFriendLeaderboardScores.LoadScores();
					newState = State.LoggedIn_Loading;
					break;
				case State.LoggedIn_Loaded:
					mLoadErrorCount = 0;
					newState = State.Done;
					break;
			}
			// Stored before notifying, so a handler that calls back in (the menu answers LoggedIn
			// with LoadScores) sees the new state, and its nested change wins.
			mState = newState;
			if( mStateChangeDelegate != null )
			{
				mStateChangeDelegate( mState );
			}
		}
	}

	public Type GetMenuType { get { return mType; } }
	public State GetState { get { return mState; } }
	public System.Collections.Generic.List< DungeonFriend > GetFriends { get { return mFriendLeaderboardScores.GetFriends; } }

	public void AttemptToLogIn()
	{
		if( !IsOnline() )
		{
			SetState( State.Login );
		}
	}
	public void LoadScores()
	{
		if( IsOnline() )
		{
			SetState( State.LoggedIn_StartLoading );
		}
	}
	public bool IsLoadingScores()
	{
		if( mState == State.LoggedIn_Loading || mState == State.LoggedIn_Loaded )
		{
			return true;
		}
		return false;
	}
	public bool ScoresLoaded()
	{
		return mState == State.Done;
	}
	public bool Failed()
	{
		return mState == State.Failed;
	}
	public bool IsAvailable()
	{
		if( mState == State.Unavailable )
		{
			return false;
		}
		return true;
	}
	public bool IsOnline()
	{
		// Ordinal test: LoggedIn through Failed, Done and Failed included, count as online.
		if( mState < State.LoggedIn )
		{
			return false;
		}
		return true;
	}

	void onUserLoggedOut_OF( string userId )
	{
		SetState( State.LoggedOut );
	}
	void onUserLoggedIn_OF( string userId )
	{
		SetState( State.LoggedIn );
	}
}

public class FriendDungeonCompareMenu : BaseMenu
{
	DungeonNeighborhood mDungeonNeighborhood;
	FriendDungeon[] mFriendDungeon;
	/// <summary>
	/// Hash of the visited friend's blob key for the VisitedFriendDungeon achievement; set only on
	/// the mobile path and cleared after use.
	/// </summary>
	int mFriendHashCode;

	string mVisitFriendName; //Used for Flurry

	FriendsLoadingPopup mFriendsLoadingPopup;

	/// <summary>
	/// -1 means no pending login; otherwise it is the number of Update calls left before
	/// AttemptToLogIn.
	/// </summary>
	int mLoginDelay = -1;

	public FriendDungeonCompareMenu( DungeonNeighborhood.Type type ) : base( UIHelper.MenuPrefab.FriendDungeonCompare )
	{
		mDungeonNeighborhood = new DungeonNeighborhood( type );
		mDungeonNeighborhood.mStateChangeDelegate = OnStateChange;

		mFriendsLoadingPopup = new FriendsLoadingPopup( true );

		// Replays the state the neighborhood chose in its constructor, before this delegate was
		// attached; the loading popup must exist first because the handler toggles it.
		OnStateChange( mDungeonNeighborhood.GetState );
	}
	public override void Delete()
	{
		if( mDungeonNeighborhood != null )
		{
			mDungeonNeighborhood.Delete();
			mDungeonNeighborhood = null;
		}
		if( mFriendsLoadingPopup != null )
		{
			mFriendsLoadingPopup.Delete();
			mFriendsLoadingPopup = null;
		}

		base.Delete();
	}
	public override void CloseMenu()
	{
		CloudStorage.ClearDownloadCallback();
		base.CloseMenu();
	}

	public override void Update()
	{
		base.Update();
		if( mExitMenu || mDungeonNeighborhood == null )
		{
			return;
		}

		mDungeonNeighborhood.Update();

		if( mLoginDelay != -1 )
		{
			// Example: OnNotLoggedIn_Yes sets 2; the next Update leaves 1, and the one after
			// reaches 0, resets to -1 and attempts the login.
			if( --mLoginDelay == 0 )
			{
				mLoginDelay = -1;
				mDungeonNeighborhood.AttemptToLogIn();
			}
		}
	}
	void EnableLoadingMessage( bool enabled )
	{
		mFriendsLoadingPopup.Enable( enabled );
	}
	void EnableExitButton( bool enabled )
	{
		UIButton button = mPrefabSprite.ButtonEntry( "Exit" );
		button.Hide( !enabled );
	}

	void OnStateChange( DungeonNeighborhood.State state )
	{
		switch( state )
		{
			case DungeonNeighborhood.State.LoggedIn:
				EnableLoadingMessage( true );
				// Re-enters SetState, so this handler is called again with LoggedIn_Loading before
				// it returns.
				mDungeonNeighborhood.LoadScores();
				break;
			case DungeonNeighborhood.State.LoggedOut:
				if( !MenuManager.IsMenuPopupActive() )
				{
					Popup confirmPopup = Popup.CreateOK( GameText.GetString( GameText.ID.NoInternetConnection ), OnFailOK, false );
				}
				EnableLoadingMessage( false );
				break;
			case DungeonNeighborhood.State.Done:
				EnableLoadingMessage( false );
				// Rows are built only once; if GetFriends was null, mFriendDungeon stays null and
				// a later Done tries again.
				if (mFriendDungeon == null) {
					InitFriendDungeons();
				}
				break; 
			case DungeonNeighborhood.State.Unavailable:
			case DungeonNeighborhood.State.Failed:
				EnableLoadingMessage( false );
				Popup popup = Popup.CreateOK( GameText.GetString( GameText.ID.VisitFriendDungeonLoadFailure ), OnFailOK, false );
				break;
		}
	}
	
	void InputDelegate_VisitButton( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			// Data is the row index set by InitVisitButton, which matches the sorted friend list
			// the rows were built from.
			int friendIndex = ( int )ptr.targetObj.Data;
			System.Collections.Generic.List< DungeonFriend > friends = mDungeonNeighborhood.GetFriends;
			if( friendIndex < friends.Count )
			{
				Popup confirmPopup = Popup.CreateYesNo( GameText.BuildString( GameText.ID.VisitFriendDungeonConfirm, friends[ friendIndex ].name ), OnVisitConfirm, null, false );
				// Carries the index to OnVisitConfirm.
				confirmPopup.mPopupParameter = friendIndex;
			}
		}
	}
	void OnVisitConfirm( Popup popup )
	{
		if( popup != null )
		{
			int friendIndex = ( int )popup.mPopupParameter;
			DungeonFriend friend = mDungeonNeighborhood.GetFriends[ friendIndex ];


			mVisitFriendName = friend.name;

			// Stays hidden until a failed download restores it; a successful download closes the
			// menus instead.
			EnableExitButton( false );
			StartFriendBlobDownload( ref friend.userId );
			
		}
	}
	void OnNotLoggedIn_Yes( Popup popup )
	{
		mLoginDelay = 2;
	}
	void OnFailOK( Popup popup )
	{
		CloseMenu();
	}
	
	void StartFriendBlobDownload( ref string blobKey )
	{
		// Only iPhone and Android download; OnDownloadFromCloudFinished runs later as the
		// callback. Elsewhere the local autosave is copied over the visiting save and the handler
		// runs at once.
		if( Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android )
		{
			CloudStorage.DownloadBlobToFile( blobKey, SaveManager.VisitingSavePath, OnDownloadFromCloudFinished );
			EnableLoadingMessage( true );
			mFriendHashCode = blobKey.GetHashCode();
		} 
		else if( SaveManager.AutoSaveExists )
		{
			File.Copy( SaveManager.AutoSavePath, SaveManager.VisitingSavePath, true );
			OnDownloadFromCloudFinished( true );
		}
	}
	void OnDownloadFromCloudFinished( bool success )
	{
		EnableLoadingMessage( false );
		if( success )
		{
			// A save failing the version check gets a popup whose OK closes this menu.
			if( !SaveData.IsValidateSaveVersion( SaveManager.VisitingSavePath ) )
			{
				Popup popup = Popup.CreateOK( GameText.GetString( GameText.ID.VisitFriendDungeonLoadFailure ), OnFailOK, false );
				return;
			}


			if ( mVisitFriendName.Length > 0)
				GrSingleton<GrFlurry>.instance.VisitedFriend(mVisitFriendName);
			
			GrSingleton<Achievements>.instance.VisitedFriendDungeon(mFriendHashCode);
			
			mFriendHashCode = 0;
			
			MenuManager.instance.CloseAllMenus();
			FloorManager.instance.VisitDungeon();
			
		}
		else
		{
			EnableExitButton( true );
			// No callback, so the menu stays open and another friend can be picked.
			Popup popup = Popup.CreateOK( GameText.GetString( GameText.ID.VisitFriendDungeonLoadFailure ), null, false );
		}
	}

	void InitFriendDungeons()
	{
		SpriteText titleText = mPrefabSprite.SpriteTextEntry( "ptitle" );
		UIButton buttonTemplate = mPrefabSprite.ButtonEntry( "VisitButton" ); 
		buttonTemplate.Text = GameText.GetString( GameText.ID.VisitButton );
		GameObject buttonPrefab = buttonTemplate.gameObject;
		buttonPrefab.transform.position = Vector3.zero;

		string prefabSpriteFloorCount = "FloorCount";
		PackedSprite floorCountTemplate = mPrefabSprite.PackedSpriteEntry( ref prefabSpriteFloorCount );
		GameObject floorCountPrefab = floorCountTemplate.gameObject;
		floorCountPrefab.transform.position = Vector3.zero;

		string prefabSpriteDungeonPiece = "DungeonPiece";
		PackedSprite dungeonPieceTemplate = mPrefabSprite.PackedSpriteEntry( ref prefabSpriteDungeonPiece );

		UIScrollList scrollList = mPrefabSprite.mGob.GetComponentInChildren< UIScrollList >();

		int numFriends = 0;
		System.Collections.Generic.List< DungeonFriend > friends = mDungeonNeighborhood.GetFriends;
		if( friends != null )
		{
			numFriends = friends.Count;

			// Visit10Friends is earned here only on non-English devices or with OpenFeint
			// disabled, and needs 11 or more entries.
			if( GetDeviceLanguageSet.getLanguage() != GetDeviceLanguageSet.Language.English ||
				!Main.instance.OpenFeintEnabled )
			{
				if( numFriends > 10 )
				{
					GrSingleton<Achievements>.instance.earn( Achievements.eType.Visit10Friends, false );
				}
			}

			// With more than one entry, the local player's row takes the live completed-floor
			// count before sorting, so its tower shows current progress.
			if( numFriends > 1 )
			{
				for( int i = 0; i < numFriends; ++i )
				{
					if ( friends[i].isLocalPlayer )
					{
						friends[i].floorCount = FloorManager.instance.NumberOfCompletedFloors();
						break;
					}
				}

				friends.Sort( new FriendSort() );
			}

			// Visit buttons appear only for the OpenFeint neighborhood, and never on the local
			// player's row.
			bool allowVisits = ( mDungeonNeighborhood.GetMenuType == DungeonNeighborhood.Type.OpenFeint );
			mFriendDungeon = new FriendDungeon[ numFriends ];
			for( int i = 0; i < numFriends; ++i )
			{
				GameObject listItemContainer = new GameObject( "ListCon" );
				listItemContainer.AddComponent< UIListItemContainer >();

				mFriendDungeon[ i ] = new FriendDungeon();
				int floorCount = friends[i].floorCount;
				bool isVisitable = ( allowVisits && !friends[i].isLocalPlayer );
				mFriendDungeon[ i ].CreateFriendDungeon( i, floorCount, dungeonPieceTemplate , listItemContainer, isVisitable, friends[i].isLocalPlayer );
				if( isVisitable )
				{
					mFriendDungeon[ i ].InitVisitButton( buttonPrefab, i, InputDelegate_VisitButton );
				}
				mFriendDungeon[ i ].InitFloorCount( floorCountPrefab, floorCount );
				mFriendDungeon[ i ].InitName( titleText, ref friends[ i ].name, ((i & 1) == 1) );
				scrollList.AddItem( listItemContainer );
			}
		}

		// The title served only as the template for the name labels.
		titleText.Hide( true );
	}
}

public class FriendsLoadingPopup
{
	PrefabSprite mPrefabSprite;

	public FriendsLoadingPopup( bool startHidden )
	{
		mPrefabSprite = new PrefabSprite( UIHelper.instance[ UIHelper.SpritePrefab.FriendsLoading ], false );

		SetText( GameText.GetString( GameText.ID.Loading ) );
		if( startHidden )
		{
			Enable( false );
		}
	}
	public void Delete()
	{
		mPrefabSprite.Delete();
		mPrefabSprite = null;
	}
	/// <summary>
	/// Null-guarded so calls after Delete are ignored; SetText is not guarded.
	/// </summary>
	public void Enable( bool enabled )
	{
		if( mPrefabSprite != null)
		{
			mPrefabSprite.Visible = enabled;
		}
	}
	public void SetText( string text )
	{
		mPrefabSprite.SetText( "loadingText" , text );
	}
}

/// <summary>
/// Highest floorCount first (an A with fewer floors returns 1); ties return 0, and List.Sort is
/// unstable, so tied friends can come out in any order.
/// </summary>
class FriendSort : System.Collections.Generic.IComparer< DungeonFriend >
{
	public int Compare( DungeonFriend itemA, DungeonFriend itemB )
	{
		if( itemA.floorCount < itemB.floorCount )
		{
			return 1;
		}
		else if( itemA.floorCount > itemB.floorCount )
		{
			return -1;
		}
		return 0;
	}
}

class FriendDungeon
{
	/// <summary>
	/// kMaxFloors caps the drawn height; kLastVisibleFloor caps which sprite holds the floor-count
	/// badge.
	/// </summary>
	const int kMaxFloors = 48;
	const int kLastVisibleFloor = 43;

	public PackedSprite[] mFloors = null;
	public SpriteText mTextName = null;
	public UIButton mButton = null;


	/// <summary>
	/// Every sprite, plus the button, badge and name label, descends from mFloors[0], so destroying
	/// its GameObject removes them all.
	/// </summary>
	public void Destroy()
	{
		if( mFloors != null )
		{
			UnityEngine.Object.Destroy( mFloors[ 0 ].gameObject );
			mFloors = null;
		}
		mTextName = null;
		mButton = null;
	}

	public void CreateFriendDungeon( int position, int numFloors, PackedSprite prefab, GameObject parent, bool isVisitable, bool isLocalPlayer )
	{
		if( numFloors > kMaxFloors )
		{
			numFloors = kMaxFloors;
		}
		// Example: 5 floors give 7 sprites, with 0 the top, 1 to 5 the floors and 6 the base;
		// above 48, the row draws 48 floors and 50 sprites.
		numFloors += 2; //For Wall and Dirt floors

		mFloors = new PackedSprite[ numFloors ];
		Vector3 pos = new Vector3( 0.0f, -0.1857f, -0.1f );
		Transform prevTransform = null;
		for( int i = 0; i < numFloors; ++i )
		{
			PackedSprite newFloor = PackedSprite.Create( "D1", Vector3.zero );
			newFloor.Copy( prefab );
			newFloor.RenderCamera = UIHelper.instance.mOrthoCamera;
			newFloor.gameObject.layer = 9;
			newFloor.PlayAnim( 0 );

			// Sprite 0 sits in the row container and sprite 1 hangs from it at y -0.1 - height;
			// every later sprite hangs from sprite 1, with sprite 2 at -height, sprite 3 at -2 ×
			// height, and so on.
			if( i == 0 )
			{
				prevTransform = newFloor.transform;
				
				prevTransform.parent = parent.transform;
				prevTransform.localPosition = pos;

				pos.x = 0.0f;
				pos.y = -0.100f; //parent offset
				pos.z = 0.0f;
			}
			else
			{
				newFloor.transform.parent = prevTransform;
				newFloor.transform.localPosition = pos;

				if( i == 1 )
				{
					prevTransform = newFloor.transform;
					prevTransform.parent = mFloors[ 0 ].transform;
					pos.y = 0.0f;
				}
			}
			// The integer Range excludes its maximum, so frames run 0 to 5; the top and base
			// frames are overwritten below.
			int frameIndex = UnityEngine.Random.Range( 0, 6 );
			newFloor.SetCurFrame( frameIndex );

			mFloors[ i ] = newFloor;
			pos.y -= prefab.height;
		}

		int topFrame = 6;
		if( !isLocalPlayer )
		{
			++topFrame;
		}
		mFloors[ 0 ].SetCurFrame( topFrame );
		
		//Last Floor
		int baseFrame = 8;
		mFloors[ numFloors - 1 ].SetCurFrame( baseFrame );

		//Add a little base.
		pos = mFloors[ numFloors - 1 ].transform.localPosition;
		pos.y -= 0.020f;
		mFloors[ numFloors - 1 ].transform.localPosition = pos;
	}
	/// <summary>
	/// Position is zeroed before parenting, then set in the top piece's local space.
	/// </summary>
	public void InitVisitButton( GameObject prefab, int friendIndex, EZInputDelegate del )
	{
		GameObject newButtonObj = UnityEngine.Object.Instantiate( prefab ) as GameObject;
		mButton = newButtonObj.GetComponent< UIButton >();
		mButton.Data = friendIndex;
		mButton.SetInputDelegate( del );
		mButton.transform.position = Vector3.zero;
		mButton.transform.parent = mFloors[ 0 ].transform;
		mButton.transform.localPosition = new Vector3( -0.005f, -0.0745f, -0.100f );
	}
	/// <summary>
	/// Up to 43 floors the badge sits on the lowest floor sprite; for example, 60 floors draws 48,
	/// puts the badge on sprite 43, and the text still reads 60.
	/// </summary>
	public void InitFloorCount( GameObject prefab, int floorCount )
	{
		GameObject floorCountObj = UnityEngine.Object.Instantiate( prefab ) as GameObject;
		PackedSprite floorCountSprite = floorCountObj.GetComponent< PackedSprite >();
		int displayFloorNumber = floorCount;
		if( displayFloorNumber > kLastVisibleFloor )
		{
			displayFloorNumber = kLastVisibleFloor;
		}
		floorCountSprite.transform.position = Vector3.zero;
		floorCountSprite.transform.parent = mFloors[ displayFloorNumber ].transform;
		floorCountSprite.transform.localPosition = new Vector3( 0.072f, 0.0159f, -0.100f );
		SpriteText floorCountText = floorCountObj.GetComponentInChildren< SpriteText >();
		if( floorCountText != null )
		{
			floorCountText.Text = floorCount.ToString();
		}
	}
	/// <summary>
	/// A fresh SpriteText copied from the title template, on the floor sprites' layer and camera,
	/// placed above the top piece.
	/// </summary>
	public void InitName( SpriteText textTemplate, ref string name, bool offsetName )
	{
		GameObject textObject = new GameObject( "ptext" );
		SpriteText text = ( SpriteText )textObject.AddComponent( typeof( SpriteText ) );
		text.Copy( textTemplate );
		text.RenderCamera = UIHelper.instance.mOrthoCamera;
		textObject.gameObject.layer = 9;
			
		text.transform.parent = mFloors[ 0 ].transform;
		text.transform.localPosition = new Vector3( 0.0f, 0.150f, -0.100f );
		text.Text = name;
		mTextName = text;
	}
}
