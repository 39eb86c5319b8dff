/*
 * Tracks which achievements the player has earned, keeps the running counters behind the threshold
 * achievements, and mirrors earned flags to Game Center and OpenFeint. Game systems call the
 * Handle*, Incubated* and similar notifiers, which test thresholds against live FloorManager,
 * PlayerData and CitizenManager state and then call earn. earn writes into mEarnedAchievements
 * through the indexer, unless a friend's dungeon is being visited or a save is loading, outside
 * forced earns and back-fill. The enum index is the shared key into mEarnedAchievements and both
 * external ID arrays, so all three must stay in the same order. State persists through
 * Save/LoadFromPlayerPrefs or Load, and Load re-derives achievements for saves with version number
 * below 27.
 */
using System.Collections.Generic;

/// <summary>
/// Manages Achievements.
/// </summary>
public class Achievements : GrSingleton<Achievements>
{
	#region Public variables (algorithm)

	/// <summary>
	/// Identifiers for each of the Achievements.
	/// </summary>
	public enum eType
	{
		/// <summary>
		/// Each value's integer is its slot in mEarnedAchievements and, for the first 53 values,
		/// its position in mAchievementID and mGCAchievementID.
		/// </summary>
		Built6Floors,
		Built30Floors,
		Built60Floors,
		Built90Floors,
		BuiltSpecialFloor,
		BuiltFiveOfSameFloorType,
		BuiltOneOfEachFloorType,
		DeliveredSomeoneOnElevator25Times,
		UsedAll4Heroes,
		Incubate3Dragons,
		EarnQuarterMillionGold,
		EarnMillionGold,
		Earn10MillionGold,
		Earn25Gems,
		Earn250Gems,
		Earn1000Gems,
		BoughtFirstElevatorUpgrade,
		BoughtSecondElevatorUpgrade,
		BoughtThirdElevatorUpgrade,
		BoughtFourthElevatorUpgrade,
		Apprenticed,
		Have15Denizens,
		Have45Denizens,
		Have150Denizens,
		Stocked50DifferentItems,
		StockedSameItem50Times,
		Complete5Tasks,
		Complete25Tasks,
		Complete75Tasks,
		CompleteTaskQuicklyWithMoreThan20Floors,
		UncoverBuriedTreasure,
		UncoverBuriedTreasureBeforeFirstTimeLimit,
		Complete5FriendQuests,
		Assist5FriendQuests,
		Visit10Friends,
		Complete1CollectibleSet,
		Obtain5Collectibles,
		Obtain25Collectibles,
		Built5ResidentalFloors,
		Built2EntertainmentFloors,
		Built3FoodFloors,
		Built4KingdomFloors,
		EvictedFirstCitizen,
		ReplacedFirstCitizenJob,
		IncubatedFirstUnicorn,
		IncubatedFirstDragon,
		Built5CraftingFloors,
		Built6ServiceFloors,
		Built4SpecialFloors,
		Complete10Tasks,
		Complete50Tasks,
		RestockAllItemsOnFloorForFirstTime,
		UseDragonAndUnicornOnSameFloor,
		/// <summary>
		/// This value is index 53, one past the end of both ID arrays, so the sync loops never
		/// reach it or the placeholders; it only has a local flag.
		/// </summary>
		PH_PlayedGameInDifferentLanguage,

		/// <summary>
		/// The twenty placeholders reserve flag slots, which also fixes the number of
		/// EarnedAchievements keys written to PlayerPrefs.
		/// </summary>
		Placeholder0,
		Placeholder1,
		Placeholder2,
		Placeholder3,
		Placeholder4,
		Placeholder5,
		Placeholder6,
		Placeholder7,
		Placeholder8,
		Placeholder9,
		Placeholder10,
		Placeholder11,
		Placeholder12,
		Placeholder13,
		Placeholder14,
		Placeholder15,
		Placeholder16,
		Placeholder17,
		Placeholder18,
		Placeholder19,

		/// <summary>
		/// Count evaluates to 74 and sizes mEarnedAchievements; it is not an achievement.
		/// </summary>
		Count
	}

