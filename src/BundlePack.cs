/*
 * Defines purchasable bundle packs read from data-bundle records, an optional sale record that can
 * replace a pack's contents for a limited time, and a manager that tracks, advertises, sells and
 * persists them. Each BundlePack may reference a BundlePackSale, which may in turn reference a
 * SaleEvent; Init on each level loads the next, so a pack's getters return sale values only while
 * that event is running. The manager is created lazily through instance, loads every "BundlePacks"
 * record and wraps each one in an ActiveBundlePack slot. Update polls those slots each frame to
 * choose one reminder popup, and the purchase methods grant currency and items and then chain
 * popups whose OK callbacks finish the flow. Egg notification times, pending egg flags and
 * per-slot state are written to PlayerPrefs and read back either from PlayerPrefs or from a
 * SaveData stream.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[DataBundleClass]
public class BundlePack
{
    /// <summary>
    /// Kinds of pack; the manager's slot array and BundleItemToButtonName's name table are both
    /// sized by Num.
    /// </summary>
    public enum BundleItem
    {
        Wizard,
        /// <summary>
        /// StarterPack is an alias with the same value as Wizard (0), so a switch or comparison on
        /// either one matches both.
        /// </summary>
        StarterPack = Wizard,
        Jester,
        Princess,
        DragonEgg,
        UnicornEgg,
        Collectible,
        FourthJuly,
        /// <summary>
        /// Num is the count of real items (7) and is used as an array length, so it must stay last.
        /// </summary>
        Num,
    }

    /// <summary>
    /// Record key; it is also passed as the item identifier when gems from this pack are credited.
    /// </summary>
    [DataBundleKey(ColumnWidth = 150)]
    public string mKey = "None";

    [DataBundleField(ColumnWidth = 100)]
    public BundleItem mBundleItem;

    [DataBundleField(ColumnWidth = 75)]
    public int mNumCoins;

    [DataBundleField(ColumnWidth = 75)]
    public int mNumGems;

    [DataBundleField(ColumnWidth = 100)]
    public int mNumUniqueCollectibles;

    [DataBundleField(ColumnWidth = 100)]
    public int mNumCollectibles;

    [DataBundleField(ColumnWidth = 200)]
    public GameText.ID mTitleText;

    [DataBundleField(ColumnWidth = 200)]
    public GameText.ID mDescription;

    [DataBundleField(ColumnWidth = 100)]
    public int mDiscountPercent;

    [DataBundleField(ColumnWidth = 100)]
    public int mNumDaysToActivate;

    [DataBundleField(ColumnWidth = 100)]
    public int mDurationInHours;

    [DataBundleField(ColumnWidth = 100)]
    public bool mAllowMultiplePurchases;

    /// <summary>
    /// Key of an optional BundlePackSale record; when it is empty, the pack never goes on sale.
    /// </summary>
    [DataBundleSchemaFilter(typeof(BundlePackSale))]
    public DataBundleRecordKey mBundlePackSaleID;

    [DataBundleField(ColumnWidth = 200)]
    public string mIAP;

    /// <summary>
    /// Filled by Init and null until then; every sale-related getter checks this and falls back to
    /// base values or sentinels while it is null.
    /// </summary>
    private BundlePackSale mBundlePackSale = null;


    /// <summary>
    /// Must run before any getter can report a sale. It loads the linked sale record and
    /// initializes it in turn, which loads its SaleEvent. Both the record key and its string form
    /// are checked, so an empty key leaves the pack without a sale.
    /// </summary>
    public void Init()
    {
        if(DataBundleRecordKey.IsNullOrEmpty(mBundlePackSaleID) == false)
        {
            string key = (string)mBundlePackSaleID;
            if(string.IsNullOrEmpty(key) == false)
            {
                mBundlePackSale = DataBundleRuntime.Instance.InitializeRecord<BundlePackSale>(key);
                if(mBundlePackSale != null)
                {
                    mBundlePackSale.Init();
                }
            }
        }
    }

    /// <summary>
    /// False when there is no sale record; otherwise the sale's own state, which depends on its
    /// SaleEvent.
    /// </summary>
    public bool IsOnSale()
    {
        bool isOnSale = false;
        if(mBundlePackSale != null)
        {
            isOnSale = mBundlePackSale.IsOnSale;
        }

        return isOnSale;
    }

    public bool IsSalePending()
    {
        if(mBundlePackSale != null)
        {
            return mBundlePackSale.IsSalePending;
        }

        return false;
    }

    /// <summary>
    /// Minutes of sale time left. float.MaxValue means there is no sale record, so callers
    /// comparing against a deadline treat the pack as never expiring.
    /// </summary>
    public float SaleTimeTimeRemaining()
    {
        if(mBundlePackSale != null)
        {
            return mBundlePackSale.SaleTimeTimeRemaining;
        }

        return float.MaxValue;
    }

    public float TimeToSaleStartEvent()
    {
        if (mBundlePackSale != null)
        {
            return mBundlePackSale.TimeToSaleStartEvent;
        }

        return float.MaxValue;
    }

    /// <summary>
    /// Sale contents replace base contents only while the sale runs; for example, base 1000 coins
    /// with sale 1500 gives 1500 during the sale and 1000 before and after it.
    /// </summary>
    public int NumCoins()
    {
        if(IsOnSale() == true)
        {
            return mBundlePackSale.NumCoins;
        }

        return mNumCoins;
    }

    public int NumGems()
    {
        if(IsOnSale() == true)
        {
            return mBundlePackSale.NumGems;
        }

        return mNumGems;
    }

    /// <summary>
    /// Both counts come from the same source, so sale and base values are never mixed.
    /// </summary>
    public void NumCollectibles(out int numUnique, out int numRisky)
    {
        if(IsOnSale() == true)
        {
            numUnique = mBundlePackSale.mNumUniqueCollectibles;
            numRisky = mBundlePackSale.mNumCollectibles;
        }
        else
        {
            numUnique = mNumUniqueCollectibles;
            numRisky = mNumCollectibles;
        }
    }

    /// <summary>
    /// Badge text priority: the sale's own text first, then a percent-off string, then the generic
    /// Special string.
    /// </summary>
    public string StarburstText()
    {
        string starburstText = null;
        if(IsOnSale())
        {
            starburstText = mBundlePackSale.StarburstText();
        }

        // Also reached during a sale whose starburst ID is None, because the sale returns null in
        // that case; for example, mDiscountPercent 20 builds PercentOff with "20".
        if(starburstText == null)
        {
            if(mDiscountPercent != 0)
            {
                starburstText = GameText.BuildString(GameText.ID.PercentOff, mDiscountPercent.ToString());
            }
            else
            {
                starburstText = GameText.GetString(GameText.ID.Special);
            }
        }

        return starburstText;
    }

    /// <summary>
    /// None while not on sale, even if the sale record names a floor; the pet getter below follows
    /// the same rule.
    /// </summary>
    public BundlePackSale.SaleFloor GetSaleFloor()
    {
        if(IsOnSale())
        {
            return mBundlePackSale.mSaleFloor;
        }

        return BundlePackSale.SaleFloor.None;
    }

    public BundlePackSale.SalePet GetSalePet()
    {
        if(IsOnSale())
        {
            return mBundlePackSale.mSalePet;
        }

        return BundlePackSale.SalePet.None;
    }
}

/// <summary>
/// Sale variant of a pack: it holds replacement contents, a bonus floor or pet and badge text, and
/// takes its timing from a linked SaleEvent record.
/// </summary>
[DataBundleClass]
public class BundlePackSale
{
    public enum SaleFloor
    {
        None,
        DumbleDorm,
        Aquatic,
        FroDoughs,
        Halloween,
    }

    public enum SalePet
    {
        None,
        USAWacket,
        PurpleWacket,
        RedWacket,
        OrangeWacket,
        GoldWacket,
        OlympicWacket,
    }

    [DataBundleKey(ColumnWidth = 150)]
    public string mKey = "None";

    [DataBundleSchemaFilter(typeof(SaleEvent))]
    public DataBundleRecordKey mSaleEventId;

    [DataBundleField(ColumnWidth = 75)]
    public int mNumCoins;

    [DataBundleField(ColumnWidth = 75)]
    public int mNumGems;

    [DataBundleField(ColumnWidth = 100)]
    public int mNumUniqueCollectibles;

    [DataBundleField(ColumnWidth = 100)]
    public int mNumCollectibles;

    [DataBundleField(ColumnWidth = 100)]
    public SaleFloor mSaleFloor;

    [DataBundleField(ColumnWidth = 100)]
    public SalePet mSalePet;

    [DataBundleField(ColumnWidth = 100)]
    public GameText.ID mSaleStarburstText;

    private SaleEvent mSaleEvent = null;


    /// <summary>
    /// Loads the linked SaleEvent and calls SetDates on it before any timing property reads it.
    /// With no event, the sale never runs or pends.
    /// </summary>
    public void Init()
    {
        if (DataBundleRecordKey.IsNullOrEmpty(mSaleEventId) == false)
        {
            string key = (string)mSaleEventId;
            if (string.IsNullOrEmpty(key) == false)
            {
                mSaleEvent = DataBundleRuntime.Instance.InitializeRecord<SaleEvent>(key);
                if(mSaleEvent != null)
                {
                    mSaleEvent.SetDates();
                }
            }
        }
    }

    /// <summary>
    /// Without a SaleEvent this is always false.
    /// </summary>
    public bool IsOnSale
    {
        get
        {
            bool isOnSale = false;
            if(mSaleEvent != null)
            {
                isOnSale = mSaleEvent.IsDynamicSalesEventGoingOn();
            }

            return isOnSale;
        }
    }

    public bool IsSalePending
    {
        get
        {
            if(mSaleEvent != null)
            {
                return mSaleEvent.IsSaleEventPending();
            }

            return false;
        }
    }

    /// <summary>
    /// Converts the TimeSpan to minutes; for example, 2 h 30 min left gives 150. float.MaxValue
    /// marks a missing event.
    /// </summary>
    public float SaleTimeTimeRemaining
    {
        get
        {
            if(mSaleEvent != null)
            {
                float timeRemaining = (float)mSaleEvent.GetSalesTimeLeft().TotalMinutes;
                return timeRemaining;
            }

            return float.MaxValue;
        }
    }

    /// <summary>
    /// Passes the event's value through unchanged, with float.MaxValue when there is no event.
    /// </summary>
    public float TimeToSaleStartEvent
    {
        get
        {
            if (mSaleEvent != null)
            {
                return mSaleEvent.TimeToSaleStartEvent();
            }

            return float.MaxValue;
        }
    }

    public int NumCoins
    {
        get
        {
            return mNumCoins;
        }
    }

    public int NumGems
    {
        get
        {
            return mNumGems;
        }
    }

    /// <summary>
    /// Returns null rather than an empty string when no text is set, which is what lets
    /// BundlePack.StarburstText fall back to its discount text.
    /// </summary>
    public string StarburstText()
    {
        if(mSaleStarburstText != GameText.ID.None)
        {
            return GameText.GetString(mSaleStarburstText);
        }

        return null;
    }
}

/// <summary>
/// Singleton reached through instance; it owns the runtime state of every pack and the popup and
/// purchase flow around them.
/// </summary>
public class BundlePackManager
{
    private static BundlePackManager s_instance = null;
    private const float kDelayTime = 10;

    private BundlePack[] mBundlePacks;
    /// <summary>
    /// One slot per BundleItem value; slot i holds the wrapper of the i-th loaded record, and any
    /// slot without a record stays null and is skipped by every loop.
    /// </summary>
    private ActiveBundlePack[] mActiveBundlePacks = new ActiveBundlePack[(int)BundlePack.BundleItem.Num];
    private Action<ActiveBundlePack> mOnPurchase;

    /// <summary>
    /// Last time an egg reminder was shown, indexed by the CitizenManager.PetType value of
    /// DragonBaby or Unicorn. MinValue means never shown, which makes the first span huge so the
    /// first reminder always passes the spacing check.
    /// </summary>
    private DateTime[] mEggNotificationTime = new DateTime[] { DateTime.MinValue, DateTime.MinValue };
    private bool mPendingDragonEggPurchase;
    private bool mPendingUnicornEggPurchase;
    /// <summary>
    /// Seconds to wait before any reminder popup may appear; it restarts at kDelayTime on
    /// construction, Reset and both load paths.
    /// </summary>
    private float mDelayTimer = kDelayTime;

    /// <summary>
    /// Private constructor, called only from instance.
    /// </summary>
    private BundlePackManager()
    {
        // Assigned before any record loads, so code that reaches instance during the loading below
        // gets this object instead of building a second one.
        s_instance = this;

        if (DataBundleRuntime.Instance != null)
        {
            mBundlePacks = DataBundleRuntime.Instance.InitializeRecords<BundlePack>("BundlePacks");
            if (mBundlePacks != null && mBundlePacks.Length > 0)
            {
                for (int i = 0; i < mBundlePacks.Length; ++i)
                {
                    mBundlePacks[i].Init();
                    // Each record is initialized first, so its sale data exists before the wrapper
                    // is built around it.
                    mActiveBundlePacks[i] = new ActiveBundlePack(mBundlePacks[i]);
                }
            }
        }
    }

    /// <summary>
    /// Clears egg timing, pending egg flags and every slot's state, and restarts the popup delay.
    /// </summary>
    public void Reset()
    {
        mEggNotificationTime[(int)CitizenManager.PetType.DragonBaby] = DateTime.MinValue;
        mEggNotificationTime[(int)CitizenManager.PetType.Unicorn] = DateTime.MinValue;

        mPendingDragonEggPurchase = false;
        mPendingUnicornEggPurchase = false;

        mDelayTimer = kDelayTime;

        for(int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if(mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].Reset();
            }
        }
    }

    /// <summary>
    /// Runs every frame. Every slot is updated, even after one has asked to be shown, so each one
    /// keeps its own state advancing; only the lowest index asking is considered for a popup.
    /// </summary>
    public void Update()
    {
        int showIndex = -1;
        for(int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if(mActiveBundlePacks[i] != null)
            {
                if(mActiveBundlePacks[i].Update())
                {
                    if (showIndex == -1)
                    {
                        showIndex = i;
                    }
                }
            }
        }

        // Clamped to exactly 0 because the condition below uses an equality test; for example,
        // 0.01 minus a 0.016 frame becomes 0, not -0.006.
        if (mDelayTimer > 0)
        {
            mDelayTimer -= Time.deltaTime;
            if (mDelayTimer <= 0)
            {
                mDelayTimer = 0;
            }
        }
        // A popup appears only after the delay, with no slide menu open, outside visiting mode and
        // the princess tutorial, after the tutorial flag is set, and only for a pack that can
        // still be bought.
        if (showIndex != -1 && mDelayTimer == 0 && MenuManager.instance.SlideMenuActive() == false && FloorManager.instance.IsVisiting == false &&
            Princess.instance != null && Princess.instance.IsInTutorial() == false && PlayerData.instance[PlayerData.TutorialFlag.TutorialStarted] &&
            mActiveBundlePacks[showIndex].CanBePurchased() == true)
        {
            bool showIt = true;

            // Dragon and Unicorn egg notifications should be X days apart (so there is no confusion about buying two of them)
            BundlePack.BundleItem item = mActiveBundlePacks[showIndex].BundleItem;
            if(item == BundlePack.BundleItem.DragonEgg || item == BundlePack.BundleItem.UnicornEgg)
            {
                // Spacing is measured against the last reminder of the same egg type only; for
                // example, a dragon egg reminder shown three days ago lets a new one through,
                // while one shown a day ago blocks it.
                int petIndex = mActiveBundlePacks[showIndex].BundleItem == BundlePack.BundleItem.DragonEgg ? (int)CitizenManager.PetType.DragonBaby : (int)CitizenManager.PetType.Unicorn;
                TimeSpan span = DateTime.Now.Subtract(mEggNotificationTime[petIndex]);
                if (span.TotalDays > 2)
                {
                    mEggNotificationTime[petIndex] = DateTime.Now;
                }
                else
                {
                    // A skipped reminder is not marked as displayed here, so the pack is not
                    // consumed and the decision repeats on later frames.
                    showIt = false;
                }
            }

            if (showIt == true)
            {
                // The pack is marked displayed after the popup is created, so its own Update can
                // stop asking to be shown.
                ActivateBundlePackPopup(mActiveBundlePacks[showIndex]);
                mActiveBundlePacks[showIndex].MarkPopupDisplayed();
            }
        }
    }

    /// <summary>
    /// Shows a slide-in reminder whose button leads to OnPopup_BuyBundle; the pack is attached to
    /// the popup so that callback and RemoveBundlePackPopup can identify it.
    /// </summary>
    public void ActivateBundlePackPopup(ActiveBundlePack activeBundle)
    {
        Popup menu = Popup.CreatePurchaseReminderSlideInMenu(activeBundle.Description(true),
                                                             GameText.GetString(GameText.ID.BundlePackItem_ButtonText),
                                                             null,
                                                             OnPopup_BuyBundle,
                                                             Popup.PopupType.OKWithGeneralButton,
                                                             Popup.BannerMenuType.BundlePack,
                                                             true);
        menu.mActiveBundlePack = activeBundle;
    }

    /// <summary>
    /// Closes the current slide menu only if it is a reminder popup for the given item; any other
    /// menu is left open.
    /// </summary>
    public void RemoveBundlePackPopup(BundlePack.BundleItem item)
    {
        Popup bundlePackMenu = MenuManager.instance.CurrentSlideMenu() as Popup;
        if(bundlePackMenu != null)
        {
            if(bundlePackMenu.mActiveBundlePack != null)
            {
                if(bundlePackMenu.mActiveBundlePack.BundleItem == item)
                {
                    bundlePackMenu.CloseMenu();
                }
            }
        }
    }

    public List<ActiveBundlePack> CurrentBundlePacks()
    {
        List<ActiveBundlePack> activeBundlePacks = new List<ActiveBundlePack>();
        for(int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                if (mActiveBundlePacks[i].CanBePurchased() == true)
                {
                    activeBundlePacks.Add(mActiveBundlePacks[i]);
                }
            }
        }

        return activeBundlePacks;
    }

    public bool BundlePacksAvailable()
    {
        for(int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                if (mActiveBundlePacks[i].CanBePurchased() == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Indexes the slot directly by item value and returns null when the pack is missing or cannot
    /// be bought.
    /// </summary>
    public ActiveBundlePack GetActiveBundlePack(BundlePack.BundleItem bundleItem)
    {
        if (mActiveBundlePacks[(int)bundleItem] != null)
        {
            if (mActiveBundlePacks[(int)bundleItem].CanBePurchased() == true)
            {
                return mActiveBundlePacks[(int)bundleItem];
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a store product name to a pack with a case-insensitive comparison and handles only the
    /// first match; an unknown name does nothing.
    /// </summary>
    public void PurchasedBundlePack(string IAPName)
    {
        for (int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                if (string.Equals(mActiveBundlePacks[i].BundlePack.mIAP.ToLower(), IAPName.ToLower(), StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    PurchasedBundlePack(mActiveBundlePacks[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Grants a completed purchase. Any reminder is removed and the pack is marked purchased before
    /// rewards are read, then coins and gems, then item-specific rewards, and finally a
    /// confirmation popup.
    /// </summary>
    public void PurchasedBundlePack(ActiveBundlePack activeBundle)
    {
        MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.BundlePack);

        BundlePack bundlePack = activeBundle.BundlePack;

        activeBundle.MarkPurchased();

        AudioManager.PlayUIEvent("PurchaseGems");

        // The counts come from the wrapper, which can differ from the base record when a sale is
        // running; zero or negative counts grant nothing.
        int numCoins = activeBundle.NumCoins();
        if (numCoins > 0)
        {
            PlayerData.instance.AddSoftMoney(numCoins);
            PlayerData.instance.AddPurchasedCoins(numCoins);
        }

        int numGems = activeBundle.NumGems();
        if (numGems > 0)
        {
            // Gems are credited as IAP currency tagged with the pack key.
            PlayerData.instance.AddHardMoney(numGems, PlayerData.HardMoneySource.IAP, bundlePack.mKey, "CREDIT_IN_GAME_AWARD");
            PlayerData.instance.AddPurchasedGems(numGems);
        }

        // The confirm callback goes to exactly one popup: the character dialog when a pet is
        // created, otherwise the final confirmation.
        Popup.PopupDelegate onOKPressed = OnPopupOK_ConfirmedBundlePurchase;

        // Handle purchase specific items
        switch (bundlePack.mBundleItem)
        {
            case BundlePack.BundleItem.Wizard:
                {
                    // This adds the pet to the PlayerData
                    Pet dragon = FloorManager.instance.GetCourtYardFloor.CreatePolkaDragon();

                    UIHelper.instance.GetCameraScroll.GoToHeight(0, 0.25f);
                    MenuManager.instance.CloseAllMenus();
                    Popup dialogPopup1 = Popup.CharacterDialog(GameText.GetString(GameText.ID.PetDescriptionIntro) + " " + dragon.GetPowerString(Color.black),
                                                                onOKPressed,
                                                                Popup.CharacterDialogID.Jester);
                    dialogPopup1.mActiveBundlePack = activeBundle;
                    // Cleared so the confirmation popup created below gets no callback and the
                    // post-purchase steps run once, from this dialog.
                    onOKPressed = null;
                }
                break;
            case BundlePack.BundleItem.Princess:
                {
                    // This adds the pet to the PlayerData
                    Pet dragon = FloorManager.instance.GetCourtYardFloor.CreatePolkaDragon();

                    UIHelper.instance.GetCameraScroll.GoToHeight(0, 0.25f);
                    MenuManager.instance.CloseAllMenus();
                    Popup dialogPopup = Popup.CharacterDialog(GameText.GetString(GameText.ID.PetDescriptionIntro) + " " + dragon.GetPowerString(Color.black),
                                                                onOKPressed,
                                                                Popup.CharacterDialogID.Jester);
                    dialogPopup.mActiveBundlePack = activeBundle;
                    onOKPressed = null;
                }
                break;
            case BundlePack.BundleItem.Jester:
                {
                    // -1 means no sale pet; then no pet or dialog is created and the confirmation
                    // popup keeps the callback.
                    int salePetIndex = activeBundle.GetJesterSalePet();
                    if(salePetIndex != -1)
                    {
                        // This adds the pet to the PlayerData
                        Pet flywacket = FloorManager.instance.GetCourtYardFloor.CreateFlywacket(salePetIndex);

                        UIHelper.instance.GetCameraScroll.GoToHeight(0, 0.25f);
                        MenuManager.instance.CloseAllMenus();
                        Popup dialogPopup = Popup.CharacterDialog(GameText.GetString(GameText.ID.PetDescriptionIntro) + " " + flywacket.GetPowerString(Color.black),
                                                                    onOKPressed,
                                                                    Popup.CharacterDialogID.Jester);
                        dialogPopup.mActiveBundlePack = activeBundle;
                        onOKPressed = null;
                    }
                }
                break;
            // Always creates flywacket 1, whatever the sale state.
            case BundlePack.BundleItem.FourthJuly:
                {
                    // This adds the pet to the PlayerData
                    Pet flywacket = FloorManager.instance.GetCourtYardFloor.CreateFlywacket(1);

                    UIHelper.instance.GetCameraScroll.GoToHeight(0, 0.25f);
                    MenuManager.instance.CloseAllMenus();
                    Popup dialogPopup = Popup.CharacterDialog(GameText.GetString(GameText.ID.PetDescriptionIntro) + " " + flywacket.GetPowerString(Color.black),
                                                                onOKPressed,
                                                                Popup.CharacterDialogID.Jester);
                    dialogPopup.mActiveBundlePack = activeBundle;
                    onOKPressed = null;
                }
                break;
            case BundlePack.BundleItem.DragonEgg:
            case BundlePack.BundleItem.UnicornEgg:
                {
                    // Picks the hatchery that matches the egg. If that floor is not an incubator,
                    // no egg is made and no pending flag is set, but currency was already granted
                    // above.
                    SpecialFloor.SpecialFloorType floorToFind = (bundlePack.mBundleItem == BundlePack.BundleItem.DragonEgg) ? SpecialFloor.SpecialFloorType.DragonHatchery : SpecialFloor.SpecialFloorType.UnicornHatchery;
                    SpecialFloor floor = FloorManager.instance.GetSpecialFloor(floorToFind);

                    IncubatorFloor incubator = floor as IncubatorFloor;
                    if(incubator != null)
                    {
                        incubator.IncubatorManager().mIncubator.CreateEggForIncubator(false);

                        if (bundlePack.mBundleItem == BundlePack.BundleItem.DragonEgg)
                        {
                            // Stays set, including across save and load, until
                            // ClearPendingRarePetPurchase is called for that pet type.
                            mPendingDragonEggPurchase = true;
                        }
                        else
                        {
                            mPendingUnicornEggPurchase = true;
                        }
                    }
                }
                break;
            default:
                break;
        }

        // Always created, and attached to the pack so the callback can find it.
        Popup confirmationPopup = Popup.CreateOK(activeBundle.ConfirmIAPText(), onOKPressed, false);
        confirmationPopup.mActiveBundlePack = activeBundle;
    }
   
    // Popup Delegate
    private void OnPopup_BuyBundle(Popup popup)
    {
        // Replaces the reminder with the full bundle pack menu; a popup without an attached pack
        // does nothing.
        if(popup.mActiveBundlePack != null)
        {
            MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.BundlePack);
            new BundlePackMenu();
        }
    }

    // Popup Delegate
    private void OnPopupOK_ConfirmedBundlePurchase(Popup popup)
    {
        // Runs after the purchase dialogs are closed. It builds a sale floor if one applies,
        // otherwise shows collectibles or notifies the purchase listener.
        ActiveBundlePack activeBundlePack = popup.mActiveBundlePack;

        int plotID;
        Floor.FloorType floorType;
        activeBundlePack.GetSaleFloor(out floorType, out plotID);
        bool doFloorBuild = false;
        // NumFloorTypes is the wrapper's value for no sale floor.
        if (floorType != Floor.FloorType.NumFloorTypes)
        {
            MenuManager.instance.CloseAllMenus();
            // An already built floor is skipped, and the flow continues as if there were no floor.
            if(FloorData.instance.HasFloorBeenBuilt(floorType, plotID) == false)
            {
                Floor floorToBuild = FloorManager.instance.CreateFloor(floorType, plotID);
                GameEventHandler.instance.HandleEvent(new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.BuiltAFloor));
                UIHelper.instance.GetCameraScroll.StartFloorPan(floorToBuild);
                Popup dialogPopup = Popup.CharacterDialog(floorToBuild.GetFloorConstructionCompleteDescription(),
                                                           OnPopupOK_FloorConstructed,
                                                           Popup.CharacterDialogID.Jester);
                dialogPopup.mActiveBundlePack = activeBundlePack;

                // The collectible menu is deferred to OnPopupOK_FloorConstructed, so it opens
                // after the floor pan ends.
                doFloorBuild = true;
            }
        }
        

        // Did the pack offer any collectibles?  If so then show the merchant menu otherwise move on to other notifications
        if (doFloorBuild == false && activeBundlePack.NumCollectibles() > 0)
        {
            MenuManager.instance.CloseAllMenus();
            new MerchantMenu(-1, 0, activeBundlePack);
        }
        else
        {
            // Runs only when neither a new floor nor collectibles were given, so the listener is
            // not notified in those two cases.
            if (mOnPurchase != null)
            {
                mOnPurchase(activeBundlePack);
            }
        }

        // A pack that cannot be bought again, such as one allowing a single purchase, is switched
        // to unavailable only after the follow-up menus are set up.
        if(activeBundlePack.CanBePurchased() == false)
        {
            activeBundlePack.SetUnavailable();
        }
    }

    // Popup Delegate
    private void OnPopupOK_FloorConstructed(Popup popup)
    {
        // Ends the camera pan started for the new floor, then opens the collectible menu if the
        // pack includes collectibles.
        ActiveBundlePack activeBundlePack = popup.mActiveBundlePack;
        UIHelper.instance.GetCameraScroll.OnPopup_EndFloorPan(null);

        if (activeBundlePack.NumCollectibles() > 0)
        {
            new MerchantMenu(-1, 0, activeBundlePack);
        }
    }

    public void SetOnPurchaseCallback(Action<ActiveBundlePack> callback)
    {
        // Holds a single listener; a new call replaces the previous one, and null turns
        // notification off.
        mOnPurchase = callback;
    }

    /// <summary>
    /// Lets hatchery code see that an egg was bought; any other pet type reports false.
    /// </summary>
    public bool PendingRarePetPurchase(CitizenManager.PetType petType)
    {
        if(petType == CitizenManager.PetType.DragonBaby)
        {
            return mPendingDragonEggPurchase;
        }
        else if(petType == CitizenManager.PetType.Unicorn)
        {
            return mPendingUnicornEggPurchase;
        }

        return false;
    }

    public void ClearPendingRarePetPurchase(CitizenManager.PetType petType)
    {
        if(petType == CitizenManager.PetType.DragonBaby)
        {
            mPendingDragonEggPurchase = false;
        }
        else if(petType == CitizenManager.PetType.Unicorn)
        {
            mPendingUnicornEggPurchase = false;
        }
    }

    /// <summary>
    /// Forwards to every loaded pack; empty slots are skipped.
    /// </summary>
    public void ScheduleExpirationNotification()
    {
        for(int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].ScheduleExpirationNotification();
            }
        }
    }

    public void Save(SaveData saveData)
    {
        // PlayerPrefs stores only 32-bit ints, so each DateTime's 64-bit ToBinary value is split
        // into a high half (>> 32) and a low half (the truncated lower 32 bits), each under its
        // own key.
        PlayerPrefs.SetInt("BundlePacksEgg_0_NotificationTime_1of2", (int)(mEggNotificationTime[(int)CitizenManager.PetType.DragonBaby].ToBinary() >> 32));
        PlayerPrefs.SetInt("BundlePacksEgg_0_NotificationTime_2of2", (int)(mEggNotificationTime[(int)CitizenManager.PetType.DragonBaby].ToBinary() & 0xFFFFFFFF));
        PlayerPrefs.SetInt("BundlePacksEgg_1_NotificationTime_1of2", (int)(mEggNotificationTime[(int)CitizenManager.PetType.Unicorn].ToBinary() >> 32));
        PlayerPrefs.SetInt("BundlePacksEgg_1_NotificationTime_2of2", (int)(mEggNotificationTime[(int)CitizenManager.PetType.Unicorn].ToBinary() & 0xFFFFFFFF));

        PlayerPrefs.SetInt("BundlePacksPendingDragonEggPurchase", mPendingDragonEggPurchase ? 1 : 0);
        PlayerPrefs.SetInt("BundlePacksPendingUnicornEggPurchase", mPendingUnicornEggPurchase ? 1 : 0);

        int length = mActiveBundlePacks.Length;
        // The slot count is saved so the PlayerPrefs loader knows how many per-index key sets to
        // read.
        PlayerPrefs.SetInt("BundlePacksNumPacks", length);
        for(int i = 0; i < length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].Save(saveData, i);
            }
            else
            {
                // Empty slots still get a full key set, holding NotAvailable, a MinValue end time
                // and zero purchases, so every index up to the saved count has values.
                PlayerPrefs.SetInt("BundlePacksStateAtBundleIndex_" + i, (int)ActiveBundlePack.State.NotAvailable);
                DateTime defaultTime = DateTime.MinValue;
                PlayerPrefs.SetInt("BundlePacksEndTime_1of2_AtBundleIndex_" + i, (int)(defaultTime.ToBinary() >> 32));
                PlayerPrefs.SetInt("BundlePacksEndTime_2of2_AtBundleIndex_" + i, (int)(defaultTime.ToBinary() & 0xFFFFFFFF));
                PlayerPrefs.SetInt("BundlePacksPurchaseCountAtBundleIndex_" + i, 0);
            }
        }
    }

    public void LoadFromPlayerPrefs(SaveData saveData)
    {
        mDelayTimer = kDelayTime;

        // Rebuilds each time from its halves. & binds tighter than |, so the low half is masked to
        // 32 bits; for example, a stored low half of -1 becomes 0xFFFFFFFF instead of
        // sign-extending over the high half. Missing keys read as 0, which gives
        // DateTime.MinValue.
        long value = ((long)PlayerPrefs.GetInt("BundlePacksEgg_0_NotificationTime_1of2") << 32) | (long)PlayerPrefs.GetInt("BundlePacksEgg_0_NotificationTime_2of2") & 0xFFFFFFFF;
        mEggNotificationTime[(int)CitizenManager.PetType.DragonBaby] = DateTime.FromBinary(value);
        value = ((long)PlayerPrefs.GetInt("BundlePacksEgg_1_NotificationTime_1of2") << 32) | (long)PlayerPrefs.GetInt("BundlePacksEgg_1_NotificationTime_2of2") & 0xFFFFFFFF;
        mEggNotificationTime[(int)CitizenManager.PetType.Unicorn] = DateTime.FromBinary(value);

        mPendingDragonEggPurchase = PlayerPrefs.GetInt("BundlePacksPendingDragonEggPurchase") == 1 ? true : false;
        mPendingUnicornEggPurchase = PlayerPrefs.GetInt("BundlePacksPendingUnicornEggPurchase") == 1 ? true : false;

        // Missing data gives 0, so no slot is loaded and every pack keeps the state it was
        // constructed with.
        int numBundles = PlayerPrefs.GetInt("BundlePacksNumPacks");
        for(int i = 0; i < numBundles; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].LoadFromPlayerPrefs(saveData, i);
            }
        }
    }

    /// <summary>
    /// Stream loader; the read order must match the writer exactly: two times as longs, two bools,
    /// the slot count, then one record for each slot.
    /// </summary>
    public void Load(SaveData saveData)
    {
        mDelayTimer = kDelayTime;

        mEggNotificationTime[(int)CitizenManager.PetType.DragonBaby] = DateTime.FromBinary(saveData.ReadData_Long());
        mEggNotificationTime[(int)CitizenManager.PetType.Unicorn] = DateTime.FromBinary(saveData.ReadData_Long());

        mPendingDragonEggPurchase = saveData.ReadData_Bool();
        mPendingUnicornEggPurchase = saveData.ReadData_Bool();

        int numBundles = saveData.ReadData_Int();
        // Reads for an empty slot must follow the int, long, int layout of one pack record, or
        // every later read would be misaligned.
        for (int i = 0; i < numBundles; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].Load(saveData);
            }
            else
            {
                // Need to read dummy value to balance the books
                saveData.ReadData_Int();
                saveData.ReadData_Long();
                saveData.ReadData_Int();
            }
        }
    }

    public static string BundleItemToButtonName(BundlePack.BundleItem bundleItem)
    {
        // Indexed by BundleItem value: Wizard, Jester, Princess and FourthJuly use GemButton,
        // DragonEgg uses EggButton, UnicornEgg uses UnicornIcon and Collectible uses
        // CollectibleButton.
        string[] buttonNames = new string[(int)BundlePack.BundleItem.Num] 
        {
            "GemButton",
            "GemButton",
            "GemButton",
            "EggButton",
            "UnicornIcon",
            "CollectibleButton",
            "GemButton",
        };

        int index = (int)bundleItem;
        // Any value past the table, including Num, falls back to Wizard's button name.
        if(index >= buttonNames.Length)
        {
            index = (int)BundlePack.BundleItem.Wizard;
        }

        return buttonNames[index];
    }

    /// <summary>
    /// Forces every loaded pack into its active state through the wrapper.
    /// </summary>
    public void Cheat_ActivateBundlePacks()
    {
        for (int i = 0; i < mActiveBundlePacks.Length; ++i)
        {
            if (mActiveBundlePacks[i] != null)
            {
                mActiveBundlePacks[i].Cheat_Activate();
            }
        }
    }

    /// <summary>
    /// Lazily constructs the manager on first access; the constructor stores itself in s_instance,
    /// so the result of new is not needed.
    /// </summary>
    public static BundlePackManager instance
    {
        get
        {
            if (s_instance == null)
            {
                new BundlePackManager();
            }
            return s_instance;
        }
    }
}
