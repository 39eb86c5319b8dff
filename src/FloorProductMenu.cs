/*
 * Builds the product screens for a product floor: a three-slot product menu, a single-product
 * stocking screen, per-slot entry widgets and a citizen portrait helper. SpawnProductMenu picks
 * which screen to build from the manager's stocking index. FloorProductMenu owns one
 * MenuProductEntry per slot and reconfigures an entry whenever its product's state changes, then
 * lets the entry refresh its own timer, bar and quantity each frame. Taps pass the slot index
 * through the button's Data. Hard-currency popups carry the cost and slot index back to the Yes
 * callbacks, which charge gems, post an event and hurry the manager. ProductFloorCitizenHelper
 * shows a portrait or a hire button for each of three citizen slots.
 */
using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Full product menu with three fixed product slots; every loop here assumes the manager exposes
/// slots 0 to 2.
/// </summary>
public class FloorProductMenu : BaseFloorProductMenu
{
    public FloorProductMenu(FloorProductManager floorProductMgr)
        : base(floorProductMgr, UIHelper.MenuPrefab.Product)
    {
        // The entries must exist before Update or the tap delegate run, because both index this
        // array by slot without checking.
        m_menuProductEntry = new MenuProductEntry[3];

        for (int i = 0; i < 3; ++i)
        {
            int productIconIndex = mFloorProductManager[i].ProductSpriteIcon;
            // The entry stores the slot index on its button, which InputDelegate_ProductButton
            // later reads back to find this slot.
            m_menuProductEntry[i] = new MenuProductEntry(mPrefabSprite, mFloorProductManager[i], i, productIconIndex, InputDelegate_ProductButton, mFloorProductManager.mFloor);
            m_menuProductEntry[i].ConfigureCoins(floorProductMgr.mFloor);
            m_menuProductEntry[i].Configure(mNumCitizens, mJobStatDiscount, mNumDreamJobs);
            // Recording the current state lets Update detect later changes and reconfigure only
            // the entries that changed.
            m_productState[i] = mFloorProductManager[i].CurState;
        }
    }

    public static void SpawnProductMenu(FloorProductManager floorProductMgr)
    {
        // if we are not surfacing all floor products, show a special screen to stock a product
        int productIndex = floorProductMgr.ProductStockingIndex();

        // An index below 3 names one product that is stocking or stocked, so that product gets its
        // own stocking screen; 3 or more builds the full three-slot menu. Neither local is used
        // after construction, so building the menu is the whole effect.
        if (3 > productIndex)
        {
            FloorStockingProductMenu stockingProductMenu = new FloorStockingProductMenu(floorProductMgr, productIndex);
        }
        else
        {
            FloorProductMenu prodMenu = new FloorProductMenu(floorProductMgr);
        }
    }

    public override void Update()
    {
        base.Update();

        // Configure rebuilds an entry's layout and costs, so it runs only when a product's state
        // has changed. The entry's own Update runs every frame and refreshes only the fields its
        // flags mark as live.
        for (int i = 0; i < 3; ++i)
        {
            FloorProduct product = mFloorProductManager[i];

            if (m_productState[i] != product.CurState)
            {
                m_productState[i] = product.CurState;
                m_menuProductEntry[i].Configure(mNumCitizens, mJobStatDiscount, mNumDreamJobs);
            }

            m_menuProductEntry[i].Update();
        }
    }

    /// <summary>
    /// Returning to this menu from a popup or another menu may find products in new states.
    /// </summary>
    public override void OnMenuRestore()
    {
        base.OnMenuRestore();

        for (int i = 0; i < 3; ++i)
        {
            // Resetting the saved states to None makes the Update below see a change for every
            // product whose state is not None, so all of those entries are reconfigured.
            m_productState[i] = FloorProduct.State.None;
        }

        Update();
    }