	// DO NOT MODIFY ORDER -- adding new IDs to the end MUST use the same order as the enum order above
	static readonly int[] mAchievementID = new int[]
	{
		1274992,			// Built6Floors
		1275002,			// Built30Floors
		1412652,			// Built60Floors
		1412662,			// Built90Floors
		1412672,			// BuiltSpecialFloor,
		1412682,			// BuiltFiveOfSameFloorType,
		1412692,			// BuiltOneOfEachFloorType,
		1412702,			// DeliveredSomeoneOnElevator25Times,
		1275032,			// UsedAll4Heroes,
		1275042,			// Incubate3Dragons,
		1412732,			// EarnQuarterMillionGold,
		1275052,			// EarnMillionGold,
		1412742,			// Earn10MillionGold,
		1412752,			// Earn25Gems,
		1412762,			// Earn250Gems,
		1412772,			// Earn1000Gems,
		1275062,			// BoughtFirstElevatorUpgrade,
		1412782,			// BoughtSecondElevatorUpgrade,
		1412792,			// BoughtThirdElevatorUpgrade,
		1275072,			// BoughtFourthElevatorUpgrade,
		1312932,			// Apprenticed,
		1412802,			// Have15Denizens,
		1412812,			// Have45Denizens,
		1412822,			// Have150Denizens,
		1412832,			// Stocked50DifferentItems,
		1412842,			// StockedSameItem50Times,
		1438992,			// Complete5Tasks,
		1439002,			// Complete25Tasks
		1439012,			// Complete75Tasks
		1439022,			// CompleteTaskQuicklyWithMoreThan20Floors,
		1439032,			// UncoverBuriedTreasure
		1439042,			// UncoverBuriedTreasureBeforeFirstTimeLimit,
		1439052,			// Complete5FriendQuests,
		1439062,			// Assist5FriendQuests,
		1439072,			// Visit10Friends,
		1439082,			// Complete1CollectibleSet,
		1439092,			// Obtain5Collectibles,
		1439102,			// Obtain25Collectibles,

		// 1.3.0 Achievements
		1679192,			// Built5ResidentalFloors
		1679242,			// Built2EntertainmentFloors
		1679232,			// Built3FoodFloors
		1679222,			// Built4KingdomFloors
		1679262,			// EvictedFirstCitizen
		1679272,			// ReplacedFirstCitizenJob
		1679282,			// IncubatedFirstUnicorn
		1679292,			// IncubatedFirstDragon
		1679212,			// Built5CraftingFloors
		1679202,			// Built6ServiceFloors
		1679302,			// Built4SpecialFloors
		1679172,			// Complete10Tasks
		1679362,			// Complete50Tasks
		1679252,			// RestockAllItemsOnFloorForFirstTime
		1679312,			// UseDragonAndUnicornOnSameFloor
	};

