/*
 * Holds the player's persistent state: coin and gem balances, purchase totals, names, timestamps,
 * a tutorial and sync bit set, elevator level and a special-floor bit set. The component is
 * reached through the static instance property. State is loaded either from a sequential SaveData
 * stream or from PlayerPrefs keys, and Save writes it to PlayerPrefs, storing each DateTime as two
 * 32-bit halves. On pause it schedules local notifications estimated from projected income and tax
 * awards. On resume it clears them and advances the other managers by the time since the last
 * save. ResetGame rebuilds the component but carries over purchased currency.
 */
using System;
using UnityEngine;

public class PlayerData : MonoBehaviour
{
	/// <summary>
	/// Iron is an alias for One (0) and Six an alias for Num (5), so the distinct values run 0 to
	/// 5. A saved int cast back to this type matches whichever names share that value.
	/// </summary>
	public enum ElevatorLevel
	{
		One,
		Iron = One,
		Two,
		Three,
		Four,
		Five,
		Num,
		Six = Num
	}

	/// <summary>
	/// AddHardMoney reports the source's name with every positive gem gain, except when the source
	/// is Unspecified.
	/// </summary>
	public enum HardMoneySource
	{
		Unspecified,
		IAP,
		NewFloor,
		DreamJob,
		Tip,
		Task,
		Collection,
		TapJoy,
		Tax,
		JesterPoke,
		Treasure
	}

	/// <summary>
	/// Each value is a bit index into mTutorialFlags, used through the this[TutorialFlag] indexer.
	/// Num is 26, so every flag fits in one int. The last three values record pending and finished
	/// achievement syncs rather than tutorial steps, and they are saved along with the rest.
	/// </summary>
	public enum TutorialFlag
	{
		TutorialStarted,
		Hatch1Shown,
		Hatch2Shown,
		Hatch3Shown,
		Hatch4Shown,
		Hatch5Shown,
		Hatch6Shown,
		Hatch7Shown,
		FirstFloorUpgrade,
		BuiltLuxurySuite,
		SpecialFloorIntro,
		SpecialFloorListViewed,
		UsedElf,
		UsedChampion,
		UsedDwarf,
		UsedWizard,
		PRElevatorUpgrade,
		PRHurryConstruction,
		PRFloorUpgrade,
		GivenAllStockedFloorGem,
		GivenThoughtGem,
		RatedApp,
		IAPWarningDisplayed,
		SyncGameCenterAchievements,
		SyncOpenFeintAchievements,
		OpenFeintAchievementsSynced,
		Num
	}

	/// <summary>
	/// Top of the tax bonus cycle. At this level GetTaxAward returns a flat amount instead of one
	/// scaled by resident count.
	/// </summary>
	public const int kMaxTaxBonusLevel = 4;

	/// <summary>
	/// Default starting coins. Awake replaces it when a remote "StartingCoins" value exists, and
	/// any later load overwrites it again.
	/// </summary>
	private int mSoftMoney = 7500;

	private int mHardMoney;

	private int mNumGemsPurchased;

	private int mNumCoinsPurchased;

	/// <summary>
	/// Runs from 0 to 4. The pause handler treats the level after 4 as 0.
	/// </summary>
	private int mTaxBonusLevel = 4;

	private int mNumCompletedTasks;

	private short mNumTaskBonusesAwardedToday;
    private short mNumTaskCollectiblesAwardedSinceBuiltFloor;
    private string mPrincessName = string.Empty;
	private string mCastleName = string.Empty;

	public DateTime mLastFloorUpgradePR = DateTime.MinValue;

	public DateTime mLastIncubatorPR = DateTime.MinValue;

	public DateTime mFirstAppUseTime = DateTime.MinValue;

	public DateTime mLastFloorBuiltTime = DateTime.MinValue;

	public DateTime mElevatorStartTime = DateTime.MinValue;

	public DateTime mDoorKnockStartTime = DateTime.MinValue;

	private ElevatorLevel mElevatorLevel;

	private bool mAllowNotifications = true;

