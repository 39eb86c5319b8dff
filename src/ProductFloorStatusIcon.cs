using UnityEngine;

/// <summary>
/// Mirrors one product floor's state onto a pooled floor status icon. State is kept here even while
/// no icon is attached, so it can be replayed when an icon is attached again.
/// </summary>
public class ProductFloorStatusIcon
{
	protected ProductFloor mFloor = null;
	protected FloorStatusIcon mFloorStatusIcon = null;

	protected int mStockingProductIndex = -1;					// If attached to a ProductFloor, the index of the product the floor is currently stocking (and the icon is displaying). -1 = floor is not stocking a product.
	protected int mStockingAtlasIndex = -1;						// If attached to a ProductFloor, the atlas index of the product the floor is currently stocking (and the icon is displaying). -1 = floor is not stocking a product.
	public HudNotificationManager.NotificationType mNotifyType = HudNotificationManager.NotificationType.Num;

	public ProductFloorStatusIcon( ProductFloor floor )
	{
		mFloor = floor;
	}

	/// <summary>
	/// Takes a free icon from the pool. If none is free the icon stays null and every sync below is
	/// skipped until the next attach.
	/// </summary>
	public void AttachToFloor()
	{
		// Get a free icon object from the UIHelper.
		mFloorStatusIcon = UIHelper.instance.GetFreeFloorStatusIcon();

		if( mFloorStatusIcon != null )
		{
			mFloorStatusIcon.AttachToFloor( mFloor );
			// Hidden first so a pooled icon never shows leftover content. Only stocking makes it
			// visible again.
			mFloorStatusIcon.Visible = false;

			// Do we have a state to sync? (If we set the state when icon wasn't in use).
			if( IsStocking )
			{
				SyncStocking();
			}
			else
			{
				if( mNotifyType != HudNotificationManager.NotificationType.Num )
				{
					SyncHudStatus();
				}
			}
		}
	}

	/// <summary>
	/// Returns the icon to the pool. Stocking index and notify type are kept, so AttachToFloor can
	/// restore them.
	/// </summary>
	public void DetachFloor()
	{
		if( mFloorStatusIcon != null )
		{
			mFloorStatusIcon.DetachFloor();
			mFloorStatusIcon = null;
		}
	}
	
	/// <summary>
	/// Stocking wins over any alert. Any other state except None raises a HUD alert, and states
	/// that are not mapped pass Num, which clears the alert.
	/// </summary>
	public void SetState( FloorProduct.State state, int productIndex, int productIconIndex, int wizardStock = -1 )
	{
		if( state == FloorProduct.State.Stocking )
		{
			ActivateStocking( productIndex, productIconIndex );
		}
		else if( state != FloorProduct.State.None )
		{
			HudNotificationManager.NotificationType addNotify = HudNotificationManager.NotificationType.Num;
			switch( state )
			{
			case FloorProduct.State.OutOfStock:
				addNotify = HudNotificationManager.NotificationType.NoFloorStock;
				break;

			case FloorProduct.State.WaitingToSell:
				addNotify = HudNotificationManager.NotificationType.ReadyToStock;
				break;
			}

			AddHudStatusIcon( addNotify );
		}

		// Floor icon always displays products sold.
		if( mFloorStatusIcon != null )
		{
			// Runs for every state, None included, so the sold-products display stays current even
			// when no alert changes.
			mFloorStatusIcon.mProductStockStatus.SetProductsSelling( mFloor.ProductManager.ProductsSellingMask(), wizardStock );
		}
	}

	protected void ActivateStocking( int stockingIndex, int spriteAtlasIndex )
	{
		// The HUD alert is removed before stocking starts, so a floor never shows a stock alert
		// and a stocking bar at once.
		RemoveHudStatusIcon();

		mStockingProductIndex = stockingIndex;
		mStockingAtlasIndex = spriteAtlasIndex;

		if( mFloorStatusIcon != null )
		{
			SyncStocking();
		}
	}

