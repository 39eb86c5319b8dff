/*
 * Data-bundle record tying a sticker key and an optional sale event to starburst text, which
 * GetStarburstText resolves through GameText.
 */
using UnityEngine;

[DataBundleClass]
public class ButtonStickerInfo 
{
	[DataBundleKey(Schema = typeof(DynamicEnums), ColumnWidth = 200, Table = "StickerKeys")]
	public DataBundleRecordKey	mKey;
	
	[DataBundleSchemaFilter(typeof(SaleEvent))]
	public DataBundleRecordKey 	mSaleEventId;
	
	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID  		mStarburstText;

	public string GetStarburstText() {
		return GameText.GetString(mStarburstText);
	}
}
