/*
 * Runs the in-game heads-up display. It builds coin, gem, menu and return buttons and citizen and
 * floor counters from the "Menus/Hud" prefab, rewrites the currency text whenever a balance
 * changes, and handles the Escape and Menu keys. Taps on the buttons become menu openings or
 * camera moves. The citizen count lives in its button's Data field, and mMenuDisplayed keeps the
 * menu button in step with MenuManager. HudNotificationManager keeps an ordered list of
 * notifications and shows the first few on a fixed pool of toggle buttons, one per list index;
 * removing an entry shifts the later ones down a slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * Hud may allow different features to be turned off as requested by a Menu
 */
public class Hud : MonoBehaviour
{
	/// <summary>
	/// Starting vertical offset for TransitionIn: "Upper" starts this far above its rest position
	/// and "Lower" this far below, and both slide to zero.
	/// </summary>
	private const float kHudOffScreenDist = 0.065f;
	public const float kHudTransitionTime = 1.0f;
	
	public GUISkin mSkin = null;
	
	/// <summary>
	/// One slot per HudElements value, indexed by casting the enum to int; InitHud fills every
	/// slot.
	/// </summary>
	private UIButton[] mHudSprites = new UIButton[(int)HudElements.Num];
	private PrefabSprite mPrefabSprite = null;
	/// <summary>
	/// Set by EnableMenuButton to the opposite of its argument, so it is true while the menu button
	/// is hidden because a menu is showing.
	/// </summary>
	private bool mMenuDisplayed = false;
	/// <summary>
	/// The -1 start value makes Update's first comparison differ from any balance other than -1, so
	/// the coin and gem text is written on the first frame.
	/// </summary>
	private int mNumCoins = -1;
	private int mNumGems = -1;
	
	private SpriteText mLoadingText = null;
	
	/// <summary>
	/// Seconds left before the heap text is refreshed; starting at 0 refreshes it on the first
	/// visible frame.
	/// </summary>
	float mHeapDisplayTimer = 0;
	SpriteText mHeapDisplay = null;
	private HudNotificationManager mHudNotificationManager = null;
	
	// Frame Rate Counter Variables
	float mUpdateInterval = 0.5f;
	/// <summary>
	/// Published FPS text, rebuilt by ProcessFPS once per interval and drawn by OnGUI.
	/// </summary>
	string _fpsText = string.Empty;
    /// <summary>
    /// Sum of per-frame frame rates over the current interval; averaged and reset when _timeleft
    /// runs out.
    /// </summary>
    private float _accum = 0.0f;
	private int _frames = 0;
    /// <summary>
    /// Counts down from mUpdateInterval; starting at 0 makes the first ProcessFPS call publish a
    /// value right away.
    /// </summary>
    private float _timeleft = 0.0f;
	/// <summary>
	/// Size and borders of the OnGUI rectangle that holds the FPS label.
	/// </summary>
	private float mDisplayWidth = 100;
	private float mDisplayHeight = 30;
	private float mDisplayBorderY = 30;
	private float mDisplayBorderX = 20;
	/// <summary>
	/// Gates both ProcessFPS in Update and the drawing in OnGUI.
	/// </summary>
	bool _displayFps = false;
	
	/// <summary>
	/// InitHud walks these values from Coin up to Num and looks up each prefab button by the
	/// value's name, so every name except Num must match a button entry in the prefab.
	/// </summary>
	private enum HudElements
	{
		Coin = 0,
		Gem,
		ReturnButton,
		MenuButton,
		CitizenCount,
		FloorCount,
		
		Num
	}
	