	private void SyncStocking()
	{
		mFloorStatusIcon.mIcon.SetUVs( SpriteAtlasManager.GetSpriteFrame( SpriteAtlasManager.Atlas.Main, mStockingAtlasIndex ) );

		// Frame 0 is the stocking frame. SyncHudStatus uses 1 for no stock and 2 for ready to
		// stock.
		mFloorStatusIcon.mStockingBox.SetCurFrame( 0 );
		mFloorStatusIcon.Visible = true;
	}

	/// <summary>
	/// Any alert call ends stocking, and the icon is always hidden. The HUD notification is only
	/// swapped when the type changes, so repeated calls do not add duplicates.
	/// </summary>
	protected void AddHudStatusIcon( HudNotificationManager.NotificationType type )
	{
		mStockingProductIndex = -1;
	
		if( mNotifyType != type )
		{
			RemoveHudStatusIcon();
			mNotifyType = type;

			if( mFloorStatusIcon != null )
			{
				mFloorStatusIcon.Visible = false;
			}
			
			// Num means no alert, so nothing is added to the HUD.
			if( mNotifyType != HudNotificationManager.NotificationType.Num )
			{
				Hud.instance.AddNotification( mNotifyType, mFloor.GetFloorNumber );

				if( mFloorStatusIcon != null )
				{
					SyncHudStatus();
				}
			}		
		}
		else 
		{
			if( mFloorStatusIcon != null )
			{
				mFloorStatusIcon.Visible = false;
			}
		}
	}

	private void SyncHudStatus()
	{
		if( mNotifyType == HudNotificationManager.NotificationType.NoFloorStock )
		{
			mFloorStatusIcon.mStockingBox.SetCurFrame( 1 );
			mFloorStatusIcon.mStockingBox.Hide( false );
		}
		else if( mNotifyType == HudNotificationManager.NotificationType.ReadyToStock )
		{
			mFloorStatusIcon.mStockingBox.SetCurFrame( 2 );
			mFloorStatusIcon.mStockingBox.Hide( false );
		}
	}

	/// <summary>
	/// Clearing the notification and resetting to Num together keeps add and remove calls paired
	/// one to one.
	/// </summary>
	protected void RemoveHudStatusIcon()
	{
		if( mNotifyType != HudNotificationManager.NotificationType.Num )
		{
			Hud.instance.RemoveNotification( mNotifyType, mFloor.GetFloorNumber );
			mNotifyType = HudNotificationManager.NotificationType.Num;

			if( mFloorStatusIcon != null )
			{
				mFloorStatusIcon.mStockingBox.Hide( true );
			}
		}
	}
	
	/// <summary>
	/// Called every frame. Text and bar are only written when their values differ, to avoid
	/// needless widget updates.
	/// </summary>
	public void Update()
	{
		if( mFloorStatusIcon == null )
		{
			return;
		}

		if( IsStocking )
		{
			FloorProduct floorProduct = mFloor.ProductManager[ StockingIndex ];
		
			// Sync the progress bar.
			float remainingStockTime = 0.0f;
			float percentProgress = floorProduct.PercentStockedWithRemaining( out remainingStockTime );

			if( mFloorStatusIcon.mBar.Value != percentProgress )
			{
				mFloorStatusIcon.mBar.Value = percentProgress;
			}

			// Sync stock time remaining.
			string timeString = Utils.TimeToString( remainingStockTime,true );

			if( mFloorStatusIcon.mStockingBoxText.Text != timeString )
			{
				mFloorStatusIcon.mStockingBoxText.Text = timeString;
			}
		}

		// Sync products sold status.
		mFloorStatusIcon.mProductStockStatus.Update();
	}

	public bool IsStocking
	{
		// -1 is the marker for "not stocking"; any other value is taken as a product index.
		get { return ( mStockingProductIndex != -1 ); }
	}

	public int StockingIndex 
	{ 
		get { return mStockingProductIndex; }
	}
}
