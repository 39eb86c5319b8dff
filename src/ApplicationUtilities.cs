/*
 * Lazily created MonoBehaviour singleton that wires third-party services to the game: ads, Tapjoy
 * and BrandBoost currency rewards, and Game Center login and achievements. The instance getter
 * builds its own GameObject and sets up notifications on first access, and Init starts the plugin
 * setup once, which sets PluginsInitialized. Tapjoy crediting checks that flag before it does
 * anything. Message-style callbacks update the Game Center login state and the cached achievement
 * list that Achievements.SyncAchievements_GameCenter reads. A featured-ads counter is kept in
 * PlayerPrefs under "FADsF".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages video ad and soft/hard currency services.
/// </summary>
public class ApplicationUtilities : MonoBehaviour
{
	#region Public variables (values)

	public static string kGameCenterFloorLeaderBoard = "TINYDUNGEON_TOWER_HEIGHT";

	#endregion

	#region Properties

	public static ApplicationUtilities instance
	{
		get
		{
			if (s_instance == null)
			{
				// Creating the GameObject with the component type attaches the component;
				// notification setup runs only on this path, once per created instance.
				GameObject go = new GameObject("ApplicationUtilities", typeof(ApplicationUtilities));
				s_instance = go.GetComponent<ApplicationUtilities>();

				ANotificationManager.Init(true, false, "http://notifications.example/PushNotifications/lildungeon/notifications.txt", "LIL_KINGDOM"); // oct 7 11
			}

			return s_instance;
		}
	}

	public static bool HasShutdown { get; private set; }
	#endregion
	
	#region Public methods initialization/updating (algorithm)

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Init()
	{
		// Guards against starting the plugin coroutine twice.
		if (mIsInitialized)
		{
			return;
		}
		
		mIsInitialized = true;

		StartCoroutine(Init3rdPartyPlugins());
	}

	private IEnumerator Init3rdPartyPlugins()
	{
		AAds.SetDebug(false);
		
		// The dynamic value is read only on iPhone or Android; 1 enables PlayHaven, any other
		// value disables it, and a null result keeps the default of true.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			DynamicIntInfo info = DynamicValueGrabber.instance.GetDynamicIntInfo("PlayhavenEnabled", "IntValues", -1);
			if (info != null)
			{
				mPlayhavenEnabled = (info.mValue == 1);
			}
		}

		AAds.BrandBoost.Init(gameObject.name, "zenmetor", "lilkingdom_v1", "lilkingdom");
		
		// A Unity coroutine runs up to its first yield inside StartCoroutine, so this flag is
		// already set when Init returns.
		mPluginsInitialized = true;
					
		yield return null;
	}
	
	public bool PluginsInitialized
	{
		get { return mPluginsInitialized; }
	}

	#endregion
	
	/// <summary>
	/// Expects a plain integer string; System.Convert.ToInt32 throws on anything else. Points are
	/// shown to the player, credited as hard money, then cleared, and a save is scheduled.
	/// </summary>
	void onTapJoyPointsReceived(string info)
	{
		// Success Example: 2384
		int numPoints = System.Convert.ToInt32(info);
		Debug.Log("Unity: onTapJoyPointsReceived: " + numPoints);
		
		Popup.CreateOK(GameText.BuildString(GameText.ID.TapJoyConvertPoints, numPoints), null, false);
		
		PlayerData.instance.AddHardMoney(numPoints, PlayerData.HardMoneySource.TapJoy, "Tapjoy", "CREDIT_TAPJOY_AWARD");
		AAds.TapJoy.ClearPoints();
		
		SaveManager.ScheduleAutoSave();
	}
	
	private void onBrandBoostItemReady(string itemKey)
	{
		// Each ready BrandBoost item credits exactly one unit of hard money.
		PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Unspecified, "BrandBoost", "CREDIT_IN_GAME_AWARD");
		
		CFlurry.LogCustomEvent("BrandBoostEarned", itemKey);
	}

	#region Public methods updating (algorithm)

	public void StartPlayhavenRequest(string type)
	{
	}

	/// <summary>
	/// Starts the delayed play have n request.
	/// </summary>
	/// <returns>The delayed play have n request.</returns>
	/// <param name="type">Type.</param>
	private IEnumerator StartDelayedPlayHavenRequest(string type)
	{
		// Waits one second, then shows the placement only if PlayHaven was enabled by the dynamic
		// value.
		yield return new WaitForSeconds(1.0f);

        if (mPlayhavenEnabled)
        {
			AAds.PlayHaven.ShowPlacement(type);
        }
	}

	void FixedUpdate()
	{
		if (mPluginsInitialized == false)
		{
			return;
		}
	}

	void OnApplicationQuit()
	{
		// Schedules a save and sets HasShutdown; clearing mPluginsInitialized makes later Tapjoy
		// checks return false.
		SaveManager.ScheduleAutoSave();
		HasShutdown = true;
		mPluginsInitialized = false;
	}
	#endregion
	
	#region feature Ads
	// ===============================================================================
	// ===============================================================================
	// feature Ads
	// ===============================================================================
	// ===============================================================================
	#region Public methods showing ads (algorithm)

	/// <summary>
	/// Show banner ad at specified ad position
	/// </summary>
	public void ShowAds(CAdManager.AdPosition adPosition)
	{
	}
	
	/// <summary>
	/// Hide banner ad.
	/// </summary>
	public void HideAds()
	{
	}
	#endregion

	#endregion // feature Ads

	#region GameCenter
	// ===============================================================================
	// ===============================================================================
	// GameCenter
	// ===============================================================================
	// ===============================================================================
	public bool GameCenterIsLoggedIn { get { return mGameCenterLoggedIn; } set { mGameCenterLoggedIn = value; } }

	/// <summary>
	/// Does nothing unless a Game Center login has been reported.
	/// </summary>
	public void GameCenterShowAchievements()
	{
		if (GameCenterIsLoggedIn == false)
		{
			return;
		}

		GameCenterBinding.showAchievements();
	}

	public void PromptGameCenterLogin()
	{
		if (GameCenterIsLoggedIn == true)
		{
			return;
		}
	
		// Only prompts when not already logged in; the outcome arrives through OnPlayerLoggedIn or
		// OnPlayerFailedToLogin.
		GameCenterBinding.authenticateLocalPlayer();
	}

	void OnPlayerLoggedIn() 
	{
		GameCenterIsLoggedIn = true;
	}

	void OnPlayerFailedToLogin(string action)
	{
		GameCenterIsLoggedIn = false;
		// Clearing the cached list makes SyncAchievements_GameCenter return false until the list
		// is fetched again.
		mGameCenterAchievements = null;
	}
	
	void OnPlayerLoggedOut() 
	{
		GameCenterIsLoggedIn = false;
		mGameCenterAchievements = null;
	}
	
	void GameCenterAchievementsLoaded( List<GameCenterAchievement> list )
	{
		// The list is stored before PlayerData is notified so anything it triggers can read
		// mGameCenterAchievements.
		mGameCenterAchievements = list;
		
		PlayerData.instance.OnGameCenterAchievementsLoaded();
	}

	void GameCenterReportAchievementFinished( string identifier )
	{
	}

	void GameCenterReportAchievementFailed( string error )
	{
	}

	#endregion

	#region 3rd Party Displays
	// ===============================================================================
	// ===============================================================================
	// 3rd Party Displays
	// ===============================================================================
	// ===============================================================================

	public int FeaturedAdsCounter
	{
		get { return featuredAdsCounter; }
		set { featuredAdsCounter = value; }
	}
	
	public bool bCanDisplayFeaturedAds
	{
		get { return canDisplayFeaturedAds; }
		set { canDisplayFeaturedAds = value; }
	}

	void showFeaturedAds()
	{
		// Resets the counter to 0, persists it, and blocks further display.
		instance.FeaturedAdsCounter = 0;
		PlayerPrefs.SetInt("FADsF", instance.FeaturedAdsCounter);
		
		// should not display featured ads, until next up screen is displayed
		bCanDisplayFeaturedAds = false;
	}

	public void DisplayFeaturedAds(bool bIncreaseCounter)
	{
		// With a frequency of 8, a counter starting at 0 reaches 8 after eight increments, and the
		// next call resets it through showFeaturedAds. Calls with bIncreaseCounter false below the
		// limit change nothing.
		if (FeaturedAdsCounter >= FeaturedAdsFrequency)
		{
			showFeaturedAds();
		}
		else if (bIncreaseCounter)
		{
			FeaturedAdsCounter++;
			PlayerPrefs.SetInt("FADsF", FeaturedAdsCounter);
			Debug.Log ("** ApplicationUtilities.instance.FeaturedAdsCounter = " + FeaturedAdsCounter);
		}
	}
	#endregion

	#region Tapjoy
	// ===============================================================================
	// ===============================================================================
	// Tapjoy
	// ===============================================================================
	// ===============================================================================
    public bool CheckForTapJoyGems()
	{
		if (PluginsInitialized == false)   // oct 7 11
		{
			return false;
		}

		// get points from server
        uint tapPoints = TapjoyInterface.GetServerTapjoyPoints();
		// Server points are consumed before anything is credited; if consuming fails, the method
		// returns false and the player gets nothing.
		if (tapPoints > 0)
		{
			// decrement points from server, check for errors
	        if (!TapjoyInterface.ConsumeServerTapjoyPoints(tapPoints))
			{
				return false;
			}
			
			// get game currency
			uint displayPoints = TapjoyInterface.ConvertPointsToGameCurrency(tapPoints);	
			
			// display success dialog
			Popup.CreateOK(GameText.BuildString(GameText.ID.TapJoyConvertPoints, displayPoints), null, false);

			// add to player's hard money
			PlayerData.instance.AddHardMoney((int)displayPoints, PlayerData.HardMoneySource.TapJoy, "Tapjoy", "CREDIT_IN_GAME_AWARD");
			// Converted points are credited as hard money, with the uint cast to int, and a save
			// is scheduled so the credit persists.
			SaveManager.ScheduleAutoSave();
			return true;
		}

		return false;
    }
	#endregion

	#region Private variables

	private bool mPlayhavenEnabled = true;
	private int featuredAdsCounter = 0;
	/// <summary>
	/// Number of counted calls before featured ads are shown.
	/// </summary>
	private int FeaturedAdsFrequency = 8;
	private bool canDisplayFeaturedAds = true;
	
	#endregion

	#region Private variables

	private bool mIsInitialized;
	private bool mGameCenterLoggedIn;
	private bool mPluginsInitialized; // oct 7 11
	
	#endregion

	private static ApplicationUtilities s_instance;
	/// <summary>
	/// Null until Game Center delivers a list, and reset to null on logout or failed login.
	/// </summary>
	public List<GameCenterAchievement> mGameCenterAchievements;

} // class ApplicationUtilities
