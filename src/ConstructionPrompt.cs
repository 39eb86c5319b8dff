/*
 * Positions and shows a construction sign for buying a new floor, and runs the purchase when the
 * player taps it. Init must run first: it caches the camera, the sign sprite and its texts, and
 * until it runs UpdateFloor does nothing. SetFloorNumber moves this object down by floorNum floor
 * heights, and UpdateFloor projects that spot to the screen and moves the sign there. A tap goes
 * through OnPlayerSelected to a not-enough-coins popup, a store purchase, or a yes/no popup. The
 * yes path charges coins and builds an empty floor, and after the gem dialog closes it may open
 * the floor type menu.
 */
using UnityEngine;

public class ConstructionPrompt : MonoBehaviour
{
	const float kYOffset = 2.4f;
	const float kTreasureYOffset = 4.8f;
	const float kPromptXOffset = 0.5f;

    const float kGemPopupDelayTime = 0.5f;
	
	int mFloorCost = 0;
		
	bool mPromptEnabled = true;
	
	Transform mTransform;
	
	Transform mPromptTransform;
	
	PackedSprite mPrompt;
	
	SpriteText[] mPromptText;
	
	Camera mMainCamera;

    bool mInited;
	
	/// <summary>
	/// Counts outstanding disables rather than acting as a flag: each
	/// SetBuildingFloorsEnabled(false) adds one and each true removes one. The sign shows and
	/// accepts taps only while the count is zero.
	/// </summary>
	int mBuildingFloorsEnabled;
	
	EmptyFloor mNewEmptyFloor; 	// used to store a reference to the new empty floor so that we can show the menu
								// when all menus and popups are closed

    public GameObject[] mBlanks;

	public void Init()
	{
		mMainCamera = UIHelper.instance.mMainCamera;
		
		GameObject prompt = GameObject.Find("ConstructionSign").gameObject;
		mPrompt = prompt.GetComponent<PackedSprite>();
		
		mTransform = transform;
		mPromptTransform = mPrompt.transform;
		
		mPromptText = prompt.GetComponentsInChildren<SpriteText>();
		mPromptText[0].Start();

		for( int i=0; i < mPromptText.Length; ++i )
		{
			if( mPromptText[i].name == "Title")
			{
				// Japanese gets a fixed 0.035 character size, and English changes lineSpacing and
				// reapplies the current size. Other languages keep the text's own settings.
				switch (GetDeviceLanguageSet.getLanguage())
                {
                    case GetDeviceLanguageSet.Language.JAPANESE:
                    {
                        mPromptText[i].SetCharacterSize(0.035f);

                    } break;

                    case GetDeviceLanguageSet.Language.ENGLISH:
                    {
                        mPromptText[i].lineSpacing = 0.7f;
                        mPromptText[i].SetCharacterSize(mPromptText[i].characterSize);
                        break;
                    }
                }

				mPromptText[i].Text = GameText.GetString(GameText.ID.ConstructFloor);
			}
		}

        mInited = true;
		
		// Shows the sign at once, provided no disable is outstanding.
		UpdateFloor(true);
	}
	
	public void Reset()
	{
		// Drops every outstanding disable at once, so the next UpdateFloor(true) can show the sign
		// again.
		mBuildingFloorsEnabled = 0;
	}

    bool IsNextFloorTreasure()
    {
        return false;
    }
	
	public void SetFloorNumber( int floorNum )
	{
        mTransform.position = new Vector3(0, -floorNum * FloorManager.kFloorYOffset, 0);

		// Hides right away while disabled. Showing again is left to UpdateFloor, which also
		// recomputes the screen position.
		if( mBuildingFloorsEnabled != 0 || mPromptEnabled == false )
		{
			mPromptEnabled = false;
			mPrompt.Hide(true);
			mPromptText[0].Hide(true);
			mPromptText[1].Hide(true);
		}
	}
	
	public void SetFloorCost(int cost)
	{
		mFloorCost = cost;
		if(mPrompt)
		{
			// N0 formats with group separators and no decimals, e.g. 12500 becomes 12,500 in an
			// English culture.
			mPromptText[0].Text = mFloorCost.ToString("N0");
		}
	}
	
	public int GetFloorCost()
	{
		return mFloorCost;
	}

	public void SetBuildingFloorsEnabled( bool enabled )
	{
		// Re-enabling never takes the count below zero, so an extra true call with nothing
		// disabled is ignored. Example: false, false, true leaves 1, and the sign stays hidden.
		if( enabled == true && mBuildingFloorsEnabled > 0 )
		{
			mBuildingFloorsEnabled -= 1;
		}
		else if( enabled == false )
		{
			mBuildingFloorsEnabled += 1;
		}
	}
	