	private static Hud s_instance = null;
	/// <summary>
	/// Lazily searches the scene once and caches the result; OnDestroy clears the cache, so the
	/// next access searches again.
	/// </summary>
	public static Hud instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Object.FindObjectOfType(typeof(Hud)) as Hud;
			}
			return s_instance;
		}
	}
	
    void OnDestroy()
    {
		s_instance = null;
    }

    /// <summary>
    /// The instance is set first, so Hud.instance returns this object for the rest of Awake without
    /// a scene search. The notification manager is built last, and the methods that forward to it
    /// need Awake to have finished.
    /// </summary>
    void Awake()
	{
		s_instance = this;
		
		RandomUtils.RandomizeSeed();
		
		MenuManager.instance.Init();
		
		InitHud();
		
		mHudNotificationManager = new HudNotificationManager(UIHelper.instance[UIHelper.SpritePrefab.HudNotifications]);
	}
	
	/*
	 * Initializes the GUI elements of the HUD
	 */
	public void InitHud()
	{
		// InitHud can run more than once, so the earlier prefab instance is destroyed before a new
		// one is made.
		if (mPrefabSprite != null)
		{
			GameObject.DestroyImmediate(mPrefabSprite.mGob);
			mPrefabSprite = null;
		}
		
		// based on a prefab
		GameObject prefabGob = Resources.Load("Menus/Hud", typeof(GameObject)) as GameObject;
		mPrefabSprite = new PrefabSprite(prefabGob, false);
		// True when width/height lies within 0.01 of 0.75. For example, 768x1024 gives exactly
		// 0.75, while 1024x768 gives 1.333 and fails.
		bool isiPad = (Mathf.Abs(((float)Screen.width) / ((float)Screen.height) - 3.0f/4.0f) < 0.01); 
		if (mPrefabSprite != null)
		{
			UIButton buttonEntry = null;
			
			// The root "Hud" entry is pinned to y = 0, keeping its x and z.
			buttonEntry = mPrefabSprite.ButtonEntry("Hud");
			if (buttonEntry != null)
			{
				Vector3 position = buttonEntry.transform.position;
				position.y = 0f;
				buttonEntry.transform.position = position;
			}
			
			for (HudElements type = HudElements.Coin; type < HudElements.Num; ++type)
			{
				// Data stores the element's own enum value, so InputDelegate_MenuButton can cast
				// it back and tell which button was tapped.
				buttonEntry = mPrefabSprite.ButtonEntry(type.ToString());
				buttonEntry.Data = (int)type;
				switch (type)
				{
					// Placed at the right screen edge, pulled in to 98% of the width on a 0.75
					// aspect: 768 px becomes 752.64 px. Start runs before the BoxCollider is read,
					// the collider then grows by 0.05 in x and y, and customCollider is set.
					case HudElements.MenuButton:
						// For wider displays, we may need to move the buttons in from the right edge
						float x = Screen.width;
						if (isiPad)
                        {
							x *= 0.98f;
						}
						Vector3 position = buttonEntry.transform.position;
						position.x = Utils.ScreenXToOrthoCamX(x);
						position.y = 0f;
						buttonEntry.transform.position = position;
					
						buttonEntry.Start();
						BoxCollider collider = buttonEntry.collider as BoxCollider;
						if (collider != null)
						{
							collider.size += new Vector3(0.05f, 0.05f, 0);
						}
						buttonEntry.customCollider = true;
						break;
					
					// Same placement and collider growth as MenuButton, but it starts hidden;
					// ActivateVisitingButton swaps which of the two is shown.
					case HudElements.ReturnButton:
						// For wider displays, we may need to move the buttons in from the right edge
						float x2 = Screen.width;
						if (isiPad)
                        {
							x2 *= 0.98f;
						}
						Vector3 position2 = buttonEntry.transform.position;
						position2.x = Utils.ScreenXToOrthoCamX(x2);
						position2.y = 0f;
						buttonEntry.transform.position = position2;
					
						buttonEntry.Start();
						BoxCollider collider2 = buttonEntry.collider as BoxCollider;
						if (collider2 != null)
						{
							collider2.size += new Vector3(0.05f, 0.05f, 0);
						}
						buttonEntry.customCollider = true;
						buttonEntry.Hide(true);
					break;
					
					// Pinned to the left edge, or inset by 2% of the width on a 0.75 aspect.
					case HudElements.Coin:
						float x3 = 0f;
						if (isiPad)
						{
							x3 = Screen.width * 0.02f;
						}
						Vector3 position3 = buttonEntry.transform.position;
						position3.x = Utils.ScreenXToOrthoCamX(x3);
						position3.y = 0f;
						buttonEntry.transform.position = position3;
					break;
					
					case HudElements.Gem:
					break;
					
					// Starts at "0" in the top row (y = 1) at the left edge; the real count is
					// kept in Data below.
					case HudElements.CitizenCount:
					buttonEntry.spriteText.Start();
					buttonEntry.Text = "0";
					Vector3 position4 = buttonEntry.transform.position;
					position4.x = Utils.ScreenXToOrthoCamX(0);
					position4.y = 1f;
					buttonEntry.transform.position = position4;
					break;
					
					// Placed in the top row at the right edge. Its collider becomes a wide strip
					// to the left: at a 16:9 aspect (1.778) with a button width of 0.2, size.x is
					// 1.778 - 0.4 = 1.378 and center.x is -0.889.
					case HudElements.FloorCount:
					buttonEntry.spriteText.Start();
					buttonEntry.Text = "1";
					Vector3 position5 = buttonEntry.transform.position;
					position5.x = Utils.ScreenXToOrthoCamX(Screen.width);
					position5.y = 1f;
					buttonEntry.transform.position = position5;
					
            		BoxCollider collider5 = buttonEntry.collider as BoxCollider;
					if (collider5 != null)
					{
            			float aspectRatio = ((float)Screen.width) / ((float)Screen.height);
            			Vector3 size = collider5.size;
            			size.x = aspectRatio - buttonEntry.width * 2;
            			collider5.size = size;
						Vector3 collEdit = collider5.center;
						collEdit.x = (-aspectRatio)/2;
            			collider5.center = collEdit;
					}
					break;
				}
				
				// Add input delegate except for resident count
				if (type != HudElements.CitizenCount)
				{
					buttonEntry.AddInputDelegate(InputDelegate_MenuButton);
				}
				
				// Every element gets a slot, including CitizenCount, which gets no input delegate.
				mHudSprites[((int)type)] = buttonEntry;
			}
			
			mHeapDisplay = mPrefabSprite.SpriteTextEntry("debugHeap");
			int citizenCount = 0;
			// Data must hold a boxed int, because HandleGameEvent and GetResidentCount cast it
			// straight back to int.
			mHudSprites[(int)HudElements.CitizenCount].Data = citizenCount;
			mHudSprites[(int)HudElements.MenuButton].Text = GameText.GetString(GameText.ID.Menu);
			Utils.ScaleSpriteText(mHudSprites[(int)HudElements.MenuButton].spriteText);
			
			mLoadingText = mPrefabSprite.SpriteTextEntry("Loading");
			mLoadingText.Text = GameText.GetString(GameText.ID.LoadingSimple);
    		mLoadingText.Hide(true);
			
			// Reset so that the next Update writes the balances onto the freshly built buttons.
			mNumCoins = -1;
			mNumGems = -1;
		}
	}
    
    void Start()
    {
    }
	
	private void OnPopupYes_QuitGame(Popup popup)
	{
		StartCoroutine(WaitAndQuit());
	}

	/// <summary>
	/// Saves first, waits half a second, then sets runInBackground and tears down AInAppPurchase
	/// before quitting.
	/// </summary>
	IEnumerator WaitAndQuit()
	{
		// Extra save when exiting game.
		SaveManager.AutoSave(false);
        yield return new WaitForSeconds(0.5f);
        Application.runInBackground = true;
		AInAppPurchase.Destroy();
        Application.Quit();
	}	
    
    void Update()
    {
		if (_displayFps)
		{
			ProcessFPS();
		}

		// While a menu is up, Escape closes it, except when a popup is showing or the current
		// menu's name starts with "PrincessTask" or "MerchantMenu". With no menu, Escape exits the
		// game and returns, which skips the rest of this frame's update.
		if ( Input.GetKeyDown(KeyCode.Escape) )
		{
			if ( MenuManager.IsMenuActive() ) 
			{
				// Close current menu unless a popup is up
				if ( !MenuManager.IsMenuPopupActive() && !MenuManager.GetCurrentMenu().ToString().StartsWith("PrincessTask") && !MenuManager.GetCurrentMenu().ToString().StartsWith("MerchantMenu"))
				{
					AudioManager.PlayUIEvent("Back");
					MenuManager.GetCurrentMenu().CloseMenu();
				}
			}
			else
			{
				CZalvodorIAPInterface.ExitGame();
				return;
			}
		}
		//Reopen main menu
		else if (Input.GetKeyDown(KeyCode.Menu) && !MenuManager.IsMenuActive() && !MenuManager.IsMenuQueued(UIHelper.MenuPrefab.Main))
		{
			AudioManager.PlayUIEvent("Select");
			MainMenu.SpawnMainMenu();
			mHudSprites[(int)HudElements.MenuButton].SetState(0);
		}
		
		// This Update also drives MenuManager and UIHelper each frame.
		MenuManager.instance.Update();
		UIHelper.instance.UIUpdate();
		
		PlayerData playerData = PlayerData.instance;
		int softMoney  = playerData.SoftMoney;
		// The text is rebuilt only on a change. "N0" adds group separators and no decimals, so
		// 1234567 becomes "1,234,567" under an en-US culture.
		if (softMoney != mNumCoins)
		{
			mNumCoins = softMoney;
			mHudSprites[(int)HudElements.Coin].Text = mNumCoins.ToString("N0");
		}
		
		int hardMoney  = playerData.HardMoney;
		if (hardMoney != mNumGems)
		{
			mNumGems = hardMoney;
			mHudSprites[(int)HudElements.Gem].Text = mNumGems.ToString("N0");
		}
		
		bool isMenuActive = MenuManager.IsMenuActive();
		// When the menu state and mMenuDisplayed disagree, EnableMenuButton brings the button back
		// in line.
		if (mMenuDisplayed && !isMenuActive)
		{
			EnableMenuButton(true);
		}
		else if (!mMenuDisplayed && isMenuActive)
		{
			EnableMenuButton(false);
		}


		if (mHeapDisplay != null)
		{
			bool isHidden = mHeapDisplay.IsHidden();
			// A flag value of 0 hides the heap text and 1 shows it; any other value leaves it as
			// it is.
			int curFlags = Cheat.mFlags[0];
			if (isHidden == false && curFlags == 0)
			{
				mHeapDisplay.Hide(true);
			}
			else if (isHidden && curFlags == 1)
			{
				mHeapDisplay.Hide(false);
			}
			
			// update heap display if visible
			if (mHeapDisplay.IsHidden() == false)
			{
				mHeapDisplayTimer -= Time.deltaTime;
				// Refreshed once a second as "usedHeapKB:monoKB", both values divided by 1024.
				if (mHeapDisplayTimer <= 0)
				{
					mHeapDisplayTimer = 1f;
					var usedHeap = Utils.UsedHeapSize;
					
					// KILOBYTES!
					usedHeap /= 1024;
					var usedHeapMono = NUF.CurrentUsedMemory() / 1024;
					
					mHeapDisplay.Text = usedHeap.ToString() + ":" + usedHeapMono.ToString();
				}
			}
		}
    }
	
	/// <summary>
	/// Averages the frame rate over each interval. At a steady 0.02 s per frame and timeScale 1,
	/// each frame adds 50; after 0.5 s that is 25 frames and 1250 in total, so the text reads
	/// "50.00 FPS".
	/// </summary>
	private void ProcessFPS()
	{
        _timeleft -= Time.deltaTime;
        _accum += Time.timeScale / Time.deltaTime;
        _frames++;

        // Interval ended - update GUI text and start new interval
        if( _timeleft <= 0.0)
        {
            // set fps display text
            float fpsValue = _accum / _frames;
			// Update UI 
            _fpsText = string.Format("{0:F2} FPS",fpsValue);
            _timeleft = mUpdateInterval;
            _accum = 0.0f;
            _frames = 0;
        }		
	}
	
	void OnGUI()
	{			
		if (_displayFps)
		{
			GUI.contentColor = Color.cyan;
			// The group starts at x = mDisplayWidth + mDisplayBorderX (120) and y = Screen.height
			// - 30, and is 100 by 30.
			GUI.BeginGroup(new Rect(mDisplayWidth + mDisplayBorderX, Screen.height - mDisplayBorderY, mDisplayWidth, mDisplayHeight));
			GUILayout.BeginArea(new Rect(0,0, mDisplayWidth, mDisplayHeight));
			GUIStyle style = GUI.skin.GetStyle("Label");
			// This sets the alignment on the current skin's shared Label style, not on a copy.
			style.alignment = TextAnchor.UpperRight;
			GUILayout.Label(_fpsText, style, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
			GUILayout.EndArea();
			GUI.EndGroup();
		}
	}
	
	public void SetVisible(bool visible)
	{
		// Does nothing until InitHud has built the prefab.
		if (mPrefabSprite != null)
		{
			mPrefabSprite.Visible = visible;
			mHudNotificationManager.SetVisible(visible);
		}
	}
	
	public void SetLoadingIndicatorVisible(bool visible)
	{
		if (mLoadingText != null)
		{
			mLoadingText.Hide(!visible);
		}
	}
	
	public bool IsLoadingIndicatorVisible()
	{
		if (mLoadingText != null)
		{
			return !mLoadingText.IsHidden();
		}
		return false;
	}
	
	/// <summary>
	/// Needs child transforms named "Upper" and "Lower" under the prefab root; each one slides back
	/// to zero offset over kHudTransitionTime.
	/// </summary>
	public void TransitionIn()
	{
		if (mPrefabSprite != null)
		{
			if (mPrefabSprite.mGob)
			{
				Transform tr = mPrefabSprite.mGob.transform;
				if (tr)
				{
					StartCoroutine(Utils.Transition(tr.Find("Upper"), kHudTransitionTime, new Vector3(0f, kHudOffScreenDist, 0f), Vector3.zero));
					StartCoroutine(Utils.Transition(tr.Find("Lower"), kHudTransitionTime, new Vector3(0f, -kHudOffScreenDist, 0f), Vector3.zero));
				}
			}
		}
	}
	
	
	public void HandleGameEvent(GameEventHandler.GameMessageBase msg)
	{
		if ( msg.mID == GameEventHandler.MessageID.BuiltAFloor)
		{
			// Shows the floor count minus one: with 5 floors, the text reads "4".
			mHudSprites[(int)HudElements.FloorCount].Text = (FloorManager.instance.GetFloorCount() - 1).ToString();
		}
		else
		if (msg.mID == GameEventHandler.MessageID.ResidentCitizenCountChanged)
		{
			GameEventHandler.IntMsg _msg = (GameEventHandler.IntMsg)msg;
				// Keeps a running total from signed changes, clamped at zero: a count of 2 and a
				// change of -3 gives 0.
				int citizenCount = (int)mHudSprites[(int)HudElements.CitizenCount].Data;
				citizenCount += _msg.mValue;
				if (citizenCount < 0)
				{
					citizenCount = 0;
				}
				mHudSprites[(int)HudElements.CitizenCount].Data = citizenCount;
				mHudSprites[(int)HudElements.CitizenCount].Text = citizenCount.ToString();
		}
	}
	
	public int GetResidentCount()
	{
		return (int)mHudSprites[(int)HudElements.CitizenCount].Data;
	}
	
	/// <summary>
	/// strItem is ignored; this quits the same way OnPopupYes_QuitGame does.
	/// </summary>
	public void ConfirmExitGame(string strItem)
	{
		StartCoroutine(WaitAndQuit());
	}
	
	private void InputDelegate_MenuButton(ref POINTER_INFO ptr)
	{
		CameraScroll cameraScroll = UIHelper.instance.GetCameraScroll;
		CourtYardFloor courtyard = FloorManager.instance.GetCourtYardFloor;
		// Buttons are blocked while a popup is up, while there is no courtyard, while its elevator
		// is active, while the camera is not under the user's control, or while a save is loading.
		bool enableButtons = true;
		// dont allow button presses while the menu is up or while main elevator buttons are not visible
		if (MenuManager.IsMenuPopupActive() ||
		    (courtyard == null) ||
		    courtyard.IsElevatorActive ||
		    !cameraScroll.UserHasControl() ||
		    SaveManager.IsLoadingSavedGame)
		{
			enableButtons = false;
		}
		
		bool isVisiting = FloorManager.instance.IsVisiting;
		HudElements hudType = (HudElements)ptr.targetObj.Data;
		
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if(enableButtons)
			{
				// While visiting, only a tap on the Return button opens the leave-visit popup; a
				// tap on any other button has its event rewritten to NO_CHANGE through the ref
				// parameter.
				if (isVisiting)
				{
					if (hudType == HudElements.ReturnButton && !SaveManager.IsLoadingSavedGame)
						{
						AudioManager.PlayUIEvent("Select");
						Popup.CreateYesNo(GameText.BuildString(GameText.ID.VisitFriendExit, new object[1]{PlayerData.instance.CastleName}), OnExitVisiting_Yes, null, false);
					}
					else
					{
						ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
					}
				}
				else
				{
					switch (hudType)
					{
					case HudElements.MenuButton:
						if (!MenuManager.IsMenuQueued(UIHelper.MenuPrefab.Main))
						{
							ApplicationUtilities.instance.DisplayFeaturedAds(false);
							AudioManager.PlayUIEvent("Select");
							MainMenu.SpawnMainMenu();
							mHudSprites[(int)HudElements.MenuButton].SetState(0);
						}
						break;
					
					// Opens the store if it is not queued. If it is queued but another menu is on
					// top, the store is raised to the top instead.
					case HudElements.Gem:
						if (!MenuManager.IsMenuQueued(UIHelper.MenuPrefab.Store))
						{
							AudioManager.PlayUIEvent("Select");
							new StoreMenu();
						}
						else
						if (MenuManager.GetCurrentMenu() != null &&
						    MenuManager.GetCurrentMenu().mMenuPrefabType != UIHelper.MenuPrefab.Store)
						{
							MenuManager.SetTopMenu(UIHelper.MenuPrefab.Store);
						}
						break;
					
					// Same pattern as Gem, for the bank menu.
					case HudElements.Coin:
						if (!MenuManager.IsMenuQueued(UIHelper.MenuPrefab.Bank))
						{
							AudioManager.PlayUIEvent("Select");
							new BankMenu();
						}
						else
						if (MenuManager.GetCurrentMenu() != null &&
						    MenuManager.GetCurrentMenu().mMenuPrefabType != UIHelper.MenuPrefab.Bank)
						{
							MenuManager.SetTopMenu(UIHelper.MenuPrefab.Bank);
						}
						break;
					
					// Scrolls the camera to height 5 over 0.25 s, but only when no menu is open.
					case HudElements.FloorCount:
						//Camera Shortcut
						if (!MenuManager.IsMenuActive())
						{
							cameraScroll.GoToHeight(5, 0.25f);
						}	
						break;
					}
				}
			}
		}
		else if(!enableButtons || isVisiting)
		{
			if( hudType != HudElements.ReturnButton && isVisiting )
			{
				ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
			}
		}
	}
	
	/*
	 * Enables or Disables the menu button
	 */
	public void EnableMenuButton(bool isEnabled)
	{
		// Tracing it: when the button is shown, mMenuDisplayed is false, so a call with false
		// passes, hides the button and sets the flag to true. A second call with false then
		// returns early, and a call with true shows the button again.
		if ( mMenuDisplayed != isEnabled )	// already displayed, no need to set state
			return;
			
		// While visiting, the Return button is toggled in place of the menu button, together with
		// its text.
		if (FloorManager.instance.IsVisiting)
		{
			mHudSprites[(int)HudElements.ReturnButton].Hide(!isEnabled);
			mHudSprites[(int)HudElements.ReturnButton].spriteText.Hide(!isEnabled);
		}
		else
		{
			mHudSprites[(int)HudElements.MenuButton].Hide(!isEnabled);
			mHudSprites[(int)HudElements.MenuButton].spriteText.Hide(!isEnabled);
		}

		mMenuDisplayed = !isEnabled;
	}
	
	private void OnExitVisiting_Yes(Popup popup)
	{
		FloorManager.instance.ReturnFromDungeonVisit();
	}
	
	public void ActivateVisitingButton(bool isVisiting)
	{
		// Refreshes the localized label and rescales its text, then shows exactly one of the
		// Return and Menu buttons.
		if (isVisiting)
		{
			mHudSprites[(int)HudElements.ReturnButton].Text = GameText.GetString(GameText.ID.Return);
			Utils.ScaleSpriteText(mHudSprites[(int)HudElements.ReturnButton].spriteText);			
			mHudSprites[(int)HudElements.ReturnButton].Hide(false);
			mHudSprites[(int)HudElements.MenuButton].Hide(true);
		}	
		else
		{
			mHudSprites[(int)HudElements.MenuButton].Text = GameText.GetString(GameText.ID.Menu);
			Utils.ScaleSpriteText(mHudSprites[(int)HudElements.MenuButton].spriteText);		
			
			mHudSprites[(int)HudElements.MenuButton].Hide(false);
			mHudSprites[(int)HudElements.ReturnButton].Hide(true);
		}
	}
	
	/// <summary>
	/// These forward to the notification manager, which Awake creates.
	/// </summary>
	public void AddNotification(HudNotificationManager.NotificationType type, int floorNumber = 0, Citizen citizen = null)
	{
		mHudNotificationManager.AddNotification(type, floorNumber, citizen);
	}
	
	public void RemoveNotification(HudNotificationManager.NotificationType type, int floorNumber = 0, Citizen citizen = null)
	{
		mHudNotificationManager.RemoveNotification(type, floorNumber, citizen);
	}
	
	public void RemoveAllNotifications()
	{
		mHudNotificationManager.RemoveAllNotifications();
	}
	
	public void SwapNotificationFloorNumber(int floorNumberA, int floorNumberB)
	{
		mHudNotificationManager.SwapNotificationFloorNumber(floorNumberA, floorNumberB);
	}
	
	/// <summary>
	/// Notification sounds stay off until this is called.
	/// </summary>
	public void EnableNotificationSFX()
	{
		mHudNotificationManager.mEnableSounds = true;
	}
}

