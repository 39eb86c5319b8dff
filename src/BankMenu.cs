/*
 * Runs the gem-to-gold exchange screen. The constructor wires one button per exchange slot, fills
 * each slot's gold amount and gem price from dynamic pricing, or from the static fallback tables
 * when there is none, and records which slots start on sale. Each frame, Update calls UpdateTimer
 * to re-check the menu-wide and per-slot sale events, and redraws only the slots whose sale state
 * flipped. Once OnMenuRestore arms it, Update also polls the purchase service for product details.
 * Releasing a slot's button opens a hard-currency confirmation popup carrying the gem and gold
 * amounts, and OnPopupYes_ExchangeGems performs the exchange.
 */
using System;
using UnityEngine;

public class BankMenu : BaseMenu
{
	/// <summary>
	/// Slot indices run from 0 to 4. Num (5) sizes the per-slot arrays and loops, and is the
	/// exclusive bound checked on button input.
	/// </summary>
	private enum MenuType
	{
		ExchangeOne,
		ExchangeTwo,
		ExchangeThree,
		ExchangeFour,
		ExchangeFive,
		Num
	}

	/// <summary>
	/// Fallback gem cost per slot, read only when no dynamic pricing is found. It has four entries,
	/// so it covers slots 0 to 3.
	/// </summary>
	private static int[] numGems = new int[]
	{
		1,
		5,
		20,
		50
	};

	/// <summary>
	/// Fallback gold amount per slot, paired with numGems by index. For example, slot 1 gives 1500
	/// gold for 5 gems.
	/// </summary>
	private static int[] numGold = new int[]
	{
		250,
		1500,
		20000,
		100000
	};

	/// <summary>
	/// Set by OnMenuRestore on iPhone. While it is true, Update polls for product details until a
	/// Found or NotFound result clears it.
	/// </summary>
	private bool 		mCheckForProductDetails;
	/// <summary>
	/// Last sale state applied to each slot. UpdateTimer compares it with the live state so a slot
	/// is redrawn only when that state changes.
	/// </summary>
	private bool[] 		mIsOnSale = new bool[(int)MenuType.Num];
	private PricingInfo	mFirstPriceInfo = null;
	private static string mMoneyString = string.Empty;
	/// <summary>
	/// Menu-wide sale configuration. When it is null, the big starburst and the timer stay hidden.
	/// </summary>
	private MenuInfo mMenuInfo = null;
	private bool mIsSaleGoingOn = false;