	/// <summary>
	/// Set to DateTime.Now by every Save. MinValue means nothing has been saved yet, and
	/// UpdateTimeSinceLastPlay then skips the elapsed-time update.
	/// </summary>
	private DateTime mTimePaused = DateTime.MinValue;

	private int mFloorCountWhenSpecialFloorBuilt;

	private int mSpecialFloorsBuilt;

	private int mTutorialFlags;

	/// <summary>
	/// Assigned in Start and in ResetGame, and cleared in OnDestroy. The instance property fills it
	/// on demand if it is still null.
	/// </summary>
	private static PlayerData s_instance = null;

	public bool mEditorDisableTutorial;

	public bool mIsBrandBoostShowing;

	public bool mDisableBrandBoostOnTheFly;

	private bool mPausedForIAP;

	/// <summary>
	/// Stays false until UpdateTimeSinceLastPlay runs. Sync requests made before then stay pending
	/// in the flag bits.
	/// </summary>
	private bool mCanSyncAchievements;

	private void Awake()
	{
		// Runs before Start and before any load, so this only sets the starting balance for a new
		// game.
		DynamicIntInfo dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("StartingCoins", "IntValues", -1);
		if (dynamicIntInfo != null)
		{
			mSoftMoney = dynamicIntInfo.mValue;
		}
	}

	private void Start()
	{
		s_instance = this;
		if (mEditorDisableTutorial)
		{
			// Bit 0 is TutorialStarted and bit 10 (1024) is SpecialFloorIntro, so this editor
			// option marks those two steps as done.
			mTutorialFlags |= 1;
			mTutorialFlags |= 1024;
		}
	}

	private void OnDestroy()
	{
		s_instance = null;
	}

	private void OnApplicationPause(bool pause)
	{
		// When a pause time is already recorded and the player is visiting, both the pause and the
		// resume handling are skipped.
		if (mTimePaused != DateTime.MinValue && FloorManager.instance.IsVisiting)
		{
			return;
		}
		if (pause)
		{
			SaveManager.AutoSave(true);
			if (mAllowNotifications)
			{
				FloorManager.instance.SetLocalNotification();
				int fireInSec;
				string bodyText = GameText.GetString(GameText.ID.Notification_ViewGame);
				int nextFloorCost = FloorManager.instance.GetNextFloorCost();
				int softMoney = instance.SoftMoney;
				// The search below runs only while the player cannot yet afford the next floor.
				if (softMoney < nextFloorCost)
				{
					// Binary-searches the wait time, starting at 48 hours (172800 s), for when
					// projected income exceeds the cost. Affordable times move the guess down and
					// unaffordable ones move it up. For example, if the player can afford it at
					// 172800 but not at 86400, the next guess is 129600. If that is affordable,
					// affordableSec becomes 129600 and the following guess is 108000.
					int lowerSec = 0;
					int waitSec = 172800;
					int affordableSec = 0;
					for (int i = 0; i < 11; i++)
					{
						int income = FloorManager.instance.ProjectIncome(waitSec);
						if (softMoney + income > nextFloorCost)
						{
							affordableSec = waitSec;
							waitSec -= (waitSec - lowerSec) / 2;
							continue;
						}
						// Not affordable even after 48 hours, so no "can buy next floor"
						// notification is scheduled.
						if (i == 0)
						{
							break;
						}
						int lastWaitSec = waitSec;
						waitSec += (waitSec - lowerSec) / 2;
						lowerSec = lastWaitSec;
					}
					// affordableSec is the most recently tested affordable time, or 0 if none was
					// found.
					if (affordableSec > 0)
					{
						bodyText = GameText.GetString(GameText.ID.Notification_CanBuyNextFloor);
						ANotificationManager.ScheduleNotificationSecFromNow(affordableSec, bodyText);
					}
				}
				int residentCount = Hud.instance.GetResidentCount();
				if (residentCount > 0)
				{
					// 169200 s is 47 hours.
					fireInSec = 169200;
					// Wraps level 4 to 0. For example, level 3 gives 4 and the flat gem award,
					// while level 4 gives 0 and a coin award.
					int nextBonusLevel = ((mTaxBonusLevel != 4) ? (mTaxBonusLevel + 1) : 0);
					int taxAward = GetTaxAward(residentCount, nextBonusLevel);
					// This is true exactly when nextBonusLevel is 4, so gem wording goes with the
					// flat award.
					if (mTaxBonusLevel + 1 == 4)
					{
						bodyText = GameText.BuildString(GameText.ID.Notification_ReturnForTaxBonus, mCastleName, taxAward + " " + GameText.GetString(GameText.ID.TextGem));
					}
					else
					{
						bodyText = GameText.BuildString(GameText.ID.Notification_ReturnForTaxBonus, mCastleName, taxAward + " " + GameText.GetString(GameText.ID.TextCoin));
					}
					ANotificationManager.ScheduleNotificationSecFromNow(fireInSec, bodyText);
				}
				// This reminder fires after 72 hours (259200 s), whether or not the earlier
				// notifications were scheduled.
				fireInSec = 259200;
				bodyText = GameText.BuildString(GameText.ID.Notification_ReturnToGame, mPrincessName, mCastleName);
				ANotificationManager.ScheduleNotificationSecFromNow(fireInSec, bodyText);
				BundlePackManager.instance.ScheduleExpirationNotification();
			}
			return;
		}
		// On Android, a required update stops every other resume step.
		if (Application.platform == RuntimePlatform.Android && DynamicValueGrabber.instance.ForceUpdateRequired())
		{
			Main.instance.PresentForceUpdateAlert();
			return;
		}
		// Clears the notifications scheduled on pause before processing purchases, ads and elapsed
		// time.
		ANotificationManager.ClearActiveNotifications();
		ANotificationManager.ClearScheduledNotifications();
		AInAppPurchase.RequestPendingPurchases();
		ApplicationUtilities.instance.DisplayFeaturedAds(true);
		ApplicationUtilities.instance.CheckForTapJoyGems();
		UpdateTimeSinceLastPlay();
		if (mIsBrandBoostShowing && !AAds.BrandBoost.IsItemAvailable())
		{
			mDisableBrandBoostOnTheFly = true;
		}
	}

