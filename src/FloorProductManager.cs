using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Changing this Max value will break saving
public class FloorProductManager
{
    /// <summary>
    /// Save keys and the selling mask are built per slot index, so the slot count fixes the layout
    /// of stored data; with 3 slots the all-selling mask is (1 &lt;&lt; 3) - 1 = 7.
    /// </summary>
    public const int kMaxProductCount = 3;
    public const int kAllProductSellingMask = (1 << kMaxProductCount) - 1;

    public ProductFloor mFloor;
    FloorProduct[] mFloorProduct;

    public ProductModifierMgr mProductModifierMgr = new ProductModifierMgr();

    public void Init( ProductFloor floor )
    {
        mFloor = floor;
        mFloorProduct = new FloorProduct[kMaxProductCount];

        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ] = new FloorProduct( this, ii );
    }
    public void Update()
    {
        bool inView = mFloor.IsInView;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            mFloorProduct[ ii ].Update( ii, inView );
        }
    }

    /// <summary>
    /// Update selling since last play. 
    /// Limit the amount of stock that can be sold to ProductCount variable.
    /// </summary>
    public int UpdateSinceLastPlay( int seconds, bool projection = false )
    {
        int moneyEarned = 0;

        float floorDemand = FloorManager.instance.FloorDemand( mFloor.GetFloorType );
        // Zero or negative demand would divide by zero below, so nothing is earned while away.
        if( floorDemand <= 0f )
            return 0;

        float avgSellTime  = DynamicValueGrabber.instance.GetBaseAverageProductSellTime() / floorDemand;
        // Despite the name, this is the number of items that could have sold in the elapsed time.
        // Example: 600 seconds at a 30 second average sell time gives 20 items.
        int secondsElapsed = Mathf.FloorToInt( seconds / avgSellTime );
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsSelling )
            {
                // If a slot holds fewer items than could have sold, it sells out and is reset, so
                // earnings never exceed what was stocked.
                if( mFloorProduct[ ii ].NumStocked < secondsElapsed )
                {
                    moneyEarned += mFloorProduct[ ii ].GetPriceOfProduct( ii ) * mFloorProduct[ ii ].NumStocked;
                    // In projection mode only the coins are totalled and no slot is changed, so
                    // the same call can preview offline earnings.
                    if( !projection )
                        mFloorProduct[ ii ].Reset();
                }
                else
                {
                    moneyEarned += mFloorProduct[ ii ].GetPriceOfProduct( ii ) * secondsElapsed;
                    if( !projection )
                        mFloorProduct[ ii ].NumStocked -= secondsElapsed;
                }
            }
        }
        return moneyEarned;
    }

    public void OnFloorUpgrade()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ].OnFloorUpgrade();
    }

    public void HurryProductProduction( int productIndex )
    {
        mFloorProduct[ productIndex ].HurryProduction();
    }

    public int HurryProductSell( int productIndex )
    {
        return mFloorProduct[ productIndex ].HurrySell( productIndex );
    }

    public void StartSellingProduct( int productIndex )
    {
        mFloorProduct[ productIndex ].StartSellingProduct( productIndex );
    }

    // Really used for the UI
    public float RemainingStockTime( int productIndex )
    {
        return mFloorProduct[ productIndex ].RemainingStockTime();
    }
    public float PercentStocked( int productIndex )
    {
        return mFloorProduct[ productIndex ].PercentStocked();
    }

    public int NumProducts()
    {
        return mFloorProduct.Length;
    }
    public int NumProductsSelling()
    {
        int numProductSelling = 0;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            numProductSelling += (mFloorProduct[ ii ].IsSelling) ? 1 : 0;
        return numProductSelling;
    }
    public int ProductsSellingMask()
    {
        int mask = 0;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mask = (mFloorProduct[ ii ].IsSelling) ? mask | (1 << ii) : mask;
        return mask;
    }

    public bool IsAnyProductStocking()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii ) {
            if( mFloorProduct[ ii ].IsStocking )
                return true;
        }
        return false;
    }

    public int ProductStockingIndex()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii ) {
            if( mFloorProduct[ ii ].IsStocking )
                return ii;
        }
        // When no slot is stocking, the slot count is returned as an out-of-range index, so
        // callers must check against kMaxProductCount before indexing.
        return kMaxProductCount;
    }

    public bool CanStockAnyProduct()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].OutOfStock )
                return true;
        }
        return false;
    }

    public bool AllProductsOutOfStock()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii ) {
            if( !mFloorProduct[ ii ].OutOfStock )
                return false;
        }
        return true;
    }


    /// <summary>
    /// Gets the product state for floor management purposes. Returns Selling if ANY are selling, etc.
    /// </summary>
    public FloorProduct.State GetProductState()
    {
        // The loop returns at once on WaitingToSell or Stocking. Otherwise Selling wins over
        // OutOfStock, and None is returned only when no slot reported a known state.
        FloorProduct.State productState = FloorProduct.State.None; // Return the 'highest' state found: outOfStock, selling, stocking -- back to None
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            switch( mFloorProduct[ii].CurState )
            {
                case FloorProduct.State.OutOfStock:
                    productState = (productState == FloorProduct.State.None) ? FloorProduct.State.OutOfStock : productState;
                    break;

                case FloorProduct.State.WaitingToSell:
                    return FloorProduct.State.WaitingToSell;

                case FloorProduct.State.Stocking:
                    return FloorProduct.State.Stocking;

                case FloorProduct.State.Selling:
                    productState = FloorProduct.State.Selling;
                    break;
            }
        }
        return productState;
    }


    // For production
    public bool AnyProductStocked()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsStocked )
                return true;
        }
        return false;
    }
    public int ProductStockedIndex()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii ) {
            if( mFloorProduct[ ii ].IsStocked )
                return ii;
        }
        return mFloorProduct.Length;
    }


    // For sale
    public bool IsAnyProductSelling()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsSelling )
                return true;
        }
        return false;
    }
    public int ProductSellingIndex()
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsSelling )
                return ii;
        }
        return mFloorProduct.Length;
    }
    public bool IsProductSelling( int productIndex )
    {
        return mFloorProduct[ productIndex ].IsSelling;
    }

    // Current multiplier
    public void SetSellPriceModifier( int modifer )
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ].SellPriceModifier = modifer + 1;
    }
    public int GetSellPriceModifier
    {
        // This reads slot 0 only; it is valid because the setter writes the same value to every
        // slot.
        get { return mFloorProduct[0].SellPriceModifier; }
    }

    public FloorProduct this[ int index ]
    {
        get { return mFloorProduct[ index ]; }
    }

    /// <summary>
    /// Goes through all the products in Stocking, and set the product num and seconds that are left till done.
    /// </summary>
    public void GetNextInstockProduct( out int productNum, out int secTillDone )
    {
        secTillDone = int.MaxValue;
        productNum = mFloorProduct.Length;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsStocking )
            {
                // The cast truncates toward zero, and a slot that is already past its stock time
                // gives a negative value, which wins the minimum.
                int secTemp = (int)mFloorProduct[ ii ].RemainingStockTimeSec();
                if( secTemp < secTillDone)
                {
                    secTillDone = secTemp;
                    productNum = ii;
                }
            }
        }
    }


    /// <summary>
    /// Looks through all products selling and returns the seconds till largest
    /// </summary>
    /// <param name="productNum">larges product is sent to the caller in this paramenter</param>
    /// <returns></returns>
    public int SecondsTillOutOfStock( out int productNum)
    {
        int secTillDone = int.MaxValue;
        productNum = mFloorProduct.Length;
        
        float floorDemand = FloorManager.instance.FloorDemand(mFloor.GetFloorType);
        // With zero demand this returns 0 and productNum stays at the out-of-range index, just as
        // when nothing is selling.
        if( floorDemand <= 0f )
            return 0;

        float avgProductTime  = DynamicValueGrabber.instance.GetBaseAverageProductSellTime() / floorDemand;

        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ].IsSelling )
            {
                float seconds            = mFloorProduct[ ii ].NumStocked * avgProductTime;
                int   timeTemp           = (int)seconds;
                if( timeTemp < secTillDone )
                {
                    secTillDone = timeTemp;
                    productNum = ii;
                }
            }
        }
        // If no slot is selling, int.MaxValue comes back and productNum equals the slot count.
        return secTillDone;
    }

    /// <summary>
    /// Gets the total product qty from the floor
    /// </summary>
    public int GetTotalProductQuantity()
    {
        int totalQty = 0;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            totalQty += mFloorProduct[ ii ].Quantity;
        return totalQty;
    }

    public int GetNumItemsThatHaveBeenStocked()
    {
        int totalQty = 0;
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            totalQty += (mFloorProduct[ ii ].GetNumTimesItemHasBeenStocked() > 0) ? 1 : 0;
        return totalQty;
    }

    public void HandleProductStateChange( FloorProduct.State newState, int wizardStock = -1 )
    {
        // The newState argument is not forwarded; the floor always receives the combined state of
        // all three slots.
        mFloor.HandleProductStateChange( GetProductState(), wizardStock );
    }


    public int AddModifier( ProductModifier.Type type, float modifier )
    {
        int trackingID = mProductModifierMgr.AddModifier( type, modifier );
        return trackingID;
    }
    public void RemoveModifier( int trackingID )
    {
        mProductModifierMgr.RemoveModifier( trackingID );
    }

    public int GetProductIndex( FloorProduct product )
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
        {
            if( mFloorProduct[ ii ] == product )
                return ii;
        }
        return kMaxProductCount; // Return invalid
    }

    #region Save/Load
    public void Save( SaveData saveData, int floorIndex )
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ].Save( saveData, floorIndex, ii );
    }

    public void LoadFromPlayerPrefs( SaveData saveData, int floorIndex )
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ].LoadFromPlayerPrefs( saveData, floorIndex, ii );
    }

    public void Load( SaveData saveData )
    {
        for( int ii = 0; ii < kMaxProductCount; ++ii )
            mFloorProduct[ ii ].Load( saveData );
    }

    #endregion
}

