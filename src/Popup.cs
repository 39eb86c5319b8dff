using UnityEngine;

/// <summary>
/// Simple popup menu to say simple messages, or display Yes/No string choices
/// </summary>
public class Popup : BaseMenu
{
	/// <summary>
	/// The order of these values matters: InitPopupSprite treats every type from OK onward as
	/// having an OK button (mPopupType &gt;= PopupType.OK), so a new type placed after OK gets that
	/// wiring too.
	/// </summary>
	public enum PopupType
	{
		Message,
		YesNo,
		OK,
		OKWithGoldButton,
		OKWithGemButton,
		OKWithElevatorButton,
		OKWithGeneralButton,
		CharacterDialog,
		Num
	}
	
	public enum State
	{
		InitPopupSprite,
		WaitForInput,
		Close,
		Die,
	}
	
	public enum BannerMenuType
	{
		None,
		Elevator,
		SpecialFloor,
		HurryConstruction,
		FloorUpgrade,
		EggPurchase,
		MoveInDenizens,
		Collectibles,
		Jester,
		Princess,
		BundlePack
	}
	
	public enum CharacterDialogID
	{
		None = 0,
		Princess,
		Elf,
		Wizard,
		Dwarf,
		Champion,
		Peasant,
		Jester,
		Gem,
		Merchant,
	}
	
	private enum TransitionCallback
	{
		Yes,
	    No,
		MenuButton,
		None
	}
	
	public delegate void PopupDelegate(Popup popup);
	
	/// <summary>
	/// Firework child objects are looked up as "Fireworks0" up to "Fireworks" + (kNumFireworks -
	/// 1).
	/// </summary>
	private const int kNumFireworks = 2;
	
	PopupType mPopupType;
	State mState;
	TransitionCallback mTransitionCallBack;
	string mText;
	string mMenuButtonText;
	string mPercentOffText;
	CharacterDialogID mCharacterDialogID;
	CameraScroll mCamScroll;
	public MusicManager.StingerID mStinger = MusicManager.StingerID.Num;
	/// <summary>
	/// float.MaxValue means no explicit position was given. Only x is tested, so setting x alone is
	/// enough to trigger SetPosition.
	/// </summary>
	public Vector3 mPopupPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	/// <summary>
	/// MenuPrefab.Num means no override, so the prefab is chosen from the popup type.
	/// </summary>
	public UIHelper.MenuPrefab mPrefabOverride = UIHelper.MenuPrefab.Num;
	
	/// <summary>
	/// The meaning depends on the banner: EggPurchase reads 0 or 1 to pick which button is wired,
	/// and BundlePack overwrites it with the index of the "timer0" text entry.
	/// </summary>
	public float mPopupParameter = 0.0f;
	public float mPopupParameter2 = 0.0f;
	/// <summary>
	/// Credited once, when the sprite is built, and only if positive.
	/// </summary>
	public int mHardCurrenyParameterOnOpen = 0;
	public string mHardCurrencyAwardDescription = "unknown";
	public Citizen mPopupCitizenParameter;
	public Floor mPopupFloorParameter;
	public string mPopupSoundTheme,mPopupSoundEvent;
	public float mInitDelay = 0.0f;
	public bool mShowLoadingIcon = false;
	public bool mRemainOpenAfterMenuButton = false;
	
	private bool mIsTransitioningIn = true;
	
	// Sliding menu
	
	private const float kMinFireworkDelay = 0.15f;
	private const float kMaxFireworkDelay = 0.65f;
	
	private const float kSlidingMenuVisibilityTime = 10.0f;
	
	private bool mIsSlideInMenu = false;
	public bool mLaunchFireworks = false;
	private float mSlideMenuVisibilityTimer = 0;
	/// <summary>
	/// Starts at 0, so the first firework launches on the first WaitForInput frame.
	/// </summary>
	private float mStateTimer;
	private int mFireworksLaunched;
	
	public BannerMenuType mBannerMenuType = BannerMenuType.None;
	
	public bool mIsForcedUpdatePopup = false;

	public ActiveBundlePack mActiveBundlePack = null; // set by the BundlePackManager when finalizing the SlideInPopup for a bundle
	
