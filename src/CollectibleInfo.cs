using UnityEngine;

/// <summary>
/// Collectible definition; the five weights are relative values that together define a percentage.
/// </summary>
[DataBundleClass]
public class CollectibleInfo 
{
	[DataBundleKey(Schema = typeof(DynamicEnums), Table = "CollectibleKeys", ColumnWidth = 200)]
	public DataBundleRecordKey	mKey;
	
	// Weights that define a percentage
	public int					mWeight0;
	public int					mWeight1;
	public int					mWeight2;
	public int					mWeight3;
	public int					mWeight4;
	
	public GameText.ID			mTitleID;
	
	public int					mPriority;			// Sorting from highest to lowest.
	public int					mDisplayOrder;		// Sorting on sticker notification
	public bool					mHideOnMenu;
}