	public BankMenu() : base( UIHelper.MenuPrefab.Bank )
	{
		mCheckForProductDetails = false;

		mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("BankMenuKey", "Menus");
		// The flag is false whenever no menu info is found, so HandleMenuInfoSales below takes its
		// hidden branch.
		mIsSaleGoingOn = (mMenuInfo != null ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)mMenuInfo.mSaleEventId ) : false);

		// Clears every slot's sale starburst first, so slots with no dynamic pricing stay blank,
		// because ShowValueBonus returns early for them.
		HideSaleInfo();

		HandleMenuInfoSales ();

		SpriteText disconnected = mPrefabSprite.SpriteTextEntry("notconnected");
		if(disconnected)
		{
			disconnected.Text = GameText.GetString(GameText.ID.NotConnected);
			disconnected.Hide(true);
		}

		// Every slot's button gets the same delegate. Data holds the slot index so the handler can
		// tell the buttons apart.
		for(int i = 0; i < (int)MenuType.Num; ++i )
		{
			//Exchages
			UIButton sell = mPrefabSprite.ButtonEntry( "sell" + i );
			sell.SetInputDelegate(InputDelegate_MenuButton);
			sell.Data = i;

			PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", i);
			// The fifth slot's button is deactivated and gets no text, but ShowValueBonus below
			// still runs for it.
			if( i == (int)MenuType.ExchangeFive )
			{
				//Remove the IAP, it is in-efficient
				sell.gameObject.SetActiveRecursively(false);
			}
			else
			{
				if (i == (int)MenuType.ExchangeOne)
				{
					// Slot 0's pricing is kept as the baseline for CalculateCoinBonus.
					mFirstPriceInfo = dynamicInfo;
				}

				int numCoins = GetNumCoins( i, dynamicInfo, false );
				SpriteText coinText = mPrefabSprite.SpriteTextEntry("coinText" + i);
				if (coinText != null)
				{
					// Japanese builds the text from a template with the amount inserted; other
					// languages append the amount after the label. N0 adds group separators, so
					// 20000 shows as 20,000 under an English culture.
					if(GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.JP)
					{
						coinText.Text = GameText.BuildString(GameText.ID.GetCoin, numCoins.ToString("N0"));
					}
					else
					{
						coinText.Text = GameText.GetString(GameText.ID.GetCoin) + numCoins.ToString("N0");
					}
					Utils.ScaleSpriteText( coinText );
				}

				int priceAmount = GetNumGems( i, dynamicInfo, false );
				mPrefabSprite.SetText("price" + i, priceAmount.ToString("N0"));

				// A slot starts marked on sale only when its own sale event is running. Every
				// other slot keeps the array's default of false.
				if( dynamicInfo != null && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)dynamicInfo.mSaleEventId ) )
				{
					mIsOnSale[i] = true;
				}
			}

			ShowValueBonus(i, dynamicInfo);
		}

		SpriteText title = mPrefabSprite.SpriteTextEntry("TitleText");
		if( title != null )
		{
			switch( GetDeviceLanguageSet.getLanguage() )
			{
				case GetDeviceLanguageSet.Language.JP:
					// Japanese uses the template form, passing an empty argument.
					title.Text = GameText.BuildString(GameText.ID.MM_GetGold, string.Empty);
					break;
				default:
					title.Text = GameText.GetString(GameText.ID.MM_GetGold);
					break;
			}
		}

		//Trigger a restore so it can check for web connection
		OnMenuRestore();
	}

	/// <summary>
	/// Runs at construction and whenever the menu returns. It re-arms product-detail polling only
	/// on iPhone, so on other platforms Update never polls.
	/// </summary>
	public override void OnMenuRestore()
	{
	 	//Check if IAP is available
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			mCheckForProductDetails = true;
		}
	}


	/// <summary>
	/// Shows or hides the menu-wide starburst and sale timer from mMenuInfo and mIsSaleGoingOn. It
	/// runs at construction and whenever UpdateTimer sees the menu-wide sale state change.
	/// </summary>
	private void HandleMenuInfoSales()
	{
		string starburstName = "MenuStarburstBig";
		PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref starburstName);
		UIButton timerIcon = mPrefabSprite.ButtonEntry("timer");

		if (mMenuInfo == null || mIsSaleGoingOn == false )
		{
			if(starburst)
			{
				mPrefabSprite.HideWithParticle(starburst, true);
			}

			mPrefabSprite.SetText("starburstBig", String.Empty);

			if(timerIcon != null)
			{
				timerIcon.Hide(true);
			}
			mPrefabSprite.SetText("TimerText", String.Empty);
		}
		else
		{
			if(starburst)
			{
				// Even during a sale, the starburst stays hidden when the configured text is
				// empty.
				if(mMenuInfo.GetStarburstText().Length > 0 && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)mMenuInfo.mSaleEventId ))
				{
					mPrefabSprite.HideWithParticle(starburst, false );
				} else
				{
					mPrefabSprite.HideWithParticle(starburst, true );
				}
			}

			SpriteText starburstText = mPrefabSprite.SpriteTextEntry("starburstBig");
			starburstText.Text = mMenuInfo.GetStarburstText();
			Utils.ScaleSpriteText( starburstText );

			if(timerIcon)
			{
				timerIcon.Hide(false);
			}

			SpriteText timeLeftText = mPrefabSprite.SpriteTextEntry("TimerText");
			timeLeftText.Text = DynamicValueGrabber.instance.GetTimeLeftText( (string)mMenuInfo.mSaleEventId );
			Utils.ScaleSpriteText( timeLeftText );
		}
	}

	/// <summary>
	/// Called every frame from Update. During a menu sale it refreshes the countdown text each
	/// frame. Per slot, it redraws gold, price and starburst only when that slot's sale state has
	/// flipped since the last check.
	/// </summary>
	private void UpdateTimer()
	{
		if( mMenuInfo != null )
		{
			//Check sale status on menu info
			bool isGoingOn = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)mMenuInfo.mSaleEventId );
			if( mIsSaleGoingOn != isGoingOn )
			{
				//State has toggled, refresh
				mIsSaleGoingOn = isGoingOn;
				HandleMenuInfoSales ();
			}

			if( isGoingOn == true )
			{
				SpriteText timeLeftText = mPrefabSprite.SpriteTextEntry("TimerText");
				timeLeftText.Text = DynamicValueGrabber.instance.GetTimeLeftText( (string)mMenuInfo.mSaleEventId );
				Utils.ScaleSpriteText( timeLeftText );
			}
		}

		for( int i = 0; i < (int)MenuType.Num; ++i )
		{
			PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", i);
			// A slot without dynamic pricing never changes sale state, so it is skipped.
			if( dynamicInfo == null )
			{
				continue;
			}

			//Check sale status on menu info
			bool isGoingOn = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)dynamicInfo.mSaleEventId );
			if(  mIsOnSale[i] != isGoingOn )
			{
				//State has toggled, refresh
				mIsOnSale[i] = isGoingOn;

				int numCoins = GetNumCoins( i, dynamicInfo, false );
				SpriteText coinText = mPrefabSprite.SpriteTextEntry("coinText" + i);
				if (coinText != null)
				{
					if(GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.JP)
					{
						coinText.Text = GameText.BuildString(GameText.ID.GetCoin, numCoins.ToString("N0"));
					}
					else
					{
						coinText.Text = GameText.GetString(GameText.ID.GetCoin) + numCoins.ToString("N0");
					}
					Utils.ScaleSpriteText( coinText );
				}

				// The fifth slot's button is inactive, so its price text is left as it is.
				if( i != ((int)MenuType.ExchangeFive))
				{
					int priceAmount = GetNumGems( i, dynamicInfo, false );
					mPrefabSprite.SetText("price" + i, priceAmount.ToString("N0"));
				}

				ShowValueBonus( i, dynamicInfo );
			}
		}
	}

	/// <summary>
	/// Hides the sale starburst sprite and clears the starburst label for every slot, the fifth
	/// included.
	/// </summary>
	private void HideSaleInfo()
	{
		string starburstEntryName = string.Empty;
		for(int i = 0; i < (int)MenuType.Num; ++i)
		{
			starburstEntryName = "MenuStarburst" + i + "Sale";
			PackedSprite starburst = mPrefabSprite.PackedSpriteEntry( ref starburstEntryName );
			if( starburst != null )
			{
				mPrefabSprite.HideWithParticle(starburst, true );
			}

			starburstEntryName = "starburst" + i;
			mPrefabSprite.SetText( starburstEntryName, string.Empty );
		}
	}

	private void ShowPrices()
	{
	}

	/// <summary>
	/// Looks up the slot's dynamic pricing and returns its current value. The button handler uses
	/// this so the popup shows live amounts.
	/// </summary>
	private int GetNumGems( int index )
	{
		PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", index);

		return GetNumGems( index, dynamicInfo, false );
	}
	
	private int GetNumCoins( int index )
	{
		PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", index);

		return GetNumCoins( index, dynamicInfo, false );
	}

	/// <summary>
	/// Falls back to the static table when pricing is null. Otherwise getDefault chooses the
	/// configured default cost instead of the current cost, which may be a sale cost.
	/// </summary>
	private int GetNumGems(int index, PricingInfo dynamicInfo, bool getDefault)
	{
		if( dynamicInfo == null )
		{
			return numGems[index];
		}

		return (getDefault ? dynamicInfo.GetDefaultCost() : dynamicInfo.GetCurrentCost() );
	}

	/// <summary>
	/// Same pattern for the gold amount: the table when pricing is null, otherwise the default or
	/// current purchase count.
	/// </summary>
	private int GetNumCoins(int index, PricingInfo dynamicInfo, bool getDefault)
	{
		if( dynamicInfo == null )
		{
			return numGold[index];
		}

		return (getDefault ? dynamicInfo.GetDefaultPurchaseItemCount() : dynamicInfo.GetCurrentPurchaseItemCount() );
	}

	private int CalculateCoinBonus(int index, PricingInfo dynamicInfo)
	{
		int curCost = GetNumGems( index, dynamicInfo, false );
		int curPurchaseCount = GetNumCoins( index, dynamicInfo, false );
		int baseCost = GetNumGems( 0, mFirstPriceInfo, true );
		int basePurchaseCount = GetNumCoins( 0, mFirstPriceInfo, true );

		if( index == 0 && curCost == baseCost && curPurchaseCount == basePurchaseCount )
		{
			return 0;
		}

		float baseRatio = (float)basePurchaseCount/(float)baseCost;
		int diff = 0;
		float ret = 0;
		if( index < (int)MenuType.Num-1 )
		{
			diff = (int)( curPurchaseCount - ( baseRatio * curCost ) );
			ret = Mathf.Round(diff*100/( baseRatio*curCost ));
		}

		return (diff <= 0 ? 0 : (int)ret);
	}

	/// <summary>
	/// While the slot is on sale, shows its starburst with the sale text; otherwise it uses the
	/// regular text. Empty text hides both the sprite and the label. A slot with no dynamic pricing
	/// returns untouched and keeps the cleared state set by HideSaleInfo.
	/// </summary>
	private void ShowValueBonus(int index, PricingInfo dynamicInfo)
	{
		string entryName = "MenuStarburst" + index + "Sale";
		PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref entryName);

		string starburstEntryName = "starburst" + index;
		SpriteText starburstEntryText = mPrefabSprite.SpriteTextEntry(starburstEntryName);

		if( dynamicInfo == null )
		{
			return;
		}

		string text = string.Empty;
		if( mIsOnSale[index] )
		{
			text = dynamicInfo.GetSaleStarburstText();
		}
		else 
		{
			text = dynamicInfo.GetStarburstText();
		}
		bool shouldShow = (text.Length > 0) ;
		mPrefabSprite.HideWithParticle(starburst, !shouldShow);

		starburstEntryText.Text = text;
		if(shouldShow)
		{
			Utils.ScaleSpriteText(starburstEntryText);
		}
		starburstEntryText.Hide(!shouldShow);
	}

	/// <summary>
	/// Hides the loading sprite once product details have resolved.
	/// </summary>
	private void HideLoadingIcon()
	{
		//Hide loading icon
		string entryName = "loading4";
		PackedSprite t = mPrefabSprite.PackedSpriteEntry(ref entryName);
		if(t != null)
		{
			t.Hide(true);
		}
	}

	/// <summary>
	/// Runs the sale refresh first. Then, while polling is armed and the purchase service exists,
	/// it shows the not-connected label when products have not been requested, and stops polling
	/// once details come back Found or NotFound. Any other result keeps polling on the next frame.
	/// </summary>
	public override void Update()
	{
		base.Update();

		UpdateTimer();

		if (mCheckForProductDetails && Main.instance.mIAP != null)
		{
			bool connectIconVisible = Main.instance.mIAP.RequestedProducts();
			mPrefabSprite.SetTextVisible("notconnected", !connectIconVisible);

			RequestProductDetailsResult result = Main.instance.mIAP.GetProductResult();
			switch(result)
			{
			case RequestProductDetailsResult.Found:
			{
				ShowPrices();
				HideLoadingIcon();
				mCheckForProductDetails = false;
			}
			break;
			case RequestProductDetailsResult.NotFound:
			{
				ShowPrices();
				HideLoadingIcon();
				mCheckForProductDetails = false;
			}
			break;
			}

		}
	}

	/// <summary>
	/// Acts only on release. It reads the slot from the button's Data, fetches live amounts and
	/// asks PlayerData for a hard-currency confirmation. When that call returns true, the gem and
	/// gold amounts are attached to the returned popup for OnPopupYes_ExchangeGems.
	/// </summary>
	private void InputDelegate_MenuButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			int i = (int)ptr.targetObj.Data;

			if(i < (int)MenuType.Num)
			{
				int numGems = GetNumGems(i);
				int numCoins = GetNumCoins(i);

				// Pressing the fifth slot does nothing.
				if( i == (int)MenuType.ExchangeFive )
				{
				} else
				{
					Popup popup;
					if(PlayerData.instance.ValidateHardCurrencyPopup(out popup,
					                                                 numGems,
					                                                 GameText.BuildString(GameText.ID.ExchangeGems, numGems, numCoins),
					                                                 OnPopupYes_ExchangeGems))
					{
						popup.mPopupParameter = numGems;
						popup.mPopupParameter2 = numCoins;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reads back the amounts attached in InputDelegate_MenuButton. Only when both are positive
	/// does it play the sound, grant the gold, raise the used-gems event and then deduct the gems.
	/// </summary>
	public void OnPopupYes_ExchangeGems(Popup popup)
	{
		int numGems = (int)popup.mPopupParameter;
		int numCoins = (int) popup.mPopupParameter2;

		if(numGems > 0
		   && numCoins > 0)
		{
			//Sell the coins.
			AudioManager.PlayUIEvent( "PurchaseCoins" );

			PlayerData.instance.AddSoftMoney(numCoins);

			GameEventHandler.IntMsg usedGemsMsg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToBuyGold, numGems);
			GameEventHandler.instance.HandleEvent(usedGemsMsg);

			PlayerData.instance.SubtractHardMoney(numGems, "HC to SC currency conversion", "DEBIT_IN_APP_PURCHASE");

		}
	}

	//Publicly accessible callback functions for the autobuy feature
	public static void CallbackOnFailed(string id, string error)
	{
		Main.instance.mIAP.HandlePurchaseFailed();

		//Request us for our possible purchases again
		Main.instance.mIAP.RequestProductData();
	}
	
	public static void CallbackOnCancelled(string id, string error)
	{
		Main.instance.mIAP.HandlePurchaseCancelled();
	}
	
	/// <summary>
	/// Compares the store id with the fifth slot's configured purchase identifier; on a match, the
	/// label records the gold count. The gold granted always comes from that slot's current
	/// purchase count. The popup names a fixed product text.
	/// </summary>
	public static void CallbackOnSuccess(string id)
	{
		string productName = "Unknown";
		
		//	 Check if it's the gold IAP we got a success on
		PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", (int)(MenuType.ExchangeFive));
		if( dynamicInfo != null && id == dynamicInfo.mIAPStringIdentifier )
		{
			productName = "Gold Bought = " + dynamicInfo.GetCurrentPurchaseItemCount();
		}
		
		Main.instance.mIAP.HandlePurchaseSuccess();
		
		AudioManager.PlayUIEvent( "PurchaseCoins" );

		int soft = dynamicInfo.GetCurrentPurchaseItemCount();
		
		PlayerData.instance.AddSoftMoney(soft);
		PlayerData.instance.AddPurchasedCoins(soft);
		
		Popup.CreateOK(GameText.BuildString(GameText.ID.ConfirmIAP, GameText.GetString(GameText.ID.IAPProduct7Name))); 
	}
}
