/*
 * Tracks one bundle pack offer through three states: queued until an activation time, available
 * until an end time, and not available. The timers and sale windows come from the wrapped
 * BundlePack. The constructor queues the pack at once. Update moves a queued pack to Available
 * when its timer passes, and CanBePurchased rechecks purchase limits, expiry and per-item
 * activation rules, switching between Available and NotAvailable as a side effect. mEndTime is
 * shared by the queued and available phases, and DateTime.MinValue marks an untimed pack. State,
 * end time and purchase count are stored in PlayerPrefs or a SaveData stream, and both loaders
 * work out the state again from the clock and the sale status.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class ActiveBundlePack
{
	public enum State
	{
		NotAvailable,
		Available,
		Queued,
	}

	private State mState;

	private BundlePack mBundlePack;

	/// <summary>
	/// Deadline of the current phase. While Queued it is when the pack becomes available, and while
	/// Available it is when the pack expires. MinValue means no deadline, which IsTimed reports as
	/// untimed.
	/// </summary>
	private DateTime mEndTime = DateTime.MinValue;

	/// <summary>
	/// Set by MarkPopupDisplayed and cleared by Reset. While it is false, Update keeps returning
	/// true for an Available pack.
	/// </summary>
	private bool mDisplayedPopup;

	private int mPurchaseCount = 0;

	public ActiveBundlePack(BundlePack pack)
	{
		this.mState = State.NotAvailable;

		this.mBundlePack = pack;

		// Every new pack starts queued, so its end time becomes the activation time worked out by
		// SetExpireTime.
		this.SetState(State.Queued);
	}

	/// <summary>
	/// Clears the end time, sets mState from isQueued and computes a new deadline. An Available
	/// pack with no sale and no positive duration is left untimed.
	/// </summary>
	private void SetExpireTime(bool isQueued)
	{
		this.mEndTime = DateTime.MinValue;

		if (isQueued)
		{
			this.mState = State.Queued;

			// Adjust timer based on sales
			if (this.mBundlePack.IsOnSale())
			{
				// A sale already running ends the queued phase now, so the next Update makes the
				// pack available.
				this.mEndTime = DateTime.Now;
			}
			else
			{
				// default to "currently on sale" event.
				float adjustedMinutes = (float)this.mBundlePack.mNumDaysToActivate * 24.0f * 60.0f;

				// if the next sale is sooner, use that time
				if (this.mBundlePack.IsSalePending())
				{
					float timeToNextSale = this.mBundlePack.TimeToSaleStartEvent();
					// A zero activation delay is always replaced by the pending sale's start;
					// otherwise the earlier of the two wins. For example, 2 days gives 2880
					// minutes, and a sale starting in 600 minutes cuts the wait to 600.
					if (adjustedMinutes == 0 || timeToNextSale < adjustedMinutes)
					{
						adjustedMinutes = timeToNextSale;
					}
				}

				// With no pending sale and zero days the end time is now, so the pack activates on
				// the next Update.
				this.mEndTime = DateTime.Now.AddMinutes(adjustedMinutes);
			}
		}
		else
		{
			this.mState = State.Available;

			// Adjust timer based on sales
			if (this.mBundlePack.IsOnSale())
			{
				// During a sale, the available window lasts exactly the sale's remaining minutes.
				this.mEndTime = DateTime.Now.AddMinutes(this.mBundlePack.SaleTimeTimeRemaining());
			}
			else if (this.mBundlePack.mDurationInHours > 0)
			{
				// For example, a duration of 48 ends the pack two days after it becomes available.
				this.mEndTime = DateTime.Now.AddHours(this.mBundlePack.mDurationInHours);
			}
		}
	}

	private void SetState(State newState)
	{
		this.mState = newState;

		switch (newState)
		{
		case State.NotAvailable:
			this.mEndTime = DateTime.MinValue;
			break;
		case State.Available:
		case State.Queued:
			// mState was assigned just above, so true is passed only for Queued. SetExpireTime
			// then assigns mState again itself.
			this.SetExpireTime(this.mState == State.Queued);
			break;
		}
	}

	/// <summary>
	/// Meant to be polled. It returns true on every call while the pack is Available and the popup
	/// is unmarked. On the call that turns a queued pack Available it returns false, and it returns
	/// true from the next call on.
	/// </summary>
	public bool Update()
	{
		bool needToShowBundleNotification = false;

		if (this.mState == State.Queued)
		{
			// Only the timer is checked here. Activation rules are applied later by
			// CanBePurchased.
			if (this.HasExpired(true))
			{
				this.SetState(State.Available);
			}
		}
		else if (this.mState == State.Available && !this.mDisplayedPopup)
		{
			needToShowBundleNotification = true;
		}

		return needToShowBundleNotification;
	}

	/// <summary>
	/// Not a pure query: it also moves the state between Available and NotAvailable to match its
	/// answer, but never touches a Queued pack.
	/// </summary>
	public bool CanBePurchased()
	{
		if (this.mState == State.Queued)
		{
			return false;
		}

		bool canBePurchased = true;

		// After one purchase the pack is refused unless multiple purchases are allowed. A starter
		// pack is also refused once PlayerData reports any in-app purchase.
		if (this.mPurchaseCount > 0 && !this.mBundlePack.mAllowMultiplePurchases)
		{
			canBePurchased = false;
		}
		else if (this.BundleItem == BundlePack.BundleItem.StarterPack && PlayerData.instance.MadeAnIAP())
		{
			canBePurchased = false;
		}
		
		// The full HasExpired check includes CanActivateBundlePack, so per-item rules such as a
		// finished collection also block purchase.
		if (canBePurchased && this.HasExpired())
		{
			canBePurchased = false;
		}

		// check that we don't need to update an expired bundle
		if (canBePurchased && this.mState == State.NotAvailable)
		{
			// A NotAvailable pack that passes every check becomes Available again here.
			this.mState = State.Available;
		}
		else if (!canBePurchased && this.mState == State.Available)
		{
			this.mState = State.NotAvailable;
		}
			

		return canBePurchased;
	}

	/// <summary>
	/// An untimed pack never expires by time. Unless checkTimeOnly is set, a pack whose timer is
	/// still running also counts as expired when its activation rules fail.
	/// </summary>
	private bool HasExpired(bool checkTimeOnly = false)
	{
		bool hasExpired = false;

		if (this.IsTimed)
		{
			// Expiry is inclusive: an end time equal to now counts as passed.
			if (System.DateTime.Now.CompareTo(mEndTime) >= 0)
			{
				hasExpired = true;
			}
		}

		// check if we can still activate the bundle
		if (!hasExpired && !checkTimeOnly)
		{
			hasExpired = !this.CanActivateBundlePack();
		}

		return hasExpired;
	}

	/// <summary>
	/// Item kinds without a case here are always activatable.
	/// </summary>
	private bool CanActivateBundlePack()
	{
		bool isAvailable = true;

		switch (this.BundleItem)
		{
		case BundlePack.BundleItem.FourthJuly:
			// This pack is allowed only while its sale is running or pending.
			if (!this.mBundlePack.IsOnSale() && !this.mBundlePack.IsSalePending())
			{
				isAvailable = false;
			}
			break;

		case BundlePack.BundleItem.Collectible:
			{
				float complete = CollectibleManager.instance.GetPercentComplete();
				// A value of 1.0 or more means every collectible is owned.
				if (complete >= 1.0f)
				{
					// Turn off the bundle if they have all collectibles
					isAvailable = false;
				}
				else if (!this.mBundlePack.IsOnSale() && !this.mBundlePack.IsSalePending())
				{
					// Don't show the bundle when it's not on a sale
					isAvailable = false;
				}
			}
			break;

		case BundlePack.BundleItem.DragonEgg:
		case BundlePack.BundleItem.UnicornEgg:
			// Egg packs need a free incubation slot and a hatchery of the matching kind that is
			// ready to incubate.
			if (IncubatorFloor.CanIncubateAnotherPet())
			{
				SpecialFloor.SpecialFloorType specialFloorType = (this.BundleItem == BundlePack.BundleItem.DragonEgg) ? SpecialFloor.SpecialFloorType.DragonHatchery : SpecialFloor.SpecialFloorType.UnicornHatchery;
				isAvailable = !this.IsEggIncubating(specialFloorType);
			}
			else
			{
				isAvailable = false;
			}
			break;
		}

		return isAvailable;
	}

	private bool IsEggIncubating(SpecialFloor.SpecialFloorType specialFloorType)
	{
		// Starts as true, so a missing floor, or one that is not an IncubatorFloor, blocks the egg
		// pack as if an egg were incubating.
		bool eggIsIncubating = true;

		SpecialFloor floor = FloorManager.instance.GetSpecialFloor(specialFloorType);
		if (floor != null)
		{
			IncubatorFloor incubatorFloor = floor as IncubatorFloor;
			if (incubatorFloor != null)
			{
				eggIsIncubating = !incubatorFloor.IncubatorManager().ReadyToIncubate();
			}
		}

		return eggIsIncubating;
	}

	public bool IsTimed
	{
		get
		{
			return this.mEndTime != System.DateTime.MinValue;
		}
	}

	/// <summary>
	/// Result is in minutes. A running sale takes priority over the stored end time, float.MaxValue
	/// means no deadline, and the value goes negative once the end time has passed.
	/// </summary>
	public float TimeRemaining()
	{
		float timeRemaining = float.MaxValue;

		if (this.mBundlePack.IsOnSale())
		{
			timeRemaining = this.mBundlePack.SaleTimeTimeRemaining();
		}
		else if (this.IsTimed)
		{
			timeRemaining = (float)this.mEndTime.Subtract(System.DateTime.Now).TotalMinutes;
		}

		return timeRemaining;
	}

	public BundlePack BundlePack
	{
		get
		{
			return this.mBundlePack;
		}
	}

	public BundlePack.BundleItem BundleItem
	{
		get
		{
			return this.mBundlePack.mBundleItem;
		}
	}

	public GameText.ID BundleTitle
	{
		get
		{
			return this.mBundlePack.mTitleText;
		}
	}

	public GameText.ID BundleDescription
	{
		get
		{
			return this.mBundlePack.mDescription;
		}
	}

	public string DiscountString()
	{
		return this.mBundlePack.StarburstText();
	}

	public string Description(bool blackText = false)
	{
		string baseDescription = "";

		Color textColor = blackText ? Color.black : Color.white;

		// Starter and collectible packs format the text with the total collectible count and the
		// unique count, e.g. 3 unique plus 2 risky gives 5 and 3.
		if (this.mBundlePack.mBundleItem == BundlePack.BundleItem.StarterPack || this.mBundlePack.mBundleItem == BundlePack.BundleItem.Collectible)
		{
			int numUnique = 0;
			int numRisky = 0;
			this.mBundlePack.NumCollectibles(out numUnique, out numRisky);
			var totalCollectibles = numUnique + numRisky;
			baseDescription = GameText.BuildString(this.mBundlePack.mDescription, totalCollectibles, numUnique, textColor);
		}
		else
		{
			baseDescription = GameText.BuildString(this.mBundlePack.mDescription, textColor);

			if (this.mBundlePack.mBundleItem == BundlePack.BundleItem.Jester)
			{
				int floorIndex;
				Floor.FloorType floorType;

				this.GetSaleFloor(out floorType, out floorIndex);

				// -1 means an active sale without a pet. The description text is then dropped and
				// only the floor name can remain.
				if (this.GetJesterSalePet() == -1)
				{
					// No Pets, A.K.A. Dumble Dorm Sale
					baseDescription = string.Empty;
				}

				// NumFloorTypes is the no-floor marker from GetSaleFloor. The floor name is added
				// only while that floor is unbuilt.
				if (floorType != Floor.FloorType.NumFloorTypes && !FloorData.instance.HasFloorBeenBuilt(floorType, floorIndex))
				{
					string appendString = " " + FloorData.instance.GetFloorTypeColor((int)floorType) + GameText.GetString(FloorData.instance.GetFloorEntry(floorType, floorIndex).TextID) + textColor;
					int insertLocation = baseDescription.Length;

					if (insertLocation > 0)
					{
						// Non-empty text gets the name joined with " &" one character before its
						// end; e.g. text of length 20 gets the name inserted at index 19.
						--insertLocation;
						appendString = appendString.Insert(0, " &");
					}

					baseDescription = baseDescription.Insert(insertLocation, appendString);
				}
			}
		}

		return baseDescription;
	}

	// What do we show in the IAP confirmation string...
	public string ConfirmIAPText()
	{
		// Start with the default
		int numCoins = this.mBundlePack.NumCoins();
		int numGems = this.mBundlePack.NumGems();

		string coinChar = "RGBA(1.0, 1.0, 1.0, 1.0)" + (char)'¾' + "RGBA(0.0, 0.0, 0.0, 1.0) ";
		string gemChar = "RGBA(1.0, 1.0, 1.0, 1.0)" + (char)'½' + "RGBA(0.0, 0.0, 0.0, 1.0) ";

		string postchaseMsg = GameText.GetString(GameText.ID.TapJoyConvertPoints);
		// Keeps only the part of the localized message before its first color tag.
		int idx = postchaseMsg.IndexOf("RGBA(");
		if (idx >= 0)
			postchaseMsg = postchaseMsg.Remove(idx);
	
		// Default "Are you sure..." msg
		string msg = GameText.BuildString(GameText.ID.ConfirmIAP, GameText.GetString(this.BundleTitle));

		// Or use the alternate string with combined resources from the bundle pack.
		if (numCoins > 0 || numGems > 0)
		{
			// The coin and gem amounts follow on a new line after the trimmed message, with a
			// space between them when both are present.
			GameText.mStringBuilder.AppendFormat(" {0}\n", postchaseMsg);

			if (numCoins > 0)
				GameText.mStringBuilder.Append(coinChar + numCoins.ToString());

			if (numGems > 0)
			{				
				if (numCoins > 0) GameText.mStringBuilder.Append(" ");
				
				GameText.mStringBuilder.Append(gemChar + numGems.ToString());
			}

			msg = GameText.mStringBuilder.ToString();
		}

		return msg;
	}

	public int NumCoins ()
	{
		return this.mBundlePack.NumCoins ();
	}

	public int NumGems ()
	{
		return this.mBundlePack.NumGems ();
	}

	public int NumCollectibles()
	{
		int numUnique = 0;
		int numRisky = 0;
		this.mBundlePack.NumCollectibles(out numUnique, out numRisky);

		return numUnique + numRisky;
	}

	public void NumCollectibles(out int numUnique, out int numRisky)
	{
		this.mBundlePack.NumCollectibles(out numUnique, out numRisky);
	}

	/// <summary>
	/// Returns NumFloorTypes and -1 when the item has no sale floor, or when the Jester sale floor
	/// matches no case.
	/// </summary>
	public void GetSaleFloor(out Floor.FloorType floorType, out int floorIndex)
	{
		floorType = Floor.FloorType.NumFloorTypes;
		floorIndex = -1;

		if (this.BundleItem == BundlePack.BundleItem.FourthJuly)
		{
			floorType = Floor.FloorType.Residential;
			floorIndex = 35;
		}
		else if (this.BundleItem == BundlePack.BundleItem.Jester)
		{
			switch (this.mBundlePack.GetSaleFloor())
			{
			case BundlePackSale.SaleFloor.DumbleDorm:
				floorType = Floor.FloorType.Residential;
				floorIndex = 37;
				break;
			case BundlePackSale.SaleFloor.Aquatic:
				floorType = Floor.FloorType.Residential;
				floorIndex = 36;
				break;
			case BundlePackSale.SaleFloor.FroDoughs:
				floorType = Floor.FloorType.Food;
				floorIndex = 11;
				break;
			case BundlePackSale.SaleFloor.Halloween:
				floorType = Floor.FloorType.Residential;
				floorIndex = 38;
				break;
			}
		}
	}

	/// <summary>
	/// Returns 0 when no sale is running, -1 for a sale without a pet, and otherwise the pet's enum
	/// value.
	/// </summary>
	public int GetJesterSalePet()
	{
		if (!this.mBundlePack.IsOnSale()) return 0;

		var pet = this.mBundlePack.GetSalePet();

		if (pet == BundlePackSale.SalePet.None)
		{
			return -1;
		}

		return (int)pet;
	}

	public void MarkPurchased()
	{
		this.mPurchaseCount++;
	}

	public void MarkPopupDisplayed()
	{
		this.mDisplayedPopup = true;
	}

	public void SetUnavailable()
	{
		this.SetState(State.NotAvailable);
	}

	/// <summary>
	/// Clears purchase and popup history and queues the pack again, which recomputes its activation
	/// time.
	/// </summary>
	public void Reset()
	{
		this.mDisplayedPopup = false;
		this.mPurchaseCount = 0;
		this.SetState(State.Queued);
	}
		
	/// <summary>
	/// Schedules at most one local notification. It fires 6 hours before expiry if more than 360
	/// minutes remain, or 1 hour before if more than 60 remain. With 400 minutes left it fires in
	/// 40 minutes with the far message; with 100 left it fires in 40 with the near message.
	/// </summary>
	public void ScheduleExpirationNotification()
	{
		if (this.mState != State.Available)
		{
			// bundle is not available; don't schedule
			return;
		}
			
		if (!this.IsTimed || this.HasExpired())
		{
			// Not a time-sensitive bundle or we have already expired; nothing to do
			return;
		}

		// calc minutes until expired
		TimeSpan timeUntilExpiration = this.mEndTime.Subtract(System.DateTime.Now);
		// Truncated to whole minutes, so 60.9 minutes counts as 60 and schedules nothing.
		int minutesUntilExpiration = (int)timeUntilExpiration.TotalMinutes;

		// expire at least 1 hour in the future
		if (minutesUntilExpiration > 60)
		{
			// set up notification 60 min prior to expiration
			int timeToNotify = minutesUntilExpiration - 60;
			System.DateTime notificationTime = System.DateTime.Now.AddMinutes(timeToNotify);

			// default to "near" message
			GameText.ID messageId = GameText.ID.BundlePack_Expiration_Near;

			// expire at least 6 hours in the future
			if (minutesUntilExpiration > 360)
			{
				// set up notification 6 hours prior to expiration
				timeToNotify = minutesUntilExpiration - 360;
				notificationTime = System.DateTime.Now.AddMinutes(timeToNotify);
				messageId = GameText.ID.BundlePack_Expiration_Far;
			}

			string bundleTitle = GameText.BuildString(messageId, GameText.GetString(this.mBundlePack.mTitleText));
			// The scheduler takes seconds, so the minutes are multiplied by 60.
			ANotificationManager.ScheduleNotificationSecFromNow(timeToNotify * 60, bundleTitle);
		}
	}

	/// <summary>
	/// Forces availability for one hour without changing the purchase count or the popup flag.
	/// </summary>
	public void Cheat_Activate()
	{
		this.mState = State.Available;
		this.mEndTime = System.DateTime.Now.AddMinutes(60);
	}

	/// <summary>
	/// PlayerPrefs stores only 32-bit ints, so the 64-bit binary form of the end time is split into
	/// high and low halves under separate keys. saveData is unused here.
	/// </summary>
	public void Save(SaveData saveData, int packIndex)
	{
		PlayerPrefs.SetInt("BundlePacksStateAtBundleIndex_" + packIndex, (int)this.mState);
		PlayerPrefs.SetInt("BundlePacksEndTime_1of2_AtBundleIndex_" + packIndex, (int)(this.mEndTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("BundlePacksEndTime_2of2_AtBundleIndex_" + packIndex, (int)(this.mEndTime.ToBinary() & 0xFFFFFFFFL));
		PlayerPrefs.SetInt("BundlePacksPurchaseCountAtBundleIndex_" + packIndex, this.mPurchaseCount);
	}

	public void LoadFromPlayerPrefs(SaveData saveData, int bundleIndex)
	{
		this.mState = (ActiveBundlePack.State)PlayerPrefs.GetInt("BundlePacksStateAtBundleIndex_" + bundleIndex);

		// The low half is masked back to 32 bits so its sign extension cannot overwrite the high
		// half; e.g. a stored -1 becomes 0xFFFFFFFF rather than all ones.
		long endTimeBinary = ((long)PlayerPrefs.GetInt("BundlePacksEndTime_1of2_AtBundleIndex_" + bundleIndex) << 32) |
			(PlayerPrefs.GetInt("BundlePacksEndTime_2of2_AtBundleIndex_" + bundleIndex) & 0xFFFFFFFFL);
		this.mEndTime = System.DateTime.FromBinary(endTimeBinary);
		this.mPurchaseCount = PlayerPrefs.GetInt("BundlePacksPurchaseCountAtBundleIndex_" + bundleIndex);

		// Check the 'has it expired' time to set state if not set...
		if (this.mEndTime != System.DateTime.MinValue)
		{
			// The comparison here is strict, unlike in HasExpired, so an end time exactly equal to
			// now keeps the loaded state.
			if (System.DateTime.Now.CompareTo(this.mEndTime) > 0)
			{
				this.mState = ActiveBundlePack.State.NotAvailable;
			}
		}

		// BUT - special case for SalePacks
		if (this.mEndTime == System.DateTime.MinValue)
		{
			// For these sale-driven items an untimed save is given an end time one minute in the
			// past, so the pack counts as timed and already expired.
			if (this.BundleItem == BundlePack.BundleItem.StarterPack ||
				this.BundleItem == BundlePack.BundleItem.Jester ||
				this.BundleItem == BundlePack.BundleItem.Princess ||
				this.BundleItem == BundlePack.BundleItem.Collectible ||
				this.BundleItem == BundlePack.BundleItem.FourthJuly
				)
			{
				// force expiration
				this.mEndTime = System.DateTime.Now.AddMinutes(-1);
				this.mState = ActiveBundlePack.State.NotAvailable;
			}
		}

		if (this.BundleItem == BundlePack.BundleItem.Jester ||
			this.BundleItem == BundlePack.BundleItem.StarterPack ||
			this.BundleItem == BundlePack.BundleItem.Princess ||
			this.BundleItem == BundlePack.BundleItem.Collectible ||
			this.BundleItem == BundlePack.BundleItem.FourthJuly )
		{
			// Such packs are queued again when a sale is running or pending, which recomputes the
			// end time from the sale.
			if (this.mState == State.NotAvailable || this.mState == State.Queued)
			{
				if (this.mBundlePack.IsOnSale() || this.mBundlePack.IsSalePending())
				{
					this.SetState(State.Queued);
				}
			}
		}
	}

	/// <summary>
	/// Applies the same rules as LoadFromPlayerPrefs. It reads state, end time and purchase count
	/// in that order from the stream, so the stream must hold them in that order.
	/// </summary>
	public void Load(SaveData saveData)
	{
		this.mState = (ActiveBundlePack.State)saveData.ReadData_Int();
		this.mEndTime = System.DateTime.FromBinary(saveData.ReadData_Long());
		this.mPurchaseCount = saveData.ReadData_Int();

		// Check the 'has it expired' time to set state if not set...
		if (this.mEndTime != System.DateTime.MinValue)
		{
			if (System.DateTime.Now.CompareTo(this.mEndTime) > 0)
			{
				this.mState = ActiveBundlePack.State.NotAvailable;
			}
		}

		// BUT - special case for SalePacks
		if (this.mEndTime == System.DateTime.MinValue)
		{
			if (this.BundleItem == BundlePack.BundleItem.StarterPack ||
				this.BundleItem == BundlePack.BundleItem.Jester ||
				this.BundleItem == BundlePack.BundleItem.Princess ||
				this.BundleItem == BundlePack.BundleItem.Collectible ||
				this.BundleItem == BundlePack.BundleItem.FourthJuly
				)
			{
				// force expiration
				this.mEndTime = System.DateTime.Now.AddMinutes(-1);
				this.mState = ActiveBundlePack.State.NotAvailable;
			}
		}

		if (this.BundleItem == BundlePack.BundleItem.Jester ||
			this.BundleItem == BundlePack.BundleItem.StarterPack ||
			this.BundleItem == BundlePack.BundleItem.Princess ||
			this.BundleItem == BundlePack.BundleItem.Collectible ||
			this.BundleItem == BundlePack.BundleItem.FourthJuly)
		{
			if (this.mState == State.NotAvailable || this.mState == State.Queued)
			{
				if (this.mBundlePack.IsOnSale() || this.mBundlePack.IsSalePending())
				{
					this.SetState(State.Queued);
				}
			}
		}
	}
}