	// Game Center achievement IDs -- DO NOT MODIFY ORDER
	static readonly string[] mGCAchievementID = new string[]
	{
		"TINYDUNGEON_ACHIEVE_SIX_FEET_UNDER",			// Built6Floors,
		"TINYDUNGEON_ACHIEVE_DIGGING_DEEP",				// Built30Floors,
		"TINYDUNGEON_ACHIEVE_DRILLING_BEDROCK",			// Built60Floors,
		"TINYDUNGEON_ACHIEVE_MINING_ADMINIUM",			// Built90Floors,
		"TINYDUNGEON_ACHIEVE_SPECIALIZED",				// BuiltSpecialFloor,
		"TINYDUNGEON_ACHIEVE_FLUSH",					// BuiltFiveOfSameFloorType,
		"TINYDUNGEON_ACHIEVE_STRAIGHT",					// BuiltOneOfEachFloorType,
		"TINYDUNGEON_ACHIEVE_SMOOTH_OPERATOR",			// DeliveredSomeoneOnElevator25Times,
		"TINYDUNGEON_ACHIEVE_PARTY_OF_FOUR",				// UsedAll4Heroes,
		"TINYDUNGEON_ACHIEVE_DRAGON_3_HEADS",			// Incubate3Dragons,
		"TINYDUNGEON_ACHIEVE_ONE_PERCENTER",				// EarnQuarterMillionGold,
		"TINYDUNGEON_ACHIEVE_MILLIONHEIRESS",			// EarnMillionGold,
		"TINYDUNGEON_ACHIEVE_DUNGEON_TYCOON",			// Earn10MillionGold,
		"TINYDUNGEON_ACHIEVE_RUBY_ROUNDUP",				// Earn25Gems,
		"TINYDUNGEON_ACHIEVE_EMERALD_CHAOS",				// Earn250Gems,
		"TINYDUNGEON_ACHIEVE_SAPPHIRE_STAMPEDE",			// Earn1000Gems,
		"TINYDUNGEON_ACHIEVE_FALLING_FASTER",			// BoughtFirstElevatorUpgrade,
		"TINYDUNGEON_ACHIEVE_INFERNAL_SPEED",			// BoughtSecondElevatorUpgrade,
		"TINYDUNGEON_ACHIEVE_SO_INTENSE",				// BoughtThirdElevatorUpgrade,
		"TINYDUNGEON_ACHIEVE_GREASED_LIGHTNING",			// BoughtFourthElevatorUpgrade,
		"TINYDUNGEON_ACHIEVE_APPRENTICED",				// Apprenticed,
		"TINYDUNGEON_ACHIEVE_SUBTERRARIUM",				// Have15Denizens,
		"TINYDUNGEON_ACHIEVE_ROACH_MOTEL",				// Have45Denizens,
		"TINYDUNGEON_ACHIEVE_MONSTROPOLIS",				// Have150Denizens,
		"TINYDUNGEON_ACHIEVE_NOVELTY_HOUND",				// Stocked50DifferentItems,
		"TINYDUNGEON_ACHIEVE_CANT_GET_ENOUGH",			// StockedSameItem50Times,
		"TINYDUNGEON_ACHIEVE_SERVANT",					// Complete5Tasks,
		"TINYDUNGEON_ACHIEVE_MESSENGER",					// Complete25Tasks,
		"TINYDUNGEON_ACHIEVE_KNIGHT_ERRANT",				// Complete75Tasks,
		"TINYDUNGEON_ACHIEVE_FLEET_OF_FINGER",			// CompleteTaskQuicklyWithMoreThan20Floors,
		"TINYDUNGEON_ACHIEVE_STRIKE_IT_RICH",			// UncoverBuriedTreasure,
		"TINYDUNGEON_ACHIEVE_GET_RICH_QUICK",			// UncoverBuriedTreasureBeforeFirstTimeLimit,
		"TINYDUNGEON_ACHIEVE_MASTERMIND",				// Complete5FriendQuests,
		"TINYDUNGEON_ACHIEVE_HENCHPERSON",				// Assist5FriendQuests,
		"TINYDUNGEON_ACHIEVE_SOCIAL_FLYWACKET",			// Visit10Friends,
		"TINYDUNGEON_ACHIEVE_CLOSER",					// Complete1CollectibleSet,
		"TINYDUNGEON_ACHIEVE_COLLECTOR",					// Obtain5Collectibles,
		"TINYDUNGEON_ACHIEVE_HOARDER",					// Obtain25Collectibles,

		// 1.3.0 Achievements
		"TINYDUNGEON_ACHIEVE_SLUM_LORD",					// Built5ResidentalFloors
		"TINYDUNGEON_ACHIEVE_ENTERTAINER",				// Built2EntertainmentFloors
		"TINYDUNGEON_ACHIEVE_MASTER_CHEF",				// Built3FoodFloors
		"TINYDUNGEON_ACHIEVE_BUREAUCRAT",				// Built4KingdomFloors
		"TINYDUNGEON_ACHIEVE_LORD_OF_THE_MANOR",			// EvictedFirstCitizen
		"TINYDUNGEON_ACHIEVE_MASTER_OF_MANAGEMENT",		// ReplacedFirstCitizenJob
		"TINYDUNGEON_ACHIEVE_NOT_THE_LAST",				// IncubatedFirstUnicorn
		"TINYDUNGEON_ACHIEVE_KINGDOMS_AND_DRAGONS",		// IncubatedFirstDragon
		"TINYDUNGEON_ACHIEVE_MASTER_CRAFTSMAN",			// Built5CraftingFloors
		"TINYDUNGEON_ACHIEVE_CHIEF_AMONG_THEM",			// Built6ServiceFloors
		"TINYDUNGEON_ACHIEVE_STEWARD",					// Built4SpecialFloors
		"TINYDUNGEON_ACHIEVE_STIFF_UPPER_LIP",			// Complete10Tasks
		"TINYDUNGEON_ACHIEVE_JEEVES",					// Complete50Tasks
		"TINYDUNGEON_ACHIEVE_CAPITALIST",				// RestockAllItemsOnFloorForFirstTime
		"TINYDUNGEON_ACHIEVE_DUNGEON_MASTER",			// UseDragonAndUnicornOnSameFloor	
	};

	#endregion

	#region Public methods

	/// <summary>
	/// Constructor.
	/// </summary>
	public Achievements() : base()
	{
		// The field initializers have already allocated both arrays before this body runs, so
		// Reset has arrays to clear.
		Reset();
	}