	// -------------------------------------------------------	
	PopupDelegate mDelegateOnYes;
	PopupDelegate mDelegateOnNo;
	PopupDelegate mDelegateOnMenuButton;
	PopupDelegate mDelegateOnClose;
	
	
	/// <summary>
	/// A slide-in popup always goes to the slide-in list and ignores queuePopup. Otherwise false
	/// shows it now and true puts it at the back of the queue.
	/// </summary>
	public Popup( string text, PopupDelegate onYes, PopupDelegate onNo, PopupType type, bool queuePopup = false, bool slideInPopup = false )
	{
		mText = text;		
		mDelegateOnYes = onYes;
		mDelegateOnNo = onNo;
		mPopupType = type;
		mState = State.InitPopupSprite;
		mTransitionCallBack = TransitionCallback.None;
		mIsSlideInMenu = slideInPopup;
		
		if( slideInPopup )
		{
			MenuManager.instance.AddSlideInMenu( this );
		}
		else if( queuePopup == false )
			MenuManager.instance.AddMenu(this);
		else
			MenuManager.instance.QueueMenu(this);
	}
	
	public void SetCharacterID( CharacterDialogID charID )
	{
		mCharacterDialogID = charID;
	}
	
	/// <summary>
	/// Creates a popup that has text and no buttons
	/// </summary>
	/// <param name="text"> Text to display</param>
	public static Popup CreateMessage( string text, bool queuePopup = false, bool showLoadingIcon = false )
	{
		return new Popup( text, null, null, PopupType.Message, queuePopup, false )
		{
			mShowLoadingIcon = showLoadingIcon,
		};
	}
	
	/// <summary>
	/// Creates a popup where the user can press yes or no buttons.
	/// </summary>
	/// <param name="text"> Text to display</param>
	/// <param name="onYes">The function to call when yes is pressed</param>
	/// <param name="onNo">The function to call when no is pressed</param>
	/// <param name="queuePopup">Set to true if this popup should be added at the end of the popup queue. False will put it at the front of the queue</param>
	public static Popup CreateYesNo( string text, PopupDelegate onYes, PopupDelegate onNo = null, bool queuePopup = false )
	{
		Popup popup = new Popup( text, onYes, onNo, PopupType.YesNo, queuePopup, false );
		return popup;
	}
	
	/// <summary>
	/// Creates a popup where the user can press ok to close the popup.
	/// </summary>
	/// <param name="text"> Text to display</param>
	/// <param name="onYes">The function to call when pressing ok</param>
	/// <param name="queuePopup">Set to true if this popup should be added at the end of the popup queue. False will put it at the front of the queue</param>
	public static Popup CreateOK( string text, PopupDelegate onYes=null, bool queuePopup = false )
	{
		Popup popup = new Popup( text, onYes, null, PopupType.OK, queuePopup, false);
		return popup;
	}
	
	/// <summary>
	/// Creates a banner menu that has a Yes, Accept, or Continue button along with a menu button.
	///		Note:	You must pass in PopupType.OKWithGeneralButton in order to get the "Yes" button
	///				oddly, since that is also used for the Jester Dialogs.
	/// </summary>
	/// <param name="text"> Text to display</param>
	/// <param name="onYes">The function to call when pressing the yes button</param>
	/// <param name="queuePopup">Set to true if this popup should be added at the end of the popup queue. False will put it at the front of the queue</param>
	public static Popup CreateBannerMenu( string text, string menuButtonText, PopupDelegate onYes, PopupDelegate onMenuButton, PopupType popupType, BannerMenuType bannerType, bool queuePopup = false )
	{
		Popup popup = new Popup( text, onYes, null, popupType, queuePopup, false );
		popup.mPrefabOverride = UIHelper.MenuPrefab.BannerMenu;
		popup.mBannerMenuType = bannerType;
		popup.mMenuButtonText = menuButtonText;
		popup.mDelegateOnMenuButton = onMenuButton;
		switch( bannerType )
		{
		case Popup.BannerMenuType.Jester:				popup.SetCharacterID( Popup.CharacterDialogID.Jester ); break;
		}
		return popup;
	}
	
