/*
 * Runs the gem store. The constructor clones one template purchase row into a scroll list, one row
 * per product, labels each row with its gem count and, on platforms other than iPhone, its price
 * string, then destroys the template. Gem counts always come from the static gemCount table;
 * dynamic pricing supplies only the sale state and starburst text. Each frame, Update runs
 * UpdateTimer to refresh the menu and per-row sale visuals and, once OnMenuRestore arms it on
 * iPhone, polls the purchase service until prices resolve. Pressing a row registers the static
 * result callbacks and starts the purchase; CallbackOnSuccess maps the returned id to a row and
 * credits its gems.
 */
using System;
using UnityEngine;

public class StoreMenu : BaseMenu
{
	/// <summary>
	/// Row indices run from 0 to 5. Num (6) sizes the per-row arrays and loops.
	/// </summary>
	private enum MenuType
	{
		ExchangeOne,
		ExchangeTwo,
		ExchangeThree,
		ExchangeFour,
		ExchangeFive,
		ExchangeSix,
		Num
	}

	/// <summary>
	/// Gems granted per row, indexed like MenuType. GetNumGems reads only from this table.
	/// </summary>
	public static int[] gemCount = new int[]
	{
		8
		,20
		,42
		,64
		,97
		,167
	};

	private MenuInfo mMenuInfo = null;
	private bool mIsSaleGoingOn = false;
	/// <summary>
	/// Starts as true, but the constructor clears it. OnMenuRestore sets it again, on iPhone only.
	/// </summary>
	private bool mCheckForProductDetails = true;
	private bool[] mIsOnSale = new bool[(int)MenuType.Num];

	/// <summary>
	/// One cloned row per product. Every lookup by row index goes through these.
	/// </summary>
	private PrefabSprite[] mScrollItems = new PrefabSprite[(int)MenuType.Num];
	private UIScrollList scrollList;