	/// <summary>
	/// Enables and runs any pending achievement sync. It then passes the time since the last Save
	/// to the floor and citizen managers.
	/// </summary>
	public void UpdateTimeSinceLastPlay()
	{
		mCanSyncAchievements = true;
		HandleAchievementSync();
		if (mTimePaused != DateTime.MinValue)
		{
			TimeSpan timeSinceLastPlay = DateTime.Now.Subtract(mTimePaused);
			FloorManager.instance.UpdateSinceLastPlay(timeSinceLastPlay);
			CitizenManager.instance.UpdateSinceLastPlay(timeSinceLastPlay);
			mPausedForIAP = false;
		}
	}

	public void ActivatingIAPRequest()
	{
		mPausedForIAP = true;
	}

	/// <summary>
	/// Level 4 returns the flat award (5 by default) whatever the resident count. Other levels give
	/// residents × award × (level + 1). For example, 10 residents at level 2 with the default 100
	/// give 10 × 100 × 3 = 3000. A remote "TaxAwardBonus" value for the level replaces either
	/// default.
	/// </summary>
	public int GetTaxAward(int numCitizens, int bonusLevel)
	{
		int award = 100;
		if (bonusLevel == 4)
		{
			award = 5;
		}
		DynamicIntInfo dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("TaxAwardBonus", "IntValues", bonusLevel);
		if (dynamicIntInfo != null)
		{
			award = dynamicIntInfo.mValue;
		}
		if (bonusLevel == 4)
		{
			return award;
		}
		return numCitizens * award * (bonusLevel + 1);
	}

	public int SoftMoney
	{
		get
		{
			return mSoftMoney;
		}
	}

	public int HardMoney
	{
		get
		{
			return mHardMoney;
		}
	}

	/// <summary>
	/// Not clamped, so a negative amount can push the balance below zero. Achievements are credited
	/// only for gains.
	/// </summary>
	public void AddSoftMoney(int amount)
	{
		mSoftMoney += amount;
		if (amount > 0)
		{
			GrSingleton<Achievements>.instance.HandleEarnedCoins(amount);
		}
	}

