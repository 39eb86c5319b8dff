/*
 * Builds the elevator upgrade dialog from the player's current elevator level and lets the player
 * buy the next level with hard currency. The constructor decides once whether an upgrade is
 * possible, fills the level texts and price, and destroys the widgets that do not apply. While the
 * menu is open, Update polls the dynamic sale event each frame and swaps the sale decorations and
 * price when the event starts or ends. A tap on the confirm button opens a currency check popup,
 * and confirming it charges the cost, raises the level, upgrades the courtyard elevator and closes
 * the menu.
 */
using System;
using UnityEngine;

public class ElevatorMenu : BaseMenu
{
	public ElevatorMenu() : base(UIHelper.MenuPrefab.UpgradeElevator)
	{
		this.mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.UpgradeElevatorTitle));
		PlayerData.ElevatorLevel currentElevatorLevel = PlayerData.instance.CurrentElevatorLevel;
		this.mNextElevatorLevel = currentElevatorLevel + 1;
		// Upgrading is allowed only while the next level is below Six, so a player already at the
		// top level gets the max-level layout.
		this.mCanUpgrade = (this.mNextElevatorLevel < PlayerData.ElevatorLevel.Six);
		// The pricing lookup is keyed by the current level, not the next one, so each level has
		// its own sale price entry.
		this.mDynamicPricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("ElevatorUpgrade", "ElevatorUpgrades", (int)currentElevatorLevel);
		this.mDynamicMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("ElevatorMenuKey", "Menus", -1);
		// A sale counts only when an upgrade is possible, both dynamic entries were found and the
		// menu's sale event is active. Otherwise the sale widgets are hidden from the start.
		this.mIsSaleGoingOn = (this.mCanUpgrade && this.mDynamicPricingInfo != null && this.mDynamicMenuInfo != null && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(this.mDynamicMenuInfo.mSaleEventId));
		this.HideSaleInfo(!this.mIsSaleGoingOn);
		UIButton priceButton = this.mPrefabSprite.ButtonEntry("Price");
		UIButton confirmButton = this.mPrefabSprite.ButtonEntry("ConfirmButton");
		confirmButton.Text = GameText.GetString(GameText.ID.UpgradeElevatorButton);
		confirmButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_UpgradeButton));
		SpriteText nameText = this.mPrefabSprite.SpriteTextEntry("textName");
		SpriteText speedText = this.mPrefabSprite.SpriteTextEntry("textSpeed");
		SpriteText currentSpeedText = this.mPrefabSprite.SpriteTextEntry("textCurrentSpeed");
		// The height is set before the price button may be destroyed below in the max-level branch.
		priceButton.height = 0.048f;
		if (this.mCanUpgrade)
		{
			// Text ids come in groups of three per level (name, speed, current speed) starting at
			// ElevatorName1; for next level Three the group is ElevatorName3, ElevatorSpeed3, ElevatorCurrent3.
			int levelTextID = (int)GameText.ID.ElevatorName1 + (int)(this.mNextElevatorLevel - 1) * 3;
			if (nameText != null)
			{
				nameText.text = GameText.GetString((GameText.ID)levelTextID);
			}
			if (speedText != null)
			{
				speedText.text = GameText.GetString((GameText.ID)(levelTextID + 1));
			}
			if (currentSpeedText != null)
			{
				currentSpeedText.text = GameText.GetString((GameText.ID)(levelTextID + 2));
			}
			this.mUpgradeCost = this.GetUpgradeCost();
			priceButton.Text = this.mUpgradeCost.ToString();
		}
		else
		{
			// At max level only the name text survives, reused for the max-level message, so
			// nameText must exist in the prefab.
			UnityEngine.Object.Destroy(priceButton.gameObject);
			nameText.Text = GameText.GetString(GameText.ID.ElevatorUpgradeAtMax);
			UnityEngine.Object.Destroy(confirmButton.gameObject);
			UnityEngine.Object.Destroy(speedText.gameObject);
			UnityEngine.Object.Destroy(currentSpeedText.gameObject);
		}
		// Keeps only the level button named after the current level (next level minus one) and
		// destroys every other one. At max level every level button is destroyed.
		for (PlayerData.ElevatorLevel elevatorLevel = PlayerData.ElevatorLevel.One; elevatorLevel < PlayerData.ElevatorLevel.Six; elevatorLevel++)
		{
			if (!this.mCanUpgrade || elevatorLevel != this.mNextElevatorLevel - 1)
			{
				UnityEngine.Object.Destroy(this.mPrefabSprite.ButtonEntry(elevatorLevel.ToString()).gameObject);
			}
		}
	}

	public override void Update()
	{
		base.Update();
		this.UpdateSaleInfo();
	}

	/// <summary>
	/// Returns the dynamic price when pricing info was found. Otherwise it falls back to a fixed
	/// table indexed by the current level's integer value, so a level with value 0 pays 60 and a
	/// level with value 3 pays 600.
	/// </summary>
	private int GetUpgradeCost()
	{
		if (this.mDynamicPricingInfo != null)
		{
			return this.mDynamicPricingInfo.GetCurrentCost();
		}
		int[] upgradeCosts = new int[]
		{
			60,
			120,
			300,
			600
		};
		return upgradeCosts[(int)PlayerData.instance.CurrentElevatorLevel];
	}

	/// <summary>
	/// Runs every frame and only reacts when the sale state flips. It then shows or hides the sale
	/// widgets and recomputes the price, because GetUpgradeCost can return a different value once
	/// the event has changed.
	/// </summary>
	private void UpdateSaleInfo()
	{
		if (!this.mCanUpgrade)
		{
			return;
		}
		if (this.mIsSaleGoingOn)
		{
			if (this.mDynamicMenuInfo != null)
			{
				// The countdown text is refreshed every frame while the sale lasts.
				this.mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(this.mDynamicMenuInfo.mSaleEventId));
			}
			// A lost menu entry or an ended event ends the sale. The price shown then goes back to
			// whatever GetUpgradeCost returns.
			if (this.mDynamicMenuInfo == null || !DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(this.mDynamicMenuInfo.mSaleEventId))
			{
				this.mIsSaleGoingOn = false;
				this.HideSaleInfo(true);
				this.mUpgradeCost = this.GetUpgradeCost();
				UIButton priceButton = this.mPrefabSprite.ButtonEntry("Price");
				priceButton.Text = this.mUpgradeCost.ToString();
			}
		}
		else if (this.mDynamicMenuInfo != null && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(this.mDynamicMenuInfo.mSaleEventId))
		{
			this.mIsSaleGoingOn = true;
			this.HideSaleInfo(false);
			this.mUpgradeCost = this.GetUpgradeCost();
			UIButton priceButton = this.mPrefabSprite.ButtonEntry("Price");
			priceButton.Text = this.mUpgradeCost.ToString();
		}
	}

	/// <summary>
	/// Pass true to clear all sale texts and hide both starburst sprites and their particles. Pass
	/// false to show each starburst only when its own text is non-empty and its own sale event is
	/// active.
	/// </summary>
	private void HideSaleInfo(bool hide)
	{
		UIButton timerButton = this.mPrefabSprite.ButtonEntry("timer");
		string spriteName = "MenuStarburstElevator";
		PackedSprite packedSprite = this.mPrefabSprite.PackedSpriteEntry(ref spriteName);
		if (timerButton != null)
		{
			timerButton.Hide(hide);
		}
		if (hide)
		{
			this.mPrefabSprite.SetText("starburstBig", string.Empty);
			this.mPrefabSprite.SetText("starburstElevator", string.Empty);
			this.mPrefabSprite.SetText("TimerText", string.Empty);
			if (packedSprite)
			{
				packedSprite.Hide(true);
				this.mPrefabSprite.HideWithParticle(packedSprite, true);
			}
			spriteName = "MenuStarburstBig";
			packedSprite = this.mPrefabSprite.PackedSpriteEntry(ref spriteName);
			if (packedSprite)
			{
				this.mPrefabSprite.HideWithParticle(packedSprite, true);
			}
		}
		else
		{
			// The small elevator starburst follows the pricing entry's event, which can differ
			// from the menu entry's event checked for the big starburst below.
			if (this.mDynamicPricingInfo.GetSaleStarburstText().Length > 0 && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(this.mDynamicPricingInfo.mSaleEventId))
			{
				packedSprite.Hide(false);
				if (packedSprite)
				{
					this.mPrefabSprite.HideWithParticle(packedSprite, false);
				}
				this.mPrefabSprite.SetText("starburstElevator", this.mDynamicPricingInfo.GetSaleStarburstText());
			}
			else
			{
				packedSprite.Hide(true);
				if (packedSprite)
				{
					this.mPrefabSprite.HideWithParticle(packedSprite, true);
				}
				this.mPrefabSprite.SetText("starburstElevator", string.Empty);
			}
			this.mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(this.mDynamicPricingInfo.mSaleEventId));
			if (this.mDynamicMenuInfo != null && this.mDynamicMenuInfo.GetStarburstText().Length > 0 && DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(this.mDynamicMenuInfo.mSaleEventId))
			{
				spriteName = "MenuStarburstBig";
				packedSprite = this.mPrefabSprite.PackedSpriteEntry(ref spriteName);
				if (packedSprite)
				{
					this.mPrefabSprite.HideWithParticle(packedSprite, false);
				}
				this.mPrefabSprite.SetText("starburstBig", this.mDynamicMenuInfo.GetStarburstText());
			}
			else
			{
				spriteName = "MenuStarburstBig";
				packedSprite = this.mPrefabSprite.PackedSpriteEntry(ref spriteName);
				if (packedSprite)
				{
					this.mPrefabSprite.HideWithParticle(packedSprite, true);
				}
				this.mPrefabSprite.SetText("starburstBig", string.Empty);
			}
		}
	}

	/// <summary>
	/// A tap builds a confirmation message from the next level's name (using the same
	/// three-per-level id formula as the constructor) and the cost. The currency check popup calls
	/// OnPopupYes_UpgradeElevator if the player confirms.
	/// </summary>
	private void InputDelegate_UpgradeButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mCanUpgrade)
		{
			AudioManager.PlayUIEvent("Select");
			int levelTextID = (int)GameText.ID.ElevatorName1 + (int)(this.mNextElevatorLevel - 1) * 3;
			PlayerData.instance.ValidateHardCurrencyPopup(this.mUpgradeCost, GameText.BuildString(GameText.ID.UpgradeElevator, new object[]
			{
				GameText.GetString((GameText.ID)levelTextID),
				this.mUpgradeCost
			}), new Popup.PopupDelegate(this.OnPopupYes_UpgradeElevator));
		}
		// When no upgrade is possible, every input event is rewritten to NO_CHANGE so the button
		// does not respond.
		if (!this.mCanUpgrade)
		{
			ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		}
	}

	/// <summary>
	/// The cost charged is the mUpgradeCost cached when the price was last shown, not a freshly
	/// fetched value.
	/// </summary>
	private void OnPopupYes_UpgradeElevator(Popup popup)
	{
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.Elevator);
		PlayerData.instance.SubtractHardMoney(this.mUpgradeCost, "Elevator upgrade", "DEBIT_IN_APP_PURCHASE");
		PlayerData.instance.CurrentElevatorLevel = this.mNextElevatorLevel;
		CourtYardFloor courtYardFloor = FloorManager.instance.GetCourtYardFloor;
		if (courtYardFloor)
		{
			courtYardFloor.UpgradeElevator(PlayerData.instance.CurrentElevatorLevel);
			// The analytics event is logged only when the courtyard's upgrade reminder timer is
			// still positive at purchase time.
			if (courtYardFloor.mUpgradeElevatorPRTimer > 0f)
			{
				CFlurry.LogCustomEvent("PurchaseReminder", "Upgrade Elevator", this.mUpgradeCost, FloorManager.instance.GetFloorCount());
			}
		}
		AudioManager.PlayUIEvent("PurchaseUpgrade");
		// Listeners receive the amount paid with the UpgradedElevator message.
		GameEventHandler.IntMsg msgData = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UpgradedElevator, this.mUpgradeCost);
		GameEventHandler.instance.HandleEvent(msgData);
		this.CloseMenu();
	}

	private PlayerData.ElevatorLevel mNextElevatorLevel;

	private bool mCanUpgrade;

	private int mUpgradeCost;

	private PricingInfo mDynamicPricingInfo;

	private MenuInfo mDynamicMenuInfo;

	private bool mIsSaleGoingOn;
}