public class HudNotificationManager
{
	private const float kSuppressHudNoteSoundTime = 5.0f;
	/// <summary>
	/// Used only as the starting capacity of the list; the list can still grow past it.
	/// </summary>
	private const int kMaxNotifications = 70;	// actual probably ~40?
	
	public enum NotificationType
	{
		NoFloorStock = 0,	// floor with no items
		ReadyToStock,		// floor is fully completed
		Door,				// floor has a locked door
		QuestReady,			// floor has a quest that is Done, or Given and Ready
		ReadyToHatchEgg,	// floor has an active incubator with egg that is ready to hatch
		Pet,				// floor has a pet available to interact with that is ready to respond directly
		UnicornActivate,	// stub since needs special attention
		IncubatingEgg,		// stub since needs special attention
		ReadyToHatchUnicorn,// stub since needs special attention
		FlywacketActivate,  // When there is an available unactivated flywacket.
		Num
	}
	/// <summary>
	/// Fallback slot count, used when the prefab's toggle width is not positive.
	/// </summary>
	private const int kNumVisibleNotifications = 10;
	
	private UIStateToggleBtn[] mUIStateToggleBtn;
	private List<HudNotification> mNotifications;
	private CameraScroll mCameraScroll;
	private bool mVisible = true;
	public bool mEnableSounds = false;
	
