/*
 * Runs the merchant encounter: a character popup offers a random collectible for a gem cost. After
 * a purchase the menu waits for the merchant to go idle. It then loads a collectible screen that
 * spins through random frames, slows, pauses on the chosen item and slams it into the tray of its
 * five-item set. State tracks the purchase flow and MenuState the reveal animation. Update
 * advances MenuState by one whenever its timer runs out, and SetMenuState sets up each step.
 * Reveals repeat on input until the Rare, Guaranteed and Risky counts given at construction are
 * used up; a cost of -1 skips the purchase.
 */
using UnityEngine;

//gets a random collectible from the set we are trying to make a complete set

public class MerchantMenu : BaseMenu
{
    /// <summary>
    /// Order matters, because OnMenuRestore treats every value below ShowCollectibleMenuDelay as
    /// part of the purchase dialog.
    /// </summary>
    private enum State : int {
        None,
        MerchantEntry, // 'you sure you want the collectible?'
        Purchase,      // 'do you have enough gems?'
        NotEnoughGems, // 'go get some gems'
        ShowCollectibleMenuDelay, // delay before showing the collectible menu
        ShowCollectibleMenu // show the collectible menu
    };
    
    /// <summary>
    /// Values must stay in play order, because Update and the skip in InputDelegate_ExitButton
    /// advance by adding one to the current value.
    /// </summary>
    private enum MenuState : int {
        None,
        CycleCollectible,        // running start，picked from all possible collectible to find the one need finding
        CycleCollectibleSlowDown, // slow down
        CycleCollectiblePause,    // pausing a second
        CycleCollectibleSlamIn,   // slam in to final container
        CycleCollectibleWaitForInput, // wait for input to get more collection
        Done
    };
    
	/// <summary>
	/// Timings are in seconds: a reveal spends 3 s ticking fast, 3 s slowing down and 1 s paused;
	/// the slam-in takes kBounceTime.
	/// </summary>
	const float kFastFrameTime = 0.1f;
	const float kSlowFrameTime = 0.4f;
	const float kBounceTime = 0.2f;
	const float kCollectibleBounceMulti = 0.5f;
	const float kCollectibleScaleMulti = 1.5f;
	const float kCycleCollectibleTime = 3.0f;
	const float kCycleCollectiblePauseTime = 1.0f;
	const float kCollectibleSlamInTime = 0.2f;
	   
    //param
    private int mCollectibleCost;
    /// <summary>
    /// This is the category currently being revealed, and it also indexes mNumCollectiblesEarned.
    /// </summary>
    private CollectibleManager.RandomType mRandomType = CollectibleManager.RandomType.Rare;
    //internal
    private CitizenController           mMerchantController = null;    
    private MerchantMenu.State          mState = State.None;
    
    private MerchantMenu.MenuState      mMenuState = MenuState.None;
    
    //collection count to get
    private int[]                       mNumCollectiblesEarned = new int[3];
    private bool                        mCollectibleSetComplete = false;    // the set was completed in this collect
    private bool                        mCollectiblePurchased = false;      // the collection was successfully bought
    
    //cached collectible
    private int                         mCollectibleID = -1;        // current collectible

    //current bundle pack
    private ActiveBundlePack            mBundlePack = null;
    
    //temporal
    private float                       mStateTimer = 0.0f;
    /// <summary>
    /// Duration of the current MenuState; Update moves on once mStateTimer reaches it.
    /// </summary>
    private float                       mStateTime = kCycleCollectibleTime;
    /// <summary>
    /// Countdown to the next random frame during the two cycling steps.
    /// </summary>
    private float                       mFrameCounter;
    private PrefabSprite                mMenuPrefab = null;
    private PackedSprite                mCollectionItem = null;
    /// <summary>
    /// Single-element array holding the transform currently being scaled: first the spinning item,
    /// then the chosen tray item once the slam-in starts.
    /// </summary>
    private Transform[]                 mCollectionItemTran = new Transform[1];
   	/// <summary>
   	/// Captured whenever the transform is cached, so bounce and slam multiply from it and
   	/// WaitForInput can restore it.
   	/// </summary>
   	private Vector3                     mOrigCollectibleScale;
    
