/*
 * Keeps a product floor's upgrade button in step with the floor's level and handles gem-paid
 * upgrades. The label uses FloorUpgradeLevel + 1, and the button accepts taps only while
 * CanUpgrade is true. A tap, or an outside call to DispayUpgradeFloorPopup, opens a hard-currency
 * popup. Its yes callback charges the stored cost, raises the level by one, tells the optional
 * menu via OnMenuRestore, refreshes the button and posts UpgradedAFloor.
 */
using UnityEngine;

public class UpgradeFloorButtonHelper
{
	ProductFloor mFloor;
	UIButton mUpgradeButton;
	BaseMenu mNotifyMenuOnUpgrade;

	public UpgradeFloorButtonHelper( ProductFloor floor, UIButton upgradeButton )
	{
		mFloor = floor;
		mUpgradeButton = upgradeButton;
		UpdateUpgradeButton();
	}
	public void SetMenuForUpgradeCallback( BaseMenu menu )
	{
		mNotifyMenuOnUpgrade = menu;
	}

	void UpdateUpgradeButton()
	{
		// Unity's object test skips a null or destroyed button.
		if( mUpgradeButton )
		{
			string buttonText = null;
			int nextLevel = mFloor.FloorUpgradeLevel + 1;
			if( mFloor.CanUpgrade() )
			{
				buttonText = GameText.BuildString( GameText.ID.PMUpgrade, nextLevel.ToString() );
				mUpgradeButton.SetInputDelegate( InputDelegate_Upgrade );
			}
			else
			{
				buttonText = GameText.BuildString( GameText.ID.PMUpgradeMax, nextLevel.ToString() );
				mUpgradeButton.SetInputDelegate( null );
			}
			mUpgradeButton.Text = buttonText;
			Utils.ScaleSpriteText( mUpgradeButton.spriteText );
		}
	}
	public void DispayUpgradeFloorPopup()
	{
		int cost = mFloor.GetUpgradeCost();
		// Example: at FloorUpgradeLevel 2 the button shows 3 while this popup shows 4.
		int displayLevel = mFloor.FloorUpgradeLevel + 2;
		int stockPerLevel = mFloor.GetStockUpgradePerLevel();
		Popup popup;
		if( PlayerData.instance.ValidateHardCurrencyPopup( out popup, cost, GameText.BuildString( GameText.ID.UpgradeFloor, mFloor.GetFloorName, displayLevel, stockPerLevel, cost ), OnPopupYes_UpgradeFloor ) )
		{
			popup.mPopupParameter = cost;
		}
	}

	void InputDelegate_Upgrade( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			AudioManager.PlayUIEvent( "Select" );
			DispayUpgradeFloorPopup();
		}
	}
	void OnPopupYes_UpgradeFloor( Popup popup )
	{
		PlayerData.instance.SubtractHardMoney( ( int )popup.mPopupParameter, "Floor upgrade", "DEBIT_IN_APP_PURCHASE" );
		AudioManager.PlayUIEvent( "PurchaseUpgrade" );
		GameEventHandler.IntMsg gemsMsg = new GameEventHandler.IntMsg( GameEventHandler.MessageID.UsedGemsToUpgradeFloor, ( int )popup.mPopupParameter );
		GameEventHandler.instance.HandleEvent( gemsMsg );
		// The level rises before UpdateUpgradeButton, so the label and the CanUpgrade check use
		// the new level.
		mFloor.SetFloorUpgradeLevel( mFloor.FloorUpgradeLevel + 1 );
		if( mNotifyMenuOnUpgrade != null )
		{
			mNotifyMenuOnUpgrade.OnMenuRestore();
		}
		UpdateUpgradeButton();
		GameEventHandler.instance.HandleEvent( new GameEventHandler.FloorMsg( GameEventHandler.MessageID.UpgradedAFloor, mFloor ) );
	}
}