	/// <summary>
	/// A floor notification keeps its floor number. A citizen notification stores int.MinValue as
	/// its floor, so a floor search for any other value never matches it.
	/// </summary>
	private class HudNotification
	{
		public NotificationType mType;
		public int mFloorNumber;
		public Citizen mCitizen;
		
		public HudNotification(NotificationType type, int floorNumber)
		{
			mType = type;
			mFloorNumber = floorNumber;
			mCitizen = null;
		}
		
		public HudNotification(NotificationType type, Citizen citizen)
		{
			mType = type;
			mFloorNumber = int.MinValue;
			mCitizen = citizen;
		}
	}
	
	/// <summary>
	/// The slot count fills the screen width. At a 16:9 aspect (1.778) with a toggle width of 0.2,
	/// ceil(8.89) gives 9 slots. Slot 0 reuses the first instance and later slots instantiate new
	/// copies. Slot i sits at x = 0.5 - aspect/2 + w/2 + i*w, so slot 0 is at -0.289 and slot 1 at
	/// -0.089. Data holds the slot index.
	/// </summary>
	public HudNotificationManager(GameObject notificationPrefab)
	{
		GameObject notificationPrefabGob = GameObject.Instantiate(notificationPrefab) as GameObject;
		
		UIStateToggleBtn uiStateToggle = notificationPrefabGob.GetComponent<UIStateToggleBtn>();
		int maxDisplay = kNumVisibleNotifications;
		if (uiStateToggle.width > 0)
		{
			// spread across the whole top width
			maxDisplay = Mathf.CeilToInt(((float)Screen.width / Screen.height) / uiStateToggle.width);
		}
		mUIStateToggleBtn = new UIStateToggleBtn[maxDisplay];
		
		// all spawned prefab are children attach to the same root, so set positions
		for (int i = 0; i < mUIStateToggleBtn.Length; ++i)
		{
			if (notificationPrefabGob == null)
			{
				// all instantiated have the same root, need to clone the destroyed one
				notificationPrefabGob = GameObject.Instantiate(notificationPrefab) as GameObject;
			}
			
			mUIStateToggleBtn[i] = notificationPrefabGob.GetComponent<UIStateToggleBtn>();
			mUIStateToggleBtn[i].AddInputDelegate(this.InputDelegate);
			mUIStateToggleBtn[i].Hide(true);
			mUIStateToggleBtn[i].Data = i;

			// move it into place
			Vector3 position = mUIStateToggleBtn[i].transform.position;
			position.x = 0.5f - ((float)Screen.width) / Screen.height / 2 + mUIStateToggleBtn[i].width / 2 + i * mUIStateToggleBtn[i].width;
			mUIStateToggleBtn[i].transform.position = position;
			notificationPrefabGob = null;
		}
		
		mNotifications = new List<HudNotification>(kMaxNotifications);
		mCameraScroll = UIHelper.instance.mMainCamera.GetComponent<CameraScroll>();
	}
		