	/// <summary>
	/// Resets the Achievements to their initial state.
	/// </summary>
	public void Reset()
	{
		// mBackFilling is not touched here; it is only set and cleared inside
		// CheckForPreviouslyEarnedAchievements.
		mDragonsIncubated = 0;
		mDenizensDelivered = 0;
		mCoinsEarned = 0;
		mGemsEarned = 0;
		// Zero marks an empty slot, which VisitedFriendDungeon relies on when it looks for room
		// for a new friend.
		for (int idx = 0; idx < mFriendsVisited.Length; ++idx)
		{
			mFriendsVisited[idx] = 0;
		}

		for (int idx = 0; idx < mEarnedAchievements.Length; ++idx)
		{
			mEarnedAchievements[idx] = false;
		}
	}

	/// <summary>
	/// Marks an achievement as earned, if achievements can currently be unlocked or earning is forced.
	/// </summary>
	public void earn(eType type, bool forceEarn = false)
	{
		// Forced earns and the back-fill of an older save pass. CanUnlockAchievement is false
		// during loading, so any other earn then is dropped.
		if (CanUnlockAchievement == false && forceEarn == false && mBackFilling == false)
		{
			return;
		}

		// Flags are only ever set to true here; nothing in this class clears one except Reset or a
		// load.
		if (this[type] == false)
		{
			this[type] = true;
		}
	}