public class FloorProduct
{
    public enum State
    {
        OutOfStock = 0,   // starting state
        Stocking,        
        WaitingToSell,
        Selling,
        None,           
    }


    public const int kDreamJobStockQtyModifer = 2;

    readonly FloorProductManager mManager; // Not saved

    State mState;           // Saved

    int numStocked;         // Saved
    int maxStocked;         // Saved
    int stockCost;          // Not saved                -- Calculated based on Quantity
    float restockTime;      // Not saved                -- Calculated based on Quantity
    int numTimesItemHasBeenStocked; // Saved            -- Stores how many times the item has been stocked.

    short mTitleID;                // Not saved         -- Key-value to look up 
    short mStockAtlasIndex;        // Not saved
    short mProductIndex = -1;       // Not saved
    short mSellPriceModifer = 1;    // price to sell is base value + this mofigier

    /// <summary>
    /// The modified restock time taken into account DynamicValueGrabber's restocktime.
    /// The member only gets modified if a UnlockFloorManager product upgrade is purchsed.
    /// </summary>
    float mModifiedRestockTime;     // Not saved

    float timeTillNextSale;     // Saved
    DateTime timeStocked;       // Saved    // DateTime.Now + Automatic Duration to stock. 
                                             // NOTE: Duration is equal to quantity/RestockingTimeDivisor. This assumes people want 1 each time so they sell for coins * qty,
                                             // NOTE: ..where those coins aren't coming in yet. At end of duration, waiting to sell