	public static Popup CreatePurchaseReminderSlideInMenu( string text, string menuButtonText, PopupDelegate onYes, PopupDelegate onMenuButton, PopupType popupType, BannerMenuType bannerType, bool queuePopup = false )
	{
		Popup popup = new Popup( text, onYes, null, popupType, queuePopup, true );
		popup.mPrefabOverride = UIHelper.MenuPrefab.BannerMenu;
		popup.mBannerMenuType = bannerType;
		popup.mMenuButtonText = menuButtonText;
		popup.mDelegateOnMenuButton = onMenuButton;
		switch( bannerType )
		{
		case Popup.BannerMenuType.Jester:				popup.SetCharacterID( Popup.CharacterDialogID.Jester ); break;
		}
		return popup;
	}
	
	/// <summary>
	/// Creates a banner menu that allows you to pick from various banner menu types.
	/// Note:	To get the Yes button you need to pass in popupType = PopupType.OK, but
	///			the player can still close the menu.
	/// </summary>
	/// <param name="text"> Text to display</param>
	/// <param name="onYes">The function to call when pressing the yes button</param>
	/// <param name="queuePopup">Set to true if this popup should be added at the end of the popup queue. False will put it at the front of the queue</param>
	public static Popup CreateOKWithMenuButton( string text, string menuButtonText, PopupDelegate onYes, PopupDelegate onMenuButton, PopupType popupType, bool queuePopup = false )
	{
		Popup popup = new Popup( text, onYes, null, popupType, queuePopup, false );
		popup.mMenuButtonText = menuButtonText;
		popup.mDelegateOnMenuButton = onMenuButton;
		return popup;
	}
	
	public static Popup CharacterDialog( string text, PopupDelegate onYes, CharacterDialogID characterID )
	{
		// Character dialogs are always queued, never shown ahead of the current menu.
		Popup popup = new Popup( text, onYes, null, PopupType.CharacterDialog, true, false );
		popup.mCharacterDialogID = characterID;
		return popup;
	}
	
	/// <summary>
	/// Creates a popup where the user can press ok to close the popup. Also the popup will be
	/// put into the queue once called, and will open once it gets to the front.
	/// </summary>
	/// <param name="text"> Text to display</param>
	public static Popup QueueOK( string text)
	{
		Popup popup = new Popup( text, null, null, PopupType.OK, true, false);
		return popup;
	}
	
	/// <summary>
	/// The first call ends the slide-in and starts the visibility countdown. Any later call comes
	/// from TransitionOut finishing and closes the popup, so its delegates run.
	/// </summary>
	public void OnTransitionFinished()
	{
		if( mIsTransitioningIn )
		{
			mIsTransitioningIn = false;
			mSlideMenuVisibilityTimer = kSlidingMenuVisibilityTime;
		}
		else
		{
			Close();
		}
	}
	
	public void TransitionIn()
	{
		if( mPrefabSprite == null || mPrefabSprite.mGob == null )
			return;
		
		Transform trans = mPrefabSprite.mGob.transform;
		
		// Parks the sprite at y 1.25 first, so the slide runs from 1.25 down to 0.95 over 1.0.
		trans.localPosition = new Vector3( trans.localPosition.x, 1.25f, trans.localPosition.z );
		
		if( trans )
			Main.instance.StartCoroutine( Utils.TransitionPopup( this, trans, 1.0f, new Vector3( trans.localPosition.x, 1.25f, trans.localPosition.z ), new Vector3( trans.localPosition.x, 0.95f, trans.localPosition.z ) ) );

	}
	
	public void TransitionOut()
	{
		if( mPrefabSprite == null || mPrefabSprite.mGob == null )
			return;
		
		mPrefabSprite.SetButtonVisible( "GeneralButton", false );
		
		Transform trans = mPrefabSprite.mGob.transform;
		
		if( trans )
			Main.instance.StartCoroutine( Utils.TransitionPopup( this, trans, 1.0f, trans.localPosition, new Vector3( trans.localPosition.x, 1.25f, trans.localPosition.z ) ) );
	}
	
