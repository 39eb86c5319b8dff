/*
 * Holds the scene's UI cameras, a table of sprite prefabs, a vertical screen shake and a fixed
 * pool of floor status icons, and reaches them through a lazily found singleton. Awake takes the
 * CameraScroll from the main camera, starts the atlas manager and fills the icon pool. The shake
 * only advances when some other code calls UIUpdate each frame.
 */
using UnityEngine;

public class UIHelper : MonoBehaviour
{
	public Camera			mMainCamera;
	public Camera			mOrthoCamera;
	public Shader			mUnlitMaskedHueShiftAlpha;

	/// <summary>
	/// Read through the SpritePrefab indexer, so element order must match that enum.
	/// </summary>
	public GameObject[]		mSpritePrebs;

	float					mScreenShakeTimer;
	Vector3					mShakeCamStartPos;
	float					mShakeMin;
	float					mShakeMax;

	CameraScroll				mCameraScroll;

	FloorStatusIcon[]		mFloorStatusIconPool;
	public SpriteAtlasManager	spriteAtlasManager = new SpriteAtlasManager();

	public enum SpritePrefab : int
	{
		HudNotifications = 0,
		ProductStocking,
		FloorText,
		Residents,
		UNUSED,
		FloorUnderConstructionMeter,
		FriendsLoading,
		ThoughtBubble,
		StockStatus,
		ScreenCover,
		ElevatorControls,
		DeliverFloorNumber,
		TapIndicator,
		AllFloorProducts,
		NameBanner,
		TreasureConstruction,
		FloorCoin,
		ThoughtPopup,
		Firecracker,
		Fireworks,
		EarningsFadeOut,

		/// <summary>
		/// Num equals the count of entries before it (21), usable as an array length.
		/// </summary>
		Num
	};

	public enum MenuPrefab : int
	{
		Main = 0,
		Settings,
		Store,
		UpgradeElevator,
		Product,
		Residents,
		Citizen,
		Cheat,
		Bank,
		BuildFloorCheat,
		ProductStocking,
		Job,
		Stats,
		Taxes,
		Hatchery,
		Achievement,
		PrincessTask,
		Collectible,
		Credits,
		ICloud,
		MoveFloor,
		BundlePack,
		Merchant,
		FloorUnderConstruction,
		SelectFloorType,
		SelectSpecialFloor,
		FriendDungeonCompare,
		PrincessTaskHUD,
		EventNotification,
		Popup,
		CharacterDialog,
		BannerMenu,

		Num
	}

	public enum BannerMenuState
	{
		PrincessIcon,
		PrincessEmote
	}

	static private UIHelper	s_instance = null;

    public GameObject this[SpritePrefab prefab]
		{
		get {
			// There is no bounds check, so a value outside the array throws.
			return mSpritePrebs[(int)prefab];
			}
		}

	public CameraScroll		GetCameraScroll { get { return mCameraScroll; } }

	//- Initialization

	public static UIHelper instance
	{
		get 
			{
			// The lookup runs again after OnDestroy clears the field, and returns null with a log
			// if none exists.
			if ( s_instance == null )
				{
				s_instance = FindObjectOfType(typeof(UIHelper)) as UIHelper;

				if ( s_instance == null )
					{
					Debug.Log ("Could not locate UIHelper object");
					}
				}

			return s_instance;
 			}
	}


	public void UIUpdate()
	{

		if ( mScreenShakeTimer > 0.0f )
			{
			mScreenShakeTimer	-= Time.deltaTime;

			// Expiry restores the position saved when the shake began. For example, a 0.5 s shake
			// at 60 fps jitters for about 30 calls.
			if ( mScreenShakeTimer <= 0.0f )
				mMainCamera.transform.localPosition = mShakeCamStartPos;
			else
				UpdateScreenShake();
			}
	}

	
	void UpdateScreenShake()
	{
	Vector3	pos = mMainCamera.transform.localPosition;
	float	rndY = Random.Range( mShakeMin, mShakeMax );

		// Each offset adds to the current position, so offsets build up until the restore.
		pos.y += (float)rndY;
		mMainCamera.transform.localPosition = pos;
	}
	 
	
	public void DoScreenShakeY( float time, float min, float max )
	{
		mShakeMin = min;
		mShakeMax = max;
		// Calling again mid-shake saves the already shifted position as the rest position.
		mShakeCamStartPos = mMainCamera.transform.localPosition;
		mScreenShakeTimer = time;
	}
	

	public FloorStatusIcon GetFreeFloorStatusIcon()
	{
	for ( int i = 0, m = mFloorStatusIconPool.Length; i < m; ++i )
		{
		if ( !mFloorStatusIconPool[i].IsInUse )
			{
			return( mFloorStatusIconPool[i] );
			}
		}

	// Null means all ten icons are in use.
	return( null );
	}

	//-----------------------------------------------------------------------------------------------

	void OnDestroy()
	{
		s_instance = null;
	}

	//-----------------------------------------------------------------------------------------------
	void Awake()
	{
		mCameraScroll = mMainCamera.GetComponent<CameraScroll>();

		spriteAtlasManager.Init();

		CreateFloorStatusIconPool();
	}


	public void CreateFloorStatusIconPool()
	{
	// This is null on the first call from Awake. Later calls destroy each old icon's stocking box
	// before allocating the new icons.
	if ( mFloorStatusIconPool != null )
		{
		for ( int i = 0; i < mFloorStatusIconPool.Length; ++i )
			{
			if ( mFloorStatusIconPool[i] != null && mFloorStatusIconPool[i].mStockingBox != null )
				{
				Destroy( mFloorStatusIconPool[i].mStockingBox.gameObject );
				mFloorStatusIconPool[i] = null;
				}
			}


		mFloorStatusIconPool = null;
		}

	// Preallocate our floor status sprite box
	const int MAX_STATUS_ICONS = 10;

	mFloorStatusIconPool = new FloorStatusIcon[MAX_STATUS_ICONS];

	for ( int i = 0; i < MAX_STATUS_ICONS; ++i )
		mFloorStatusIconPool[i]	= new FloorStatusIcon();
	}

}