    RetailProductInfo mDynamicProductInfo;



    #region Public Members
    public FloorProduct( FloorProductManager manager, int productIndex )
    {
        FloorData.FloorDetails details = manager.mFloor.GetFloorDetails();
        mDynamicProductInfo = DynamicValueGrabber.instance.GetProductInfo( details.mEntry.mPreFabName, manager.mFloor.GetFloorType.ToString() );

        mProductIndex = (short)productIndex;
        mManager      = manager;
        ComputeCostTime( Quantity );

        // Slot titles follow the floor's text ID: slot 0 uses TextID + 1.
        mTitleID      = (short)(details.mEntry.TextID + productIndex + 1);
        string iconName   = details.mEntry.mItemBaseName + "_" + (productIndex + 1).ToString();
        FloorAtlasSprites floorIcon = FloorAtlasSprites.blank_stock;
        try {
            // If the icon name is not an enum member, the parse throws and the blank icon is kept.
            floorIcon = (FloorAtlasSprites)Enum.Parse( typeof(FloorAtlasSprites), iconName, true );
        } catch { }

        mStockAtlasIndex  = (short)floorIcon;
    }

    void SetTimeTillNextSale()
    {
        // You have a floorDemand%  chance of making a sale within this floor time. (This assumes a sale cycle every X seconds by your base floor)
        float floorDemand = FloorManager.instance.FloorDemand(mManager.mFloor.GetFloorType);
        if( floorDemand <= 0f )
            floorDemand =  0.01f; // 0, wont work

        int timeTillSaleBase = Mathf.RoundToInt( DynamicValueGrabber.instance.GetBaseAverageProductSellTime() / floorDemand );

        // Throw a little random into it so every floor is not synched
        int rndTime          = UnityEngine.Random.Range( -9, 9 );
        timeTillSaleBase += rndTime;

        // Subtracting the current millisecond fraction adds up to one second of extra spread
        // between floors.
        timeTillNextSale = timeTillSaleBase - DateTime.Now.Millisecond/1000f;

        mManager.mProductModifierMgr.ApplySellBonusModifier( ref timeTillNextSale );
    }

