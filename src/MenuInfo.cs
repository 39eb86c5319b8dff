/*
 * Holds one menu's data-bundle record: its key, linked sale event, starburst text ID and timer
 * flag.
 */
using UnityEngine;

[DataBundleClass]
public class MenuInfo {
	[DataBundleKey(ColumnWidth = 200, Schema = typeof(DynamicEnums), Table = "MenuKeys")]
	public DataBundleRecordKey mKey;
	[DataBundleSchemaFilter(typeof(SaleEvent))]
	public DataBundleRecordKey mSaleEventId;
	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID mStarburstText;
	public bool mShowTimer;
	
	public MenuInfo()
	{
	}
			
	public string GetStarburstText()
	{
		// Looks up the string through GameText on each call rather than storing it.
		return GameText.GetString(mStarburstText);
	}
}