    private void InputDelegate_ProductButton(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Data was set to the slot index in the MenuProductEntry constructor, so it selects
            // the matching entry and product.
            int productIndex = (int)ptr.targetObj.Data;
            MenuProductEntry productEntry = m_menuProductEntry[productIndex];
            FloorProduct product = mFloorProductManager[productIndex];

            switch (product.CurState)
            {
                case FloorProduct.State.OutOfStock:
                    // The discounted cost is computed in MenuProductEntry.Configure, with the
                    // power floor modifier and job discount already applied.
                    int cost = productEntry.mDiscountedCost;
                    
                    // When coins are short, a popup offers a bank button and no money or stock
                    // changes.
                    if (cost > PlayerData.instance.SoftMoney)
                    {
                        AudioManager.PlayUIEvent("Select");
                        // Note when the other button is clicked, it closes the menu first, then
                        // it pushes the menu back.  This is so when you purchase coins it doesn't
                        // purchase multiple of the products.
                        Popup.CreateOKWithMenuButton(GameText.GetString(GameText.ID.NotEnoughCoinsToPurchaseProduct),
                                            GameText.GetString(GameText.ID.BankButton),
                                            null,
                                            OnPopupMenuButton,
                                            Popup.PopupType.OKWithGoldButton,
                                            false);
                    }
                    else
                    {
                        AudioManager.PlayUIEvent("Accept");
                        PlayerData.instance.SubtractSoftMoney(cost);
                        // The event carries a 1-based product number: slot 0 is reported as 1.
                        GameEventHandler.GoldPurchaseMsg msg = new GameEventHandler.GoldPurchaseMsg(GameEventHandler.MessageID.PurchasedStock, cost, productIndex + 1);
                        GameEventHandler.instance.HandleEvent(msg);
                        // Slots below the dream-job count stock with the flag set. For example,
                        // with 2 dream jobs, slots 0 and 1 pass true and slot 2 passes false,
                        // which matches the x2 quantity shown on those entries.
                        product.Stock(mNumDreamJobs > productIndex);
                        CloseMenu();
                    }
                    break;
                case FloorProduct.State.Stocking:
                    AudioManager.PlayUIEvent("Select");
                    // The gem cost is read at tap time, so it reflects the remaining stocking time
                    // at that moment.
                    int hardCost = product.GetHurryProductionCost();
                    Popup hardPopup;
                    // Only when the validation returns true is a popup handed back. The cost and
                    // slot index are stored on it so that OnPopupYes_HurryStock can charge and
                    // hurry the right slot.
                    if (PlayerData.instance.ValidateHardCurrencyPopup(out hardPopup, hardCost, GameText.BuildString(GameText.ID.HurryProductionPopup, product.Name, hardCost), OnPopupYes_HurryStock))
                    {
                        // set some popup params
                        hardPopup.mPopupParameter = hardCost;
                        hardPopup.mPopupParameter2 = productIndex;
                    }
                    break;
                case FloorProduct.State.WaitingToSell:
                    AudioManager.PlayUIEvent("Select");
                    // A finished product waits for this tap before selling begins.
                    product.StartSellingProduct(productIndex);
                    break;
                case FloorProduct.State.Selling:
                    AudioManager.PlayUIEvent("Select");
                    int sellCost = product.GetHurrySellCost(productIndex);
                    Popup sellPopup;
                    // Same pattern as stocking: the popup carries the gem cost and slot index to
                    // OnPopupYes_HurrySell.
                    if (PlayerData.instance.ValidateHardCurrencyPopup(out sellPopup, sellCost, GameText.BuildString(GameText.ID.HurrySalePopup, product.Name, sellCost), OnPopupYes_HurrySell))
                    {
                        // set some popup params
                        sellPopup.mPopupParameter = sellCost;
                        sellPopup.mPopupParameter2 = productIndex;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The popup is closed before the bank opens, so returning from the bank cannot repeat the
    /// purchase that raised the popup.
    /// </summary>
    public void OnPopupMenuButton(Popup popup)
    {
        popup.CloseMenu();
        AudioManager.PlayUIEvent("Accept");
        
        new BankMenu();
    }

    /// <summary>
    /// Yes callback for hurrying production. A zero cost or a slot index of 3 or more leaves
    /// everything unchanged.
    /// </summary>
    public void OnPopupYes_HurryStock(Popup popup)
    {
        if (0 != popup.mPopupParameter)
        {
            int productIndex = (int)popup.mPopupParameter2;

            if (3 > productIndex)
            {
                // Gems are charged before production is hurried, using the cost stored when the
                // popup was built rather than a fresh one.
                PlayerData.instance.SubtractHardMoney((int)popup.mPopupParameter, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");

                GameEventHandler.IntMsg hardPurchMsg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurryStocking, (int)popup.mPopupParameter);
                GameEventHandler.instance.HandleEvent(hardPurchMsg);

                mFloorProductManager.HurryProductProduction(productIndex);
            }
        }
    }

    /// <summary>
    /// Yes callback for hurrying a sale. It charges gems and credits the soft currency that
    /// HurryProductSell returns for the slot.
    /// </summary>
    public void OnPopupYes_HurrySell(Popup popup)
    {
        if (0 != popup.mPopupParameter)
        {
            int productIndex = (int)popup.mPopupParameter2;

            if (3 > productIndex)
            {
                PlayerData.instance.SubtractHardMoney((int)popup.mPopupParameter, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");

                GameEventHandler.IntMsg hardPurchMsg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurrySelling, (int)popup.mPopupParameter);
                GameEventHandler.instance.HandleEvent(hardPurchMsg);

                // The coins from finishing the sale early go to the player here, not inside the
                // manager call.
                PlayerData.instance.AddSoftMoney(mFloorProductManager.HurryProductSell(productIndex));
            }
        }
    }

    /// <summary>
    /// One entry per slot, indexed the same way as the manager and m_productState.
    /// </summary>
    private readonly MenuProductEntry[] m_menuProductEntry;
    /// <summary>
    /// Last state seen for each slot; Update compares it with the product's current state to decide
    /// when to call Configure.
    /// </summary>
    private FloorProduct.State[] m_productState = new FloorProduct.State[3];
}

/////////////////////////////////////////////
// Work Floor Stocking Product Menu
class FloorStockingProductMenu : BaseFloorProductMenu
{
    /// <summary>
    /// Single-product screen for a product that is stocking or waiting to be claimed.
    /// stockingProductIndex comes from ProductStockingIndex and must be below 3.
    /// </summary>
    public FloorStockingProductMenu(FloorProductManager floorProductMgr, int stockingProductIndex)
        : base(floorProductMgr, UIHelper.MenuPrefab.ProductStocking)
    {
        mFloorProduct = floorProductMgr[stockingProductIndex];
        mProductIndex = stockingProductIndex;

        SpriteText productName = mPrefabSprite.SpriteTextEntry("pdesc0");
        if (productName != null)
        {
            productName.Text = mFloorProduct.Name;
            Utils.ScaleSpriteText(productName);
        }

        string quantityText = GameText.BuildString(GameText.ID.ProductQuanity, mFloorProduct.Quantity);
        // A slot below the dream-job count yields double, so its quantity gains an x2 suffix. For
        // example, with 1 dream job only slot 0 shows it.
        if (mNumDreamJobs > mProductIndex)
        {
            quantityText += "x2";
        }
        mPrefabSprite.SetText("pqty0", quantityText);
        mPrefabSprite.SetText("pcost0", "x" + mFloorProduct.GetHurryProductionCost().ToString());

        // The progress bar must be cached before ConfigureButtonsForState below, because that
        // method writes to it.
        mProgressBar = mPrefabSprite.mGob.GetComponentInChildren<UIProgressBar>();

        // create a product icon
        string itemName = "iconframe";
        PackedSprite iconFrame = mPrefabSprite.PackedSpriteEntry(ref itemName);
        mProductIcon = SpriteAtlasManager.CreateSimpleSprite(new Vector3(0.0f, 0.0f, 0.0f), SpriteAtlasManager.Atlas.Main, mFloorProduct.ProductSpriteIcon);
        mProductIcon.transform.parent = iconFrame.transform;
        // The icon is parented under the frame, pulled slightly toward the camera so it draws in
        // front, and shown at half size.
        mProductIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
        mProductIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        // configure for our current state
        mProductState = mFloorProduct.CurState;
        ConfigureButtonsForState(mProductState);

        SpriteText powerCoinCount = mPrefabSprite.SpriteTextEntry("powerqty0");

        // Only power floors show a coin count; on other floors its text object is destroyed.
        bool isPowerFloor = floorProductMgr.mFloor.IsPowerFloor;
        if (isPowerFloor)
        {
            powerCoinCount.Text = "x" + mFloorProduct.GetPriceOfProduct(mProductIndex);
        }
        else
        {
            Object.Destroy(powerCoinCount.gameObject);
        }

        //If it is 0 or 1, we want to destroy the 2nd icon, so always destory 2 as a result. As soon as you get
        //to the 2nd or 3rd products, then the icon is viable.
        if(mProductIndex < 2 || isPowerFloor)
        {
            mPrefabSprite.SetButtonVisible("psellcoin2", false);
        }

        //We want to destroy this icon always as well. We want to that on 0 as well in order to do the arrow positioning correctly.
        if(mProductIndex < 1 || isPowerFloor)
        {
            mPrefabSprite.SetButtonVisible("psellcoin1", false);
        }
       
        mPrefabSprite.SetInputDelegate("HurryButton", InputDelegate_HurryButton);
        mPrefabSprite.SetInputDelegate("StockButton", InputDelegate_StockButton);

        // An initial Update fills the timer, gem cost and bar before the first frame.
        Update();
    }

    /// <summary>
    /// While stocking, the hurry button, gem cost and live progress bar are shown. In any other
    /// state the Stock button is shown and the bar is full.
    /// </summary>
    private void ConfigureButtonsForState(FloorProduct.State state)
    {
        bool showHurryButton = false;
        bool showClaimProductButton = false;

        if (FloorProduct.State.Stocking == state)
        {
            // show the hurry button and progress bar, hide the claim button
            showHurryButton = true;
            mProgressBar.Value = mFloorProduct.PercentStocked();
        }
        else
        {
            // show the claim button, complete the progress bar
            showClaimProductButton = true;
            mProgressBar.Value = 1.0f;
        }
        mPrefabSprite.SetButtonVisible("StockButton", showClaimProductButton);
        // The Stock button's label is set on every call whatever its visibility.
        mPrefabSprite.ButtonEntry("StockButton").Text = GameText.GetString(GameText.ID.Stock);

        mPrefabSprite.SetButtonVisible("HurryButton", showHurryButton);
        mPrefabSprite.SetTextVisible("pcost0", showHurryButton);
        mPrefabSprite.SetTextVisible("HurryText", showHurryButton);

        if (showHurryButton)
        {
            SpriteText hurryButtonText = mPrefabSprite.SpriteTextEntry("HurryText");
            hurryButtonText.Text = GameText.BuildString(GameText.ID.HurryProductionButton, mFloorProduct.GetHurryProductionCost());
            Utils.ScaleSpriteText(hurryButtonText);
        }

        // The gem button is always hidden on this screen; the cost is shown through pcost0
        // instead.
        mPrefabSprite.SetButtonVisible("pgem0", false);
        mPrefabSprite.SetButtonVisible("pcost0", showHurryButton);

        //GetCredits button - not the entire brandboost button set. This is so we don't have to check for
        //brandboost being enabled here and all over.
        if(showHurryButton && AAds.BrandBoost.IsItemAvailable())
        {
            // A separate get-credits prefab is loaded from Resources and instantiated at run time.
            mGetCreditsSprite = GameObject.Instantiate(Resources.Load("Menus/GetCreditsButton") as GameObject) as GameObject;
            Vector3 cachedPos = mGetCreditsSprite.transform.position;
            mGetCreditsSprite.transform.parent = this.mPrefabSprite.mGob.transform;

            //This is the way to get the previous offset of the sprite back.
            mGetCreditsSprite.transform.position = cachedPos;

            UIButton showMoreCreditsButton = mGetCreditsSprite.GetComponent<UIButton>();

            if(null != showMoreCreditsButton)
            {
                showMoreCreditsButton.SetInputDelegate(InputDelegate_GetCreditsButton);
            }
            
            PlayerData.instance.mIsBrandBoostShowing = true;
        }

    }

    /// <summary>
    /// When the screen is restored after a popup and the product has started selling, there is
    /// nothing left to do here, so the screen closes.
    /// </summary>
    public override void OnMenuRestore()
    {
        base.OnMenuRestore();

        // close the stocking menu when closing the popup, because we don't have a 
        // list of additional products to click on, there's no reason to screw around with
        // animation or holding state.
        if (mFloorProduct.CurState == FloorProduct.State.Selling)
        {
            CloseMenu();
        }
        Update();
    }

    /// <summary>
    /// Called every frame. It reconfigures the buttons on a state change and, while stocking,
    /// refreshes the bar, gem cost and timer.
    /// </summary>
    public override void Update()
    {
        base.Update();
        FloorProduct.State state = mFloorProduct.CurState;

        // monitor for changing state
        if (state != mProductState)
        {
            mProductState = state;
            ConfigureButtonsForState(mProductState);
        }

        if ((mProductState == FloorProduct.State.Stocking) && (null != mProgressBar))
        {
            float stagePercent = mFloorProduct.PercentStocked();

            // The bar is written only when the value moves. It turns green once stocking reaches
            // exactly 1.0.
            if (stagePercent != mProgressBar.Value)
            {
                mProgressBar.Value = stagePercent;

                if (1.0f == stagePercent)
                {
                    mProgressBar.Color = Color.green;
                }
            }

            // update the gem cost
            int hardCost = mFloorProduct.GetHurryProductionCost();

            // The cached cost avoids rebuilding the pcost0 text every frame. The cache starts at
            // 0, so the first stocking frame always writes it unless the cost is 0.
            if (hardCost != mHurryProductionCost)
            {
                mHurryProductionCost = hardCost;
                mPrefabSprite.SetText("pcost0", "x" + mHurryProductionCost.ToString());
            }

            // update timer
            SpriteText stockTime = mPrefabSprite.SpriteTextEntry("ptime0");
            string newTimeText = Utils.TimeToString(mFloorProduct.RemainingStockTime(), true);
            // only set update the text if...
            if ((null != stockTime) && (stockTime.Text != newTimeText))
            {
                stockTime.Text = newTimeText;

                //Override the time only if we on a language that is longer than we can fit.
                switch (GetDeviceLanguageSet.getLanguage())
                {
                    case GetDeviceLanguageSet.Language.GR:
                    case GetDeviceLanguageSet.Language.SV:
                        // mStockTimeAdjusted keeps the shift and shrink to one application.
                        // Without it the text would drift by 0.008 and shrink by 0.7 on every
                        // change.
                        if (mStockTimeAdjusted)
                        {
                            break;
                        }
                        mStockTimeAdjusted = true;
                        //Move slightly up so when the time can switch between being between two lines. Otherwise we have it be too low.
                        Transform textTransform = stockTime.transform;
                        Vector3 pos = textTransform.localPosition;
                        pos.y -= 0.008f;
                        textTransform.localPosition = pos;

                        // we want the text size to be smaller.
                        // It's currently hard set at 0.025f size - as such we want to make it smaller.
                        // Call the abstraction stuff.
                        stockTime.SetCharacterSize(stockTime.characterSize * 0.7f);
                        
                        break;

                }

            }
        }
                
        // The disable flag on PlayerData is consumed here: the get-credits button is deactivated
        // if it exists, and both brand boost flags are cleared so this runs once per request.
        if(PlayerData.instance.mDisableBrandBoostOnTheFly)
        {
            if(null != mGetCreditsSprite)
            {
                mGetCreditsSprite.SetActiveRecursively(false);
            }
            
            PlayerData.instance.mDisableBrandBoostOnTheFly = false;
            PlayerData.instance.mIsBrandBoostShowing = false;
        }
    }

    #region Input Delegates

    private void InputDelegate_HurryButton(ref POINTER_INFO ptr)
    {
        // Hurry production
        if ((ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) && mFloorProduct.IsStocking)
        {
            AudioManager.PlayUIEvent("Select");
            // setup the confirm popup
            int hardCost = mFloorProduct.GetHurryProductionCost();
            Popup hardPopup;
            // The cost and slot index are stored on the popup for OnPopupYes_HurryStock below.
            if (PlayerData.instance.ValidateHardCurrencyPopup(out hardPopup, hardCost, GameText.BuildString(GameText.ID.HurryProductionPopup, mFloorProduct.Name, hardCost), OnPopupYes_HurryStock))
            {
                // set some popup params
                hardPopup.mPopupParameter = hardCost;
                hardPopup.mPopupParameter2 = mProductIndex;
            }
        }
    }
    
    private void InputDelegate_GetCreditsButton(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            //Launch the Brand boost code.
            AAds.BrandBoost.Launch();
        }
    }

    private void InputDelegate_StockButton(ref POINTER_INFO ptr)
    {
        // Stock the product
        if ((ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) && mFloorProduct.IsStocked)
        {
            AudioManager.PlayUIEvent("Restock");
            mFloorProduct.StartSellingProduct(mProductIndex);

            CloseMenu();
        }
    }

    #endregion

    #region Popup Callbacks

    public void OnPopupYes_HurryStock(Popup popup)
    {
        // A zero cost or a slot index of 3 or more leaves everything unchanged.
        if (0 != popup.mPopupParameter)
        {
            int productIndex = (int)popup.mPopupParameter2;

            if (3 > productIndex)
            {
                // Deduct gems via proper accounting channels
                PlayerData.instance.SubtractHardMoney((int)popup.mPopupParameter, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");

                // send off a message stating we purchased that link
                GameEventHandler.IntMsg hardPurchMsg = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurryStocking, (int)popup.mPopupParameter);
                GameEventHandler.instance.HandleEvent(hardPurchMsg);

                // Decrease the estimated stock time.
                mProgressBar.Color = Color.green;
                mFloorProductManager.HurryProductProduction(productIndex);
            }
        }
    }

    #endregion

    // State change vars
    private readonly FloorProduct mFloorProduct;
    /// <summary>
    /// Last state applied to the buttons, compared in Update against the product's current state.
    /// </summary>
    private FloorProduct.State mProductState;

    /// <summary>
    /// Slot index of the shown product; it is used for the dream-job check, the sell coins and the
    /// popup parameter.
    /// </summary>
    private readonly int mProductIndex;

    // Cache UI objects
    private readonly SimpleSprite mProductIcon;
    private readonly UIProgressBar mProgressBar;

    /// <summary>
    /// Get-credits button created in ConfigureButtonsForState; it stays null when that button was
    /// never created.
    /// </summary>
    UnityEngine.GameObject mGetCreditsSprite;

    // Cached hard currency calculation
    private int mHurryProductionCost = 0;

    // The long-language timer offset and size are applied once per menu
    private bool mStockTimeAdjusted = false;
}

/////////////////////////////////////////////////////////////////////
// MenuProductEntry
//
// This turned in an experiment to abstract some of the fields.
class MenuProductEntry
{
    /// <summary>
    /// Positions in mTextIndexEntry; Num is the count and sizes that array.
    /// </summary>
    private enum TextEntry
    {
        Time = 0,
        Cost,
        CostText,
        Quanity,
        QuanityText,
        Num,
    };

    /// <summary>
    /// Builds the widgets for one product slot from the shared prefab, using names suffixed with
    /// the slot index. If the PButton entry for the slot is missing, none of the other widgets are
    /// set.
    /// </summary>
    public MenuProductEntry(PrefabSprite prefabSprite,
                            FloorProduct product,
                            int productIndex,
                            int productIconIndex,
                            EZInputDelegate buttonDelegate,
                            ProductFloor floor)
    {
        mPrefabSprite = prefabSprite;
        mFloorProduct = product;
        mProductIndex = productIndex;
        mFloor = floor;

        mButton = prefabSprite.ButtonEntry("PButton" + productIndex);
        if (null != mButton)
        {
            // global animation, everything spins
            mProductIcon = SpriteAtlasManager.CreateSimpleSprite(new Vector3(0.0f, 0.0f, 0.0f), SpriteAtlasManager.Atlas.Main, productIconIndex);
            mProductIcon.transform.parent = mButton.transform;
            mProductIcon.transform.localPosition = new Vector3(-0.198f, 0.011f, -0.1f);

            SpriteText productName = mPrefabSprite.SpriteTextEntry("pdesc" + mProductIndex);
            if (productName != null)
            {
                productName.Text = product.Name;
                Utils.ScaleSpriteText(productName);
            }

            // Text entries are looked up once and stored as prefab indices, so later SetText and
            // visibility calls skip the name lookup.
            mTextIndexEntry[(int)TextEntry.Time] = prefabSprite.GetTextEntryIndex("ptime" + mProductIndex);
            mTextIndexEntry[(int)TextEntry.Cost] = prefabSprite.GetTextEntryIndex("pcost" + mProductIndex);
            mTextIndexEntry[(int)TextEntry.CostText] = prefabSprite.GetTextEntryIndex("pcost" + mProductIndex + "heading");
            mTextIndexEntry[(int)TextEntry.Quanity] = prefabSprite.GetTextEntryIndex("pqty" + mProductIndex);
            mTextIndexEntry[(int)TextEntry.QuanityText] = prefabSprite.GetTextEntryIndex("pqty" + mProductIndex + "heading");

            mPrefabSprite.SetText(mTextIndexEntry[(int)TextEntry.QuanityText], GameText.GetString(GameText.ID.PMQuantity));
            mProgressBar = mButton.GetComponentInChildren<UIProgressBar>();
            if (null != mProgressBar)
            {
                mProgressBar.Value = 0.0f;
            }

            mGem = mPrefabSprite.ButtonEntry("pgem" + mProductIndex);

            // The slot index on the button is how the shared tap delegate knows which slot was
            // pressed.
            mButton.Data = productIndex;
            mButton.SetInputDelegate(buttonDelegate);
        }
    }

    /// \brief Configures the Product Menu prefab positions for the coins on the button.
    /// This configures the coins for the product, as the coin output is different per
    /// floor and per product/ Only power floors are different.
    public void ConfigureCoins(ProductFloor floor)
    {
        bool isPowerFloor = floor.IsPowerFloor;

        SpriteText powerCoinCount = mPrefabSprite.SpriteTextEntry("powerqty" + mProductIndex);

        // On a power floor, higher slots lose extra coin sprites: slot 0 removes none, slot 1
        // removes one, slot 2 removes two.
        if (isPowerFloor)
        {
            // we just need to be either lever 0, 1 or 2.
            if (mProductIndex > 0)
            {
                string buttonName = "psellcoin" + mProductIndex.ToString() + 1;
                PackedSprite pSprite = mPrefabSprite.PackedSpriteEntry(ref buttonName);
                Object.Destroy(pSprite.gameObject);

                if (mProductIndex > 1)
                {
                    buttonName = "psellcoin" + mProductIndex.ToString() + 2;
                    pSprite = mPrefabSprite.PackedSpriteEntry(ref buttonName);
                    Object.Destroy(pSprite.gameObject);
                }

            }

            // The shown value is the manager's sell price modifier plus the slot index. For
            // example, a modifier of 3 shows x3, x4 and x5 on slots 0 to 2.
            int powerPercent = floor.ProductManager.GetSellPriceModifier + mProductIndex;
            //not supposed to scale so just show the value.
            powerCoinCount.Text = "x" + powerPercent;

        }
        else
        {
            Object.Destroy(powerCoinCount.gameObject);
        }
    }

    /// <summary>
    /// Recomputes layout, discounted cost and state-specific widgets for this slot.
    /// FloorProductMenu calls it at creation and on each state change.
    /// </summary>
    public void Configure(int numWorkers, int jobDiscount, int numDreamJobs)
    {
        // A slot with no worker that is out of stock is moved aside to x 5.0 and its icon hidden.
        // For example, with 1 worker, slots 1 and 2 are hidden while out of stock.
        if ((numWorkers <= mProductIndex) && mFloorProduct.OutOfStock)
        {
            mPrefabSprite.SetXLocalPosition(mButton.gameObject, 5.0f);
            mProductIcon.Hide(true);

            // Slot 0 owns the shared discount labels, so only it hides them.
            if (0 == mProductIndex)
            {
                mPrefabSprite.SetTextVisible("discount", false);
                mPrefabSprite.SetTextVisible("discountPercent", false);
            }
            return;
        }
        mPrefabSprite.SetXLocalPosition(mButton.gameObject, 0.0f);
        mProductIcon.Hide(false);

        // Slot 0 also owns the needworkers label, hidden once any slot is shown.
        if (0 == mProductIndex)
        {
            mPrefabSprite.SetTextVisible("needworkers", false);
        }

        mNumDreamJobs = numDreamJobs;

        ////////////////////
        // product costs
        mDiscountedCost = mFloorProduct.Cost;

        // If it is a power floor multiply the cost modifier
        if (mFloor.IsPowerFloor)
        {
            // The power floor multiplier is a dynamic value; if it cannot be found, the base cost
            // stays unchanged.
            DynamicFloatValue stockCostModifier = DynamicValueGrabber.instance.GetDynamicFloatValue("PowerHouseStockCostModifier", "FloatValues");

            if (null != stockCostModifier)
            {
                float costModifier = mDiscountedCost * stockCostModifier.GetCurrentValue();
                // Casting truncates: a cost of 200 with a 1.5 multiplier gives 300, but 95 with
                // 1.5 gives 142.
                mDiscountedCost = (int)costModifier;
            }
        }

        if (0 != jobDiscount)
        {
            // The job discount is a whole percent taken off and truncated. For example, 300 with
            // 10 percent off gives 270, and 95 with 15 percent off removes 14 (from 14.25), giving
            // 81.
            float percentage = jobDiscount / 100.0f;
            float discount = percentage * mDiscountedCost;
            mDiscountedCost -= (int)discount;
        }

        if (0 == mProductIndex)
        {
            // Job Discount
            mPrefabSprite.SetText("discount", GameText.GetString(GameText.ID.PMSkillDiscount));
            Color skillTypeColor = FloorData.instance.GetFloorTypeColor((int)mFloor.GetFloorType);
            mPrefabSprite.SetText("discountPercent", jobDiscount.ToString() + "%", skillTypeColor);
        }

        // The cost heading always shows the discount with a leading minus, even when the discount
        // is 0.
        mPrefabSprite.SetText(mTextIndexEntry[(int)TextEntry.CostText], GameText.BuildString(GameText.ID.PMCost, "-" + jobDiscount.ToString()));

        // These three calls also set the flags that decide which fields Update keeps refreshing.
        UpdateTime();
        UpdateQuanity();
        UpdateProgress();

        switch (mFloorProduct.CurState)
        {
            // Only out-of-stock slots show the coin cost; the other states swap in the gem button
            // or hide the cost.
            case FloorProduct.State.OutOfStock:
                string costText = "x" + mDiscountedCost.ToString();
                mPrefabSprite.SetText(mTextIndexEntry[(int)TextEntry.Cost], costText);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Cost], true);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.CostText], true);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.QuanityText], true);
                mPrefabSprite.SetPackedSpriteVisible("pcoin" + mProductIndex, true);
                mProgressBar.Hide(true);
                mPrefabSprite.SetButtonVisible(mGem, false);
                break;

            case FloorProduct.State.Stocking:
                mPrefabSprite.SetButtonVisible(mGem, true);
                mGem.Text = GameText.BuildString(GameText.ID.HurryCost, mFloorProduct.GetHurryProductionCost());
                Utils.ScaleSpriteText(mGem.spriteText);
                mProgressBar.Hide(false);
                mPrefabSprite.SetPackedSpriteVisible("pcoin" + mProductIndex, false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Cost], false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.CostText], false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.QuanityText], false);
                break;

            case FloorProduct.State.WaitingToSell:
                mPrefabSprite.SetButtonVisible(mGem, false);
                mPrefabSprite.SetPackedSpriteVisible("pcoin" + mProductIndex, false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Cost], false);
                break;

            case FloorProduct.State.Selling:
                mPrefabSprite.SetButtonVisible(mGem, true);
                mGem.Text = GameText.BuildString(GameText.ID.HurryCost, mFloorProduct.GetHurrySellCost(mProductIndex));
                Utils.ScaleSpriteText(mGem.spriteText);
                mPrefabSprite.SetPackedSpriteVisible("pcoin" + mProductIndex, false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Cost], false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.CostText], false);
                mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.QuanityText], false);
                break;
        }

        // Selling slots take their transitions from the highlighted template button, all others
        // from the normal one.
        ConfigureButtonHighlightState(mFloorProduct.CurState == FloorProduct.State.Selling);
    }

    private void ConfigureButtonHighlightState(bool highlighted)
    {
        UIButton copyButton = null;
        if (highlighted)
        {
            copyButton = mPrefabSprite.ButtonEntry("PButtonH");
        }
        else
        {
            copyButton = mPrefabSprite.ButtonEntry("PButtonN");
        }
        // Only transitions are copied from the template, so the slot's own text and data stay
        // intact.
        mButton.Copy(copyButton, ControlCopyFlags.Transitions);
    }

    /// <summary>
    /// While stocking, the remaining time is shown and kept live. When not selling and not stocked,
    /// the restock time is shown once. Otherwise the time is hidden.
    /// </summary>
    public void UpdateTime()
    {
        mUpdateTime = false;
        string timeText = null;

        if (mFloorProduct.IsStocking)
        {
            mUpdateTime = true;
            timeText = Utils.TimeToString(mFloorProduct.RemainingStockTime(), true);
        }
        else if (!mFloorProduct.IsSelling && !mFloorProduct.IsStocked)
        {
            timeText = Utils.TimeToString(mFloorProduct.RestockTime(), true);
        }

        if (null != timeText)
        {
            mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Time], true);
            SpriteText time = mPrefabSprite.SpriteTextEntry(mTextIndexEntry[(int)TextEntry.Time]);

            if (null != time)
            {
                time.Text = timeText;
                Utils.ScaleSpriteText(time);
            }
        }
        else
        {
            mPrefabSprite.SetTextVisible(mTextIndexEntry[(int)TextEntry.Time], false);
        }
    }

    public void UpdateProgress()
    {
        mUpdateProgress = false;
        float nextValue = 0.0f;
        
        // Check if we have something in stock or undergoing a stocking process.
        if (!mFloorProduct.OutOfStock)
        {
            if (mFloorProduct.IsStocking)
            {
                mUpdateProgress = true;
                // The stocking bar counts down: 25% stocked shows 0.75. The selling bar counts up
                // with the share sold.
                nextValue = 1.0f - mFloorProduct.PercentStocked();
            }
            else if (mFloorProduct.IsSelling)
            {
                mUpdateProgress = true;
                nextValue = mFloorProduct.PercentSold();
            }
        }

        if (null != mProgressBar)
        {
            if (mProgressBar.Value != nextValue)
            {
                mProgressBar.Value = nextValue;
            }
            
            // The fill box shows only while the bar is live; out of stock or waiting, the bar
            // reads 0 and the box is hidden.
            mPrefabSprite.SetButtonVisible("fillBox" + mProductIndex, mUpdateProgress);
        }
    }

    public void UpdateQuanity()
    {
        mUpdateQty = false;
        string sellingQtyText = null;

        // While selling, the remaining stock is shown and kept live; otherwise the full quantity
        // is shown once, with x2 for dream-job slots.
        if (mFloorProduct.IsSelling)
        {
            mUpdateQty = true;
            sellingQtyText = mFloorProduct.NumStocked.ToString();
        }
        else
        {
            sellingQtyText = mFloorProduct.Quantity.ToString();
            if (mNumDreamJobs > mProductIndex)
            {
                sellingQtyText += "x2";
            }
        }

        mPrefabSprite.SetText(mTextIndexEntry[(int)TextEntry.Quanity], sellingQtyText);
    }

    /// <summary>
    /// Refreshes only the fields whose flags the last UpdateTime, UpdateProgress or UpdateQuanity
    /// call left set, so static text is not rebuilt each frame.
    /// </summary>
    public void Update()
    {
        if (mUpdateTime)
        {
            UpdateTime();
        }

        if (mUpdateProgress)
        {
            UpdateProgress();
        }

        if (mUpdateQty)
        {
            UpdateQuanity();
        }
    }

    // State change vars
    private readonly PrefabSprite mPrefabSprite;
    private readonly FloorProduct mFloorProduct;
    private readonly int mProductIndex;
    /// <summary>
    /// Public because FloorProductMenu reads it as the coin price at tap time; it stays 0 until
    /// Configure runs.
    /// </summary>
    public int mDiscountedCost = 0;

    /// <summary>
    /// Copied from Configure and used by UpdateQuanity for the x2 suffix.
    /// </summary>
    private int mNumDreamJobs = 0;

    private bool mUpdateTime = false;
    private bool mUpdateProgress = false;
    private bool mUpdateQty = false;

    // Cache UI objects
    private readonly UIButton mButton;
    private readonly UIButton mGem;
    private readonly SimpleSprite mProductIcon;
    private readonly UIProgressBar mProgressBar;
    private ProductFloor mFloor;
    private int[] mTextIndexEntry = new int[(int)TextEntry.Num];
}

