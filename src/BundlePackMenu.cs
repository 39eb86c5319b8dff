/*
 * Shows the purchasable bundle packs in a scroll list. It applies the sale starburst and timer
 * from dynamic menu info, counts down timed packs every frame, and starts store purchases from
 * each entry. BundlePackMenu builds one MenuBundlePack per active pack and sorts them with
 * BundlePackSort. It clones the prefab's list item template once per pack, then destroys the
 * template. A purchase callback on BundlePackManager removes the bought pack's entry, and all
 * menus close once none are left. MenuBundlePack fills one cloned entry and routes taps to static
 * store callbacks, which report success to BundlePackManager and to a game event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BundlePackMenu : BaseMenu
{
    //
    // Constructor
    //

    public BundlePackMenu() : base(UIHelper.MenuPrefab.BundlePack)
    {
        mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.SM_BundlePackMenu));

    // notconnected
    SpriteText spriteText = mPrefabSprite.SpriteTextEntry("notconnected");
    if (spriteText)
    {
        spriteText.Text = GameText.GetString(GameText.ID.NotConnected);
        spriteText.Hide(true);
    } // notconnected

    mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("BundlePackMenuKey", "Menus");

    // Without menu info no sale is assumed, and HandleMenuInfoSales then hides all the sale
    // visuals.
    mIsSaleGoingOn = (mMenuInfo != null) ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId) : false;
    HandleMenuInfoSales( mPrefabSprite, mMenuInfo, mIsSaleGoingOn );

    List<ActiveBundlePack> curBundlePackList = BundlePackManager.instance.CurrentBundlePacks();
    for(int index = 0; index < curBundlePackList.Count; index++)
    {
      mMenuBundlePacks.Add( new MenuBundlePack(curBundlePackList[index]) );
    }

    // The sort orders entries by descending time remaining.
    if(mMenuBundlePacks.Count > 1)
      mMenuBundlePacks.Sort(new BundlePackSort());

    mScrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();
    // The template is one list item already in the prefab. Every entry is a clone of it, and it is
    // destroyed once cloning ends so it does not stay in the list.
    GameObject templateGob = mPrefabSprite.mGob.GetComponentInChildren<UIListItemContainer>().gameObject;
    
    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      GameObject childGob = GameObject.Instantiate(templateGob) as GameObject;

      mMenuBundlePacks[index].InitBudlePackEntry(childGob, false);

      // Each entry is inserted at position 0, which reverses the sorted order. With sorted times
      // 100, 50, 10, the list ends up showing 10, 50, 100, so the pack closest to expiring is on
      // top.
      mScrollList.InsertItem(childGob.GetComponent(typeof(IUIListObject)) as IUIListObject, 0);
    }

    GameObject.Destroy(templateGob);

    OnMenuRestore();
    // mLoadingIconsDisplayed starts true and OnMenuRestore has just set mCheckForProductDetails to
    // true. This call therefore returns at its early-out.
    EnableLoadingIcons(mCheckForProductDetails);

    // Registers this menu for purchase notifications until CloseMenu clears the callback.
    BundlePackManager.instance.SetOnPurchaseCallback(OnBundlePackPurchase);
  }

  //
  // BaseMenu overrides.
  //

  public override void OnMenuRestore()
  {
    mCheckForProductDetails = true;
  }
 
  public override void CloseMenu()
  {
    base.CloseMenu();

    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      // Marks every entry so that the Update loop no longer processes it after closing.
      mMenuBundlePacks[index].DisablePurchasing = true;
    }

    BundlePackManager.instance.SetOnPurchaseCallback(null);
  }

  public override void Delete()
  {
    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      mMenuBundlePacks[index].Destroy();
    }
    
    mMenuBundlePacks.Clear();
    // The list is nulled after Delete, so Update, CloseMenu or the purchase callback would fail if
    // called afterwards.
    mMenuBundlePacks = null;
    
    base.Delete();    
  }

  public override void Update()
  {
    base.Update();

    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      // MenuBundlePack.Update returns true once a timed pack runs out. The entry is then flagged
      // and removed from the scroll list but stays in mMenuBundlePacks. The flag makes later
      // frames skip it.
      if(mMenuBundlePacks[index].DisablePurchasing == false && mMenuBundlePacks[index].Update())
      {
        mMenuBundlePacks[index].DisablePurchasing = true;        
        mScrollList.RemoveItem(mMenuBundlePacks[index].mPrefabSprite.mGob.GetComponent(typeof(IUIListObject)) as IUIListObject, false);
      }
    }
  }

  //
  // Additional stuff!
  //  

  private void EnableLoadingIcons( bool enabled )
  {
    // Skips the loop when the requested state is already shown.
    if(mLoadingIconsDisplayed == enabled)
      return;

    mLoadingIconsDisplayed = enabled;

    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      mMenuBundlePacks[index].EnableLoadingIcon(enabled);
    }
  }
  
  private void OnBundlePackPurchase( ActiveBundlePack pack )
  {
    for(int index = 0; index < mMenuBundlePacks.Count; index++)
    {
      // Matches on the bundle item, not the pack object, and removes only the first match.
      if(mMenuBundlePacks[index].mActiveBundlePack.BundleItem == pack.BundleItem)
      {
        mScrollList.RemoveItem(mMenuBundlePacks[index].mPrefabSprite.mGob.GetComponent(typeof(IUIListObject)) as IUIListObject, true);

        mMenuBundlePacks.RemoveAt(index);

        break;
      }
    }

    // When the last pack is bought, all menus close rather than leaving an empty list.
    if (mMenuBundlePacks.Count == 0)
      MenuManager.instance.CloseAllMenus();
  }

  /// <summary>
  /// Sets up the big starburst and the timer for a menu-level sale. With no menu info or no running
  /// sale, the starburst, its text, the timer button and the timer text are all hidden or cleared.
  /// </summary>
  private static void HandleMenuInfoSales( PrefabSprite prefabSprite, MenuInfo menuInfo, bool isSaleGoingOn )
  {
    string spriteName = "MenuStarburstBig";
    PackedSprite starburstSprite = prefabSprite.PackedSpriteEntry(ref spriteName);
    UIButton timerButton = prefabSprite.ButtonEntry("timer");

    // Show/Hide stuff.
    if ( (menuInfo == null) || (isSaleGoingOn == false) )
    {
      if ( starburstSprite )      
        prefabSprite.HideWithParticle(starburstSprite, true);

      prefabSprite.SetText("starburstBig", string.Empty);

      if(timerButton != null)
        timerButton.Hide(true);

      prefabSprite.SetText("TimerText", string.Empty);
    }
    else
    {
      string saleString = menuInfo.GetStarburstText();
      bool hideSale = true;

      // The starburst is shown only when the sale text is non-empty. The timer button is shown
      // either way, and both texts are scaled only when the starburst is visible.
      if ( (saleString.Length > 0) && (isSaleGoingOn == true) )
      {
        hideSale = false;
      }

      SpriteText saleSpriteText = prefabSprite.SpriteTextEntry("starburstBig");
      saleSpriteText.Text = saleString;

      if ( hideSale == false )
      {
        Utils.ScaleSpriteText( saleSpriteText );
      }

      if( starburstSprite )        
        starburstSprite.Hide(hideSale);

      if(timerButton != null)
        timerButton.Hide(false);

      saleSpriteText = prefabSprite.SpriteTextEntry("TimerText");
      saleSpriteText.Text = DynamicValueGrabber.instance.GetTimeLeftText(menuInfo.mSaleEventId);

      if ( hideSale == false )
      {
        Utils.ScaleSpriteText( saleSpriteText );
      }
    }
  }

  //
  // Member Data
  //

  private MenuInfo mMenuInfo;

  private bool mCheckForProductDetails;
  private bool mIsSaleGoingOn;
  private RequestProductDetailsResult mIAPRequestResult = RequestProductDetailsResult.Found;
  /// <summary>
  /// Starts true, so the first EnableLoadingIcons(true) call does nothing.
  /// </summary>
  private bool mLoadingIconsDisplayed = true;

  private List<MenuBundlePack> mMenuBundlePacks = new List<MenuBundlePack>();

  private UIScrollList mScrollList;
}

/// <summary>
/// Represents one pack entry in the list. It fills a cloned list item from an ActiveBundlePack,
/// counts down its timer and starts the purchase when the entry is tapped.
/// </summary>
public class MenuBundlePack
{
  public MenuBundlePack( ActiveBundlePack pack )
  {
    mActiveBundlePack = pack;
  }

  public void InitBudlePackEntry( GameObject gob, bool usingSmallVersion )
  {
    // Maps each BundleItem value, by its position, to a frame of the "bundleItem" sprite. The
    // table must keep the enum's order, and Coins and Unicorn share frame 2.
    int[] bundleItemToTextureIndex = 
    {
      2, // Coins
      1, // Gems
      0, // DragonEgg
      3, // Jester
      4, // Gacha
      2  // Unicorn

      ,5 // UnicornTrove
    };

    BundlePack bundlePack = mActiveBundlePack.BundlePack;

    mPrefabSprite = new PrefabSprite(gob, true);

    string spriteName;
    if(usingSmallVersion == false)
    {
      spriteName = "dragonPic";
      PackedSprite dragonPic = mPrefabSprite.PackedSpriteEntry(ref spriteName);
      dragonPic.PlayAnim(0);
      // The dragon picture uses the bundle item's enum value directly as its frame.
      dragonPic.SetCurFrame( (int)bundlePack.mBundleItem );

      spriteName = "bundleItem";
      PackedSprite bundleItem = mPrefabSprite.PackedSpriteEntry(ref spriteName);

      int frameIndex = bundleItemToTextureIndex[ (int)bundlePack.mBundleItem ];
      // Special case for Jester/JesterFullStrenght packs.
      if(bundlePack.mBundleItem == BundlePack.BundleItem.Jester)
      {        
        // A pet index above 0 selects frame index + 4, so pet 1 shows frame 5. An index of -1
        // selects frame 2. An index of 0 keeps the table's Jester frame, 3.
        int jesterPetIndex = mActiveBundlePack.GetJesterSalePet();
        if(jesterPetIndex != -1 && jesterPetIndex > 0)
        {
          frameIndex = jesterPetIndex + 4;
        }
        else if(jesterPetIndex == -1)
        {
          frameIndex = 2;
        }
      }

      bundleItem.PlayAnim(0);
      bundleItem.SetCurFrame(frameIndex);
      // Frame 2 is scaled by 2.0, frame 3 by 1.2 and frame 4 by 1.5. Other frames keep the
      // prefab's scale.
      if (frameIndex > 1 && frameIndex < 5)
      {
        if (frameIndex > 2)
        {
          if (frameIndex == 3)
          {
            bundleItem.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
          }
          else
          {
            bundleItem.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
          }
        }
        else
        {
          bundleItem.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        }
      }
      // Frames 0 and 3 are also nudged right by 0.014 in local space.
      if (frameIndex == 0 || frameIndex == 3)
      {
        Vector3 offset = bundleItem.transform.localPosition;
        offset.x += 0.014f;
        bundleItem.transform.localPosition = offset;
      }
      UIButton button = mPrefabSprite.ButtonEntry("DealPack1");
      button.SetInputDelegate(InputDelegate_Purchase);
      // The tap handler reads the pack back from the button's Data.
      button.Data = mActiveBundlePack;

      mPrefabSprite.SetText("itemDesc", mActiveBundlePack.Description(false));
      mPrefabSprite.SetText("numcoinstext0", mActiveBundlePack.NumCoins().ToString());
      mPrefabSprite.SetText("numgemstext0", mActiveBundlePack.NumGems().ToString());

      string collecibleString = mActiveBundlePack.NumCollectibles().ToString() + " " + GameText.GetString(GameText.ID.MM_Collectibles);
      mPrefabSprite.SetText("numcollectext0", collecibleString);
    }
    else
    {
      string buttonName = BundlePackManager.BundleItemToButtonName(bundlePack.mBundleItem);
      // Button 0 is always kept and wired. Of the rest, only the button named for this bundle item
      // survives, and the others are destroyed immediately. The mButtons array still holds
      // references to the destroyed buttons.
      for(int i = 1; i < mPrefabSprite.mButtons.Length; i++)
      {
        if(mPrefabSprite.mButtons[i].name != buttonName)
        {
          GameObject.DestroyImmediate(mPrefabSprite.mButtons[i].gameObject);
        }
        else
        {
          mPrefabSprite.mButtons[i].SetInputDelegate(InputDelegate_Purchase);
          mPrefabSprite.mButtons[i].Data = mActiveBundlePack;
        }
      }
      mPrefabSprite.mButtons[0].SetInputDelegate(InputDelegate_Purchase);
      mPrefabSprite.mButtons[0].Data = mActiveBundlePack;

      spriteName = "bundleItem";
      PackedSprite bundleItem = mPrefabSprite.PackedSpriteEntry(ref spriteName);
      bundleItem.PlayAnim(0);
      // The small version uses the table frame without the Jester override.
      bundleItem.SetCurFrame( bundleItemToTextureIndex[(int)bundlePack.mBundleItem] );

      int num = 0;
      // A DragonEgg pack shows its coin count and hides the gem icon. Every other pack shows its
      // gem count and hides the coin icon.
      if(bundlePack.mBundleItem == BundlePack.BundleItem.DragonEgg)
      {
        spriteName = "numgems0";
        num = mActiveBundlePack.NumCoins();
      }
      else
      {
        spriteName = "numcoins0";
        num = mActiveBundlePack.NumGems();
      }

      mPrefabSprite.SetText("numtext0", num.ToString());

      PackedSprite scaleBox = mPrefabSprite.PackedSpriteEntry(ref spriteName);
      scaleBox.Hide(true);

      // Special case: scale down some Japanese text.
      if(bundlePack.mTitleText == GameText.ID.BundlePack_UnicornTrove_Title &&
         GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
      {
        SpriteText titleText = mPrefabSprite.SpriteTextEntry("title0");
        titleText.SetCharacterSize( titleText.characterSize * 0.8f );
      }
      // End special case.
    }

    
    string title = GameText.GetString(bundlePack.mTitleText);
    // The title reads "title - price", and the price string comes from the store for the pack's
    // product ID.
    mPrefabSprite.SetText("title0", title + " - " + ZenmetorIap.GetProductPriceString(bundlePack.mIAP));

    string saleString = mActiveBundlePack.DiscountString();
    // Packs whose DiscountString returns null keep the prefab's starburst text.
    if(saleString != null)
    {
      mPrefabSprite.SetText("starburstText0", saleString);
    }

    if(mActiveBundlePack.IsTimed)
    {
      float timeRemaining = mActiveBundlePack.TimeRemaining();

      string timeString = Utils.TimeToStringWithColons(timeRemaining, true);
      // Storing the text index is what switches on the countdown in Update. Untimed packs keep -1
      // and are never refreshed.
      mTimerTextIndex = mPrefabSprite.GetTextEntryIndex("timer0");
      mPrefabSprite.mSpriteText[mTimerTextIndex].Text = timeString;

      mPrefabSprite.SetText("expires0", GameText.GetString(GameText.ID.Expires));
    }
    else
    {
      mPrefabSprite.SetText("timer0", string.Empty);
      mPrefabSprite.SetText("expires0", string.Empty);
    }
  }

  /// <summary>
  /// Redraws the countdown and returns true once the remaining time is negative. The display is
  /// clamped to zero, and the method returns true again on every later call.
  /// </summary>
  public bool Update()
  {
    bool destroyEntry = false;

    if(mTimerTextIndex != -1)
    {
      float timeRemaining = mActiveBundlePack.TimeRemaining();
      if(timeRemaining < 0.0f)
      {
        timeRemaining = 0.0f;
        destroyEntry = true;
      }

      mPrefabSprite.mSpriteText[mTimerTextIndex].Text = Utils.TimeToStringWithColons(timeRemaining, true);
    }

    return destroyEntry;
  }

  public void EnableLoadingIcon( bool enabled )
  {
  }

  public void Destroy()
  {
    // Sets the flag so the menu's Update loop skips this entry. Nulling the sprite makes a
    // repeated Destroy skip the delete.
    this.DisablePurchasing = true;

    if(mPrefabSprite != null)
    {
      mPrefabSprite.Delete();
      mPrefabSprite = null;
    }
  }

  public bool DisablePurchasing
  {
    get
    {
      return mDisablePurchasing;
    }
    set
    {
      mDisablePurchasing = value;
    }
  }

  //
  // Additional Stuff
  //
  private void InputDelegate_Purchase(ref POINTER_INFO ptr)
  {
    if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
      return;

    ActiveBundlePack activeBundlePack = (ActiveBundlePack)ptr.targetObj.Data;
    if(activeBundlePack != null)
    {
      ActivateBundlePackPurchase(activeBundlePack);
    }
  }

  /// <summary>
  /// Registers the three static result callbacks before calling BuyProduct, because the store
  /// reports the outcome through them.
  /// </summary>
  public static void ActivateBundlePackPurchase(ActiveBundlePack pack)
  {
    ZenmetorIap.SetEventBuyProductCallbacks(
        new Action<string>(CallbackOnSuccess),
        new Action<string, string>(CallbackOnFailed),
        new Action<string, string>(CallbackOnCancelled)
        );
    Main.instance.mIAP.BuyProduct( pack.BundlePack.mIAP );
  }

  public static void CallbackOnFailed(string id, string error)
  {
    Main.instance.mIAP.HandlePurchaseFailed();
    // After a failure, product data is requested again from the store.
    Main.instance.mIAP.RequestProductData();
  }

  public static void CallbackOnCancelled(string id, string error)
  {
    Main.instance.mIAP.HandlePurchaseCancelled();
  }

  public static void CallbackOnSuccess(string id)
  {
    Main.instance.mIAP.HandlePurchaseSuccess();

    AudioManager.PlayUIEvent("PurchaseGems");
    // The store passes the product ID, and BundlePackManager resolves it to the purchased pack.
    BundlePackManager.instance.PurchasedBundlePack(id);

    string locStr = "BundlePack Purchase:" + id;
    // Raises a game event carrying "BundlePack Purchase:" plus the ID and the product's price
    // string.
    GameEventHandler.IAPMsg iap = new GameEventHandler.IAPMsg(locStr, ZenmetorIap.GetProductPriceString(id));
    GameEventHandler.instance.HandleEvent(iap);
  }

  //
  // Member Data
  //
  public ActiveBundlePack mActiveBundlePack;
  public PrefabSprite mPrefabSprite;
  public int mTimerTextIndex = -1;

  public bool mDisablePurchasing = false;
}

/// <summary>
/// Sorts bundle pack entries by descending TimeRemaining, so longer-lasting packs come first and
/// equal times compare as 0.
/// </summary>
class BundlePackSort : IComparer<MenuBundlePack>
{
	public BundlePackSort()
	{
	}

	public int Compare(MenuBundlePack itemA, MenuBundlePack itemB)
	{
    float aTime = itemA.mActiveBundlePack.TimeRemaining();
    float bTime = itemB.mActiveBundlePack.TimeRemaining();  
    int retVal = 0;    
    
    if (aTime == bTime)
    {
     retVal = 0;
    }
    else if (aTime < bTime)
    {
     retVal = 1;
    }
    else
    {
     retVal = -1;
    }

    return retVal;
  }
}