	/// <summary>
	/// Plays the gain sound for any amount. Achievements and the analytics event only count
	/// positive gains.
	/// </summary>
	public void AddHardMoney(int amount, HardMoneySource source, string description = "unknown", string activityType = "CREDIT_IN_GAME_AWARD")
	{
		AudioManager.PlayUIEvent("GainHardCurrency");
		mHardMoney += amount;
		if (amount > 0)
		{
			GrSingleton<Achievements>.instance.HandleEarnedGems(amount);
			if (source != HardMoneySource.Unspecified)
			{
				CFlurry.LogCustomEvent("GemsEarned", source.ToString(), amount, FloorManager.instance.GetFloorDepth());
			}
		}
	}

	/// <summary>
	/// Clamps at zero. For example, 50 minus 80 leaves 0 rather than -30.
	/// </summary>
	public void SubtractSoftMoney(int amount)
	{
		mSoftMoney -= amount;
		if (mSoftMoney < 0)
		{
			mSoftMoney = 0;
		}
	}

	public void SubtractHardMoney(int amount, string description = "unknown", string activityType = "DEBIT_IN_APP_PURCHASE")
	{
		mHardMoney -= amount;
		if (mHardMoney < 0)
		{
			mHardMoney = 0;
		}
	}

	public void AddPurchasedCoins(int amount)
	{
		mNumCoinsPurchased += amount;
	}

	public void AddPurchasedGems(int amount)
	{
		mNumGemsPurchased += amount;
	}

	public void GetPurchasedCurrency(out int coinsPurchased, out int gemsPurchased)
	{
		coinsPurchased = mNumCoinsPurchased;
		gemsPurchased = mNumGemsPurchased;
	}

	/// <summary>
	/// Adds the amounts to both the purchase totals and the balances. ResetGame uses this so a
	/// fresh game keeps bought currency on top of the starting coins.
	/// </summary>
	public void RestorePurchasedCurrency(int coinsPurchased, int gemsPurchased)
	{
		AddPurchasedCoins(coinsPurchased);
		AddPurchasedGems(gemsPurchased);
		mSoftMoney += coinsPurchased;
		mHardMoney += gemsPurchased;
	}

	/// <summary>
	/// True as soon as either purchase total is nonzero.
	/// </summary>
	public bool MadeAnIAP()
	{
		if (mNumCoinsPurchased == 0 && mNumGemsPurchased == 0)
		{
			return false;
		}
		return true;
	}

	public void AddTaskCompleted()
	{
		mNumCompletedTasks++;
		// Achievements fire only when the count equals 5, 10, 25, 50 or 75 exactly, so each one is
		// earned on a single increment.
		switch (mNumCompletedTasks)
		{
		case 5:
			GrSingleton<Achievements>.instance.earn(Achievements.eType.Complete5Tasks, false);
			break;
		case 25:
			GrSingleton<Achievements>.instance.earn(Achievements.eType.Complete25Tasks, false);
			break;
		case 75:
			GrSingleton<Achievements>.instance.earn(Achievements.eType.Complete75Tasks, false);
			break;
		case 10:
			GrSingleton<Achievements>.instance.earn(Achievements.eType.Complete10Tasks, false);
			break;
		case 50:
			GrSingleton<Achievements>.instance.earn(Achievements.eType.Complete50Tasks, false);
			break;
		}
	}

	public int NumTasksCompleted
	{
		get
		{
			return mNumCompletedTasks;
		}
	}

	public short NumTaskBonusesAwardedToday
	{
		get
		{
			return mNumTaskBonusesAwardedToday;
		}
		set
		{
			mNumTaskBonusesAwardedToday = value;
		}
	}

	public short NumTaskCollectiblesAwardedSinceBuiltFloor
	{
		get
		{
			return mNumTaskCollectiblesAwardedSinceBuiltFloor;
		}
		set
		{
			mNumTaskCollectiblesAwardedSinceBuiltFloor = value;
		}
	}

	public string PrincessName
	{
		get
		{
			return mPrincessName;
		}
		set
		{
			mPrincessName = value;
		}
	}

