/*
 * Data-bundle record for a notification popup. It holds title, body and button text IDs, an
 * optional linked sale event, a check-button flag, a sprite frame and the action its button
 * triggers.
 */
using UnityEngine;

[DataBundleClass]
public class EventNotification 
{
	/// <summary>
	/// Actions the notification button can trigger. None is also the default value of
	/// mButtonAction.
	/// </summary>
	public enum ButtonActions
	{
		None,
		ShowGemMenu,
		ShowBankMenu,
		ShowElevatorMenu,
		RateApp,
		ShowAnyHatcheryMenu_v1_1_0up,
		ShowDragonHatcheryMenu_v1_1_0up,
		ShowUnicornRanchMenu_v1_1_0up,
	}
	
	[DataBundleKey(Schema = typeof(DynamicEnums), ColumnWidth = 200, Table = "EventNotificationKeys")]
	public DataBundleRecordKey	mKey;

	[DataBundleSchemaFilter(typeof(SaleEvent))]
	public DataBundleRecordKey 	mSaleEventId;
	
	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID  		mEventTitleID;

	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID  		mEventTextID;

	[DataBundleField(ColumnWidth = 200)]
	public GameText.ID  		mButtonTextID;
	
	public bool					mShowCheckButton = false;
	
	[DataBundleField(ColumnWidth = 200)]
	public ButtonActions 		mButtonAction;
	
	public int					mSpriteFrame;						// Sprite to show
}