    /// <summary>
    /// Sets stocking cost and time for this item for determining its quantity
    /// </summary>
    void ComputeCostTime( int quantity )
    {
        //32 quantity for base product. 100 for renaissance
        stockCost   = (int)(quantity * DynamicValueGrabber.instance.GetStockCostMultiplier()); 
        //15 mins per. 32 base floor  - 60 mins for renaissance.
        restockTime = quantity / DynamicValueGrabber.instance.GetRestockingTimeDivisor();  
        // This resets any stored modified time, so an in-progress stock shows its progress against
        // the unmodified time after an upgrade.
        mModifiedRestockTime = restockTime;
    }

    public void OnFloorUpgrade()
    {
        ComputeCostTime( Quantity ); // Updates items
    }


    /// <summary>
    /// Handles the logic to update the product to switch to selling
    /// </summary>
    /// <param name="quantityMultiplier">what the quantity should be multiplied by</param>
    public IEnumerator HandleWizardSpell( float quantityMultiplier, int itemNum, bool fixedDelay = false )
    {
        if( fixedDelay )
            yield return new WaitForSeconds( 0.2f );
        else
            yield return new WaitForSeconds( itemNum * 0.4f );

        // The multiplied amount is rounded up and only replaces the stock when it is larger, so a
        // spell never lowers the current stock.
        int numToStock = Mathf.CeilToInt( Quantity * quantityMultiplier );
        if( numToStock > numStocked )  // Either stock or qty is higher
        {
            numStocked = numToStock;
            maxStocked = numStocked;
        }

        // State is set directly, not through SetState, so the state-change call below always runs
        // and carries the item number.
        mState = FloorProduct.State.Selling;
        mManager.HandleProductStateChange( mState, itemNum );

        SetTimeTillNextSale();

        // Track how many times we've stocked this item
        IncrementNumTimesStocked();
    }

    public IEnumerator HandleInstantSell( float priceMultiplier, int itemNum )
    {
        yield return new WaitForSeconds( itemNum * 0.4f );

        if( mState == State.Selling )
        {
            // A priceMultiplier of 1 pays double the normal price, because the factor is 1 +
            // priceMultiplier.
            int coinsEarned = Mathf.CeilToInt( 
                              GetPriceOfProduct(itemNum) * numStocked * 
                              (1f + priceMultiplier) );
            PlayerData.instance.AddSoftMoney( coinsEarned ); 
            mManager.mFloor.CreateCoinsEffectOnFloor( itemNum, coinsEarned );
            
            mState = State.OutOfStock;
            mManager.HandleProductStateChange( mState, itemNum );
        }

        // Dream Job productivity shouldn't affect special wizard powers
        if( priceMultiplier == 1f ) {            
            float multiplier = 1f;
            if( itemNum < mManager.mFloor.NumCitizensInDreamJob() ) {
                multiplier = kDreamJobStockQtyModifer;
            }
            mManager.mFloor.StartCoroutine( HandleWizardSpell( multiplier, itemNum, true ) );
        }

    }

