/*
 * Data-bundle record holding a float that switches to a sale value while its linked sale event
 * runs.
 */
using UnityEngine;

[DataBundleClass]
public class DynamicFloatValue 
{
	[DataBundleKey(Schema = typeof(DynamicEnums), Table = "DynamicFloatKeys", ColumnWidth = 200)]
	public DataBundleRecordKey	mKey;
	
	public float	mDefaultValue;

	[DataBundleSchemaFilter(typeof(SaleEvent))]
	public DataBundleRecordKey 	mSaleEventId;
	
	public float	mSaleValue;
	
	public float GetCurrentValue()
	{
		// Returns mSaleValue only while the grabber reports the linked sale event as running,
		// otherwise mDefaultValue.
		if (DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn((string)mSaleEventId))
		{
			return mSaleValue;
		}

		return mDefaultValue;
	}
}