	public StoreMenu() : base( UIHelper.MenuPrefab.Store )
	{
		// Set Title
		SpriteText title = mPrefabSprite.SpriteTextEntry("Title");
		if( title != null )
	    {
			switch( GetDeviceLanguageSet.getLanguage() )
			{
			case GetDeviceLanguageSet.Language.JP:
				title.Text = GameText.BuildString(GameText.ID.MM_GetGems, string.Empty);
				break;
			default:
				title.Text = GameText.GetString(GameText.ID.MM_GetGems);
		    	break;
			}
	    }

		mCheckForProductDetails = false;

	 	mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("StoreMenuKey", "Menus");
   	    mIsSaleGoingOn = (mMenuInfo != null ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)mMenuInfo.mSaleEventId ) : false);

		HandleMenuInfoSales ();

		SpriteText disconnected = mPrefabSprite.SpriteTextEntry("notconnected");
		if(disconnected)
		{
			disconnected.Text = GameText.GetString(GameText.ID.NotConnected);
			disconnected.Hide(true);
		}

		// The first row in the prefab serves as a template and is destroyed once all rows have
		// been cloned from it.
		GameObject item = mPrefabSprite.ButtonEntry("sell0").gameObject;

		//Start off by finding the scroll list
		scrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();

		// The glow under the template's sale starburst is removed before cloning, so no row copies
		// it.
		Transform starburst	= item.transform.Find( "MenuStarburst0Sale/Glow" );
		if( starburst != null )
		{
			MonoBehaviour.DestroyImmediate( starburst.gameObject );
		}

		for( int i = 0; i < (int)MenuType.Num; ++i )
		{
			//Container, needed for list item
			GameObject go = new GameObject( "ListCon");
			go.AddComponent<UIListItemContainer>();
			go.transform.parent = mPrefabSprite.mGob.transform;
			go.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

			// The buy button is looked up below as sell0(Clone), the name that cloning the
			// template gives it.
			mScrollItems[i] = new PrefabSprite(item, false);
			Transform t = mScrollItems[i].mGob.transform;

			//Make it a child of the container
			t.parent = go.transform;
			t.localScale = Vector3.one;
			t.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

			//Wrap it in the list
			scrollList.AddItem(go);

			//Assign Callbacks to our renamed buy button
			UIButton itemBuy = mScrollItems[i].ButtonEntry("sell0(Clone)");
			itemBuy.SetInputDelegate(InputDelegate_Purchase);
			itemBuy.Data = i;

			PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption","StoreMenu", i);
			if( dynamicInfo != null )
			{
				// Sets the pricing entry's default item count to this row's static gem count.
				dynamicInfo.mDefaultPurchaseItemCount = GetNumGems(i);
			}
			if( dynamicInfo != null && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)dynamicInfo.mSaleEventId ) )
			{
				mIsOnSale[i] = true;
			}

			ShowValueBonus(i, dynamicInfo);
			// The label id is MM_Gems8 offset by the row index. For example, row 2 uses MM_Gems8 +
			// 2 and shows 42 gems.
			GameText.ID ggID = GameText.ID.MM_Gems8 + i;
			// Shown as the count, two spaces, then the label in parentheses.
			mScrollItems[i].SetText("qty0", GetNumGems(i, dynamicInfo, false).ToString() + "  (" + GameText.GetString(ggID) + ")" );

			// On platforms other than iPhone, the price is read right away and the loading icon is
			// moved off, and a null price shows as blank. On iPhone the price stays blank until
			// Update's poll calls ShowPrices.
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				HideLoadingIcon(i);
				string price = ZenmetorIap.GetProductPriceString(i);
				if (price == null)
				{
					mScrollItems[i].SetText("price0", String.Empty);
				}
				else
				{
					mScrollItems[i].SetText("price0", price);
				}
			}
			else
			{
				mScrollItems[i].SetText("price0", String.Empty);
			}
		}

		MonoBehaviour.DestroyImmediate(item);

		//Trigger a restore so it can check for web connection
		OnMenuRestore();
	}

	/// <summary>
	/// Runs at construction and whenever the menu returns. It re-arms product-detail polling only
	/// on iPhone.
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
	/// Shows or hides the menu-wide starburst and timer from mMenuInfo and mIsSaleGoingOn. It runs
	/// at construction and whenever UpdateTimer sees the sale state flip.
	/// </summary>
	private void HandleMenuInfoSales()
	{
		string starburstName = "MenuStarburstBig";
		PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref starburstName);
		UIButton timerIcon = mPrefabSprite.ButtonEntry("timer");

		if (mMenuInfo == null || mIsSaleGoingOn == false)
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
				// In the sale branch, the starburst is toggled with Hide rather than
				// HideWithParticle, and it stays hidden when its text is empty.
				if(mMenuInfo.GetStarburstText().Length > 0 && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)mMenuInfo.mSaleEventId ))
				{
					starburst.Hide(false);
				} else
				{
					starburst.Hide(true);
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
	/// During a menu sale, refreshes the countdown each frame. For each row with pricing whose sale
	/// state flipped, it rewrites the quantity and redraws the starburst. The rewritten quantity is
	/// the bare count, without the label added in the constructor.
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

		// Rows without dynamic pricing are skipped because their sale state cannot change.
		for( int i = 0; i < (int)MenuType.Num; ++i )
		{
			PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption","StoreMenu", i);
			if( dynamicInfo == null )
			{
				continue;
			}

			//Check sale status on menu info
			bool isGoingOn = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( (string)dynamicInfo.mSaleEventId );
			if( mIsOnSale[i] != isGoingOn )
			{
				mScrollItems[i].SetText("qty0", GetNumGems( i, dynamicInfo, false ).ToString() );

				//State has toggled, refresh
				mIsOnSale[i] = isGoingOn;
				ShowValueBonus( i, dynamicInfo );
			}
		}

	}

	private static int GetNumGems( int index )
	{
		PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption","StoreMenu", index);

		return GetNumGems( index, dynamicInfo, false );
	}

	/// <summary>
	/// Ignores both the pricing and getDefault. Every caller gets gemCount[index], so index must be
	/// between 0 and 5.
	/// </summary>
	private static int GetNumGems(int index, PricingInfo dynamicInfo, bool getDefault)
	{
		return gemCount[index];
	}

	/// <summary>
	/// Runs once product details resolve. It fills each row's price and redraws the starburst for
	/// rows 1 to 5; row 0 keeps the starburst set by the constructor.
	/// </summary>
	private void ShowPrices()
	{
		//Coins Prices
		for(int i = 0; i < (int)MenuType.Num; ++i)
		{
			mScrollItems[i].SetText("price0", ZenmetorIap.GetProductPriceString(i));

			if (i > 0)
			{
				PricingInfo dynamicInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption","StoreMenu", i);
				ShowValueBonus(i, dynamicInfo);
			}
		}
	}

	private int CalculateGemBonus(int index)
	{
		if(index == 0)
		{
			return 0;
		}

		//Use the first as our baseline
		float basePrice = Convert.ToSingle(ZenmetorIap.GetProductPriceString(0));
		basePrice += 0.01f;
		float baseGem =  (float)GetNumGems(0);
		float convert = baseGem/basePrice;

		//Get this information
		float price = Convert.ToSingle(ZenmetorIap.GetProductPriceString(index));
		float gem = (float)GetNumGems(index);

		float test = convert*price;

		float diff = gem-test;

		if(gem <= 0.0f)
		{
			return 0;
		}

		float ret = Mathf.Round(diff*100/test);

		return (int)ret;
	}

	/// <summary>
	/// Uses the template's entry names, because every row is a clone of row 0. Null pricing gives
	/// empty text, which hides both the starburst and its label.
	/// </summary>
	private void ShowValueBonus(int index, PricingInfo pricingInfo)
	{
		string starburstEntryName = "starburst0";
		SpriteText starburstEntryText = mScrollItems[index].SpriteTextEntry(starburstEntryName);

		string entryName = "MenuStarburst0Sale";
		PackedSprite starburst = mScrollItems[index].PackedSpriteEntry(ref entryName);

		string text = string.Empty;
		if(pricingInfo != null)
		{
			if(mIsOnSale[index])
			{
				text = pricingInfo.GetSaleStarburstText();
			}
			else
			{
				text = pricingInfo.GetStarburstText();
			}
		}

		bool shouldShow = (text.Length > 0);

		//hack
		if(!shouldShow)
		{
			Transform starburstT = starburst.gameObject.transform;
			Vector3 v = new Vector3( starburstT.position.x, starburstT.position.y, -100 );
			starburst.gameObject.transform.position = v;
		}

		// The sprite's visibility follows whether there is text: empty text hides it.
		mScrollItems[index].HideWithParticle(starburst, !shouldShow);

		starburstEntryText.Text = text;
		if(shouldShow)
		{
			Utils.ScaleSpriteText(starburstEntryText);
		}
		starburstEntryText.Hide(!shouldShow);
	}

	/// <summary>
	/// Instead of hiding the row's loading sprite, this moves it to world z -100 while keeping its
	/// x and y.
	/// </summary>
	private void HideLoadingIcon(int index)
	{
		Transform t = mScrollItems[index].mGob.transform.FindChild("loading0");
		Vector3 v = new Vector3(t.position.x, t.position.y, -100);
		t.position = v;
	}

	/// <summary>
	/// Applies HideLoadingIcon to all six rows once product details resolve.
	/// </summary>
	private void HideLoadingIcons()
	{
		for(int i = 0; i < (int)MenuType.Num; ++i)
		{
			HideLoadingIcon(i);
		}
	}

	/// <summary>
	/// Runs the sale refresh first. Then, while polling is armed and the purchase service exists,
	/// it shows the not-connected label when products have not been requested, and stops polling on
	/// a Found or NotFound result. Any other result keeps polling.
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
					ShowPrices();
					HideLoadingIcons();
					mCheckForProductDetails = false;
					break;
				case RequestProductDetailsResult.NotFound:
					ShowPrices();
					HideLoadingIcons();
					mCheckForProductDetails = false;
					break;
			}
		}
	}

	/// <summary>
	/// Acts only on release. Before each purchase it registers this class's static callbacks with
	/// the purchase wrapper, then buys the product whose index equals the row.
	/// </summary>
	private void InputDelegate_Purchase(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			int e = (int)ptr.targetObj.Data;

			//Buy
			if(e < (int)MenuType.Num)
			{
				ZenmetorIap.SetEventBuyProductCallbacks(CallbackOnSuccess, CallbackOnFailed, CallbackOnCancelled);
				Main.instance.mIAP.BuyProduct(e);
			}
		}
	}

	//Publicly accessible callback functions for the autobuy feature
	public static void CallbackOnFailed(string id, string error)
	{
		// Reports the failure to the purchase service before asking it for product data again.
		Main.instance.mIAP.HandlePurchaseFailed();

		//Request us for our possible purchases again
		Main.instance.mIAP.RequestProductData();
	}

	public static void CallbackOnCancelled(string id, string error)
	{
		Main.instance.mIAP.HandlePurchaseCancelled();
	}

	/// <summary>
	/// Maps either letter case of each store id to a row. An extra id shares row 5, and the hard1
	/// id maps to 6, which has no gemCount entry. Unknown ids are logged and grant nothing.
	/// </summary>
	public static void CallbackOnSuccess(string id)
	{
		string productName = null;
		int productIndex = -1;
		Debug.LogError("CallbackOnSuccess start");
		switch(id)
		{
			case "com.zenmetor.tinydungeon.40_GEMS":
			case "com.zenmetor.tinydungeon.40_gems":
			{
			     productIndex = 0;
			}
			break;
			
			case "com.zenmetor.tinydungeon.110_GEMS":
			case "com.zenmetor.tinydungeon.110_gems":
			{
			     productIndex = 1;
			}
			break;
			
			case "com.zenmetor.tinydungeon.260_GEMS":
			case "com.zenmetor.tinydungeon.260_gems":
			{
			     productIndex = 2;
			}
			break;
			
			case "com.zenmetor.tinydungeon.640_GEMS":
			case "com.zenmetor.tinydungeon.640_gems":
			{
			     productIndex = 3;
			}
			break;

			case "com.zenmetor.tinydungeon.2000_GEMS":
			case "com.zenmetor.tinydungeon.2000_gems":
			{
			     productIndex = 4;
			}
			break;
			
			case "com.zenmetor.tinydungeon.5200_GEMS":
			case "com.zenmetor.tinydungeon.5200_gems":
			case "android.test.purchased":
			{
			     productIndex = 5;
			}
			break;
			
			case "com.zenmetor.tinydungeon.hard1":
			{
				productIndex = 6;
			}
			break;
			
			default:
			{
				Debug.LogError("Unknown Iap ID: " + id);
			}
			break;
		}
		
		if(productIndex != -1)
		{
			int num = 0;
			
			Debug.LogError("CallbackOnSuccess before HandlePurchaseSuccess");
			Main.instance.mIAP.HandlePurchaseSuccess();
			Debug.LogError("CallbackOnSuccess after HandlePurchaseSuccess");

			// The hard1 id sets a save flag instead of granting gems, so num stays 0. Ids
			// containing monthly also grant nothing here. Every other id credits the row's
			// gemCount as purchased hard currency.
			if(id.ToLower().Contains(".hard1"))
			{
				SaveManager.IsBaught = 100;
			}
			else if(!id.ToLower().Contains("monthly"))
			{

				num = StoreMenu.GetNumGems(productIndex);
				PlayerData.instance.AddHardMoney(num, PlayerData.HardMoneySource.IAP, id, "CREDIT_GC_PURCHASE");
				PlayerData.instance.AddPurchasedGems(num);
			}

			//Purchase
			AudioManager.PlayUIEvent( "PurchaseGems" );

			// The price for the analytics event comes from the product info, and stays 0 when no
			// product info is found.
			CInAppPurchaseProduct info = ZenmetorIap.FindProductInfo(id);

			productName = "Gems Bought = " + num.ToString();
			float price = 0;
			if(info != null)
			{
				price = info.GetPrice();
			}
			
			GameEventHandler.IAPMsg iapMsg = new GameEventHandler.IAPMsg(productName, price.ToString());
			GameEventHandler.instance.HandleEvent(iapMsg);

			// The confirmation names the row's gem label, or a fixed subscription text for monthly
			// ids.
			GameText.ID gID = GameText.ID.MM_Gems8 + productIndex;
			if(id.ToLower().Contains("monthly"))
			{
				Popup.CreateOK(GameText.BuildString(GameText.ID.ConfirmIAP,"Subscriptions Pack")); 
			}
			else
			{
				Popup.CreateOK(GameText.BuildString(GameText.ID.ConfirmIAP, GameText.GetString(gID))); 
			}
		}
	}
}