	/// <summary>
	/// A non-null citizen makes a citizen notification. The entry is always appended, but a button
	/// shows it only if its index is within the slot count; entries past that wait hidden in the
	/// list until removals move them into range.
	/// </summary>
	public void AddNotification(NotificationType type, int floorNumber, Citizen citizen)
	{
		// Make sound if it's a fresh notification and not currently loading a game. Take visiblity into account.
		if (SaveManager.IsLoadingSavedGame == false && mVisible == true && mEnableSounds)
		{
			AudioManager.PlayThemeEvent("SFXTheme_Princess", "QuestAvailable", false);
		}
		
		HudNotification notification = null;
		if (citizen)
		{
			notification = new HudNotification(type, citizen);
		}
		else
		{
			notification = new HudNotification(type, floorNumber);
		}
		
		// add the notification at the end of the list
		mNotifications.Add(notification);
		
		int mostRecentNotification = mNotifications.Count - 1;
		if (mostRecentNotification < mUIStateToggleBtn.Length)
		{
			// The toggle state index is the NotificationType's int value, so the button's states
			// must follow the enum's order.
			mUIStateToggleBtn[mostRecentNotification].SetState((int)type);
			if (mVisible == true)
			{
				mUIStateToggleBtn[mostRecentNotification].Hide(false);
			}
		}
	}
	