    public void Reset()
    {
        SetState( State.OutOfStock );

        numStocked = 0;
        maxStocked = 0;
        timeTillNextSale = 0;
    }

    void AutoRestock( State destState )
    {
        if( destState == State.Stocking ) // First restock
        {
            int productIndex = mManager.GetProductIndex( this );
            int numCitizensInDreamJob = mManager.mFloor.NumCitizensInDreamJob();

            bool dreamJobStocked = (numCitizensInDreamJob > productIndex);
            Stock( dreamJobStocked );
        }
        else if( destState == State.Selling )
        {
            // WaitingToSell is forced first because StartSellingProduct does nothing in any other
            // state.
            mState = State.WaitingToSell; // Hacky to make sure it starts selling product here. 
                                 // BUT properly starts the sales face animation if its the only one on the floor
            int productIndex = mManager.GetProductIndex( this );
            StartSellingProduct( productIndex );
        }
    }

    public void Stock( bool dreamJobStocked )
    {

        SetState( State.Stocking );
        numStocked = Quantity;
        if( dreamJobStocked )
            numStocked *= kDreamJobStockQtyModifer;

        maxStocked = numStocked;
        // Keeping the restock time from the moment of stocking stops modifiers added or removed
        // later from changing the progress bar's scale.
        mModifiedRestockTime = RestockTime(); // keep the time around to avoid future modifier effects.
        timeStocked = DateTime.Now.AddMinutes( mModifiedRestockTime );
    }
    public float PercentStocked()
    {
        TimeSpan remaining = timeStocked.Subtract( DateTime.Now );
        // The result is clamped, so values before stocking starts or after it ends stay between 0
        // and 1. A zero restock time would divide by zero here.
        float percentRemaining = (float)remaining.TotalMinutes / mModifiedRestockTime;
        return 1f - Mathf.Clamp( percentRemaining, 0f, 1f );
    }
    public float PercentStockedWithRemaining( out float remaining ) 
    {
        TimeSpan remainingTime = timeStocked.Subtract( DateTime.Now );
        remaining = (float)remainingTime.TotalMinutes ;
        float percentRemaining = remaining / mModifiedRestockTime;
        return 1f - Mathf.Clamp( percentRemaining, 0f, 1f );
    }
    public float PercentSold()
    {
        // If maxStocked is 0 this divides by zero; the clamp keeps the result in range.
        float percentRemaining = ((float)numStocked / maxStocked);
        return Mathf.Clamp( percentRemaining, 0f, 1f );
    }
    public float RemainingStockTime()
    {
        return (float) timeStocked.Subtract( DateTime.Now ).TotalMinutes;
    }
    public float RemainingStockTimeSec()
    {
        return (Mathf.Ceil( (float)timeStocked.Subtract( DateTime.Now ).TotalSeconds ));
    }

    public void StartSellingProduct( int productIndex )
    {
        if( mState == State.WaitingToSell )
        {
            SetState( State.Selling );
            SetTimeTillNextSale();

            // Track how many times we've stocked this item
            IncrementNumTimesStocked();
        }
    }

    public void HurryProduction()
    {
        // Setting the finish time one minute in the past makes the next Update move the slot to
        // WaitingToSell.
        timeStocked = DateTime.Now.AddMinutes( -1 );
    }