	public override void Update ()
	{
		base.Update();
		
		// While the delay runs, nothing below happens: no sprite, no timers, no Escape handling.
		// The HUD menu button is disabled again on every frame of the delay.
		if( mInitDelay > 0.0f )
		{
			Hud.instance.EnableMenuButton(false);
			mInitDelay -= Time.deltaTime;
			return;
		}
		
		// Count down how long a sliding in menu stays on the screen
		if( mSlideMenuVisibilityTimer > 0.0f && Visible == true )
		{
	        mSlideMenuVisibilityTimer -= Time.deltaTime;
			
			if( mSlideMenuVisibilityTimer <= 0.0f )
				TransitionOut();
		}
		
		switch( mState )
		{
		case State.InitPopupSprite:
			UIHelper.MenuPrefab popupMenuToLoad = UIHelper.MenuPrefab.Popup;
			
			if( mPrefabOverride != UIHelper.MenuPrefab.Num )			// Prefab Override takes priority
				popupMenuToLoad = mPrefabOverride;
			else if( mPopupType == PopupType.CharacterDialog )			// Character Dialog menus
				popupMenuToLoad = UIHelper.MenuPrefab.CharacterDialog;
			
			// The prefab must be loaded before InitPopupSprite, which reads its sprites, texts and
			// buttons.
			InitPrefab( popupMenuToLoad );
			
			InitPopupSprite();
			
			if( mIsSlideInMenu )
				TransitionIn();
			
			if( mShowLoadingIcon )
				HideLoadingIcon( false );
			
			// The state leaves InitPopupSprite here, so the sounds, position and currency award
			// below run once per popup.
			mState = State.WaitForInput;
			
			if( ( mPopupSoundTheme != null ) && ( mPopupSoundEvent != null ) )
				AudioManager.PlayThemeEvent( mPopupSoundTheme, mPopupSoundEvent, false );
			
			if( mStinger != MusicManager.StingerID.Num )
			{
				MusicManager.instance.PlayerStinger(mStinger);
			}
			
			if( mPrefabSprite != null && mPopupPosition.x != float.MaxValue)
			{
				mPrefabSprite.SetPosition(mPopupPosition);
			}
			
			if( mHardCurrenyParameterOnOpen > 0 )
			{
				PlayerData.instance.AddHardMoney( mHardCurrenyParameterOnOpen, PlayerData.HardMoneySource.Unspecified, mHardCurrencyAwardDescription, "CREDIT_IN_GAME_AWARD" );
			}
			
			break;
		case State.WaitForInput:
			if( mLaunchFireworks )
			{
				mStateTimer -= Time.deltaTime;
				if( mStateTimer <= 0.0f )
				{
					LaunchFirework();
					// Each later firework waits a random 0.15 to 0.65 seconds. LaunchFirework
					// stops after kNumFireworks, so the timer keeps running with no effect.
					mStateTimer = Random.Range( kMinFireworkDelay, kMaxFireworkDelay );								
				}
			}
			else if( mBannerMenuType == BannerMenuType.BundlePack && mActiveBundlePack != null )
			{
				float remainingTime = mActiveBundlePack.TimeRemaining();
				// float.MaxValue means the pack has no expiry, so no timer text is shown.
				if( remainingTime != float.MaxValue )
				{
					// Once the pack has expired, the timer shows zero and the menu closes without
					// running yes or no delegates.
					if( remainingTime < 0.0f )
					{
						remainingTime = 0.0f;
						CloseMenu();
					}
					string timeString = Utils.TimeToStringWithColons( remainingTime, true );
					// The text is written only when it changes, to avoid rebuilding the sprite
					// text every frame.
					if( mPrefabSprite.mSpriteText[ (int)mPopupParameter ].Text != timeString )
						mPrefabSprite.mSpriteText[ (int)mPopupParameter ].Text = timeString;
				}
			}
			break;
		case State.Close:
			HandleClose();
			break;
		case State.Die:
			break;
		}
		
		// Only non-banner popups react to Escape, and only if they contain a button named "No". A
		// YesNo popup treats Escape as No; every other type treats it as Yes.
		if( Input.GetKeyDown( KeyCode.Escape ) &&
			mBannerMenuType == BannerMenuType.None )
		{
			foreach( UIButton btn in mPrefabSprite.mButtons )
			{
				if( btn.name == "No" )
				{
		            Debug.Log( "Closing popup" );
					AudioManager.PlayUIEvent("Back");
					if( mPopupType == PopupType.YesNo )		
						mTransitionCallBack = TransitionCallback.No;
					else
						mTransitionCallBack = TransitionCallback.Yes;
					HandleClose();
				}
			}
		}
	}
	