	/// <summary>
	/// Removes only the first match. A floor entry matches when it has no citizen and the same
	/// floor number; a citizen entry matches when the same citizen is passed.
	/// </summary>
	public void RemoveNotification(NotificationType type, int floorNumber, Citizen citizen)
	{
		bool didRemove = false;
		int numNotifications = mNotifications.Count;
		int i = 0;
		for (i = 0; i < numNotifications; ++i)
		{
			HudNotification notification = mNotifications[i];
			
			if (notification.mType == type)
			{
				// check to see if we need floor or citizen based notification removal
				if ((!notification.mCitizen && notification.mFloorNumber == floorNumber) || // floor
				    citizen && notification.mCitizen && notification.mCitizen == citizen)	// citizen
				{
					mNotifications.Remove(notification);
					didRemove = true;
					break;
				}
			}
		}
		
		if (didRemove == true)
		{
			// move all the notifications down one, as needed
			numNotifications = mNotifications.Count;
			// i still holds the removed index. For example, with list [A, B, C] and 3 slots,
			// removing B leaves [A, C]: slot 1 takes C's state and slot 2 is hidden.
			for (; i < mUIStateToggleBtn.Length; ++i)
			{
				if (i < numNotifications)
				{
					mUIStateToggleBtn[i].SetState((int)mNotifications[i].mType);
				}
				else
				{
					mUIStateToggleBtn[i].Hide(true);
				}
			}
		}
	}
	
