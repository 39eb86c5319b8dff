/*
 * Drives a floor's Move button: sets its label, looks up MoveFloorPrice pricing, and shows a sale
 * starburst while that price's sale event runs. The owner must call Update regularly; it polls the
 * sale event and redraws the starburst only when the flag flips. A tap with 3 or fewer floors
 * built shows a refusal popup. Otherwise it opens a hard-currency popup whose yes callback charges
 * the cost, posts a gem-purchase event, closes all menus and opens MoveFloorMenu.
 */
using UnityEngine;

public class MoveFloorButtonHelper
{
	Floor mFloor;
	PrefabSprite mPrefabSprite;
	PricingInfo mPricingInfo;
	bool mOnSale;

	public MoveFloorButtonHelper( Floor floor, UIButton moveButton )
	{
		mFloor = floor;
		mPrefabSprite = new PrefabSprite( moveButton.gameObject, true );
		moveButton.SetInputDelegate( InputDelegate_MoveFloorButton );
		moveButton.spriteText.Text = GameText.GetString( GameText.ID.Move_Floor_Button );
		mPricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo( "MoveFloorPrice", "OtherPricing", -1 );
		if( mPricingInfo != null )
		{
			mOnSale = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( ( string )mPricingInfo.mSaleEventId );
		}
		// Runs even without pricing info, so the starburst starts hidden.
		UpdateSale( mOnSale );
	}

	public void Update()
	{
		if( mPricingInfo != null )
		{
			bool onSale = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn( ( string )mPricingInfo.mSaleEventId );
			if( onSale != mOnSale )
			{
				mOnSale = onSale;
				UpdateSale( mOnSale );
			}
		}
	}

	void UpdateSale( bool onSale )
	{
		bool hide = !onSale;
		string starburstName = "MoveStarburst";
		PackedSprite starburst = mPrefabSprite.PackedSpriteEntry( ref starburstName );
		string starburstText = string.Empty;
		if( onSale )
		{
			// Only reached when mPricingInfo is non-null, since mOnSale is set only from it.
			starburstText = mPricingInfo.GetSaleStarburstText();
		}
		mPrefabSprite.SetText( "MoveStarburstText", starburstText );
		mPrefabSprite.HideWithParticle( starburst, hide );
		starburst.Hide( hide );
	}

	void InputDelegate_MoveFloorButton( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			AudioManager.PlayUIEvent( "Select" );
			if( FloorManager.instance.GetFloorCount() <= 3 )
			{
				Popup.CreateOK( GameText.BuildString( GameText.ID.NotEnoughFloorsBuilt, mFloor.GetFloorName ), null, false );
			}
			else
			{
				int cost = 2;
				if( mPricingInfo != null )
				{
					cost = mPricingInfo.GetCurrentCost();
				}
				Popup popup = null;
				if( PlayerData.instance.ValidateHardCurrencyPopup( out popup, cost, GameText.BuildString( GameText.ID.Move_Floor_Popup, mFloor.GetFloorName, cost ), OnPopupMoveFloor_Yes ) )
				{
					// The cost rides on the popup, so the yes callback charges the price that was
					// shown even if the sale changes meanwhile.
					popup.mPopupParameter = cost;
				}
			}
		}
	}
	void OnPopupMoveFloor_Yes( Popup popup )
	{
		if( popup != null )
		{
			AudioManager.PlayUIEvent( "PurchaseGems" );
			int cost = ( int )popup.mPopupParameter;
			PlayerData.instance.SubtractHardMoney( cost, "Move Floor", "DEBIT_IN_APP_PURCHASE" );
			GameEventHandler.GemPurchaseMsg purchaseMsg = new GameEventHandler.GemPurchaseMsg( GameEventHandler.MessageID.MadePurchaseWithGems, cost, "Moved Floor" );
			GameEventHandler.instance.HandleEvent( purchaseMsg );
			MenuManager.instance.CloseAllMenus();
			new MoveFloorMenu( mFloor );
		}
	}
}
