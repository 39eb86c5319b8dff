using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//
// Main
//
// This class represents a collection of top-level stuff.
// Ideally, we can reduce this class to nil.
//
// The pieces are:
// * load saved games on start
// * autosave during the game
// * save the game when the game backgrounds or closes
// * determine & store the current build_tag
//
public class Main : MonoBehaviour
{
	public ZenmetorIap mIAP;

	private GameObject mScreenCover;
	private DynamicValueGrabber mDynamicValueGrabber;
	private FriendsLoadingPopup mLoadingPopup;

	public bool mPushSetFirstTime;

	public string build_tag = "unknown\n";

	private static Main sInstance;

	private bool mOpenFeintEnabled = true;

	/// <summary>
	/// The Java class handle is created once on first access and kept for the life of the process.
	/// </summary>
	private static AndroidJavaClass _utils;
	public static AndroidJavaClass utils
	{
		get
		{
			if (_utils == null)
				_utils = new AndroidJavaClass("com.zenmetor.unity.Utils");
			return _utils;
		}
	}

    // Handler to notice when the game is returned to through a local notification
    private void HandleReturnedToGameThroughLocalNotification(string message)
	{
		CFlurry.LogCustomEvent(
            "LocalNotification",
			message,
			CFlurry.Event.Launch,
			FloorManager.instance.GetFloorDepth());
    }

	public static bool m_enableBackgroundMusic = true;
	public static bool EnableBackgroundMusic
	{
		get { return m_enableBackgroundMusic; }
		set { m_enableBackgroundMusic = value; } 
	}
	
	public static bool m_first = true;

    private void Awake()
	{
		// Find the DynamicValueGrabber, or create it if it is not present
		GameObject grabberObj = GameObject.Find( "DynamicValueGrabber" );
		if( grabberObj )
		{
			mDynamicValueGrabber = grabberObj.GetComponent< DynamicValueGrabber >();
		
			if ( mDynamicValueGrabber != null )
			{
			}
		}
		else
		{
			grabberObj = new GameObject( "DynamicValueGrabber" );
			mDynamicValueGrabber = grabberObj.AddComponent< DynamicValueGrabber >();
		}
	

		
		// Now read in the device's current language and load the correct .txt file:
		if( !GameText.InitGameText( GetDeviceLanguageSet.getLanguage() ))
		{
			GameText.InitGameText( GetDeviceLanguageSet.Language.English );
		}
		
		
		// As a holdover, we simply want to store the instance of IAP
		// somewhere on a gameobject that will never go away, so the callback works.
		mIAP = new GameObject("ZenmetorIap").AddComponent<ZenmetorIap>();
	}

    private void Start()
	{
		SetLoadingPopupEnabled( true );
		SetOverlayEnabled( true );

		GrSingleton<GrFlurry>.create();
		GrSingleton<GrFlurry>.instance.init();

		InitLibraries();
		
		GrSingleton<Achievements>.create();
		
		StartCoroutine( WaitForOpenFeint() );
	}
	
	
	// We need to shut down all our active OS level singletons when the game exits
	private void OnDestroy()
	{
		// A second Main being destroyed must not tear down the singletons still used by the live
		// instance.
		if (this != sInstance) return;
		StopAllCoroutines();
		destroySingletons();
		sInstance = null;
	}
	
	
	private void Update()
	{
        SaveManager.Update();
		BundlePackManager.instance.Update();
	}

	public void ApplicationDidReceiveMemoryWarning()
	{
		FloorManager.instance.ForceUnloadUnusedAssets();
	}

	public bool OpenFeintEnabled
	{
		get { return mOpenFeintEnabled; }
	}

	IEnumerator WaitForOpenFeint()
	{
        // to be safer, let's wait two frames for openfeint to finish loading before proceeding
        while (!mDynamicValueGrabber.IsInitialized)
            yield return new WaitForFixedUpdate();
			
		// Two extra fixed steps after initialization give dependent services time to finish before
		// the flow continues.
		yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        // This is read only after the grabber reports initialized, so remote settings can set the
        // flag before it decides which path to take.
        if (instance.mPushSetFirstTime)     // wait on this check until all remote settings are known
            StartCoroutine(CreateNotificationPopup());
        else
		    StartCoroutine(LoadSavedGame());
	}
    