	/// <summary>
	/// False while a friend's dungeon is being visited or a saved game is loading, so progress from
	/// those states is not credited.
	/// </summary>
	public bool CanUnlockAchievement
	{
		get
		{
			if (FloorManager.instance.IsVisiting || SaveManager.IsLoadingSavedGame)
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>Sync GameCenter Achievements with current data.  Call this after fetching list from Game Center </summary>
	public bool SyncAchievements_GameCenter()  
	{
		// Two-way merge: a flag Game Center reports complete is set locally, and a local flag Game
		// Center lacks is reported at 100 percent. Returns false without doing anything when not
		// logged in or when no achievement list has been fetched yet.
		bool synced = false;

		if (ApplicationUtilities.instance.GameCenterIsLoggedIn == true)
		{
			List<GameCenterAchievement> gcAchievementList = ApplicationUtilities.instance.mGameCenterAchievements;
			if (gcAchievementList != null && gcAchievementList.Count > 0)
			{
				int achievementCount = mGCAchievementID.Length;
				// The loop runs over the 53 Game Center IDs and casts each index to eType, which
				// is why the array order must match the enum.
				for (int idx = 0; idx < achievementCount; ++idx)
				{
					eType type = (eType)idx;

					bool gcEarnedAchievement = HasEarnedGameCenterAchievement(gcAchievementList, mGCAchievementID[idx]);
					if (this[type] == false && gcEarnedAchievement == true)
					{
						// The indexer is written directly rather than through earn, so this import
						// works even while a save is loading.
						this[type] = true;		// earn from GameCenter
					}
					else if (this[type] == true && gcEarnedAchievement == false)
                    {
						GameCenterBinding.reportAchievement(mGCAchievementID[(int)type], 100.0f);		// Report to GameCenter
                    }					
				}

				synced = true;
			}
		}

		return synced;
	}
	
	/// <summary>
	/// Linear scan; an entry with a matching identifier that is not marked completed counts as not
	/// earned, so the local flag will be reported again.
	/// </summary>
	private bool HasEarnedGameCenterAchievement(List<GameCenterAchievement> list, string name)
	{
		for (int idx = 0; idx < list.Count; ++idx)
		{
			if (list[idx].identifier == name && list[idx].completed == true)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Sync OpenFeint achievements with current data.  Call this after fetching list from OpenFeint.
	/// </summary>
	public bool SyncAchievements_OpenFeint()
	{
		bool synced = false;

		// One-way push: every earned flag among the 53 OpenFeint IDs is unlocked on each call, and
		// the numeric ID is passed as its decimal string.
		if (Main.instance.OpenFeintEnabled && GrOpenFeint.instance.IsOFInitialized())
		{
			int achievementCount = mAchievementID.Length;
			for (int idx = 0; idx < achievementCount; ++idx)
			{
				eType type = (eType)idx;
				if (this[type])
				{
					GrOpenFeint.instance.unlockAchievement(mAchievementID[idx].ToString());	// Call OF plugin to unlock achievements that are set to true in this array (earned)
				}
			}

			synced = true;
		}

		return synced;
	}

	/// <summary>
	/// Notifies the manager a floor finished constructing.
	/// </summary>
	/// <param name="floorType">Floor type.</param>
	public void HandleFloorFinishedConstructing(Floor.FloorType floorType)
	{
		// The per-type count check runs first and is independent of the checks below.
		CheckFloorTypeCountAchievements(floorType);

		if (this[eType.BuiltFiveOfSameFloorType] == false)
		{
			// Only an exact count of five fires, so the fifth floor of any one type earns it; a
			// type already past five when this runs does not.
			int floorCount = FloorManager.instance.NumberOfBuiltFloorType(floorType, false);
			if (floorCount == 5)
			{
				earn(eType.BuiltFiveOfSameFloorType);
			}
		}

		if (this[eType.BuiltSpecialFloor] == false)
		{
			if (floorType == Floor.FloorType.Special)
			{
				earn(eType.BuiltSpecialFloor);
			}
		}

		if (this[eType.BuiltOneOfEachFloorType] == false)
		{
			// The six regular types span Food to Residential; a finished floor outside that range
			// cannot complete the set.
			if (floorType <= Floor.FloorType.Residential)
			{
				for (Floor.FloorType type = Floor.FloorType.Food; type <= Floor.FloorType.Residential; ++type)
				{
					int floorCount = FloorManager.instance.NumberOfBuiltFloorType(type, false);
					if (floorCount == 0)
					{
						// Any type with no built floor ends the method and leaves the achievement
						// for a later floor; this is the last check, so nothing else is skipped.
						return;
					}
				}

				earn(eType.BuiltOneOfEachFloorType);
			}
		}
	}
	
	private void CheckFloorTypeCountAchievements(Floor.FloorType floorType)
	{
		// The two arrays below are indexed by (int)floorType, so this relies on Food through
		// Residential having values 0 to 5 in the order Food, Service, Entertainment, Crafting,
		// Kingdom, Residential.
		if (floorType <= Floor.FloorType.Residential)
		{
			// Thresholds line up with the achievement list below. For example, Food is index 0, so
			// a third Food floor gives a count of 3 >= 3 and earns Built3FoodFloors.
			int[] floorTypeCount = new int[] { 3, 6, 2, 5, 4, 5 };
			Achievements.eType[] floorTypeAchievements = new Achievements.eType[]
			{
				Achievements.eType.Built3FoodFloors,	
				Achievements.eType.Built6ServiceFloors,
				Achievements.eType.Built2EntertainmentFloors,
				Achievements.eType.Built5CraftingFloors,
				Achievements.eType.Built4KingdomFloors,
				Achievements.eType.Built5ResidentalFloors
			};

			Achievements.eType achievementType = floorTypeAchievements[(int)floorType];
			if (this[achievementType] == false)
			{
				int floorCount = FloorManager.instance.NumberOfBuiltFloorType(floorType, false);
				// Uses >= rather than ==, so back-fill on a save that already has more floors
				// still earns the achievement.
				if (floorCount >= floorTypeCount[(int)floorType])
				{
					earn(achievementType);
				}
			}
		}

		// Finishing a Special or Residential floor, or the back-fill pass, triggers the
		// special-floor check. That achievement is earned only when GetNumSpecialFloorsAvailable
		// returns zero.
		if (floorType == Floor.FloorType.Special || floorType == Floor.FloorType.Residential)
		{
			if (this[eType.Built4SpecialFloors] == false)
			{
				// Calling "GetNumSpecialFloorsAvailable" because it returns ALL floors that are special (even before being build).
				int floorCount = FloorData.instance.GetNumSpecialFloorsAvailable();
				if (floorCount == 0)
				{
					earn(eType.Built4SpecialFloors);
				}
			}
		}
	}
	
	/// <summary>
	/// Notifies the manager a Dragon has been incubated.
	/// </summary>
	public void IncubatedADragon()
	{
		// The counter stops at 3, so it never grows further; reaching exactly 3 earns
		// Incubate3Dragons, and back-fill reads any value above 0 as a first dragon.
		if (mDragonsIncubated < 3)
		{
			++mDragonsIncubated;
			if (mDragonsIncubated == 3)
			{
				earn(eType.Incubate3Dragons);
			}
		}

		if (this[eType.IncubatedFirstDragon] == false)
		{
			earn(eType.IncubatedFirstDragon);
		}
	}

	public void IncubatedAUnicorn()
	{
		if (this[eType.IncubatedFirstUnicorn] == false)
		{
			earn(eType.IncubatedFirstUnicorn);
		}
	}

	public void HandleNewlyStockedItem()
	{
		// Scans all product floors only while at least one of the two stocking achievements is
		// still open.
		if (this[eType.Stocked50DifferentItems] == false || this[eType.RestockAllItemsOnFloorForFirstTime] == false)
		{
			int qty = 0;
			List<Floor> floors = FloorManager.instance.GetProductFloors();
			ProductFloor pFloor = null;
			
			foreach (Floor floor in floors)
			{
				pFloor = floor as ProductFloor;
				if (pFloor)
				{
					int numAvailable = pFloor.ProductManager.GetNumItemsThatHaveBeenStocked();
					// Any product floor reporting exactly 3 stocked items earns the restock
					// achievement on this pass.
					if (numAvailable == 3 && this[eType.RestockAllItemsOnFloorForFirstTime] == false)
					{
						earn(eType.RestockAllItemsOnFloorForFirstTime);
					}

					qty += numAvailable;
				}
			}
			
			// The sum across all product floors must be over 50. For example, 17 floors with 3
			// each give 51 and earn it, while 50 does not.
			if (qty > 50)
			{
				earn(eType.Stocked50DifferentItems);
			}
		}
	}

	public void HandleSameItemStocked50Times()
	{
		if (this[eType.StockedSameItem50Times] == false)
		{
			earn(eType.StockedSameItem50Times);
		}
	}

	/// <summary>
	/// Notify the manager a citizen has been delivered on an elevator.
	/// </summary>
	public void HandleCitizenDeliveredByElevator()
	{
		// The count stops at 25 and is saved, so the achievement fires once, on the 25th delivery.
		if (mDenizensDelivered < 25)
		{
			++mDenizensDelivered;

			if (mDenizensDelivered == 25)
			{
				earn(eType.DeliveredSomeoneOnElevator25Times);
			}
		}
	}

	/// <summary>
	/// Notify the manager the number of Population has changed.
	/// </summary>
	public void HandleResidenceCountChange(int count)
	{
		// Only exact counts match; a change that jumps past 15, 45 or 150 without landing on it
		// earns nothing for that tier.
		switch (count)
		{
			case 15:
			{
				earn(eType.Have15Denizens);
				break;
			}
			case 45:
			{
				earn(eType.Have45Denizens);
				break;
			}
			case 150:
			{
				earn(eType.Have150Denizens);
				break;
			}
		}
	}

	public void HandleCitizenEvicted()
	{
		if (this[eType.EvictedFirstCitizen] == false)
		{
			earn(eType.EvictedFirstCitizen);
		}
	}

	public void HandleCitizenJobReplaced()
	{
		if (this[eType.ReplacedFirstCitizenJob] == false)
		{
			earn(eType.ReplacedFirstCitizenJob);
		}
	}

	/// <summary>
	/// Notify the manager coins were earned.
	/// </summary>
	public void HandleEarnedCoins(int amount)
	{
		// A lifetime total kept in an int and saved across sessions; it is never decreased here.
		mCoinsEarned += amount;

		// Each call earns at most one tier, in order. For example, if the total first becomes
		// 2,000,000 with no gold achievements, this call earns the quarter-million tier and the
		// next call earns the million tier. Once the 10 million tier is earned, the whole block is
		// skipped.
		if (this[eType.Earn10MillionGold] == false && mCoinsEarned >= 250000)
		{
			if (this[eType.EarnQuarterMillionGold] == false)
			{
				earn(eType.EarnQuarterMillionGold);
			}
			else if (mCoinsEarned >= 1000000 && this[eType.EarnMillionGold] == false)
			{
				earn(eType.EarnMillionGold);
			}
			else if (mCoinsEarned >= 10000000)
			{
				earn(eType.Earn10MillionGold);
			}
		}
	}

	/// <summary>
	/// Notify the manager gems were earned.
	/// </summary>
	public void HandleEarnedGems(int amount)
	{
		mGemsEarned += amount;

		// Same one-tier-per-call ladder as coins, with thresholds of 25, 250 and 1000 gems.
		if (this[eType.Earn1000Gems] == false && mGemsEarned >= 25)
		{
			if (this[eType.Earn25Gems] == false)
			{
				earn(eType.Earn25Gems);
			}
			else if (mGemsEarned >= 250 && this[eType.Earn250Gems] == false)
			{
				earn(eType.Earn250Gems);
			}
			else if (mGemsEarned >= 1000)
			{
				earn(eType.Earn1000Gems);
			}
		}
	}

	/// <summary>
	/// Notify the manager a hero was used.
	/// </summary>
	public void UsedHero(CitizenManager.VIPType heroType)
	{
		int idx = (int)heroType;
		// Offsets from UsedElf by the hero's VIPType value, so the four Used* flags must sit in
		// VIPType order. These flags live in PlayerData, not in this class's save.
		PlayerData.TutorialFlag flag = PlayerData.TutorialFlag.UsedElf + idx;
		if (PlayerData.instance[flag] == false)
		{
			PlayerData.instance[flag] = true;
			if ( 
				PlayerData.instance[PlayerData.TutorialFlag.UsedElf]		== true &&
				PlayerData.instance[PlayerData.TutorialFlag.UsedChampion]  == true &&
				PlayerData.instance[PlayerData.TutorialFlag.UsedDwarf]		== true &&
				PlayerData.instance[PlayerData.TutorialFlag.UsedWizard]	== true)
			{
				earn(eType.UsedAll4Heroes);
			}
		}
	}

	/// <summary>
	/// Notify the manager a friend dungeon was visited.
	/// </summary>
	public void VisitedFriendDungeon(int friendID)
	{
		// An ID of 0 is ignored because 0 marks an empty slot.
		if (friendID != 0 && this[eType.Visit10Friends] == false)
		{
			// Stops at the first slot that already holds this friend, which leaves the count
			// unchanged, or at the first empty slot, which records the friend. Filling slot 9, the
			// tenth distinct friend, earns the achievement; with all slots full nothing more
			// happens.
			for (int idx = 0; idx < kVisitFriendCount; ++idx)
			{
				if (mFriendsVisited[idx] == friendID)
				{
					break;
				}
				else if (mFriendsVisited[idx] == 0)
				{
					mFriendsVisited[idx] = friendID;
					if (idx == (kVisitFriendCount - 1))
					{
						earn(eType.Visit10Friends);
					}

					break;
				}
			}
		}
	}

	/// <summary>
	/// No range check: an eType of Count or higher throws IndexOutOfRangeException.
	/// </summary>
	public bool this[eType achievement]
	{
		get { return mEarnedAchievements[(int)achievement]; }
		set { mEarnedAchievements[(int)achievement] = value; }
	}
	
	/// <summary>
	/// Re-derives achievements from current game state for saves that have no flags for them.
	/// mBackFilling lets earn pass even though a save is still loading, and the pass is skipped
	/// while visiting.
	/// </summary>
	private void CheckForPreviouslyEarnedAchievements()
	{
		if (FloorManager.instance.IsVisiting)
		{
			return;
		}

		mBackFilling = true;
		for (Floor.FloorType type = Floor.FloorType.Food; type <= Floor.FloorType.Residential; ++type)
		{
			CheckFloorTypeCountAchievements(type);
		}

		// This pass runs the special-floor check for Special floors.
		CheckFloorTypeCountAchievements(Floor.FloorType.Special);

		if (mDragonsIncubated > 0)
		{
			earn(eType.IncubatedFirstDragon, true);
		}

		if (CitizenManager.instance.GetNumCitizensOfType(CitizenManager.PetType.Unicorn) > 0)
		{
			earn(eType.IncubatedFirstUnicorn, true);
		}

		int numTasks = PlayerData.instance.NumTasksCompleted;
		// kVisitFriendCount is 10, so this is the ten-task threshold; 50 or more tasks also earns
		// Complete50Tasks.
		if (numTasks >= Achievements.kVisitFriendCount)
		{
			earn(eType.Complete10Tasks, true);

			if (numTasks >= 50)
			{
				earn(eType.Complete50Tasks, true);
			}
		}

		// Runs before mBackFilling is cleared so its unforced earn calls still pass the guard.
		HandleNewlyStockedItem();
		mBackFilling = false;
	}
	#endregion

	#region Save/Load

	/// <summary>
	/// Writes to PlayerPrefs and ignores saveData. Keys are FriendsVisited0 to FriendsVisited9 and
	/// EarnedAchievements0 to EarnedAchievements73, with flags stored as 1 or 0.
	/// </summary>
	public void Save(SaveData saveData)
	{
		UnityEngine.PlayerPrefs.SetInt("DragonsIncubated", mDragonsIncubated);
		UnityEngine.PlayerPrefs.SetInt("DenizensDelivered", mDenizensDelivered);
		UnityEngine.PlayerPrefs.SetInt("CoinsEarned", mCoinsEarned);
		UnityEngine.PlayerPrefs.SetInt("GemsEarned", mGemsEarned);

		for (var i = 0; i < mFriendsVisited.Length; i++)
		{
			UnityEngine.PlayerPrefs.SetInt("FriendsVisited" + i, mFriendsVisited[i]);
		}
		
		for (var i = 0; i < mEarnedAchievements.Length; i++)
		{
			UnityEngine.PlayerPrefs.SetInt("EarnedAchievements" + i, mEarnedAchievements[i] ? 1 : 0);
		}
		
	}

	/// <summary>
	/// Mirror of Save. A missing key reads as 0 from PlayerPrefs.GetInt, which gives an empty
	/// friend slot or an unearned flag.
	/// </summary>
	public void LoadFromPlayerPrefs(SaveData saveData)
	{
		mDragonsIncubated = UnityEngine.PlayerPrefs.GetInt("DragonsIncubated");
		mDenizensDelivered = UnityEngine.PlayerPrefs.GetInt("DenizensDelivered");	
		mCoinsEarned = UnityEngine.PlayerPrefs.GetInt("CoinsEarned");
		mGemsEarned = UnityEngine.PlayerPrefs.GetInt("GemsEarned");

		for (var i = 0; i < mFriendsVisited.Length; i++)
		{
			mFriendsVisited[i] = UnityEngine.PlayerPrefs.GetInt("FriendsVisited" + i);
		}
		
		for (var i = 0; i < mEarnedAchievements.Length; i++)
		{
			mEarnedAchievements[i] =  UnityEngine.PlayerPrefs.GetInt("EarnedAchievements" + i) == 1 ? true : false;
		}
	}
	
	/// <summary>
	/// Reads fields in a fixed order: dragons, then, unless the save is IsVersion100, denizens,
	/// coins, gems, the friend array and the flag array. That order must match the writer.
	/// </summary>
	public void Load(SaveData saveData)
	{
		mDragonsIncubated = saveData.ReadData_Int();

		if (saveData.IsVersion100 == false)
		{
			mDenizensDelivered = saveData.ReadData_Int();
			mCoinsEarned = saveData.ReadData_Int();
			mGemsEarned = saveData.ReadData_Int();
			saveData.ReadData_Int(ref mFriendsVisited);

			if (saveData.VersionNumber < 27)
			{
				// These saves hold 48 flags; slots 48 to 73 are set to false and then re-derived
				// by the back-fill.
				bool[] achievements = new bool[kAchievementCount_SaveVersion1_2_0];
				saveData.ReadData_Bool(ref achievements);
				for (int idx = 0; idx < mEarnedAchievements.Length; ++idx)
				{
					if (idx < achievements.Length)
					{
						mEarnedAchievements[idx] = achievements[idx];
					}
					else
					{
						mEarnedAchievements[idx] = false;
					}
				}

				achievements = null;
				CheckForPreviouslyEarnedAchievements();

				// Schedules an autosave so the upgraded flags get written in the current layout.
				SaveManager.ScheduleAutoSave();
			}
			else
			{
				saveData.ReadData_Bool(ref mEarnedAchievements);
			}
		}

        // Runs on every load, including IsVersion100 saves, logging lifetime gems, coins and the
        // current floor depth.
        CFlurry.LogCustomEvent("LifetimeCurrency", mGemsEarned.ToString(),  mCoinsEarned,FloorManager.instance.GetFloorDepth()); 
	}
	#endregion

	#region Private variables

	/// <summary>
	/// Number of achievement flags stored by saves with version number below 27.
	/// </summary>
	private const int kAchievementCount_SaveVersion1_2_0 = 48;

	private int mDragonsIncubated;
	private int mDenizensDelivered;
	private int mCoinsEarned;
	private int mGemsEarned;

	/// <summary>
	/// Distinct friend IDs visited, filled from index 0; 0 means empty.
	/// </summary>
	private int[] mFriendsVisited = new int[kVisitFriendCount];
	private bool[] mEarnedAchievements = new bool[(int)eType.Count];
	/// <summary>
	/// True only during CheckForPreviouslyEarnedAchievements; earn checks it.
	/// </summary>
	private bool mBackFilling = false;
	#endregion

	#region Constants

	/// <summary>
	/// Also used as the ten-task threshold in the back-fill.
	/// </summary>
	public const int kVisitFriendCount = 10;
	#endregion
}
