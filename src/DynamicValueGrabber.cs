/*
 * A scene singleton that reads tunable values from a data bundle. Awake registers the instance and
 * starts loading the bundle, and the lookups that test DataBundleRuntime.Instance return null,
 * false or empty until it exists. The four float getters look up their record once and cache it.
 * The Get...Info methods build a key from id plus an optional numeric suffix. Update checks at
 * most every ten minutes, outside the tutorial, for notifications whose sale event is running, and
 * opens each one once per session.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
					
public class DynamicValueGrabber : MonoBehaviour
{
	/// <summary>
	/// ForceUpdateRequired compares this against the bundle's DataBundleVersion value.
	/// </summary>
	private const int kAssetBundleVersion = 91;

	static private DynamicValueGrabber s_instance = null;

	private DynamicFloatValue mRestockingTimeDivisor;
	private DynamicFloatValue mFloorBuildTimeMultiplier;
	private DynamicFloatValue mStockCostMultiplier;
	private DynamicFloatValue mBaseAverageProductSellTime;

	/// <summary>
	/// Keys of notifications already opened; kept in memory only, so they reset each run.
	/// </summary>
	private List<string> mNotificationFlags = new List<string>();
	/// <summary>
	/// Starting at Now lets the first Update check run at once.
	/// </summary>
	private DateTime mNextUpdateTime = DateTime.Now;

	void Awake()
	{
		s_instance = this;
		StartCoroutine( InitializeStore() );
	}

	IEnumerator InitializeStore()
	{
		// Waits for the load coroutine, then yields a frame at a time until the runtime instance
		// exists.
		yield return StartCoroutine( BundleLoader.LoadAsset( AssetBundleConfig.DataBundlePrefabPath ) );
		while( DataBundleRuntime.Instance == null )
			yield return null;

	}

	public bool IsInitialized
	{
		get{ return DataBundleRuntime.Instance != null; }
	}


	public bool IsDynamicSalesEventGoingOn(string salesEventID)
	{
		if (DataBundleRuntime.Instance==null || salesEventID==null || salesEventID.Length==0)
		{ return false; }

		SaleEvent record = DataBundleRuntime.Instance.InitializeRecord<SaleEvent>(salesEventID);
		if (record == null) { return false; }

		return record.IsDynamicSalesEventGoingOn();
	}

	/// <summary>
	/// This getter and the three after it read DataBundleRuntime.Instance without a check, so they
	/// need IsInitialized to be true.
	/// </summary>
	public float GetRestockingTimeDivisor()
	{
		if (mRestockingTimeDivisor == null)
		{
			mRestockingTimeDivisor = DataBundleRuntime.Instance.InitializeRecord<DynamicFloatValue>("FloatValues", "RestockTimeKey");
		}
		
		return mRestockingTimeDivisor.GetCurrentValue();
	}
	
	public float GetFloorBuildTimeMultiplier()
	{
		if (mFloorBuildTimeMultiplier == null)
		{
			mFloorBuildTimeMultiplier = DataBundleRuntime.Instance.InitializeRecord<DynamicFloatValue>("FloatValues", "FloorbuildTimeKey");
		}
		
		return mFloorBuildTimeMultiplier.GetCurrentValue();
	}
	
	public float GetStockCostMultiplier()
	{
		if (mStockCostMultiplier == null)
		{
			mStockCostMultiplier = DataBundleRuntime.Instance.InitializeRecord<DynamicFloatValue>("FloatValues", "StockCostMultiplierKey");
		}
		
		return mStockCostMultiplier.GetCurrentValue();
	}
	
	public float GetBaseAverageProductSellTime()
	{
		if (mBaseAverageProductSellTime == null)
		{
			mBaseAverageProductSellTime = DataBundleRuntime.Instance.InitializeRecord<DynamicFloatValue>("FloatValues", "AverageProductSellTimeKey");
		}

		return mBaseAverageProductSellTime.GetCurrentValue();
	}

	public string GetTimeLeftText(string salesEventID)
	{
		if (DataBundleRuntime.Instance==null || salesEventID==null || salesEventID.Length==0)
		{ return string.Empty; }

		SaleEvent record = DataBundleRuntime.Instance.InitializeRecord<SaleEvent>( salesEventID );
		if (record == null) { return string.Empty; }

		return record.GetTimeLeftText();
	}

	static public DynamicValueGrabber instance
	{
		get
		{
			if (s_instance == null)
			{
				// Falls back to a scene search when accessed before this object's Awake has run.
				s_instance = FindObjectOfType(typeof(DynamicValueGrabber)) as DynamicValueGrabber;
			}
			
			return s_instance;
		}
	}
	
	/// <summary>
	/// An offset of 0 or more is appended as decimal text, so "Gem" with offset 2 becomes "Gem2",
	/// and the default 0 appends "0". A negative offset leaves id unchanged.
	/// </summary>
	public PricingInfo GetDynamicPricingInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord< PricingInfo >(tableId, id);
	}

	public MenuInfo GetDynamicMenuInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord< MenuInfo >(tableId, id);
	}

	public SaleEvent GetSaleEvent(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<SaleEvent>(tableId, id);
	}

	public ButtonStickerInfo GetStickerInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<ButtonStickerInfo>(tableId, id);
	}

	public RetailProductInfo GetProductInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<RetailProductInfo>(tableId, id);
	}

	public CollectibleInfo GetDynamicCollectibleInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<CollectibleInfo>(tableId, id);
	}

	public DynamicFloatValue GetDynamicFloatValue(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<DynamicFloatValue>(tableId, id);
	}

	public DynamicIntInfo GetDynamicIntInfo(string id, string tableId = "", int offset = 0)
	{
		if (DataBundleRuntime.Instance==null) { return null; }

		if (offset >= 0)
		{
			id += offset.ToString();
		}

		return DataBundleRuntime.Instance.InitializeRecord<DynamicIntInfo>(tableId, id);
	}

	/// <summary>
	/// A null notification counts as shown, so nothing is opened for it.
	/// </summary>
	bool HasShownNotification(EventNotification eventNotification)
	{
		if (eventNotification == null)
		{ return true; }

		if (mNotificationFlags.Contains(eventNotification.mKey))
		{ return true; }

		return false;
	}

	/// <summary>
	/// Returns true only when online, the value exists, it is not -1, and it is below 91. For
	/// example, 90 gives true and 91 gives false.
	/// </summary>
	public bool ForceUpdateRequired()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{ return false; }

		DynamicIntInfo valueInt = GetDynamicIntInfo("DataBundleVersion", tableId: "IntValues", offset: -1);
		if (valueInt == null) { return false; }

		if (valueInt.mValue != -1 && valueInt.mValue < kAssetBundleVersion)
		{ return true; }

		return false;
	}
	
	/// <summary>
	/// The ten-minute timer advances only after a full check. During the tutorial, or before
	/// Princess exists, it returns early and tries again next frame.
	/// </summary>
	void Update()
	{
		if (DataBundleRuntime.Instance==null)
		{ return; }

		if (mNextUpdateTime > DateTime.Now)
		{ return; }

		if (Princess.instance && !Princess.instance.IsInTutorial())
		{
			foreach( EventNotification eventNotification in DataBundleRuntime.Instance.EnumerateRecords<EventNotification>("TestNotifications"))
			{
				if (IsDynamicSalesEventGoingOn(eventNotification.mSaleEventId) && !HasShownNotification(eventNotification))
				{
					mNotificationFlags.Add(eventNotification.mKey);
					new EventNotificationMenu(eventNotification);
				}
			}
		}
		else
		{ return; }

		mNextUpdateTime = DateTime.Now.AddMinutes(10);
	}
}

[DataBundleClass]
public class DynamicEnums
{
	[DataBundleKey(ColumnWidth = 200)]
	public string mDynEnum;
}

[DataBundleClass]
public class PricingInfo
{
	[DataBundleKey(Schema = typeof(DynamicEnums), Table = "PricingKeys", ColumnWidth = 200)]
	public DataBundleRecordKey mKey;

	public int mDefaultCost;
	[DataBundleField(ColumnWidth = 200)]
	public int mDefaultPurchaseItemCount;
	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID mStarburstText;

	[DataBundleSchemaFilter( typeof(SaleEvent) )]
	public DataBundleRecordKey mSaleEventId;
	[DataBundleField(ColumnWidth = 250)]
	public string mIAPStringIdentifier;
	public int mSaleCost;
	[DataBundleField(ColumnWidth = 200)]
	public int mSalePurchaseItemCount;
	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID mSaleStarburstText;

	/// <summary>
	/// Returns the sale cost while the linked sale event is running, otherwise the default; the
	/// purchase count below follows the same rule.
	/// </summary>
	public int GetCurrentCost()
	{
		if (DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mSaleEventId))
		{
			return mSaleCost;
		}
		else
		{
			return mDefaultCost;
		}
	}
	
	public int GetCurrentPurchaseItemCount()
	{
		if (DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mSaleEventId))
		{
			return mSalePurchaseItemCount;
		}
		else
		{
			return mDefaultPurchaseItemCount;
		}
	}
	
	public int GetDefaultCost()
	{
		return mDefaultCost;
	}

	public int GetDefaultPurchaseItemCount()
	{
		return mDefaultPurchaseItemCount;
	}

	public string GetStarburstText()
	{
		return GameText.GetString(mStarburstText);
	}
	
	public string GetSaleStarburstText()
	{
		return GameText.GetString(mSaleStarburstText);
	}
}