    public int HurrySell( int productIndex )
    {
        int totalEarned = GetPriceOfProduct(productIndex) * numStocked;
        Reset();
        return totalEarned;
    }
    public int GetHurrySellCost( int productIndex )
    {
        // 500 per Gold is the exchange rate, add +1 for itemCost < 500, as otherwise total could be 0 but the item is sellable (can't buy first item on renaissance promenade due to the existing formula)
        int cost = 1 + (numStocked * GetPriceOfProduct( productIndex ) / 500);
        
        // Add Dynamic Floor Value to Multiply cost here
        DynamicFloatValue multiplier = DynamicValueGrabber.instance.GetDynamicFloatValue( "HurrySellProductCostModifier" );
        if( multiplier != null )
            cost = (int)(cost * multiplier.GetCurrentValue());
        // The multiplier can be below 1, and the cast truncates, so the cost is held at a minimum
        // of 1.
        if( cost < 1 )
            cost = 1;
        return cost;
    }
    public int GetHurryProductionCost()
    {
        // RemainingStockTime is in minutes, so this is hours rounded up. Example: 90 minutes gives
        // 2.
        int cost = Mathf.CeilToInt( RemainingStockTime() / 60f );

        // Add Dynamic Floor Value to Multiply cost here
        DynamicFloatValue multiplier = DynamicValueGrabber.instance.GetDynamicFloatValue( "HurryProductionCostModifier" );
        if( multiplier != null )
            cost = (int)(cost * multiplier.GetCurrentValue());
        if( cost < 1 ) // Can't hurry it for free
            cost = 1;
        return cost;
    }
    #endregion

    #region Members
    public bool OutOfStock
    {
        get { return mState == State.OutOfStock; }
    }

    public bool IsStocking
    {
        get { return mState == State.Stocking; }
    }

    public bool IsStocked
    {
        get { return mState == State.WaitingToSell; }
    }

    public bool IsSelling
    {
        get { return mState == State.Selling; }
    }

    public State CurState
    {
        get { return mState; }
    }

    public int Cost
    {
        get { return stockCost; }
    }

    public int NumStocked
    {
        get { return numStocked; }
        set { numStocked = value; }
    }

    int DynamicBaseQuantity
    {
        get
        {
            if( mDynamicProductInfo != null )
                return mDynamicProductInfo.GetCurrentQuantity( mProductIndex );
            // 100 is used when no product info was found for this floor.
            return 100;
        }
    }

    public int Quantity // Quantity of stock size/num
    {
        get { 
                return DynamicBaseQuantity + mManager.mFloor.GetStockUpgradePerLevel() * mManager.mFloor.FloorUpgradeLevel;
        }
    }

    /// <summary>
    /// Gets the price of the product. Note that the argument is assumed to be 0, 1, or 2 of the three products on a floor
    /// </summary>
    /// <param name="productIndex"></param>
    public int GetPriceOfProduct( int productIndex )
    {
        // The price depends only on the slot index and the modifier. Slot 2 with modifier 1 sells
        // each item for 3.
        return ( productIndex
                    + (mSellPriceModifer) );
    }

    public int SellPriceModifier
    {
        get { return mSellPriceModifer; }
        // The value is stored as a short, so values outside the short range wrap.
        set { mSellPriceModifer = (short)value; }
    }

    public float RestockTime()
    {
        float stockTime = restockTime;
        mManager.mProductModifierMgr.ApplyStockTimeModifier( ref stockTime );
        return stockTime;
    }

    public string Name
    {
        // Titles are predefined in a .json file to match Text.Text file rows in Numbers. Duplicate entries to make readable type names if needed.
        get { return GameText.GetString((GameText.ID)mTitleID); }
    }

    public int ProductSpriteIcon
    {
        get { return mStockAtlasIndex;}
    }

    #endregion

    #region Private

    void SetState( State nextState )
    {
        if( mState != nextState )
        {
            mState = nextState;
            mManager.HandleProductStateChange( mState );
        }
    }