	public string CastleName
	{
		get
		{
			return mCastleName;
		}
		set
		{
			mCastleName = value;
		}
	}

	public bool this[TutorialFlag flag]
	{
		get
		{
			// Tests one bit. For example, SpecialFloorIntro (index 10) checks mask 1024.
			return (mTutorialFlags & (1 << (int)flag)) > 0;
		}
		set
		{
			int num = 1 << (int)flag;
			if (value)
			{
				mTutorialFlags |= num;
			}
			else
			{
				mTutorialFlags &= ~num;
			}
		}
	}

	public ElevatorLevel CurrentElevatorLevel
	{
		get
		{
			return mElevatorLevel;
		}
		set
		{
			mElevatorLevel = value;
		}
	}

	public bool AllowNotifications
	{
		get
		{
			return mAllowNotifications;
		}
		set
		{
			mAllowNotifications = value;
		}
	}

	/// <summary>
	/// Bit index comes from SpecialFloor.GetSpecialFloorFlag, so this bit set and
	/// MarkSpecialFloorBuilt must use the same mapping.
	/// </summary>
	public bool HasBuiltSpecialFloor(int specialFloor)
	{
		int specialFloorFlag = SpecialFloor.GetSpecialFloorFlag(specialFloor);
		return (mSpecialFloorsBuilt & (1 << specialFloorFlag)) > 0;
	}

	public void MarkSpecialFloorBuilt(int specialFloor)
	{
		int specialFloorFlag = SpecialFloor.GetSpecialFloorFlag(specialFloor);
		// Also records the current floor count, which FloorCountSinceLastSpecialFloorBuilt
		// measures from.
		mSpecialFloorsBuilt |= 1 << (specialFloorFlag & 0x1F);
		mFloorCountWhenSpecialFloorBuilt = FloorManager.instance.GetFloorCount();
	}

	/// <summary>
	/// Before any special floor is built the stored count is 0, so this returns the total floor
	/// count.
	/// </summary>
	public int FloorCountSinceLastSpecialFloorBuilt()
	{
		return FloorManager.instance.GetFloorCount() - mFloorCountWhenSpecialFloorBuilt;
	}

	public bool ValidateHardCurrencyPopup(int amount, string text, Popup.PopupDelegate validOnYesDelegate)
	{
		Popup popup;
		return ValidateHardCurrencyPopup(out popup, amount, text, validOnYesDelegate);
	}

	/// <summary>
	/// Returns whether the player has enough gems. If not, it shows an OK popup with a store
	/// button. If so, it shows a yes/no confirmation that calls validOnYesDelegate on yes. Neither
	/// path deducts gems.
	/// </summary>
	public bool ValidateHardCurrencyPopup(out Popup popup, int amount, string text, Popup.PopupDelegate validOnYesDelegate)
	{
		if (amount > HardMoney)
		{
			popup = Popup.CreateOKWithMenuButton(GameText.GetString(GameText.ID.NotEnoughGemsToPurchase), GameText.GetString(GameText.ID.StoreButton), null, OnNeedGemsPopupMenuButton, Popup.PopupType.OKWithGemButton, false);
			return false;
		}
		popup = Popup.CreateYesNo(text, validOnYesDelegate, null, false);
		return true;
	}

	/// <summary>
	/// Closes the "not enough gems" popup and opens the store.
	/// </summary>
	private void OnNeedGemsPopupMenuButton(Popup popup)
	{
		popup.CloseMenu();
		AudioManager.PlayUIEvent("Accept");
		new StoreMenu();
	}

	public void OnGameCenterAchievementsLoaded()
	{
		this[TutorialFlag.SyncGameCenterAchievements] = true;
		HandleAchievementSync();
	}

	/// <summary>
	/// Asks for a sync only if one was never completed and none is pending, so it happens at most
	/// once per save.
	/// </summary>
	public void OnOpenFeintLogin()
	{
		if (!this[TutorialFlag.OpenFeintAchievementsSynced] && !this[TutorialFlag.SyncOpenFeintAchievements])
		{
			this[TutorialFlag.SyncOpenFeintAchievements] = true;
			HandleAchievementSync();
		}
	}