/// \brief  used to help display citizens on a product floor.
public class ProductFloorCitizenHelper
{
    private Floor mFloor;
    private PrefabSprite mPrefabSprite;

    public UIStateToggleBtn[] mHirePortrait = new UIStateToggleBtn[3];
    public UIButton[] mHireButton = new UIButton[3];

    /// <summary>
    /// Each of the three slots gets a portrait toggle and a hire button sharing one delegate, with
    /// the slot index as Data so the delegate can tell them apart.
    /// </summary>
    public ProductFloorCitizenHelper(Floor floor, int numCitizens, PrefabSprite prefabSprite, EZInputDelegate inputDelegate)
    {
        mFloor = floor;
        mPrefabSprite = prefabSprite;

        for (int i = 0; i < 3; ++i)
        {
            mHirePortrait[i] = prefabSprite.ToggleButtonEntry("pcit" + i);
            mHirePortrait[i].SetInputDelegate(inputDelegate);
            mHirePortrait[i].Data = i;

            mHireButton[i] = prefabSprite.ButtonEntry("pnocit" + i);
            mHireButton[i].Text = GameText.GetString(GameText.ID.Hire);
            Utils.ScaleSpriteText(mHireButton[i].spriteText);
            mHireButton[i].SetInputDelegate(inputDelegate);
            mHireButton[i].Data = i;

            UpdatePortrait(i, numCitizens);
        }
    }