    #region First Launch Notification Asking
    // Ask the player whether push notifications should be enabled.
    IEnumerator CreateNotificationPopup()
    {
        Popup popup = Popup.CreateYesNo(GameText.GetString(GameText.ID.InitialPushMessage),
                                        this.OnPopupYes_EnablePush, this.OnPopupNo_EnablePush, false);
        popup.mPopupPosition = new Vector3(0.5f, 0.5f, -1.5f);

        // The loading popup would cover the question, so it is hidden until the player answers;
        // both answers turn it back on.
        SetLoadingPopupEnabled(false);

        yield return null;
    }

	// Jump to the Android market to pickup the new version
	void OnPopupYes_ForcedUpdate(Popup popup)
	{
		Application.OpenURL("market://details?id=com.zenmetor.tinydungeon");
	}
	
	// User does not want to update, keeps saying NO to the popup so he will quit the game.
	void OnPopupNo_ForcedUpdate(Popup popup)
	{
		StartCoroutine(WaitAndQuit());
	}

	// Quit after a slight delay so we get a proper autosave
	private IEnumerator WaitAndQuit()
	{
		// Make sure everything is saved
		SaveManager.AutoSave(false);
		
		// Wait half second before quiting
		yield return new WaitForSeconds(0.5f);
		
		// Quit follows a half-second wait so the autosave above has time to write out.
		Application.runInBackground = true;
		AInAppPurchase.Destroy();
		Application.Quit();
	}
	
    void OnPopupYes_EnablePush(Popup popup)
    {
        SetLoadingPopupEnabled(true);
        PlayerData.instance.AllowNotifications = true;
		ANotificationManager.ToggleEnabled(true);
        // Clearing the flag makes LoadSavedGame skip its own notification toggle, since the answer
        // was just applied.
        mPushSetFirstTime = false;
        StartCoroutine(LoadSavedGame());
    }

    void OnPopupNo_EnablePush(Popup popup)
    {
        SetLoadingPopupEnabled(true);
        PlayerData.instance.AllowNotifications = false;
		ANotificationManager.ToggleEnabled(false);
        mPushSetFirstTime = false;
        StartCoroutine(LoadSavedGame());
    }


    #endregion

    private IEnumerator LoadSavedGame()
	{
        // Despite the name, this is true on Android as well as iPhone; other platforms skip
        // loading the save file.
        bool isIphonePlayer = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;

        if( isIphonePlayer )
        {
            GameObject go = new GameObject( "LoadData" );
            SaveData sd = go.AddComponent< SaveData >();
            yield return StartCoroutine( sd.LoadGame( SaveManager.AutoSavePath ));
		
			CZalvodorIAPInterface.CheckBgMusic();
            Destroy( go );
        }
		
		// A missing or empty save leaves no floors, so a new game gets its starting floors here.
		if (FloorManager.instance.GetFloorCount() == 0)
		{
			FloorManager.instance.CreateInitialFloors();
		}

		// We can simply enable saves at this point
        SaveManager.DisableSaves = false;
		
		// Saves are enabled only after the load and initial floors exist, so an autosave cannot
		// overwrite the file with partial state.
		yield return new WaitForFixedUpdate();
		
		MusicManager.instance.StartMusic();
		
		// Enable the camera control
		UIHelper.instance.GetCameraScroll.EnableUserCameraControl();
        
        // Finish any pending transactions from IAP
		mIAP.HandlePendingTransactions();
        
        // Figure out time since last play logged in
        PlayerData.instance.UpdateTimeSinceLastPlay();
        
        // Re-enable notification SFX, which are disabled before we do any checks for sync items
        Hud.instance.EnableNotificationSFX();

		mIAP.RequestProductData();
		
		// When the popup was shown, its handler already applied the choice, so only returning
		// players have it re-applied from saved data.
		if( !instance.mPushSetFirstTime )
	    {
            if (PlayerData.instance.AllowNotifications)
            {
                ANotificationManager.ToggleEnabled(true);
            }
            else
            {
                ANotificationManager.ToggleEnabled(false);
                // Turning notifications off also drops any already shown or queued, so an earlier
                // opt-in leaves nothing behind.
                ANotificationManager.ClearActiveNotifications();
                ANotificationManager.ClearScheduledNotifications();
            }
        }
		
        SetOverlayEnabled(false);
        SetLoadingPopupEnabled(false);
		
		// Pending purchases are requested only after loading and the build tag finish, so purchase
		// callbacks see loaded player data.
		yield return StartCoroutine(GetBuildTag());

        // note that we do not request pending purchases until we are done loading.
        AInAppPurchase.RequestPendingPurchases();
		ApplicationUtilities.instance.CheckForTapJoyGems();
        ApplicationUtilities.instance.StartPlayhavenRequest("non_subscriber");
	}