	public MerchantMenu( int collectibleCost, int numRareCollectiblesEarned = 1, ActiveBundlePack bundlePack = null ) : base( UIHelper.MenuPrefab.Merchant )
	{        
		mCollectibleCost = collectibleCost;

        // The Rare count comes from the parameter and the other two from the bundle pack; without
        // a pack they stay 0. The array has three slots, so these RandomType values must cast to 0
        // to 2.
        int commonCount = 0;
        int uncommonCount = 0;
        
        //try to achive n items corresponding to collecter theme        
        if ( bundlePack != null )
        {
            mBundlePack = bundlePack;        
            mBundlePack.NumCollectibles( out commonCount, out uncommonCount );
        }
        mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Rare] = numRareCollectiblesEarned;
        mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Guaranteed] = commonCount;
        mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Risky] = uncommonCount;
        
        // The first category revealed is the first nonzero one of Rare, Guaranteed and Risky. For
        // example, numRare 0 with a bundle giving 2 common and 1 uncommon starts on Guaranteed. If
        // all three are 0 it falls to Risky.
        if ( mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Rare] == 0 )
        {
            if ( mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Guaranteed] != 0 )
                mRandomType = CollectibleManager.RandomType.Guaranteed;
            else
                mRandomType = CollectibleManager.RandomType.Risky;
        }
        
        State newState = MerchantMenu.State.MerchantEntry;
        // A cost of -1 means no offer popup and no merchant character, so CloseMenu sends no
        // MerchantExit.
        if ( collectibleCost == -1 )
        {
            newState = State.ShowCollectibleMenu;
        }
        else
        {
            // The merchant is the character on deck at the courtyard floor. Its idle check gates
            // the delay state, and CloseMenu tells that floor the merchant left, passing whether a
            // purchase happened.
            mMerchantController = FloorManager.instance.GetCourtYardFloor.DeliveryCharOnDeck;
        }
        
        SetState( newState );        
	}

    // BaseMenu overrides    
    public override void CloseMenu()
    {
        base.CloseMenu();
        
        if ( mMenuPrefab != null )
        {
            // Slides the reveal screen off rather than destroying it; Delete is what destroys it.
            mMenuPrefab.Visible = false;
        }
        
        if ( mMerchantController != null )
        {
            FloorManager.instance.GetCourtYardFloor.MerchantExit( mCollectiblePurchased );
        }
        
        SaveManager.ScheduleAutoSave();    // save the player data
    }
    public override void Delete()
    {
        base.Delete();
        if ( mMenuPrefab != null )
        {
            mMenuPrefab.Delete();
            mMenuPrefab = null;
        }
    }
    
    public override void OnMenuRestore()
    {
        // the game can be paused while we are running certain menu states
        if ( mState < State.ShowCollectibleMenuDelay )
        {
            // Restoring inside the purchase flow brings back the offer popup, while a reveal
            // already under way carries on. SetState ignores the call if the state is already
            // MerchantEntry.
            SetState( MerchantMenu.State.MerchantEntry );
        }        
    }
    
    public override void Update()
    {
        base.Update();
        
        if ( IsMenuClosing )
            return;
        
        switch( mState )
        {
        // Every state is handled in this default branch; the states not tested here have nothing
        // to animate per frame and wait on popup callbacks.
        default:
        {
            if ( mState == State.ShowCollectibleMenuDelay )
            {
                // The delay timer only runs while the merchant reports idle, so the reveal loads
                // 0.5 s (kBounceTime × 2.5) of idle time later.
                if ( mMerchantController != null && mMerchantController.IsIdling() )
                {
                    mStateTimer += Time.deltaTime;
                    if ( mStateTimer > kBounceTime*2.5f )
                    {
                        mStateTimer = 0.0f;
                        SetState( MerchantMenu.State.ShowCollectibleMenu );
                    }
                }
            }
            else if ( mState == State.ShowCollectibleMenu )
            {
                mStateTimer += Time.deltaTime;
                // Advancing happens before the per-step code, so the new step runs in the same
                // frame with its timer reset to 0; WaitForInput is never left by time.
                if ( mStateTimer >= mStateTime && mMenuState < MenuState.CycleCollectibleWaitForInput )
                {
                    SetMenuState( mMenuState + 1 );
                }
                
                switch( mMenuState )
                {
                case MenuState.CycleCollectible:
                {                    
                    mFrameCounter -= Time.deltaTime;                    
                    if ( mFrameCounter <= 0.0f )
                    {
                        // Adding the interval instead of resetting keeps the 0.1 s cadence even
                        // when a frame overshoots.
                        mFrameCounter += kFastFrameTime;
                        NextCollectionFrame();
                        AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_CountUpOS" );
                    }
                    break;
                }
                case MenuState.CycleCollectibleSlowDown:
                {
                // ticking nearly stops, then slams into place
                
                mFrameCounter -= Time.deltaTime;
                if ( mFrameCounter <= 0.0f )
                {
                    // The interval grows with progress through the step: 0.1 s at the start, 0.3 s
                    // halfway (0.1 + 0.4 × 0.5) and nearly 0.5 s at the end.
                    float t = mStateTimer/mStateTime;
                    mFrameCounter += kFastFrameTime + kSlowFrameTime * t;
                    NextCollectionFrame();
                    AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_CountUpOS" );
                }
                
                break;
                }
                case MenuState.CycleCollectiblePause:
                {
                    // bounce the chosen collectible
                    float scale = 1.0f;
                    // Over the first 0.2 s the scale follows half a sine wave, peaking at 1.5 at
                    // 0.1 s and returning to 1 at 0.2 s; the rest of the pause holds scale 1.
                    if ( mStateTimer <= kBounceTime )
                    {
                        scale += Mathf.Sin((mStateTimer/kBounceTime)*Mathf.PI)*kCollectibleBounceMulti;
                    }
                    mCollectionItemTran[0].localScale = mOrigCollectibleScale * scale;
                    
                    break;
                }
                case MenuState.CycleCollectibleSlamIn:
                {
                    // slam in to final container
                    float t = mStateTimer/mStateTime;
                    // Shrinks linearly from 2.5 times the tray item's scale to its normal size
                    // across the 0.2 s step, matching the 2.5 set when the step began.
                    float scale = 1.0f + (1.0f-t)*kCollectibleScaleMulti;
                    mCollectionItemTran[0].localScale = mOrigCollectibleScale * scale;
                                        
                    break;
                }
                }
            }
            break;
        }
        }
    }

    private void NextCollectionFrame()
    {
        // Picks a random frame from 0 to 49 that differs from the one showing, so every tick
        // visibly changes the image.
        int startFrame = mCollectionItem.GetCurAnim().GetCurPosition();
        int newFrame = 0;
        do
        {
            newFrame = Random.Range( 0, 50 );
        }
        while ( newFrame == startFrame );

        mCollectionItem.SetCurFrame( newFrame );
    }

    private void SetMenuState( MenuState newState )
    {
        switch( newState )
        {
        case MenuState.CycleCollectible:
        {
            string name = "CollectionItem";
            // The spinning sprite is looked up on every cycle, because the slam-in step repoints
            // mCollectionItem at a tray item.
            mCollectionItem = mMenuPrefab.PackedSpriteEntry( ref name );
            mCollectionItemTran[0] = mCollectionItem.transform;
            mOrigCollectibleScale = mCollectionItemTran[0].localScale;
            
            mCollectionItem.PlayAnim( 0 );
            NextCollectionFrame();
            
            // load trays in, hide the tray sprites until you need them
            SetTrayVisible( false );
            
            // The collectible is chosen here but only shown when the pause step starts.
            mCollectibleID = CollectibleManager.instance.RandomCollectible( mRandomType );
            
            mStateTimer = 0.0f;
            mStateTime = kCycleCollectibleTime;                    
            break;
        }
        case MenuState.CycleCollectibleSlowDown:
            mStateTimer = 0.0f;
            mStateTime = kCycleCollectibleTime;
            break;
        case MenuState.CycleCollectiblePause:
            // Because boxIndex × 5 + itemIndex rebuilds the ID, the frame equals mCollectibleID;
            // e.g. ID 13 gives box 2, item 3 and frame 13.
            int boxIndex = mCollectibleID/5;
            int itemIndex = mCollectibleID%5;
            int itemFrame = boxIndex * 5 + itemIndex;
            
            mCollectionItem.SetCurFrame( itemFrame );
            
            mStateTimer = 0.0f;
            mStateTime = kCycleCollectiblePauseTime;
            
            AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_CountUpOS" );
            break;
        case MenuState.CycleCollectibleSlamIn:
            // Restores the spinning sprite before the chosen tray item takes over as the scaled
            // transform.
            mCollectionItemTran[0].localScale = mOrigCollectibleScale;
            
            // IDs are grouped five per set, so ID 13 is item 3 of set 2.
            int setIndex = mCollectibleID/5;
            itemIndex = mCollectibleID%5;
            
            CollectibleSet set = CollectibleManager.instance.mCollectibleSets[setIndex];
            
            SetTrayVisible( true );
            
            // grey for items not yet collected
            Color greyColor = new Color( 0.5f, 0.5f, 0.5f, kSlowFrameTime );
            for ( int i = 0; i < 5; ++i )
            {
                string packedSpriteName = "Item" + i;
                PackedSprite ps = mMenuPrefab.PackedSpriteEntry( ref packedSpriteName );
                
                ps.PlayAnim( 0 );
                // Each slot is its own sprite whose frame is chosen by the set index, so the five
                // slots together show the chosen set.
                ps.SetCurFrame( setIndex );
                
                int collectionCount = set.mCollectedCount[i];
                if ( itemIndex == i )
                {                
                    mCollectionItem = ps;
                    mCollectionItemTran[0] = mCollectionItem.transform;
                    mOrigCollectibleScale = mCollectionItemTran[0].localScale;
                    mCollectionItemTran[0].localScale = mOrigCollectibleScale * ( 1.0f + kCollectibleScaleMulti );
                    
                    collectionCount++;// not yet marked as earned, count it here
                }
                
                ps.Color = Color.white;
                // A count of 1 shows no number. A count of 0 greys the slot unless it holds the
                // item just won. A count of 2 or more shows the count text; e.g. an item held once
                // before and won again shows 2.
                if ( collectionCount <= 1 )
                {                    
                    // grey out items that have not been collected
                    if ( collectionCount == 0 && itemIndex != i )
                    {
                        ps.Color = greyColor;
                    }
                }
                else
                {
                    SpriteText st = mMenuPrefab.SpriteTextEntry( packedSpriteName + "_count" );
                    st.Hide( false );
                    st.Text = collectionCount.ToString();
                }
            }
            
            // set the tray text
            mCollectibleSetComplete = CollectibleManager.instance.MarkCollectibleEarned( mCollectibleID );
            SaveManager.ClearScheduledAutoSave();
            
            string displayName;
            if ( mCollectibleSetComplete )
            {
                displayName = Color.black + GameText.BuildString( GameText.ID.TaskCollectibleComplete, GameText.GetString( set.mDisplayName ) );
            }
            else
            {
                displayName = Color.black + GameText.BuildString( GameText.ID.TaskCollectibleIncomplete, GameText.GetString( set.mDisplayName ) );
            }

            mMenuPrefab.SetText( "TrayHeading", displayName );
            
            mStateTimer = 0.0f;
            // The slam-in lasts kBounceTime, 0.2 s.
            mStateTime = kBounceTime;  // slam fast    
            
            AudioManager.PlayThemeEvent( "SFXTheme_Princess", "WinCollectible" );
            break;
        case MenuState.CycleCollectibleWaitForInput:
            // let the user click yes to continue
            mMenuPrefab.SetButtonVisible( "Yes", true );
            
            // decrement the # of collectables left to find
            --mNumCollectiblesEarned[(int)mRandomType];
            
            // if there are no more collectible to earn, show go there button
            if ( !HasMoreCollectiblesToEarn() && !mCollectibleSetComplete )
            {
                // GoThere appears only after the last reveal, and only when that item's set is
                // still incomplete.
                mMenuPrefab.SetButtonVisible( "GoThere", true );
                mMenuPrefab.SetTextVisible( "GoThereText", true );
            }

            // Leaves the chosen tray item at normal size, also when the slam-in was skipped part
            // way.
            mCollectionItemTran[0].localScale = mOrigCollectibleScale;
            break;
        }
        
        // mMenuState is updated after setup, so inside the switch it still holds the previous
        // step.
        mMenuState = newState;
    }

    private void SetTrayVisible( bool visible )
    {
        mMenuPrefab.SetPackedSpriteVisible( "Tray", visible );
        
        mMenuPrefab.SetTextVisible( "TrayHeading", visible );
        
        for ( int i = 0; i < 5; ++i )
        {
            mMenuPrefab.SetPackedSpriteVisible( "Item" + i, visible );
            
            // Count texts are only hidden here; the slam-in step shows the ones it needs.
            if ( !visible )
            {
                mMenuPrefab.SetTextVisible( "Item" + i + "_count", visible );
            }
        }
    }
    private void SetState( State newState )
    {
        // Repeated requests for the current state are ignored, so no duplicate popup or prefab
        // instance is created.
        if ( mState != newState )
        {
            switch ( newState )
            {
            case MerchantMenu.State.MerchantEntry:
            {
                // Yes tries the purchase; No closes the whole menu.
                Popup popup = new Popup( GameText.BuildString(GameText.ID.MerchantEnterDialog, mCollectibleCost), OnPopup_Yes_PurchaseCollectible, OnPopup_No_PurchaseCollectible, Popup.PopupType.CharacterDialog );
                popup.SetCharacterID( Popup.CharacterDialogID.Merchant );
                
                break;
            }
            case MerchantMenu.State.NotEnoughGems:
            {
                Popup popup = Popup.CreateOKWithMenuButton( GameText.GetString( GameText.ID.NotEnoughGemsToPurchase ), GameText.GetString( GameText.ID.StoreButton ), null, OnNeedGemsPopupMenuButton, Popup.PopupType.OKWithGemButton );
                // Dismissing the out-of-gems popup returns to the offer popup, while its menu
                // button opens the store instead.
                popup.OnNo   = OnPopup_MerchantEnterDialog;
                break;
            }
            case MerchantMenu.State.ShowCollectibleMenu:
            {          
                // The reveal screen is loaded and instantiated only here, so mMenuPrefab stays
                // null throughout the purchase flow.
                GameObject go = Resources.Load( "Menus/MerchantCollectibleMenu", typeof( GameObject ) ) as GameObject;
                mMenuPrefab = new PrefabSprite( go );
                
                mMenuPrefab.SetInputDelegate( "Yes", InputDelegate_ExitButton ); 
                mMenuPrefab.SetButtonVisible( "Yes", false );

                mMenuPrefab.SetInputDelegate( "GoThere", InputDelegate_CollectibleMenuButton ); 
                mMenuPrefab.SetButtonVisible( "GoThere", false );
                mMenuPrefab.SetText( "GoThereText", GameText.GetString(GameText.ID.TaskGoThere) );
                mMenuPrefab.SetTextVisible( "GoThereText", false );
                
                string ccName = "Portrait";
                PackedSprite person = mMenuPrefab.PackedSpriteEntry( ref ccName );
                person.PlayAnim( 0 );
                // Portrait frame 5 is used unless the bundle item is Wizard, Jester or Princess,
                // which pick frames 0, 1 and 2.
                int startIdx = 5;
                
                GameText.ID bundleTitle = GameText.ID.MerchantName;
                if ( mBundlePack != null )
                {
                    bundleTitle = mBundlePack.BundleTitle;
                    switch ( mBundlePack.BundleItem )
                    {
                    case BundlePack.BundleItem.Wizard:
                        startIdx = 0; break;
                    case BundlePack.BundleItem.Jester:
                        startIdx = 1; break;
                    case BundlePack.BundleItem.Princess:
                        startIdx = 2; break;
                    }
                }
                
                person.SetCurFrame( startIdx );
                
                mMenuPrefab.SetText( "PrincessName", GameText.GetString( bundleTitle ) );
                
                // Starts the reveal at once; Update drives it from here.
                SetMenuState( MenuState.CycleCollectible );
                break;
            }
            }
            
            // States without a case, such as ShowCollectibleMenuDelay, only record the state for
            // Update to act on.
            mState = newState;
        }
    }
    
    private void OnPopup_MerchantEnterDialog( Popup popup )
    {
        SetState( MerchantMenu.State.MerchantEntry );	
    }
    private void OnPopup_Yes_PurchaseCollectible( Popup popup )
    {
        // have enough money to play
        if ( mCollectibleCost <= PlayerData.instance.HardMoney )
        {
            AudioManager.PlayUIEvent( "PurchaseGems" );
            // Gems are taken before the reveal starts, and mCollectiblePurchased makes CloseMenu
            // report the sale to the courtyard floor.
            PlayerData.instance.SubtractHardMoney( mCollectibleCost, "unknown", "DEBIT_IN_APP_PURCHASE" );

            mCollectiblePurchased = true;
            
            if ( mMerchantController )
            {
                mMerchantController.QueuePlayAnimAndWaitToFinish( "offeraccept" );
            }

            GameEventHandler.GemPurchaseMsg gemMsg = new GameEventHandler.GemPurchaseMsg( GameEventHandler.MessageID.MadePurchaseWithGems, mCollectibleCost, "Travel Merchant" );
            GameEventHandler.instance.HandleEvent( gemMsg );
            
            SetState( State.ShowCollectibleMenuDelay );
        }
        else
        {
            SetState( MerchantMenu.State.NotEnoughGems );
        }
    }
    private void OnPopup_No_PurchaseCollectible( Popup popup )
    {
        CloseMenu();
    }
    private void OnNeedGemsPopupMenuButton( Popup popup )
    {
        // This menu stays in NotEnoughGems behind the store; OnMenuRestore can bring the offer
        // popup back.
        popup.CloseMenu();
        AudioManager.PlayUIEvent("Accept");
        new StoreMenu();
    }
    
    /// <summary>
    /// True while any of the three category counts is nonzero; a count drops by one each time
    /// WaitForInput is entered.
    /// </summary>
    private bool HasMoreCollectiblesToEarn()
    {
        // no more collectable randoms in any category?
        if ( mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Rare] == 0 && 
             mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Guaranteed] == 0 &&
             mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Risky] == 0 )
        {
            return false;
        }        
        
        // there are still collectables to find
        return true;
    }

    void InputDelegate_ExitButton( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            AudioManager.PlayUIEvent( "Back" );
            
            // skip ahead through the menu states on input
            if ( mState == MerchantMenu.State.ShowCollectibleMenu )
            {
                // A tap during the animation runs every remaining setup step in order at once, so
                // the item is still marked earned and its count decremented.
                if ( mMenuState != MenuState.CycleCollectibleWaitForInput )
                {
                    for ( ; mMenuState != MenuState.CycleCollectibleWaitForInput; )
                        SetMenuState( ++mMenuState );
                }
                else
                {
                    if ( HasMoreCollectiblesToEarn() )
                    {
                        // When the current category is spent the reveal moves on: Rare goes to
                        // Guaranteed if any remain, otherwise to Risky, and a spent Guaranteed
                        // goes to Risky. For example, counts Rare 0, Guaranteed 0 and Risky 2
                        // select Risky.
                        if ( mNumCollectiblesEarned[(int)mRandomType] == 0 )
                        {
                            if ( ( mRandomType == CollectibleManager.RandomType.Rare ) &&
                                    ( mNumCollectiblesEarned[(int)CollectibleManager.RandomType.Guaranteed] > 0 ) )
                            {
                                mRandomType = CollectibleManager.RandomType.Guaranteed;
                            }
                            else
                            {
                                mRandomType = CollectibleManager.RandomType.Risky;
                            }
                        }
                        // The tray is hidden before the next spin, which looks up CollectionItem
                        // again.
                        SetTrayVisible( false );
                        SetMenuState( MenuState.CycleCollectible );
                    }
                    else
                    {
                        // close menu since there are no more sets to get
                        CloseMenu();
                    }    
                }
            }
        }
    }    

    void InputDelegate_CollectibleMenuButton( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            AudioManager.PlayUIEvent( "Accept" );
            // This menu is closed before the collectible menu is opened.
            CloseMenu();
            
            new CollectibleMenu();
        }
    }
}
