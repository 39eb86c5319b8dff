/*
 * Runs in-app purchases for the game. Awake builds a fallback product list from the parallel ID
 * and price arrays; off iOS that list is used directly, and on iOS the store is asked for
 * products. BuyProduct resolves an index through DynamicValueGrabber pricing or the fallback list,
 * sends the ID to the native purchase interface and shows a connecting popup with a 60-second
 * timeout. Results arrive as single-string messages and are routed to static success, failure and
 * cancel delegates set through SetEventBuyProductCallbacks; when a success delegate is missing,
 * one is chosen from the product ID. The mServerPopup field is shared by the popup, timeout and
 * result handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZenmetorIap : MonoBehaviour {
    /// <summary>
    /// The enum values index s_productIds and s_productPrices; Num is the count (13) and sizes the
    /// fallback list, so a new product needs entries at the same position in both arrays.
    /// </summary>
    public enum ProductIndex {
        Gems40 = 0,
        Gems110,
        Gems260,
        Gems640,
        Gems2000,
        Gems5200,
        WizardPack,
        JesterPack,
        PrincessPack,
        DragonHoardPack,
        UnicornTrovePack,
        CollectiblePack,
        FourthJuly,
        Num
    };

    private readonly string[] s_productIds = new string[]
    {
        "com.zenmetor.tinydungeon.40_GEMS", 
        "com.zenmetor.tinydungeon.110_GEMS",
        "com.zenmetor.tinydungeon.260_GEMS", 
        "com.zenmetor.tinydungeon.640_GEMS",
        "com.zenmetor.tinydungeon.2000_GEMS",
        "com.zenmetor.tinydungeon.5200_GEMS",
        "com.zenmetor.tinydungeon.WIZARD_DEAL", 
        "com.zenmetor.tinydungeon.JESTER_DEAL",
        "com.zenmetor.tinydungeon.PRINCESS_DEAL", 
        "com.zenmetor.tinydungeon.DRAGONS_HOARD", 
        "com.zenmetor.tinydungeon.UNICORNS_TROVE", 
        "com.zenmetor.tinydungeon.COLLECTIBLES_DEAL", 
        "com.zenmetor.tinydungeon.FOURTHJULY_TITLE" 
    };


    /// <summary>
    /// Prices are read by index alongside s_productIds when the fallback list is built.
    /// </summary>
    private readonly float[] s_productPrices = new float[]
    {
        1.99f,
        4.99f,
        9.99f,
        19.99f,
        49.99f,
        99.99f,
        4.99f,
        9.99f,
        9.99f,
        19.99f,
        1.99f,
        2.99f,
        4.99f,
        24.99f
    };

    /// <summary>
    /// This list serves as the lock object in onPurchaseStateChange.
    /// </summary>
    private List<string> processedIDs = new List<string>();
    private ZenmetorIapState state;
    public ZenmetorIapState State { get { return state; } set { state = value; } }

    private RequestProductDetailsResult mProductsResult;
    //products array is filled by the operating systen, if else falls back to static products
    private static CInAppPurchaseProduct[] mProducts = new CInAppPurchaseProduct[0];
    /// <summary>
    /// Built in Awake and static, so it is shared by every instance and by the static lookup
    /// methods.
    /// </summary>
    private static CInAppPurchaseProduct[] mStaticProducts;
    private Popup mServerPopup;
    private Popup mWaitBuyPopup;

	// Cheat.
    public  static bool          handlePurchaseSuccessfulCheat = false;
    public  static bool          handlePurchaseCancelledCheat = false;
    public  static bool          handlePurchaseFailedCheat = false;

    // Event callback
    private static System.Action<string>         mEventBuyProductSuccess;
    private static System.Action<string, string> mEventBuyProductFailed;
    private static System.Action<string, string> mEventBuyProductCancelled;

    //startup
    private void Awake() {

        // reset any previous state
        State = ZenmetorIapState.Uninitialized;
        mProductsResult = RequestProductDetailsResult.None;

        CreateStaticProducts();
        if (Application.platform != RuntimePlatform.IPhonePlayer) {
            //if not on ios, fill static products and feed storemenu
            mProducts = mStaticProducts;
            // The fallback list becomes the product list at once, so price and symbol lookups work
            // without waiting for a store.
            State = ZenmetorIapState.Ready;
        }
        else {
            //on ios, get products from itunes
            ICInAppPurchase.GetInstance().Init(s_productIds, string.Empty);
            State = ZenmetorIapState.RequestingProducts;
        }

        AInAppPurchase.Init(gameObject, "google", false);
    }

    public void RequestProductData() {
    }

    //this is fallback order if iap call returns original order does not match
    private void CreateStaticProducts() {
        // Format slots: {0} is the product ID, {1} the price as text and {2} the currency symbol,
        // which is '$' for every fallback product; index 0 becomes the 40-gem ID with price
        // "1.99".
        string itemLabel = "<UnityIAP_Key=Product><UnityIAP_Key=ProductIdentifier>{0}</UnityIAP_Key><UnityIAP_Key=Price>{1}</UnityIAP_Key><UnityIAP_Key=CurrencySymbol>{2}</UnityIAP_Key></UnityIAP_Key>";
        mStaticProducts = new CInAppPurchaseProduct[(int)ProductIndex.Num];

        for (int i = 0; i < (int)ProductIndex.Num; ++i) {
            mStaticProducts[i] = new CInAppPurchaseProduct(
                string.Format(itemLabel, s_productIds[i], s_productPrices[i].ToString(), '$'));
        }
    }

    private void Update() {
		if (handlePurchaseSuccessfulCheat) {
			handlePurchaseSuccessfulCheat = false;
            ShowConnectionPopup();
            SetEventBuyProductCallbacks(StoreMenu.CallbackOnSuccess, StoreMenu.CallbackOnFailed, StoreMenu.CallbackOnCancelled);
            AInAppPurchase.RequestPurchase("android.test.purchased");
		}
		else if (handlePurchaseCancelledCheat) {
			handlePurchaseCancelledCheat = false;
            ShowConnectionPopup();
            SetEventBuyProductCallbacks(StoreMenu.CallbackOnSuccess, StoreMenu.CallbackOnFailed, StoreMenu.CallbackOnCancelled);
            AInAppPurchase.RequestPurchase("android.test.canceled");
		}
		else if (handlePurchaseFailedCheat) {
            ShowConnectionPopup();
            handlePurchaseFailedCheat = false;
            SetEventBuyProductCallbacks(StoreMenu.CallbackOnSuccess, StoreMenu.CallbackOnFailed, StoreMenu.CallbackOnCancelled);
            AInAppPurchase.RequestPurchase("android.test.item_unavailable");
		}
    }

    /// <summary>
    /// Replays each pending iOS product from RetrieveProduct as a successful purchase until it
    /// returns null or empty. The success delegate is cleared before each replay so CallbackBuyOk
    /// picks the menu from the ID. The method returns true if at least one product was replayed and
    /// is always false off iOS.
    /// </summary>
    public bool HandlePendingTransactions() {
        bool handledPurchases = false;

        // Reconcile last Apple attempt on restart of application
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            string pendingProduct = ICInAppPurchase.GetInstance().RetrieveProduct();

            while (!string.IsNullOrEmpty(pendingProduct)) {
                handledPurchases = true;
                mEventBuyProductSuccess = null;

                //send out as if buy is complete
                CallbackBuyOk(pendingProduct);

                //next in list
                pendingProduct = ICInAppPurchase.GetInstance().RetrieveProduct();
            }
        }

        return handledPurchases;
    }
    
    #region Find/Get Product Info from i(Tunes) or Not
    private static CInAppPurchaseProduct FindStaticProductInfo(string id) {
        // The ID match ignores case; Array.Find returns null when nothing matches.
        CInAppPurchaseProduct ret = Array.Find(mStaticProducts, (item => (item.GetProductIdentifier().ToLower().Equals(id.ToLower()))));
        return ret;
    }

    public static CInAppPurchaseProduct FindProductInfo(string id) {
        CInAppPurchaseProduct ret = Array.Find(mProducts, (item => (item.GetProductIdentifier().ToLower().Equals(id.ToLower()))));
        return ret;
    }

    /// <summary>
    /// The index is read against the store list mProducts; an index at or past its end returns
    /// null.
    /// </summary>
    public static string GetProductPriceString(int index, bool forBank = false, int alternateIndex = -1) {
        return (index < mProducts.Length) ? GetProductPriceString(mProducts[index].GetProductIdentifier()) : null;
    }

    public static string GetProductPriceString(string name) {
        CInAppPurchaseProduct ret = FindProductInfo(name);
        // GetPrice is converted with ToString, so the text carries no currency symbol.
        return (ret != null) ? ret.GetPrice().ToString() : null;
    }

    /// <summary>
    /// A dynamic pricing entry with a non-empty IAP ID wins; otherwise alternateIndex, when not -1,
    /// replaces index and the fallback product at that index supplies the ID. That ID is then
    /// looked up in mProducts if the store list has entries, else in the fallback list. Example: no
    /// pricing entry, index 2 and alternateIndex -1 give the 260-gem product and, from the fallback
    /// list, '$'.
    /// </summary>
    public static string GetProductCurrencySymbol(int index, bool forBank = false, int alternateIndex = -1) {
        CInAppPurchaseProduct ret;

        PricingInfo info = null;
        if (forBank) {
            info = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", index);
        } else {
            info = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption", "StoreMenu", index);
        }

        if (info != null && info.mIAPStringIdentifier.Length > 0) {
            if (mProducts.Length > 0) {
                ret = FindProductInfo(info.mIAPStringIdentifier);
            } else {
                ret = FindStaticProductInfo(info.mIAPStringIdentifier);
            }
        } else {
            if (alternateIndex != -1) {
                index = alternateIndex;
            }

            if (index >= mStaticProducts.Length) {
                return null;
            }

            ret = mStaticProducts[index];

            if (mProducts.Length > 0) {
                ret = FindProductInfo(ret.GetProductIdentifier());
            } else {
                ret = FindStaticProductInfo(ret.GetProductIdentifier());
            }
        }

        return ret.GetCurrencySymbol();
    }
    #endregion Find/Get Product Info from i(Tunes) or Not

    public RequestProductDetailsResult GetProductResult() {
        return mProductsResult;
    }

    /// <summary>
    /// True only when the store lookup result is Found; Awake sets it to None.
    /// </summary>
    public bool RequestedProducts() {
        return (mProductsResult == RequestProductDetailsResult.Found);
    }

    public static void SetEventBuyProductCallbacks( System.Action<string> onSuccess,
    System.Action<string, string> onFail, System.Action<string, string> onCancel ) {

        mEventBuyProductSuccess     = onSuccess;
        mEventBuyProductFailed      = onFail;
        mEventBuyProductCancelled   = onCancel;
    }

    public static void ClearEventBuyProductCallbacks() {

        mEventBuyProductSuccess     = null;
        mEventBuyProductFailed      = null;
        mEventBuyProductCancelled   = null;
    }

    //overly contrived IAP calls, pass in index number to retrieve productID passed to iTunes
    public void BuyProduct(int productIndex, bool fromBank = false, int alternateIndex = -1) {
        // The ID is resolved as in GetProductCurrencySymbol, then bought by ID; an out-of-range
        // fallback index returns without buying.
        PricingInfo info = null;

        if (fromBank) {
            info = DynamicValueGrabber.instance.GetDynamicPricingInfo("BankOption", "BankMenu", productIndex);
        } else {
            info = DynamicValueGrabber.instance.GetDynamicPricingInfo("StoreOption", "StoreMenu", productIndex);
        }

        if (info != null && info.mIAPStringIdentifier.Length > 0) {
            BuyProduct(info.mIAPStringIdentifier);
        } else {
            if (alternateIndex != -1) {
                productIndex = alternateIndex;
            }

            if (productIndex >= mStaticProducts.Length) {
                return;
            }

            CInAppPurchaseProduct buyProduct = mStaticProducts[productIndex];

            BuyProduct(buyProduct.GetProductIdentifier());
        }
    }

    public void BuyProduct(string productID) {
        // Only Android and iOS make a purchase; other platforms return before PlayerData is
        // touched or a popup is shown.
        if (Application.platform != RuntimePlatform.Android &&
            Application.platform != RuntimePlatform.IPhonePlayer) {
            return;
        }

        PlayerData.instance.ActivatingIAPRequest();

        CZalvodorIAPInterface.BuyProduct(productID);

        ShowConnectionPopup();
    }

    public void ShowConnectionPopup() {
        // Each call replaces mServerPopup and starts its own timeout coroutine, so an earlier
        // coroutine checks whichever popup is current when it wakes.
        mServerPopup = Popup.CreateMessage(GameText.GetString(GameText.ID.IAPServerConnecting), false, true);
        StartCoroutine(loadingTimeout());
    }

    private IEnumerator loadingTimeout() {
        yield return new WaitForSeconds(60f);

        // After 60 seconds, a connecting popup that no result handler has cleared is closed and a
        // timeout message shown; the field itself is not reset here.
        if (mServerPopup != null) {
            Popup.CreateOK(GameText.GetString(GameText.ID.IAPTransactionTimedOut), null);
            mServerPopup.SimpleClose();
        }
    }

    public void HandlePurchaseFailed() {
        // The failure message appears only while a connecting popup is open.
        if (mServerPopup != null) {
            mServerPopup.Delete();

            Popup.CreateOK(GameText.GetString(GameText.ID.IAPServerFail), null);
            mServerPopup.SimpleClose();
            mServerPopup = null;
        }
    }

    public void HandlePurchaseCancelled() {
        // The cancel message appears under the same condition as the failure message.
        if (mServerPopup != null) {
            mServerPopup.Delete();

            Popup.CreateOK(GameText.GetString(GameText.ID.IAPTransactionCancelled), null);
            mServerPopup.SimpleClose();
            mServerPopup = null;
        }
    }

    public void HandlePurchaseSuccess() {
        if (mServerPopup != null) {
            mServerPopup.SimpleClose();
            mServerPopup = null;
        }
    }

    /// <summary>
    /// Picks the menu that credits a product: the single gold ID goes to BankMenu, IDs containing
    /// "_GEMS" (case-sensitive) go to StoreMenu and all others go to MenuBundlePack, so the 40-gem
    /// ID routes to StoreMenu and the wizard deal to MenuBundlePack.
    /// </summary>
    public Action<string> SuccessCallbackForIAPID( string id ) {

        Action<string> buyOk = null;

        if (id == "com.zenmetor.tinydungeon.220000_GOLD") {
            buyOk = BankMenu.CallbackOnSuccess;
        } else if (id.Contains("_GEMS")) {
            buyOk = StoreMenu.CallbackOnSuccess;
        } else {
            buyOk = MenuBundlePack.CallbackOnSuccess;
        }

        return buyOk;
    }

    private void CallbackBuyCancelled(string id) {
        if (mEventBuyProductCancelled != null) {
            mEventBuyProductCancelled(id, "Cancelled");
        }

        HandlePurchaseCancelled();
    }

    private void CallbackBuyOk(string id) {
        if (mEventBuyProductSuccess == null) {
            mEventBuyProductSuccess = SuccessCallbackForIAPID( id );
        }

        // The connecting popup is closed before the success delegate runs.
        HandlePurchaseSuccess();

        if (mEventBuyProductSuccess != null) {
            mEventBuyProductSuccess(id);
        }
    }

    private void CallbackBuyFailed(string id) {
        if (mEventBuyProductFailed != null) {
            mEventBuyProductFailed(id, "Failed");
        }

        HandlePurchaseFailed();
    }

    public void BuyComplete(string supported) {
        // A waiting popup opened by WaitBuyComplete is closed, and the message is then handled as
        // a purchase state change.
        if (mWaitBuyPopup != null) {
            mWaitBuyPopup.SimpleClose();
        }

        onPurchaseStateChange(supported);
    }

    public void WaitBuyComplete(string supported) {
        string DisableText = GameText.GetString( GameText.ID.DragonLastNamesStart );
        mWaitBuyPopup = Popup.CreateOK(DisableText, null);
    }

    /// <summary>
    /// Format: a type letter followed by the amount, so "A500" credits 500 gold and "b40" credits
    /// 40 gems. Strings shorter than two characters and other letters do nothing, and a non-numeric
    /// amount makes Int32.Parse throw.
    /// </summary>
    public void GoodsComplete(string strItem) {
        if (strItem.Length < 2) {
            return;
        }

        string strAmount = strItem.Substring(1);

        if (strItem[0] == 'A' || strItem[0] == 'a') {
            // Gold
            int amount = Int32.Parse(strAmount);

            PlayerData.instance.AddSoftMoney(amount);

            string message = (GameText.GetString(GameText.ID.MM_GetGold)) + strAmount;
            Popup.CreateOK(message, null);
            SaveManager.AutoSave(false);
        }
        else if (strItem[0] == 'B' || strItem[0] == 'b') {
            // Gems
            int amount = Int32.Parse(strAmount);

            // Gems are credited both as hard money and as purchased gems, then the game is
            // autosaved.
            PlayerData.instance.AddHardMoney( amount,
                PlayerData.HardMoneySource.IAP,
                "unknown",
                "CREDIT_IN_GAME_AWARD");

            PlayerData.instance.AddPurchasedGems(amount);

            string message = (GameText.GetString(GameText.ID.MM_GetGems)) + strAmount;
            Popup.CreateOK(message, null);
            SaveManager.AutoSave(false);
        }
    }

    void onBillingSupported(string supported) {
        AInAppPurchase.BillingSupported = bool.Parse(supported);
    }

    void onSubscriptionSupported(string supported) {
        AInAppPurchase.SubscriptionSupported = bool.Parse(supported);
    }

    void onGetUserIdResponse(string userID) {
        AInAppPurchase.UserID = userID;
    }

    public void onPurchaseStateChange(string response) {
        // Calls that take this lock run one at a time.
        lock (processedIDs) {
            //response: state|productID|cookie
            string[] data = response.Split('|');
            string state = data[0];
            string product = data[1];

            // PURCHASED and SUCCESSFUL both count as success. Without a set delegate, the gold ID
            // in either listed case goes to BankMenu, IDs containing "_gems" or ".hard" in any
            // case go to StoreMenu, and the rest go to MenuBundlePack; "PURCHASED|x.640_GEMS|c"
            // routes to StoreMenu. REFUNDED and unknown states do nothing.
            if (state.Equals("PURCHASED") || state.Equals("SUCCESSFUL")) {
                if (mEventBuyProductSuccess == null) {
                    if (product == "com.zenmetor.tinydungeon.220000_GOLD" || product == "com.zenmetor.tinydungeon.220000_gold") {
                        mEventBuyProductSuccess = BankMenu.CallbackOnSuccess;
                    } else if (product.ToLower().Contains("_gems") || product.ToLower().Contains(".hard")) {
                        mEventBuyProductSuccess = StoreMenu.CallbackOnSuccess;
                    } else {
                        mEventBuyProductSuccess = MenuBundlePack.CallbackOnSuccess;
                    }
                }

                mEventBuyProductSuccess(product);

            } else if (state.Equals("CANCELED")) {
                if (mEventBuyProductCancelled != null) {
                    mEventBuyProductCancelled(product, string.Empty);
                }
            } else if (state.Equals("REFUNDED")) {
            }
        }
    }

    void onRequestPurchaseResponse(string response) {
        // RESULT_OK needs no action here. A user cancel calls the cancel delegate and any other
        // result calls the fail delegate, both with an empty ID and reason. When no delegate is
        // set, the BankMenu handler is stored and called, so it stays the delegate for later
        // events until reset.
        if (response.Equals("RESULT_OK")) {
        } else if (response.Equals("RESULT_USER_CANCELED")) {
            if (mEventBuyProductCancelled != null) {
                mEventBuyProductCancelled(string.Empty, string.Empty);
            } else {
                mEventBuyProductCancelled = BankMenu.CallbackOnCancelled;
                mEventBuyProductCancelled(string.Empty, string.Empty);
            }
        } else {
            Debug.Log("HANDLE REQUEST ERRORED OUT");

            if (mEventBuyProductFailed != null) {
                mEventBuyProductFailed(string.Empty, string.Empty);
            } else {
                mEventBuyProductFailed = BankMenu.CallbackOnFailed;
                mEventBuyProductFailed(string.Empty, string.Empty);
            }
        }
    }

    void onRestoreTransactionsResponse(string response) {
        // Success results return early; other results are not handled in this method.
        if (response.Equals("RESULT_OK") || response.Equals("SUCCESSFUL")) {
            return;
        }
    }
}