    public void UpdatePortrait(int citizenIndex, int numCitizens)
    {
        // citizenIndex is indexed into mHirePortrait and mHireButton
        bool hasCitizen = citizenIndex < numCitizens;
        mHirePortrait[citizenIndex].Hide(!hasCitizen);
        mHireButton[citizenIndex].Hide(hasCitizen);
        mHireButton[citizenIndex].spriteText.Hide(hasCitizen);

        mPrefabSprite.SetTextVisible("cit" + citizenIndex, hasCitizen);
        mPrefabSprite.SetTextVisible("stat" + citizenIndex, hasCitizen);

        UIStateToggleBtn animHappiness = mPrefabSprite.ToggleButtonEntry("Happiness" + citizenIndex);
        // The happiness toggle is optional in the prefab; Unity's object test skips it when it is
        // absent.
        if (animHappiness)
        {
            animHappiness.Hide(!hasCitizen);
        }

        if (hasCitizen)
        {
            Worker worker = mFloor.GetCitizen(citizenIndex).worker;
            if (animHappiness)
            {
                animHappiness.SetState((int)worker.GetHappyRating());
            }
            // Portrait
            worker.ConfigureUIPortrait(mHirePortrait[citizenIndex]);

            // Stat
            int floorType = (int)mFloor.GetFloorType;
            // The stat shown is the worker's value for this floor's type, indexed by the floor
            // type number.
            int stat = worker[floorType];
            mPrefabSprite.SetText("stat" + citizenIndex, stat.ToString(), mFloor.FloorTextColor);

            bool lastInitial = true;

            // Greek, Swedish and French show the first name only; other languages add the last
            // initial.
            switch (GetDeviceLanguageSet.getLanguage())
            {
                case GetDeviceLanguageSet.Language.GR:
                case GetDeviceLanguageSet.Language.SV:
                case GetDeviceLanguageSet.Language.FR:
                    lastInitial = false;
                    break;

            }

            // Name
            string firstName = GameText.GetString((GameText.ID)worker.FirstNameIndex);
            string lastName = GameText.GetString((GameText.ID)worker.LastNameIndex);
            string nameText;
            // A last name index of 0 also means the first name is shown alone.
            if ((0 == worker.LastNameIndex) || lastInitial == false)
            {
                nameText = firstName;
            }
            else
            {
                // The result is the first name, a space, the first character of the last name and
                // a period.
                nameText = firstName + " " + lastName[0] + ".";
            }

            SpriteText citizenName = mPrefabSprite.SpriteTextEntry("cit" + citizenIndex);
            if (null != citizenName)
            {
                citizenName.Text = nameText;
                Utils.ScaleSpriteText(citizenName);
            }
        }
    }
}
