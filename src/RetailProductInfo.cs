using UnityEngine;

[DataBundleClass]
public class RetailProductInfo 
{
	[DataBundleKey(Schema = typeof(DynamicEnums), ColumnWidth = 200, Table = "ProductFloorKeys")]
	[DataBundleDropdownFilter("Service", Filter = "#49-59")]
	[DataBundleDropdownFilter("Creative", Filter = "#37-48")]
	[DataBundleDropdownFilter("Retail", Filter = "#25-36")]
	[DataBundleDropdownFilter("Recreation", Filter = "#13-24")]
	[DataBundleDropdownFilter("Food", Filter = "#0-12")]
	public DataBundleRecordKey	mKey;

	/// <summary>
	/// Index 1 and 2 pick the second and third quantities; any other index, including 0 or out of
	/// range, returns the first.
	/// </summary>
	public int				mQuantity1; // Max Amt (admin mnt with some offset)
	public int				mQuantity2; // 2st quantity purchase per Product
	public int				mQuantity3; // 3st quantity purchase per Product
	
	/// <summary>
	/// Quantity for a purchase tier index.
	/// </summary>
	public int GetCurrentQuantity(int index)
	{
		if (index == 1)
		{
			return mQuantity2;
		}
		else if (index == 2)
		{
			return mQuantity3;
		}
		
		return mQuantity1;
	}
}