	public void RemoveAllNotifications()
	{
		// This leaves mVisible false, so later additions stay hidden until SetVisible(true).
		SetVisible(false);
		// removes all notification from the list
		mNotifications.Clear();
	}
	
	public void SwapNotificationFloorNumber(int floorNumberA, int floorNumberB)
	{
		HudNotification notificationA = null;
		HudNotification notificationB = null;
		
		// determining the actual nitification object can TRASH references so always use temps
		for (int i = 0; i < mNotifications.Count; ++i)
		{
			if (mNotifications[i].mFloorNumber == floorNumberA)
			{
				notificationA = mNotifications[i];
			}
			else
			if (mNotifications[i].mFloorNumber == floorNumberB)
			{
				notificationB = mNotifications[i];
			}
		}
		
		if (notificationA != null)
		{
			NotificationType oldTypeA = notificationA.mType;
			
			// Each entry is removed and re-added as a floor notification with the other floor
			// number, so both move to the end of the list and AddNotification may play its sound.
			RemoveNotification(notificationA.mType, notificationA.mFloorNumber, notificationA.mCitizen);
			AddNotification(oldTypeA, floorNumberB, null);
		}
		
		if (notificationB != null)
		{
			NotificationType oldTypeB = notificationB.mType;
			
			RemoveNotification(notificationB.mType, notificationB.mFloorNumber, notificationB.mCitizen);
			AddNotification(oldTypeB, floorNumberA, null);
		}
	}
	