    public void Update( int stockIndex, bool inView )
    {
        switch( mState )
        {
            case State.OutOfStock:
            case State.WaitingToSell:
                break;

            case State.Stocking:
                // Stocking ends by wall clock time, not frame time, so it also completes while the
                // game is closed.
                if( DateTime.Now.CompareTo( timeStocked ) >= 0 ) {
                    SetState( State.WaitingToSell );
                }
                break;

            case State.Selling:
                // A selling slot with no stock or no pending timer is reset instead of ticking,
                // which also clears loaded states that are out of step.
                if( numStocked > 0 && timeTillNextSale > 0f )
                {
                    timeTillNextSale -= Time.deltaTime;

                    if( timeTillNextSale <= 0f )
                    {
                        if( inView )
                            mManager.mFloor.PlaySaleAnim( stockIndex );

                        // The coins are paid after Reset, which is safe because the price does not
                        // use the stock count.
                        numStocked--;
                        if( numStocked > 0 ) {
                            SetTimeTillNextSale();
                        }
                        else {
                            Reset();
                        }

                        // Each sale pays one item's price.
                        int coinsEarned = GetPriceOfProduct( stockIndex );
                        PlayerData.instance.AddSoftMoney( coinsEarned );
                    }
                }
                else
                {
                    Reset();
                }
                break;
        }
        

    }

    #endregion

    #region Testing
    public void Debug_StartSellingProduct( int productIndex )
    {
        // This skips stocking and forces a full stock, for testing only.
        mState = State.WaitingToSell;
        numStocked = Quantity;
        maxStocked = numStocked;
        StartSellingProduct( productIndex );
    }
    #endregion

    #region Special Achievements Handling

    void IncrementNumTimesStocked()
    {
        numTimesItemHasBeenStocked++;

        // The first-stock event and the 50-stock achievement each fire only when the count equals
        // that number exactly.
        if( numTimesItemHasBeenStocked == 1 )
        {
            GameEventHandler.GameMessageBase item_stocked_msg =
                new GameEventHandler.GameMessageBase( GameEventHandler.MessageID.StockedItemForFirstTime );
            GameEventHandler.instance.HandleEvent( item_stocked_msg );
        }
        else if( numTimesItemHasBeenStocked == 50 )
        {
            Achievements.instance.HandleSameItemStocked50Times();
        }
    }

    public int GetNumTimesItemHasBeenStocked()
    {
        return numTimesItemHasBeenStocked;
    }

    #endregion

    #region Save/Load

    public void Save( SaveData saveData, int floorIndex, int arrayIndex )
    {
        PlayerPrefs.SetInt( "FloorProductStateAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex, 
                            (int)mState );
        PlayerPrefs.SetInt( "FloorProductNumStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex,                               
                            numStocked );
        PlayerPrefs.SetInt( "FloorProductMaxStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex,                               
                            maxStocked );
        PlayerPrefs.SetFloat( "FloorProductTimeTillNextSaleAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex,                       
                            timeTillNextSale );
        // DateTime.ToBinary is a 64-bit value and PlayerPrefs only stores 32-bit ints, so it is
        // split into a high and a low half; both keys must be read back together.
        PlayerPrefs.SetInt( "FloorProductTimeStocked_1of2_AtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex, 
                            (int)(timeStocked.ToBinary() >> 32) );
        PlayerPrefs.SetInt( "FloorProductTimeStocked_2of2_AtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex, 
                            (int)(timeStocked.ToBinary() & 0xffffffff) );        
        PlayerPrefs.SetInt( "FloorProductNumTimesItemHasBeenStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex, 
                            numTimesItemHasBeenStocked );
    }