	void OnPlayerSelected()
	{
        if (mBuildingFloorsEnabled == 0)
        {
            AudioManager.PlayUIEvent("SelectConstructionFloor");

            // Only a cost above the current soft money opens the bank popup, so a cost equal to
            // the balance is enough to buy.
            if (mFloorCost > PlayerData.instance.SoftMoney)
            {
                Popup.CreateOKWithMenuButton(GameText.GetString(GameText.ID.NotEnoughCoinsToPurchaseFloor), GameText.GetString(GameText.ID.BankButton), null,
                    OnPopupMenuButton, Popup.PopupType.OKWithGoldButton);
            }
            else
            {
				//last free floor available, request purchase of hard currency pack IAP product
				if(SaveManager.IsBaught != 100 && FloorManager.instance.FloorList.Count >= 5)
				{
					//request purchase of IAP product
					ZenmetorIap.SetEventBuyProductCallbacks(StoreMenu.CallbackOnSuccess, StoreMenu.CallbackOnFailed, StoreMenu.CallbackOnCancelled);
					Main.instance.mIAP.BuyProduct("com.zenmetor.tinydungeon.hard1");
				}
				else
				{
					// Nothing is charged until the player confirms; the yes callback does the
					// actual purchase.
					Popup.CreateYesNo(GameText.BuildString(GameText.ID.PurchaseFloor, mFloorCost.ToString()), new Popup.PopupDelegate(OnPopupYes_PurchaseFloor), null, false);
				}
            }
        }
	}
	
	void InputDelegate_BuildFloorButton(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			OnPlayerSelected();
		}
	}

    public void OnPopupMenuButton( Popup popup )
    {
		popup.CloseMenu();
        AudioManager.PlayUIEvent("Accept");
        new BankMenu();
    }
	
	public void OnPopupYes_PurchaseFloor( Popup popup )
	{
        AudioManager.PlayUIEvent("ConstructFloor");
		// Coins are taken before the floor is created, at the same cost shown on the sign.
		PlayerData.instance.SubtractSoftMoney( mFloorCost );

		// The reward defaults to 1 gem. If the BuildNewFloorReward dynamic value exists it
		// replaces the default, even when it is zero.
		int numGems = 1;
        DynamicIntInfo intInfo = 
				DynamicValueGrabber.instance.GetDynamicIntInfo("BuildNewFloorReward");
        if (intInfo != null)
        {
            numGems = intInfo.mValue;
        }
		
		Popup newPopup = Popup.CharacterDialog( GameText.BuildString(GameText.ID.EarnGemForNewFloor, numGems ), new Popup.PopupDelegate(OnPurchasedFloorOK), Popup.CharacterDialogID.Gem);
		newPopup.mHardCurrenyParameterOnOpen = numGems;
		newPopup.mHardCurrencyAwardDescription = "New floor award";
        newPopup.mInitDelay = kGemPopupDelayTime;
		
		// Analytics logging is skipped for a reward of zero or less.
		if(newPopup.mHardCurrenyParameterOnOpen > 0)
		{							
			CFlurry.LogCustomEvent("GemsEarned", PlayerData.HardMoneySource.NewFloor.ToString(), newPopup.mHardCurrenyParameterOnOpen, FloorManager.instance.GetFloorDepth());					
		}
		
        // Kept so that OnPurchasedFloorOK, run when the gem dialog is dismissed, can open the
        // floor type menu for this floor. The as-cast yields null if the created floor is not an
        // EmptyFloor.
        mNewEmptyFloor = FloorManager.instance.CreateFloor(Floor.FloorType.Empty, -1) as EmptyFloor;
        PlayerData.instance.NumTaskCollectiblesAwardedSinceBuiltFloor = 0;
        GameEventHandler.IntMsg msg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.PurchaseNewFloor, mFloorCost);
        GameEventHandler.instance.HandleEvent(msg);
		
		MenuManager.instance.CloseAllMenus();
	}
	
	public void OnPurchasedFloorOK(Popup popup)
	{
		// A null floor, or one not ready for the selection menu, leaves the menu unopened.
		if(mNewEmptyFloor != null && mNewEmptyFloor.OkToShowFloorSelectionMenuRightAway)
		{
			new FloorTypeMenu(mNewEmptyFloor, false);
		}
	}
	
	public void UpdateFloor( bool isVisible )
	{
        if (mInited == false)
            return;

		if( mBuildingFloorsEnabled == 0 && isVisible == true ) 
		{
			if( mPromptEnabled == false )
			{
				mPromptEnabled = true;
				mPrompt.Hide(false);
				mPromptText[0].Hide(false);
				mPromptText[1].Hide(false);
			}
			
            // Get position of prompt in pixels on the screen
			Vector3 worldPos = mTransform.position;
			Vector3 normPromptPos = mPromptTransform.position;

			normPromptPos.x = kPromptXOffset; 	// force prompt to show up on the right side of the screen
			worldPos.y += kYOffset;
			
			// Projects the point kYOffset above this object to screen pixels, then divides by the
			// camera pixel height to get a 0..1 value. For example, a screen y of 480 on a
			// 960-pixel camera gives 0.5. The x value is fixed at kPromptXOffset, so the sign's
			// transform is set in normalized screen units, not world units.
			Vector3 promptPos = mMainCamera.WorldToScreenPoint(worldPos);
			
			float normalizedY = promptPos.y/mMainCamera.pixelHeight; 
			normPromptPos.y = normalizedY;
			
			mPromptTransform.position = normPromptPos;
		}
		else
		{
			// Hide calls are made only when the state changes, which mPromptEnabled tracks.
			if( mPromptEnabled == true )
			{
				mPromptEnabled = false;
				mPrompt.Hide(true);
				mPromptText[0].Hide(true);
				mPromptText[1].Hide(true);
			}
		}
	}
}