	public void SetVisible(bool visible)
	{
		// Acts only on a change, and only touches slots that hold a list entry.
		if (visible != mVisible)
		{
			for (int i = 0; i < mUIStateToggleBtn.Length; ++i)
			{
				if (i < mNotifications.Count)
				{
					mUIStateToggleBtn[i].Hide(!visible);
				}
				else
				{
					break;
				}
			}

			mVisible = visible;
		}
	}
	
	private void InputDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			int buttonID = (int)ptr.targetObj.Data;
			// A slot index at or past the list count is ignored, which can happen after
			// RemoveAllNotifications.
			if (buttonID < mNotifications.Count)
			{
				HudNotification notification = mNotifications[buttonID];
				
				bool cameraScrollHasControl = mCameraScroll.UserHasControl();
				// go to the camera to there
				if (cameraScrollHasControl && !MenuManager.IsMenuActive())
				{
					AudioManager.PlayUIEvent("Select");
					float heightGoTo;
					if (notification.mCitizen)
					{
						heightGoTo = (notification.mCitizen.CurrentFloor.GetFloorNumber * -FloorManager.kFloorYOffset + FloorManager.kHalfFloorYOffset);
					}
					else
					{
						// Floor 0 uses a fixed height of 7.5. Other floors use floor ×
						// -kFloorYOffset + kHalfFloorYOffset, and a citizen's current floor goes
						// through the same formula.
						if (notification.mFloorNumber == 0)
						{
							heightGoTo = 7.5f;
						}
						else
						{
							heightGoTo = (notification.mFloorNumber * -FloorManager.kFloorYOffset + FloorManager.kHalfFloorYOffset);
						}
					}
					mCameraScroll.GoToHeight(heightGoTo, 0.25f);
				}
			}
			
			// Every tap is rewritten to NO_CHANGE, whether or not the camera moved.
			ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		}
	}
}