    public void LoadFromPlayerPrefs( SaveData saveData, int floorIndex, int arrayIndex )
    {
        mState          = (State)PlayerPrefs.GetInt( "FloorProductStateAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex );
        numStocked      = PlayerPrefs.GetInt( "FloorProductNumStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex );
        maxStocked      = PlayerPrefs.GetInt( "FloorProductMaxStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex );
        timeTillNextSale= PlayerPrefs.GetFloat( "FloorProductTimeTillNextSaleAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex );

        // The low half is cast through uint so its sign bit is not extended over the high half
        // when the two 32-bit halves are joined back into one long.
        long dateTimeBinaryVal = (((long)PlayerPrefs.GetInt( "FloorProductTimeStocked_1of2_AtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex ) << 32) 
                                  | (uint)PlayerPrefs.GetInt( "FloorProductTimeStocked_2of2_AtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex ) ); //DateTime binary
        timeStocked     = DateTime.FromBinary( dateTimeBinaryVal );

        numTimesItemHasBeenStocked = PlayerPrefs.GetInt( "FloorProductNumTimesItemHasBeenStockedAtFloorIndex_" + floorIndex + "_AndArrayIndex_" + arrayIndex );

        // Only do this if the floor's been upgraded at load time
        if( mManager.mFloor.FloorUpgradeLevel > 0 )
            OnFloorUpgrade();
    }


    public void Load( SaveData saveData )
    {
        mState                      = (State)(saveData.ReadData_Int());
        numStocked                  = saveData.ReadData_Int();
        maxStocked                  = saveData.ReadData_Int();
        timeTillNextSale            = saveData.ReadData_Float();
        timeStocked                 = DateTime.FromBinary( saveData.ReadData_Long() );

        // Version 100 data has no stock count, so the field keeps its current value and nothing
        // more is read for it.
        if( !saveData.IsVersion100 )
            numTimesItemHasBeenStocked  = saveData.ReadData_Int();

        // Only do this if the floor's been upgraded at load time
        if( mManager.mFloor.FloorUpgradeLevel > 0 )
            OnFloorUpgrade();
    }

    #endregion
}

public class ProductModifier
{ 
    [Flags]
    public enum Type
    { 
        None            = 0x00,
        StockAndSellTime = 0x01, // only affects sell implementations in mFloor not clerk or sign.
        InstantRestock  = 0x02, // may not be needed..
        InstantSell     = 0x04,
        GenerateCoins   = 0x08
    }
    public Type mType;

    /// <summary>
    /// The mModifier will be what the TimeInSeconds will be divided with...thus making the time shorter for the end user.
    /// </summary>
    public float mModifier;
    public int  mID;       // unique ID used when addin/removing
    public ProductModifier( Type type, float modifier, int trackingID )
    { 
        mType     = type;
        mModifier = modifier;
        mID       = trackingID;
    }
}

public class ProductModifierMgr
{
    ProductModifier.Type mTypes;
    List<ProductModifier> mProductModifiers;
    /// <summary>
    /// The counter is static, so tracking IDs are unique across all floors' managers, not just this
    /// one.
    /// </summary>
    static int mUniqueID = 0;

    /// <summary>
    /// Add a modifier and  return the added modifier's unique ID.
    /// Use the unique ID to remove modifiers at will.
    /// </summary>
    public int AddModifier( ProductModifier.Type type, float modifier )
    {
        // The list is created on the first add. RemoveModifier and the Apply methods assume it
        // already exists.
        if( mProductModifiers == null)
            mProductModifiers = new List<ProductModifier>();

        ++mUniqueID;
        mProductModifiers.Add( new ProductModifier( type, modifier, mUniqueID ) );

        mTypes |= type;
        return mUniqueID;
    }
    public void RemoveModifier( int trackingID )
    {
        mProductModifiers.RemoveAll( mod => mod.mID == trackingID );
        mProductModifiers.TrimExcess();

        // Modifier types are stored only using flag of existing modifier types. 
        // Per modifier REMOVE, we must update the flag list to NOT include the modifier.
        mTypes = ProductModifier.Type.None; 
        foreach( ProductModifier mod in mProductModifiers )
            mTypes |= mod.mType;
    }

    public void ApplyStockTimeModifier( ref float stockTime )
    {
        if( (mTypes & ProductModifier.Type.StockAndSellTime) != 0 )
        {
            foreach( ProductModifier mod in mProductModifiers )
            {
                if( (mod.mType & ProductModifier.Type.StockAndSellTime) != 0 )
                    stockTime = stockTime / mod.mModifier;
            }
        }        
    }

    public void ApplySellBonusModifier( ref float timeToNextSale )
    {
        if( (mTypes & ProductModifier.Type.StockAndSellTime) != 0 )
        {
            foreach( ProductModifier mod in mProductModifiers )
            {
                if( (mod.mType & ProductModifier.Type.StockAndSellTime) != 0 )
                    timeToNextSale = timeToNextSale / mod.mModifier;
            }
        }
    }

    public bool HasModifier( ProductModifier.Type type )
    {
        // This is true if any bit of the given type is present, so a combined type matches when
        // any part of it does.
        return ((mTypes & type) != 0);
    }
}