	/// <summary>
	/// Does nothing until mCanSyncAchievements is set. Requests stay stored in the flag bits, which
	/// persist through saves, until then.
	/// </summary>
	private void HandleAchievementSync()
	{
		if (!mCanSyncAchievements)
		{
			return;
		}
		if (this[TutorialFlag.SyncGameCenterAchievements])
		{
			// Cleared before syncing, so each request gets exactly one attempt.
			this[TutorialFlag.SyncGameCenterAchievements] = false;
			GrSingleton<Achievements>.instance.SyncAchievements_GameCenter();
		}
		// Cleared only when the sync reports success. Otherwise the request stays and is tried on
		// the next call.
		if (this[TutorialFlag.SyncOpenFeintAchievements] && GrSingleton<Achievements>.instance.SyncAchievements_OpenFeint())
		{
			this[TutorialFlag.SyncOpenFeintAchievements] = false;
			this[TutorialFlag.OpenFeintAchievementsSynced] = true;
		}
	}

	/// <summary>
	/// Writes to PlayerPrefs under fixed keys that LoadFromPlayerPrefs reads back. It also stamps
	/// mTimePaused, so elapsed-time tracking restarts from each save.
	/// </summary>
	public void Save(SaveData saveData)
	{
		PlayerPrefs.SetInt("SoftCurrency", mSoftMoney);
		PlayerPrefs.SetInt("HardCurrency", mHardMoney);
		PlayerPrefs.SetInt("NumGemsPurchased", mNumGemsPurchased);
		PlayerPrefs.SetInt("NumCoinsPurchased", mNumCoinsPurchased);
		mTimePaused = DateTime.Now;
		// PlayerPrefs holds only 32-bit ints, so each DateTime's 64-bit binary form is split into
		// high and low halves. The low half may come out negative.
		PlayerPrefs.SetInt("TimePaused_1of2", (int)(mTimePaused.ToBinary() >> 32));
		PlayerPrefs.SetInt("TimePaused_2of2", (int)(mTimePaused.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("TaxBonusLevel", mTaxBonusLevel);
		PlayerPrefs.SetInt("ElevatorLevel", (int)mElevatorLevel);
		PlayerPrefs.SetString("PrincessName", mPrincessName);
		PlayerPrefs.SetString("CastleName", mCastleName);
		PlayerPrefs.SetInt("SpecialFloorsBuilt", mSpecialFloorsBuilt);
		PlayerPrefs.SetInt("TutorialFlags", mTutorialFlags);
		PlayerPrefs.SetInt("AllowNotifications", mAllowNotifications ? 1 : 0);
		PlayerPrefs.SetInt("FloorCountWhenSpecialFloorBuilt", mFloorCountWhenSpecialFloorBuilt);
		PlayerPrefs.SetInt("NumCompletedTasks", mNumCompletedTasks);
		PlayerPrefs.SetInt("NumTaskBonusesAwardedToday", mNumTaskBonusesAwardedToday);
		PlayerPrefs.SetInt("NumTaskCollectiblesAwardedSinceBuiltFloor", mNumTaskCollectiblesAwardedSinceBuiltFloor);
		PlayerPrefs.SetInt("LastFloorUpgradePR_1of2", (int)(mLastFloorUpgradePR.ToBinary() >> 32));
		PlayerPrefs.SetInt("LastFloorUpgradePR_2of2", (int)(mLastFloorUpgradePR.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("LastIncubatorPR_1of2", (int)(mLastIncubatorPR.ToBinary() >> 32));
		PlayerPrefs.SetInt("LastIncubatorPR_2of2", (int)(mLastIncubatorPR.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("FirstAppUseTime_1of2", (int)(mFirstAppUseTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("FirstAppUseTime_2of2", (int)(mFirstAppUseTime.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("LastFloorBuiltTime_1of2", (int)(mLastFloorBuiltTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("LastFloorBuiltTime_2of2", (int)(mLastFloorBuiltTime.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("ElevatorStartTime_1of2", (int)(mElevatorStartTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("ElevatorStartTime_2of2", (int)(mElevatorStartTime.ToBinary() & uint.MaxValue));
		PlayerPrefs.SetInt("DoorKnockStartTime_1of2", (int)(mDoorKnockStartTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("DoorKnockStartTime_2of2", (int)(mDoorKnockStartTime.ToBinary() & uint.MaxValue));
	}

	/// <summary>
	/// Missing keys read as 0. Timestamps then load as DateTime.MinValue, and AllowNotifications
	/// and TaxBonusLevel load as false and 0 rather than their field defaults.
	/// </summary>
	public void LoadFromPlayerPrefs(SaveData saveData)
	{
		mSoftMoney = PlayerPrefs.GetInt("SoftCurrency");
		mHardMoney = PlayerPrefs.GetInt("HardCurrency");
		mNumGemsPurchased = PlayerPrefs.GetInt("NumGemsPurchased");
		mNumCoinsPurchased = PlayerPrefs.GetInt("NumCoinsPurchased");
		// The mask stops the signed low half from sign-extending. A stored -1 must add 0xFFFFFFFF
		// to the value, not overwrite the high 32 bits with ones.
		long dateData = ((long)PlayerPrefs.GetInt("TimePaused_1of2") << 32) | (PlayerPrefs.GetInt("TimePaused_2of2") & 0xFFFFFFFFu);
		mTimePaused = DateTime.FromBinary(dateData);
		mTaxBonusLevel = PlayerPrefs.GetInt("TaxBonusLevel");
		mElevatorLevel = (ElevatorLevel)PlayerPrefs.GetInt("ElevatorLevel");
		mPrincessName = PlayerPrefs.GetString("PrincessName");
		mCastleName = PlayerPrefs.GetString("CastleName");
		mSpecialFloorsBuilt = PlayerPrefs.GetInt("SpecialFloorsBuilt");
		mTutorialFlags = PlayerPrefs.GetInt("TutorialFlags");
		mAllowNotifications = ((PlayerPrefs.GetInt("AllowNotifications") == 1) ? true : false);
		mFloorCountWhenSpecialFloorBuilt = PlayerPrefs.GetInt("FloorCountWhenSpecialFloorBuilt");
		mNumCompletedTasks = PlayerPrefs.GetInt("NumCompletedTasks");
		mNumTaskBonusesAwardedToday = (short)PlayerPrefs.GetInt("NumTaskBonusesAwardedToday");
		mNumTaskCollectiblesAwardedSinceBuiltFloor = (short)PlayerPrefs.GetInt("NumTaskCollectiblesAwardedSinceBuiltFloor");
		dateData = ((long)PlayerPrefs.GetInt("LastFloorUpgradePR_1of2") << 32) | (PlayerPrefs.GetInt("LastFloorUpgradePR_2of2") & 0xFFFFFFFFu);
		mLastFloorUpgradePR = DateTime.FromBinary(dateData);
		dateData = ((long)PlayerPrefs.GetInt("LastIncubatorPR_1of2") << 32) | (PlayerPrefs.GetInt("LastIncubatorPR_2of2") & 0xFFFFFFFFu);
		mLastIncubatorPR = DateTime.FromBinary(dateData);
		dateData = ((long)PlayerPrefs.GetInt("FirstAppUseTime_1of2") << 32) | (PlayerPrefs.GetInt("FirstAppUseTime_2of2") & 0xFFFFFFFFu);
		mFirstAppUseTime = DateTime.FromBinary(dateData);
		dateData = ((long)PlayerPrefs.GetInt("LastFloorBuiltTime_1of2") << 32) | (PlayerPrefs.GetInt("LastFloorBuiltTime_2of2") & 0xFFFFFFFFu);
		mLastFloorBuiltTime = DateTime.FromBinary(dateData);
		dateData = ((long)PlayerPrefs.GetInt("ElevatorStartTime_1of2") << 32) | (PlayerPrefs.GetInt("ElevatorStartTime_2of2") & 0xFFFFFFFFu);
		mElevatorStartTime = DateTime.FromBinary(dateData);
		dateData = ((long)PlayerPrefs.GetInt("DoorKnockStartTime_1of2") << 32) | (PlayerPrefs.GetInt("DoorKnockStartTime_2of2") & 0xFFFFFFFFu);
		mDoorKnockStartTime = DateTime.FromBinary(dateData);
	}

	/// <summary>
	/// Reads the fields in a fixed sequence, so changing the order shifts every later read.
	/// </summary>
	public void Load(SaveData saveData)
	{
		mSoftMoney = saveData.ReadData_Int();
		mHardMoney = saveData.ReadData_Int();
		mNumGemsPurchased = saveData.ReadData_Int();
		mNumCoinsPurchased = saveData.ReadData_Int();
		mTimePaused = DateTime.FromBinary(saveData.ReadData_Long());
		mTaxBonusLevel = saveData.ReadData_Int();
		mElevatorLevel = (ElevatorLevel)saveData.ReadData_Int();
		mPrincessName = saveData.ReadData_String();
		mCastleName = saveData.ReadData_String();
		mSpecialFloorsBuilt = saveData.ReadData_Int();
		mTutorialFlags = saveData.ReadData_Int();
		mAllowNotifications = saveData.ReadData_Bool();
		// Version 1.00 saves lack these six fields, which then keep their current values.
		if (!saveData.IsVersion100)
		{
			mFloorCountWhenSpecialFloorBuilt = saveData.ReadData_Int();
			mNumCompletedTasks = saveData.ReadData_Int();
			mNumTaskBonusesAwardedToday = saveData.ReadData_Short();
			mNumTaskCollectiblesAwardedSinceBuiltFloor = saveData.ReadData_Short();
			mLastFloorUpgradePR = DateTime.FromBinary(saveData.ReadData_Long());
			mLastIncubatorPR = DateTime.FromBinary(saveData.ReadData_Long());
		}
		mFirstAppUseTime = DateTime.FromBinary(saveData.ReadData_Long());
		mLastFloorBuiltTime = DateTime.FromBinary(saveData.ReadData_Long());
		mElevatorStartTime = DateTime.FromBinary(saveData.ReadData_Long());
		mDoorKnockStartTime = DateTime.FromBinary(saveData.ReadData_Long());
		// Newer saves add two optional ints, each behind a presence flag. They are read but not
		// stored, which keeps the stream position consistent for whatever reads next.
		if (saveData.IsVersionGreaterOrEqual130)
		{
			bool num = saveData.ReadData_Bool();
			if (num)
			{
				saveData.ReadData_Int();
			}
			bool flag = saveData.ReadData_Bool();
			if (flag)
			{
				saveData.ReadData_Int();
			}
		}
	}

	/// <summary>
	/// Applies the stored level only when a courtyard floor exists.
	/// </summary>
	public void ConfigureElevator()
	{
		CourtYardFloor getCourtYardFloor = FloorManager.instance.GetCourtYardFloor;
		if (getCourtYardFloor != null)
		{
			getCourtYardFloor.UpgradeElevator(mElevatorLevel);
		}
	}

	/// <summary>
	/// Reads the purchase totals before the component is destroyed, since destruction discards
	/// them.
	/// </summary>
	public static void ResetGame()
	{
		SaveManager.DeleteAutoSave();
		SaveManager.DisableSaves = true;
		int coinsPurchased = 0;
		int gemsPurchased = 0;
		instance.GetPurchasedCurrency(out coinsPurchased, out gemsPurchased);
		GameObject gameObject = instance.gameObject;
		// DestroyImmediate runs OnDestroy, which nulls s_instance. AddComponent then runs Awake on
		// the new component, giving it the starting coins before purchases are restored.
		UnityEngine.Object.DestroyImmediate(s_instance);
		s_instance = gameObject.AddComponent<PlayerData>();
		instance.RestorePurchasedCurrency(coinsPurchased, gemsPurchased);
		CollectibleManager.instance.InitDynamicData(true);
		BundlePackManager.instance.Reset();
		FloorManager.instance.ResetDungeon(false, null);
	}

	public static PlayerData instance
	{
		get
		{
			if (s_instance == null)
			{
				// Lets callers use the instance before Start has run.
				s_instance = UnityEngine.Object.FindObjectOfType(typeof(PlayerData)) as PlayerData;
			}
			return s_instance;
		}
	}
}