	void LaunchFirework()
	{
		// mFireworksLaunched advances even when the "Fireworks" child is missing, so a missing
		// anchor still uses up one launch.
		if( mFireworksLaunched < kNumFireworks )
		{
			Transform sparkle = mPrefabSprite.mGob.transform.Find( "Fireworks" + mFireworksLaunched );
			if( sparkle )
			{
				AudioManager.PlayThemeEvent( "SFXTheme_Princess", "Fireworks", false );
				
				Object.Instantiate( CitizenManager.instance.mEffectPrefabs[ 4 ], sparkle.position, sparkle.rotation );	
			}
			mFireworksLaunched++;
		}
	}
	
	public void HideLoadingIcon(bool b)
	{
		// A null here is probably a result of the
		// HideLoadingIcon() being called after the popup is closed.
		if(mPrefabSprite == null)
		{
			return;
		}

		foreach( PackedSprite p in mPrefabSprite.mPackedSprites )
		{
			if( p.name == "Loading" )
			{
	            p.Hide( b );
				return;
			}
		}
	}
	
	public void SetText(string text)
	{
		if(mPrefabSprite != null)
		{
			mText = text;
	        mPrefabSprite.SetText("Text", Color.black + mText );
	    }
	}
	
	void InitPopupSprite()
	{
		// Non-banner popups start at index 1, so the first packed sprite is never hidden for them.
		int i = (mBannerMenuType == BannerMenuType.None ) ? 1 : 0;
		for( ; i < mPrefabSprite.mPackedSprites.Length; i++ )
		{
			PackedSprite packedSprite = mPrefabSprite.mPackedSprites[i];
			if( packedSprite.name == "AlphaBehindMenu" )
				continue;			// Don't want to hide the alpha, that's important
			
			if( mBannerMenuType == BannerMenuType.None && (packedSprite.name == "FrameTop" || packedSprite.name == "FrameBottom") )
				continue;
			
			// For MoveInDenizens the starburst stays visible, to carry the percent-off text.
			if( !(mBannerMenuType == BannerMenuType.MoveInDenizens && packedSprite.name == "MenuStarburst") )
				mPrefabSprite.HideWithParticle( packedSprite, true );
		}
		
		foreach( SpriteText s in mPrefabSprite.mSpriteText )
		{
			if( s.name == "Text" )
			{
	            s.Text = Color.black + mText;
			}
			else
			{
				switch( mPopupType )
				{
				case PopupType.OKWithGoldButton:
					if( s.name == "GetText" )
					{
						s.Text = GameText.GetString(GameText.ID.GetGold);
						continue;
					}
					break;
				case PopupType.OKWithGemButton:
					if( s.name == "GetText" )
					{
	            		s.Text = GameText.GetString( GameText.ID.GetGems );
						continue;
					}
					break;
				case PopupType.OKWithElevatorButton:
					if( s.name == "GetText" )
					{
						// Banner menus keep the prefab's own GetText, but the entry still counts
						// as matched, so it is not hidden.
						if( mPrefabOverride != UIHelper.MenuPrefab.BannerMenu )
						{
	            			s.Text = mMenuButtonText;
						}
						continue;
					}
					break;
				case PopupType.OKWithGeneralButton:
					if( s.name == "ButtonText" )
	            	{
	            		s.Text = mMenuButtonText;
						Utils.ScaleSpriteText( s );
						continue;
	            	}
					else if( (mBannerMenuType == BannerMenuType.MoveInDenizens) && ( s.name == "starburst1" ) )
					{
						// Example: a move-in cost of 10 gives residentPrice 50. With dynamicPrice
						// 8, percentOff = 100 - 8 / 50 * 100 = 84. Without pricing info, 8 is
						// assumed.
						int residentPrice = ResidentsMenu.GetMoveInCost() * 5;
						
						PricingInfo pricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo( "FullMoveInPrice", "OtherPricing", -1 );
						int dynamicPrice = (pricingInfo != null) ? pricingInfo.GetCurrentCost() : 8;
						
						// Clamped to 1 to avoid dividing by zero. The int cast truncates the
						// result toward zero.
						if(residentPrice < 1)
							residentPrice = 1;
	            		int percentOff = (int)(100.0f - ((float)dynamicPrice / (float)residentPrice) * 100.0f);
	            		s.Text = GameText.BuildString( GameText.ID.PercentOff, percentOff.ToString() );
						Utils.ScaleSpriteText( s );
						continue;
					}
					else if( ( mBannerMenuType != BannerMenuType.Jester ) && ( mBannerMenuType != BannerMenuType.Princess )  &&
						( mBannerMenuType != BannerMenuType.None ) && s.name == "ShortText" )
					{
						s.Text = mMenuButtonText;
						continue;
					}
					break;
				}
	            // Any text entry not claimed above is hidden.
	            s.Hide(true);
			}
		}
		
		foreach( UIButton button in mPrefabSprite.mButtons )
		{
			// Slide-in menus never show the Yes, No or OK buttons.
			if( mIsSlideInMenu )
			{
				if( button.name == "Yes" || button.name == "No" || button.name == "OK" )
				{
					button.Hide(true);
					continue;
				}
			}
			
			// For OK and every later type, an OK button is wired. What it does depends on the
			// bannerMenu test in InputDelegate_PopupButton.
			if( mPopupType >= PopupType.OK && button.name == "OK" )
			{
				button.AddInputDelegate( InputDelegate_PopupButton );
			}
			else
			{
				// Buttons whose name contains "BannerMenu" stay visible on banners but get no
				// input delegate from here.
				if( mBannerMenuType != BannerMenuType.None && button.name.Contains( "BannerMenu" ) )
					continue;
				
				switch( mPopupType )
				{
				case PopupType.YesNo:
					if( button.name == "Yes" || button.name == "No" )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					break;
				case PopupType.OKWithGoldButton:
					if( button.name == "GoldButton" )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					break;
				case PopupType.OKWithGemButton:
					if( button.name == "GemButton" )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					break;
				case PopupType.OKWithElevatorButton:
					if( button.name == "ElevatorButton" )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					break;
				case PopupType.OKWithGeneralButton:
					if( button.name == "CitizenButton" && mBannerMenuType == BannerMenuType.MoveInDenizens )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "HurryButton" && mBannerMenuType == BannerMenuType.HurryConstruction )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "SpecialButton" && mBannerMenuType == BannerMenuType.SpecialFloor )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "CollectibleButton" && mBannerMenuType == BannerMenuType.Collectibles )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "UpgradeButton" && mBannerMenuType == BannerMenuType.FloorUpgrade )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "EggButton" && mBannerMenuType == BannerMenuType.EggPurchase && mPopupParameter == 0.0f )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "UnicornIcon" && mBannerMenuType == BannerMenuType.EggPurchase && mPopupParameter == 1.0f )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					else if( button.name == "GeneralButton" && mBannerMenuType == BannerMenuType.None )
					{
						button.AddInputDelegate( InputDelegate_PopupButton );
						continue;						
					}
					break;
				}
	            // Any button not claimed for this type is hidden.
	            button.Hide(true);
			}
		}
		
		if( mBannerMenuType == BannerMenuType.BundlePack && mActiveBundlePack != null )
		{
			// Only the button matching the bundle item is shown and wired. If it has no name or no
			// button, the pack shows no buy button.
			string bundlePackButtonName = BundlePackManager.BundleItemToButtonName( mActiveBundlePack.BundleItem );
			if( bundlePackButtonName != null )
			{
				UIButton bundlePackButton = mPrefabSprite.ButtonEntry( bundlePackButtonName );
				if( bundlePackButton != null )
				{
					bundlePackButton.Hide(false);
					bundlePackButton.AddInputDelegate( InputDelegate_PopupButton );
				}
			}

			SpriteText title = mPrefabSprite.SpriteTextEntry( "title0" );
			string title_text = GameText.GetString( mActiveBundlePack.BundleTitle ) + " - " + ZenmetorIap.GetProductPriceString( mActiveBundlePack.BundlePack.mIAP );
			title.Text = title_text;
			title.Hide( false );
			
			GetDeviceLanguageSet.Language curLang = GetDeviceLanguageSet.getLanguage();
			if (curLang != GetDeviceLanguageSet.Language.English)
			{
				// Non-English titles wider than 0.49 are shrunk to about 0.48 (a 0.01 margin).
				// English titles are left as they are.
				float targetWidth = 0.49f;
				float titleWidth = title.TotalWidth;
				if (titleWidth > targetWidth)
				{
					float charSizeModifier = (targetWidth - 0.01f) / title.GetWidth(title_text);
					if (charSizeModifier < 1.0f)
						title.SetCharacterSize(title.characterSize * charSizeModifier);
				}
			}

			int bundleTimeTextIndex = mPrefabSprite.GetTextEntryIndex( "timer0" );
			// Stored so that Update can refresh the same entry each frame.
			mPopupParameter = bundleTimeTextIndex;
			float remainingTime = mActiveBundlePack.TimeRemaining();
			if( remainingTime != float.MaxValue )
			{
				title_text = Utils.TimeToStringWithColons( remainingTime, true );
				mPrefabSprite.mSpriteText[ bundleTimeTextIndex ].Hide( false );
				mPrefabSprite.mSpriteText[ bundleTimeTextIndex ].Text = title_text;
			}

			string discountString = mActiveBundlePack.DiscountString();
			if( discountString != null )
			{
				// title_text is reused as the name passed by ref to the lookup.
				title_text = "MenuStarburst";
				PackedSprite ps = mPrefabSprite.PackedSpriteEntry( ref title_text );
				mPrefabSprite.HideWithParticle( ps, false );
				SpriteText starburst = mPrefabSprite.SpriteTextEntry( "starburst1" );
				starburst.Hide( false );
				starburst.Text = discountString;
				Utils.ScaleSpriteText( starburst );
			}
		}
				
		// Hide here only, to preserve the functionality that existed before
		if( mIsSlideInMenu )
		{
			foreach( UIStateToggleBtn t in mPrefabSprite.mToggleButtons )
			{
				if( t.name == "Portrait" )
				{
					t.Hide( true );
				}
			}
		}
		
		if( mPopupType == PopupType.CharacterDialog || mBannerMenuType == BannerMenuType.Jester || mBannerMenuType == BannerMenuType.Princess )
		{
			// Disable the particle emitter if it's there; only the Gem portrait enables it
			ParticleEmitter activeParticleEmitter = mPrefabSprite.mGob.GetComponentInChildren<ParticleEmitter>();
			if( activeParticleEmitter != null && activeParticleEmitter.name == "Sparkle" )
				activeParticleEmitter.enabled = false;
			else
				activeParticleEmitter = null;
			
			foreach( UIStateToggleBtn t in mPrefabSprite.mToggleButtons )
			{
				if( t.name == "Portrait" )
				{
					// Princess and None are not listed, so the portrait keeps its current state
					// for them.
					switch( mCharacterDialogID )
					{
					case CharacterDialogID.Champion:	t.SetState( 3 ); break;
					case CharacterDialogID.Dwarf:		t.SetState( 4 ); break;
					case CharacterDialogID.Elf:			t.SetState( 1 ); break;
					case CharacterDialogID.Wizard:		t.SetState( 2 ); break;
					case CharacterDialogID.Peasant:		t.SetState( 5 ); break;
					case CharacterDialogID.Jester:		t.SetState( 6 ); break;
					case CharacterDialogID.Gem:			t.SetState( 7 ); 
						if( activeParticleEmitter != null )
							activeParticleEmitter.enabled = true;
						break;
					case CharacterDialogID.Merchant:	
						// The Merchant portrait is moved to a fixed local position before its
						// state is set.
						Vector3 localPos = t.transform.localPosition;
						localPos.x = -0.2442255f;
						localPos.y = 0.0f;
						t.transform.localPosition = localPos;
						t.SetState( 8 ); 
						break;
					}
				}
				else
				{
					t.Hide( true );
				}
			}
			
			// Only the Merchant dialog gets a working No button.
			if( mPopupType == PopupType.CharacterDialog && mCharacterDialogID == CharacterDialogID.Merchant )
			{
				UIButton no = mPrefabSprite.ButtonEntry( "No" );
				no.AddInputDelegate( InputDelegate_PopupButton );
				no.Hide( false );
			}
		}
	}
	
	void HandleClose()
	{
		// Sparkle particles are cleared before the delegates run, so none stay on screen after the
		// popup goes.
		ParticleEmitter activeParticleEmitter = mPrefabSprite.mGob.GetComponentInChildren<ParticleEmitter>();
		if( activeParticleEmitter != null && activeParticleEmitter.name == "Sparkle" )
			activeParticleEmitter.ClearParticles();
		
		// Only one of yes or no runs, based on what the button or Escape recorded.
		// mDelegateOnClose runs in every case.
		if( mTransitionCallBack != TransitionCallback.None )
		{
        	if( mTransitionCallBack == TransitionCallback.No )
			{
        		if( mDelegateOnNo != null )
				{
             		mDelegateOnNo( this );
				}
			}
			else if( mTransitionCallBack == TransitionCallback.Yes )
			{ 
				if( mDelegateOnYes != null )
				{
					mDelegateOnYes( this );
            	}
			}
		}
        
		if( mDelegateOnClose != null )
		{
			mDelegateOnClose( this );
		}
		
		// IsPopupClosed reports true from here on, even when the menu below stays open.
		mState = State.Die;
		
		// A forced-update popup with a yes delegate stays on screen after its delegates run.
		if( mIsForcedUpdatePopup == false || mDelegateOnYes == null )
		{
	        CloseMenu();
		}
	}
	
	/// <summary>
	/// Returns popup state
	/// </summary>
	public State GetState()
	{
		return mState;
	}
	
	/// <summary>
	/// Returns true if popup state is in die phase
	/// </summary>
	public bool IsPopupClosed()
	{
		// Return true only if you want to destroy the popup
		return mState == State.Die;
	}
	
	/// <summary>
	/// Returns true if popup state is in close phase
	/// </summary>
	public bool IsPopupClosing()
	{
		return mState == State.Close;
	}
	
	/// <summary>
	/// Sets the delegate function to call when the player presses yes!
	/// </summary>
	/// <value>
	/// The on yes.
	/// </value>
	public PopupDelegate OnYes
	{
		set
		{
			mDelegateOnYes = value;
		}
	}
	
	/// <summary>
	/// Sets the delegate function to call when the player presses no! :C
	/// </summary>
	/// <value>
	/// The on no.
	/// </value>
	public PopupDelegate OnNo
	{
		set
		{
			mDelegateOnNo = value;
		}
	}
	
	/// <summary>
	/// Close this instance. Sets internal state to close, which will then call
    /// delegate function. State will go from close then to die which will remove
    /// the menu.
	/// </summary>
	public void Close()
	{
		mState = State.Close;
	}
	
	/// <summary>
	/// Goes straight to Die, so the yes, no and close delegates never run.
	/// </summary>
	public void SimpleClose()
	{
		mState = State.Die;
		CloseMenu();
	}
	
	void InputDelegate_PopupButton( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE )
		{
			// Here bannerMenu means the OK button acts as No. In an OK popup any button counts as
			// Yes, because of the first test below.
			bool bannerMenu = (mPopupType == PopupType.OK || mPopupType == PopupType.OKWithGoldButton || mPopupType == PopupType.OKWithGemButton ) || 
				( mBannerMenuType == BannerMenuType.None && mPopupType == PopupType.OKWithGeneralButton );
			
			if( (ptr.targetObj.name == "Yes") || ((ptr.targetObj.name == "OK") && !bannerMenu) || mPopupType == PopupType.OK)
			{
				AudioManager.PlayUIEvent("Accept");
	            mTransitionCallBack = TransitionCallback.Yes;
			}
			else if( ptr.targetObj.name == "No" || ( ( ptr.targetObj.name == "OK" ) && bannerMenu ) )
			{
				AudioManager.PlayUIEvent("Back");
				mTransitionCallBack = TransitionCallback.No;
			}
			else if( mDelegateOnMenuButton != null )
			{
				mDelegateOnMenuButton( this );
				// Returns before the state change, so the popup keeps waiting for input.
				if( mRemainOpenAfterMenuButton == true )			// Allows us to Hide the menu and activate another menu
					return;
			}
			mState = State.Close;
		}
	}

	public bool IsSlideInMenu
	{
		get { return mIsSlideInMenu; }
	}
}