	private IEnumerator GetBuildTag()
	{
		// This path reads a file from inside the Android package; an empty result keeps the
		// default tag.
		WWW www = new WWW( "jar:file://" + Application.dataPath + "!/assets/build_tag.txt" );
		
		yield return www;
		
		string text = www.text;	
		if ( text.Length > 0 )
		{
			build_tag = text;
		}
	}

	public void SetOverlayEnabled( bool enabled )
	{
		// Both enable and disable are idempotent: a second enable does not stack a second cover,
		// and disabling with none present does nothing.
		if ( enabled && mScreenCover == null )
		{
			mScreenCover = Instantiate(UIHelper.instance[UIHelper.SpritePrefab.ScreenCover]) as GameObject;
		}
		else if ( !enabled && mScreenCover != null )
		{
			Destroy(mScreenCover);
			mScreenCover = null;
		}
	}
	
	public void SetLoadingPopupEnabled( bool enabled )
	{
		// Same idempotent rule as the overlay: at most one loading popup exists at a time.
		if ( enabled && mLoadingPopup == null )
		{
			mLoadingPopup = new FriendsLoadingPopup(false);
			if ( mLoadingPopup != null ) {
				mLoadingPopup.SetText( GameText.GetString( GameText.ID.Loading ));
			}
		}
		else if ( !enabled && mLoadingPopup != null )
		{
			mLoadingPopup.Delete();
			mLoadingPopup = null;
		}
		
	}

	public void PresentForceUpdateAlert()
	{
        NUF.PresentForceUpdateAlert(GameText.GetString(GameText.ID.ForceUpdateTitle),
                GameText.GetString(GameText.ID.ForceUpdateBody),
                GameText.GetString(GameText.ID.ForceUpdateAccept),
                "http://downloads.example/gcs/iphone/iphone.jsp?t=tinydungeon&src=tinydungeon&p=iphone");
	}
	
	public static Main instance
	{
		get
		{
			// The lookup runs only while no instance is cached; OnDestroy resets the cache so a
			// later Main can be found.
			if (sInstance == null)
			{
				sInstance = FindObjectOfType(typeof(Main)) as Main;
			}
			return sInstance;		
		}
	}
	
	private void InitOpenFeint()
	{		
		GrSingleton< Achievements >.create();
		
		if ( GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.English 
			  && mOpenFeintEnabled 
			  && GrOpenFeint.instance == null )
		{
		}
	}
	
	private void InitLibraries()
	{
		ApplicationUtilities.instance.Init();
	}
	
	// We need to shut down all our active OS level singletons when the game exits
	private void destroySingletons()
	{
		// Unload GrFlurry Singleton
		GrSingleton< GrFlurry >.instance.handleDestroy();
		GrSingleton< GrFlurry >.destroy();
		
		// Unload Achievements Singleton
		GrSingleton< Achievements >.destroy();
		
		// Unload the IAP Singleton
		if ( mIAP != null && mIAP.gameObject != null )
		{
			Destroy(mIAP.gameObject);
		}
		
		// Unload DynamicValueGrabber
		if ( mDynamicValueGrabber != null && mDynamicValueGrabber.gameObject != null )
		{
			Destroy(mDynamicValueGrabber.gameObject);
		}
		
	}
	
	public static string SaveFilePath
	{
		get
		{
			// The Android directory lookup runs once and the path is cached for later calls.
			if (dataPath == null)
			{
				using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
					using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
						using(AndroidJavaObject path = jo.Call<AndroidJavaObject>("getDir", "etc" , 0 )) {
							dataPath = path.Call<String>("getPath");
						}
					}
				}
			}
			
			return dataPath;
		}
	}
	
	private static string dataPath = null;
	
	public void CheckSDKBeginMusicSeting( string strEnable )
	{
		// Only the exact string "1" enables sound; any other value, including null, mutes both
		// music and effects.
		if ( strEnable == "1" )
		{
			AudioManager.instance.MusicVolume = 1.0f;
			AudioManager.instance.SFXVolume = 1.0f;
		}
		else
		{
			AudioManager.instance.MusicVolume = 0.0f;
			AudioManager.instance.SFXVolume = 0.0f;
		}
		SaveManager.AutoSave(false);
	}

}
