using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Main save/load class.  Handles reading and writing raw data (ints, floats, bools, and strings)
/// </summary>
public class SaveData : MonoBehaviour
{
	#region Version Constants

	/// <summary>
	/// Version values only grow. Loading compares them with &lt; and &gt;=, so a new version needs
	/// a higher number than every earlier one. Values of 200 and above mark PlayerPrefs saves;
	/// lower values mark file saves.
	/// </summary>
	private const int kVersion_1_0_0 = 9;	// earliest version possible
	private const int kVersion_1_1_0 = 24;	// released in 1.1.0
	public const int kVersion_1_2_0 = 25;	// given decimer value 0.z where z values begin at 0 for full feature release, subsequent update bump
	private const int kVersion_1_3_0 = 26;	// given decimer value 0.z where z values begin at 0 for full feature release, subsequent update bump
	public const int kVersion_1_3_1 = 27;	// given decimer value 0.z where z values begin at 0 for full feature release, subsequent update bump
	public const int kVersion_1_3_2 = 28;	// given decimer value 0.z where z values begin at 0 for full feature release, subsequent update bump
	public const int kVersion_2_0_0 = 200;  // given decimal values 0.x.y where x = major release and y = minor release/subsequent updates
	private const int kVersionNumber = kVersion_2_0_0;

	private const int kMinSaveFileSize = 32 * 1024;		// 32 K

	/// <summary>
	/// The length of both the symbol and the stored hash key, equal to the MD5 digest size.
	/// </summary>
	private const int kDataSymbolSize = 16;

	#endregion

	#region Key Constants

	// Global
	public const string VERSION_NUMBER_KEY = "SaveDataVersionNumber";
	public const string SAVE_TIME_1of2_KEY = "SaveTime_1of2";
	public const string SAVE_TIME_2of2_KEY = "SaveTime_2of2";
	public const string MUSIC_VOLUME_KEY = "MusicVolume";
	public const string SFX_VOLUME_KEY = "SfxVolume";
	public const string SOFT_MONEY_KEY = "SoftCurrency";
	public const string HARD_MONEY_KEY = "HardCurrency";
	public const string NUM_GEMS_PURCHASED_KEY = "NumGemsPurchased";
	public const string NUM_COINS_PURCHASED_KEY = "NumCoinsPurchased";
	public const string TIME_PAUSED_1of2_KEY = "TimePaused_1of2";
	public const string TIME_PAUSED_2of2_KEY = "TimePaused_2of2";
	public const string TAX_BONUS_LEVEL_KEY = "TaxBonusLevel";
	public const string ELEVATOR_LEVEL_KEY = "ElevatorLevel";
	public const string PRINCESS_NAME_KEY = "PrincessName";
	public const string CASTLE_NAME_KEY = "CastleName";
	public const string SPECIAL_FLOORS_BUILT_KEY = "SpecialFloorsBuilt";
	public const string TUTORIAL_FLAGS_KEY = "TutorialFlags";
	public const string ALLOW_NOTIFICATIONS_KEY = "AllowNotifications";
	public const string FLOOR_COUNT_WHEN_SPECIAL_FLOOR_BUILT_KEY = "FloorCountWhenSpecialFloorBuilt";
	public const string NUM_COMPLETED_TASKS_KEY = "NumCompletedTasks";
	public const string NUM_TASK_BONUSES_AWARDED_TODAY_KEY = "NumTaskBonusesAwardedToday";
	public const string NUM_TASK_COLLECTIBLES_AWARDED_SINCE_BUILT_FLOOR_KEY = "NumTaskCollectiblesAwardedSinceBuiltFloor";
	public const string LAST_FLOOR_UPGRADE_PR_1of2_KEY = "LastFloorUpgradePR_1of2";
	public const string LAST_FLOOR_UPGRADE_PR_2of2_KEY = "LastFloorUpgradePR_2of2";
	public const string LAST_INCUBATOR_PR_1of2_KEY = "LastIncubatorPR_1of2";
	public const string LAST_INCUBATOR_PR_2of2_KEY = "LastIncubatorPR_2of2";
	public const string FIRST_APP_USE_TIME_1of2_KEY = "FirstAppUseTime_1of2";
	public const string FIRST_APP_USE_TIME_2of2_KEY = "FirstAppUseTime_2of2";
	public const string LAST_FLOOR_BUILT_TIME_1of2_KEY = "LastFloorBuiltTime_1of2";
	public const string LAST_FLOOR_BUILT_TIME_2of2_KEY = "LastFloorBuiltTime_2of2";
	public const string ELEVATOR_START_TIME_1of2_KEY = "ElevatorStartTime_1of2";
	public const string ELEVATOR_START_TIME_2of2_KEY = "ElevatorStartTime_2of2";
	public const string DOOR_KNOCK_START_TIME_1of2_KEY = "DoorKnockStartTime_1of2";
	public const string DOOR_KNOCK_START_TIME_2of2_KEY = "DoorKnockStartTime_2of2";
	public const string GWALLET_MONEY_KEY = "GWalletMoney";
	public const string NUM_LAUNCH_KEY = "NumLaunch";


	// Floors
	public const string NUM_FLOORS_KEY = "NumFloors";
	/// <summary>
	/// Per-entry keys are prefixes completed with the entry index. For example, FLOOR_TYPE_KEY + 2
	/// gives "FloorTypeAtFloorIndex_2".
	/// </summary>
	public const string FLOOR_TYPE_KEY = "FloorTypeAtFloorIndex_";
	public const string FLOOR_INDEX_KEY = "FloorEntryIndexAtFloorIndex_";
	public const string FLOOR_SAVE_VAL_KEY = "FloorSaveValAtFloorIndex_";
	public const string FLOOR_FORCED_NEXT_KNOCKER_TYPE_KEY = "ForcedNextKnockerTypeAtFloorIndex_";
	public const string FLOOR_FORCED_NEXT_KNOCKER_SUBTYPE_KEY = "ForcedNextKnockerSubTypeAtFloorIndex_";
	public const string FLOOR_FORCED_NEXT_KNOCKER_VIP_ABILITY_KEY = "ForcedNextKnockerVipAbilityAtFloorIndex_";
	public const string FLOOR_FORCED_NEXT_KNOCKER_TYPE_COUNT_KEY = "ForcedNextKnockerTypeCountAtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_BUILT_TYPE_KEY = "FloorConstructionBuiltTypeAtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_BUILT_INDEX_KEY = "FloorConstructionBuiltIndexAtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_MIN_TO_BUILD_KEY = "FloorConstructionMinToBuildAtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_MIN_SHAVED_BY_DWARF_KEY = "FloorConstructionMinShavedByDwarfAtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_TIME_STARTED_1of2_KEY = "FloorConstructionTimeStarted_1of2_AtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_TIME_STARTED_2of2_KEY = "FloorConstructionTimeStarted_2of2_AtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_TIME_COMPLETED_1of2_KEY = "FloorConstructionTimeCompleted_1of2_AtFloorIndex_";
	public const string FLOOR_CONSTRUCTION_TIME_COMPLETED_2of2_KEY = "FloorConstructionTimeCompleted_2of2_AtFloorIndex_";
	public const string FLOOR_LOBBY_LOAD_PRINCESS_KEY = "FloorLobbyLoadPrincessAtFloorIndex_";
	public const string FLOOR_INCUBATOR_GOT_FREE_EGG_KEY = "FloorIncubatorGotFreeEggAtFloorIndex_";
	public const string FLOOR_INCUBATOR_MANAGER_STATE_KEY = "FloorIncubatorManagerStateAtFloorIndex_";
	public const string FLOOR_INCUBATOR_MANAGER_TIMER_KEY = "FloorIncubatorManagerTimerAtFloorIndex_";
	public const string FLOOR_PRODUCT_ARRAY_INDEX_KEY = "_AndArrayIndex_";
	public const string FLOOR_PRODUCT_STATE_KEY = "FloorProductStateAtFloorIndex_";
	public const string FLOOR_PRODUCT_NUM_STOCKED_KEY = "FloorProductNumStockedAtFloorIndex_";
	public const string FLOOR_PRODUCT_MAX_STOCKED_KEY = "FloorProductMaxStockedAtFloorIndex_";
	public const string FLOOR_PRODUCT_TIME_TILL_NEXT_SALE_KEY = "FloorProductTimeTillNextSaleAtFloorIndex_";
	public const string FLOOR_PRODUCT_TIME_STOCKED_1of2_KEY = "FloorProductTimeStocked_1of2_AtFloorIndex_";
	public const string FLOOR_PRODUCT_TIME_STOCKED_2of2_KEY = "FloorProductTimeStocked_2of2_AtFloorIndex_";
	public const string FLOOR_PRODUCT_NUM_TIMES_ITEM_HAS_BEEN_STOCKED_KEY = "FloorProductNumTimesItemHasBeenStockedAtFloorIndex_";

	// Princess
	public const string PRINCESS_FLAG_KEY = "PrincessFlag";
	public const string PRINCESS_TASK_STATE_KEY = "PrincessTaskState";
	public const string PRINCESS_NEXT_TASK_REAL_TIME_1of2_KEY = "PrincessNextTaskRealTime_1of2";
	public const string PRINCESS_NEXT_TASK_REAL_TIME_2of2_KEY = "PrincessNextTaskRealTime_2of2";
	public const string PRINCESS_NEXT_TASK_GAME_TIME_KEY = "PrincessNextTaskGameTime";

	// Tutorial
	public const string TUTORIAL_STATE_KEY = "TutorialState";

	// Citizens
	public const string NUM_CITIZENS_KEY = "NumCitizens";
	public const string CITIZEN_TYPE_KEY = "CitizenTypeAtCitizenIndex_";
	public const string CITIZEN_TEXTURE_INDEX_KEY = "CitizenTextureIndexAtCitizenIndex_";
	public const string CITIZEN_TEXTURE_HUE_KEY = "CitizenTextureHueAtCitizenIndex_";
	public const string CITIZEN_TEXTURE_SAT_KEY = "CitizenTextureSatAtCitizenIndex_";
	public const string CITIZEN_TEXTURE_VAL_KEY = "CitizenTextureValAtCitizenIndex_";
	public const string CITIZEN_HEAD_INDEX_KEY = "CitizenHeadIndexAtCitizenIndex_";
	public const string CITIZEN_LIVE_FLOOR_NUM_KEY = "CitizenLiveFloorNumAtCitizenIndex_";
	public const string CITIZEN_VIP_TYPE_KEY = "CitizenVipTypeAtCitizenIndex_";
	public const string CITIZEN_VIP_ABILITY_KEY = "CitizenVipAbilityAtCitizenIndex_";
	public const string CITIZEN_WORK_FLOOR_NUMBER_KEY = "CitizenWorkFloorNumberAtCitizenIndex_";
	public const string CITIZEN_FIRST_NAME_KEY = "CitizenFirstNameAtCitizenIndex_";
	public const string CITIZEN_LAST_NAME_KEY = "CitizenLastNameAtCitizenIndex_";
	public const string CITIZEN_BIRTH_MONTH_KEY = "CitizenBirthMonthAtCitizenIndex_";
	public const string CITIZEN_BIRTH_DAY_KEY = "CitizenBirthDayAtCitizenIndex_";
	public const string CITIZEN_WORKER_TYPE_KEY = "CitizenWorkerTypeAtCitizenIndex_";
	public const string CITIZEN_PLACED_IN_DREAM_JOB_KEY = "CitizenPlacedInDreamJobAtCitizenIndex_";
	public const string CITIZEN_DREAM_JOB_TYPE_KEY = "CitizenDreamJobTypeAtCitizenIndex_";
	public const string CITIZEN_DREAM_JOB_INDEX_KEY = "CitizenDreamJobIndexAtCitizenIndex_";
	public const string CITIZEN_STAT_INDEX_KEY = "_AndStatIndex_";
	public const string CITIZEN_STATS_KEY = "CitizenStatAtCitizenIndex_";
	public const string CITIZEN_PET_TYPE_KEY = "CitizenPetTypeAtCitizenIndex_";
	public const string CITIZEN_PET_INDEX_KEY = "CitizenPetIndexAtCitizenIndex_";
	public const string CITIZEN_PET_STATE_KEY = "CitizenPetStateAtCitizenIndex_";
	public const string CITIZEN_PET_TIME_ACTIVATED_1of2_KEY = "CitizenPetTimeActivated_1of2_AtCitizenIndex_";
	public const string CITIZEN_PET_TIME_ACTIVATED_2of2_KEY = "CitizenPetTimeActivated_2of2_AtCitizenIndex_";

	// Achievements
	public const string ACHIEVE_DRAGONS_INCUBATED_KEY = "DragonsIncubated";
	public const string ACHIEVE_DENIZENS_DELIVERED_KEY = "DenizensDelivered";
	public const string ACHIEVE_COINS_EARNED_KEY = "CoinsEarned";
	public const string ACHIEVE_GEMS_EARNED_KEY = "GemsEarned";
	public const string ACHIEVE_FRIENDS_VISITED_KEY = "FriendsVisited";
	public const string ACHIEVE_EARNED_ACHIEVEMENTS_KEY = "EarnedAchievements";

	// Collectibles
	public const string COLLECTIBLES_NUM_FOUND_KEY = "CollectiblesNumFound";
	public const string COLLECTIBLES_SET_TO_EARN_FIRST_KEY = "CollectiblesSetToEarnFirst";
	public const string COLLECTIBLES_NUM_SETS_KEY = "CollectiblesNumSets";
	public const string COLLECTIBLES_SETS_KEY = "CollectiblesSetAtSetIndex_";
	public const string COLLECTIBLES_SET_NUM_COLLECTED_KEY = "_AndCollectionIndex_";
	public const string COLLECTIBLES_REWARD_TYPE_KEY = "CollectiblesRewardTypeAtSetIndex_";
	public const string COLLECTIBLES_REWARD_AMOUNT_KEY = "CollectiblesRewardAmountAtSetIndex_";
	public const string COLLECTIBLES_NUM_COMPLETED_KEY = "CollectiblesNumCompletedAtSetIndex_";

	// Bundle Packs
	public const string BUNDLEPACKS_EGG_0_NOTIFICATION_TIME_1of2_KEY = "BundlePacksEgg_0_NotificationTime_1of2";
	public const string BUNDLEPACKS_EGG_0_NOTIFICATION_TIME_2of2_KEY = "BundlePacksEgg_0_NotificationTime_2of2";
	public const string BUNDLEPACKS_EGG_1_NOTIFICATION_TIME_1of2_KEY = "BundlePacksEgg_1_NotificationTime_1of2";
	public const string BUNDLEPACKS_EGG_1_NOTIFICATION_TIME_2of2_KEY = "BundlePacksEgg_1_NotificationTime_2of2";
	public const string BUNDLEPACKS_PENDING_DRAGON_EGG_PURCHASE_KEY = "BundlePacksPendingDragonEggPurchase";
	public const string BUNDLEPACKS_PENDING_UNICORN_EGG_PURCHASE_KEY = "BundlePacksPendingUnicornEggPurchase";
	public const string BUNDLEPACKS_NUM_PACKS_KEY = "BundlePacksNumPacks";
	public const string BUNDLEPACKS_STATE_KEY = "BundlePacksStateAtBundleIndex_";
	public const string BUNDLEPACKS_END_TIME_1of2_KEY = "BundlePacksEndTime_1of2_AtBundleIndex_";
	public const string BUNDLEPACKS_END_TIME_2of2_KEY = "BundlePacksEndTime_2of2_AtBundleIndex_";
	public const string BUNDLEPACKS_PURCHASE_COUNT_KEY = "BundlePacksPurchaseCountAtBundleIndex_";

	public const string ZALVODOR_HARD_IAP1 = "argx1359459";

	#endregion


	// Internal member variables
	private int mSaveVersionNumber;
	private CanadaSave mCanadaSave;

	private BinaryWriter mBWriter;
	private BinaryReader mBReader;

	// 16 byte save data symbol.
	private readonly byte[] kDataSymbol = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

	/// <summary>
	/// Computes the MD5 hash for the byte buffer.
	/// </summary>
	private byte[] ComputeHash (byte[] buffer)
	{
		using (MD5CryptoServiceProvider mD5 = new MD5CryptoServiceProvider{}) {
			return mD5.ComputeHash (buffer);
		}
	}

	/// <summary>
	/// Validates the loaded hash key.
	/// </summary>
	private bool ValidateLoadedHashKey (MemoryStream memStream, long hashKeyStreamPos)
	{
		// Get the loaded hash key
		memStream.Seek (hashKeyStreamPos, SeekOrigin.Begin);
		// The stored key must equal the MD5 of the entire buffer as written, with the 16-byte
		// symbol in the key slot. MD5 yields 16 bytes, matching kDataSymbolSize, so the whole
		// digest is compared.
		var loadedHashKey = new byte[kDataSymbolSize];
		memStream.Read (loadedHashKey, 0, kDataSymbolSize);

		// Overwrite the loaded hash key with a 16 byte string constant
		memStream.Seek (hashKeyStreamPos, SeekOrigin.Begin);
		// Putting the symbol back restores the bytes that were hashed when the file was written.
		// Any other content in this slot changes the digest.
		memStream.Write (kDataSymbol, 0, kDataSymbolSize);

		// Compare loaded hash key with computed key (assuming the key constant is correctly in place
		byte[] computedHashKey = ComputeHash(memStream.GetBuffer ());
		// Stops at the first differing byte, and any mismatch rejects the file.
		var isValid = true;
		for (int i = 0; i < kDataSymbolSize; i++) {
			if (loadedHashKey[i] != computedHashKey[i]) {
				isValid = false;
				break;
			}
		}
		return isValid;
	}

	/// <summary>
	/// Saves the entire game.
	/// </summary>
	public void SaveGame (ref string filePath)
	{
		// Version number
		PlayerPrefs.SetInt (VERSION_NUMBER_KEY, kVersionNumber);

		// Save time
		DateTime timeNow = DateTime.Now;
		// PlayerPrefs holds only 32-bit ints, so the 64-bit ToBinary value is split, with the high
		// 32 bits in 1of2 and the low 32 bits in 2of2. Every _1of2/_2of2 key pair uses this
		// layout. For example, 0x0000000180000000 is stored as 1 and -2147483648.
		PlayerPrefs.SetInt (SAVE_TIME_1of2_KEY, (int)(timeNow.ToBinary () >> 32));
		PlayerPrefs.SetInt (SAVE_TIME_2of2_KEY, (int)(timeNow.ToBinary () & 0xffffffff));

		// Options menu settings
		PlayerPrefs.SetFloat (MUSIC_VOLUME_KEY, AudioManager.instance.MusicVolume);
		PlayerPrefs.SetFloat (SFX_VOLUME_KEY, AudioManager.instance.SFXVolume);

		PlayerPrefs.SetInt(ZALVODOR_HARD_IAP1, SaveManager.IsBaught);

		// The meat of it all
		PlayerData.instance.Save (this);
		SaveFloors ();
		SaveCitizens ();
		Achievements.instance.Save (this);
		CollectibleManager.instance.Save (this);
		BundlePackManager.instance.Save (this);

		// Save to Player Prefs to file system
		PlayerPrefs.Save();

		// Rotate old save file
		if (SaveManager.AutoSaveExists) {
			// Runs only after PlayerPrefs.Save, so the file saves are renamed with "_old" only
			// once the PlayerPrefs copy has been flushed.
			var pathToOldFile = SaveManager.AutoSavePath + "_old";
			File.Move (SaveManager.AutoSavePath, pathToOldFile);
		}

		// Rotate old backup file
		if (File.Exists(SaveManager.BackupSavePath)) {
			var pathToOldFile = SaveManager.BackupSavePath + "_old";
			File.Move (SaveManager.BackupSavePath, pathToOldFile);
		}
	}

	private void SaveFloors ()
	{
		List<Floor> floorList = FloorManager.instance.FloorList;
		int numFloors = floorList.Count;

		// Player prefs
		PlayerPrefs.SetInt (NUM_FLOORS_KEY, numFloors);

		// Loop thru complete floor list
		// Floors remaining in the floor list are still built and active
		for (int i = 0; i < numFloors; i++) {
			Floor floor = floorList [i];

			if ((bool)floor) {
				floor.Save (this, i);
			} 
		}
	}

	private void SaveCitizens ()
	{
		List<Citizen> citizenList = CitizenManager.instance.GetCitizenList ();
		int numCitizens = citizenList.Count;

		// Player prefs
		PlayerPrefs.SetInt (NUM_CITIZENS_KEY, numCitizens);

		// Loop thru complete Citizen list
		// Appear to still be alive are they are still in the list
		for (int i = 0; i < numCitizens; i++) {
			Citizen citizen = citizenList [i];

			citizen.Save (this, i);
		}
	}

	/// <summary>
	/// Loads the latest game from Player Prefs
	/// </summary>
	public IEnumerator LoadGameFromPlayerPrefs ()
	{
		SaveManager.IsLoadingSavedGame = true;
		SaveManager.DidLoadFail = false;

		// Load save file meta data
		// Load save time
		long time = ((long)PlayerPrefs.GetInt (SAVE_TIME_1of2_KEY)) << 32 | PlayerPrefs.GetInt (SAVE_TIME_2of2_KEY) &
		0xffffffff;
		// Masking the low half with 0xffffffff widens it to long without sign extension. For
		// example, a stored low int of -2147483648 becomes 0x80000000 instead of setting all 32
		// upper bits.
		DateTime saveTime = DateTime.FromBinary (time);

		// load options
		AudioManager.instance.MusicVolume = PlayerPrefs.GetFloat (MUSIC_VOLUME_KEY);
		AudioManager.instance.SFXVolume = PlayerPrefs.GetFloat (SFX_VOLUME_KEY);

		// Reads -1 when this key was never written.
		SaveManager.IsBaught = PlayerPrefs.GetInt (ZALVODOR_HARD_IAP1, -1);

		PlayerData.instance.LoadFromPlayerPrefs (this);
		// Order matters. PlayerData is loaded before the initial floors and the elevator are set
		// up, and every floor exists before citizens are read, because citizens look up their live
		// and work floors by number.
		FloorManager.instance.CreateInitialFloors ();
		PlayerData.instance.ConfigureElevator ();

		int numFloors = PlayerPrefs.GetInt (NUM_FLOORS_KEY);

		for (int i = 0; i < numFloors; i++) {
			// Floors below kUserFloorStart already exist after CreateInitialFloors and are only
			// filled in. The rest are created from the type and entry index stored under their own
			// index.
			if (i < FloorManager.kUserFloorStart) {
                Floor floor = FloorManager.instance.GetFloor(i);
                if (floor != null) {
                    floor.LoadFromPlayerPrefs(this, i);
                } else {
                    OnLoadFail();
                }
			} else {
				Floor.FloorType type = (Floor.FloorType)PlayerPrefs.GetInt (FLOOR_TYPE_KEY + i);
				int entryIndex = PlayerPrefs.GetInt (FLOOR_INDEX_KEY + i);
				Floor floor = FloorManager.instance.CreateFloor (type, entryIndex);
                if (floor != null) {
                    floor.LoadFromPlayerPrefs(this, i);
                } else {
                    OnLoadFail();
                }
			}

			// After the first floor, every fifth one (i = 5, 10, 15, …) unloads unused assets and
			// runs the GC. This spreads the cost over frames while many floors are being created.
			if (i > 0 && i % 5 == 0) {
                AsyncOperation async = Resources.UnloadUnusedAssets();
				yield return async;
				System.GC.Collect ();
			}
		}

		FloorManager.instance.UpdateFloorStats ();

		// One CitizenSaveData is reused for all citizens, and each LoadFromPlayerPrefs call
		// overwrites it for the next index.
		Citizen.CitizenSaveData citSaveData = new Citizen.CitizenSaveData ();
		int numCitizens = PlayerPrefs.GetInt (NUM_CITIZENS_KEY);

		for (int i = 0; i < numCitizens; i++) {
			citSaveData.LoadFromPlayerPrefs (this, i);

			Floor floor = FloorManager.instance.GetFloor (citSaveData.mLiveFloorNumber);
			if ((bool)floor) {
				switch (citSaveData.mType) {
				case CitizenManager.CitizenType.Worker:
					Citizen citizen = floor.MoveInNewCitizen (Floor.CitizenAddedMethod.Unspecified, citSaveData);

					if ((bool)citizen) {
						citizen.Load (citSaveData);

						// A work floor number of 0 means no job. A job is assigned only when that
						// floor is a ProductFloor. VIP entries are read but create nothing.
						if (citSaveData.mWorkFloorNumber != 0) {
							ProductFloor workFloor = FloorManager.instance.GetFloor (citSaveData.mWorkFloorNumber) as ProductFloor;
							if ((bool)workFloor) {
								citizen.worker.AssignJob (workFloor);
							}
						}
					}

					break;
				case CitizenManager.CitizenType.Pet:
					CitizenManager.instance.LoadPet (citSaveData);
					break;
				case CitizenManager.CitizenType.VIP:
					break;
				}
			} else {
                // A citizen whose live floor cannot be found fails the whole load.
                OnLoadFail();
			}
		}

		CitizenManager.instance.UpdatePetCount ();

		Achievements.instance.LoadFromPlayerPrefs (this);
		CollectibleManager.instance.LoadFromPlayerPrefs (this);
		BundlePackManager.instance.LoadFromPlayerPrefs (this);

		FloorManager.instance.ForceUnloadUnusedAssets ();

		int floorCount = FloorManager.instance.GetFloorCount ();

		// Some events occur on the start of a game (like the Tutorial).
		// We need to reset these events to the starting game state.
		Hud.instance.HandleGameEvent (new GameEventHandler.GameMessageBase (GameEventHandler.MessageID.BuiltAFloor));

		SaveManager.IsLoadingSavedGame = false;
		yield return null;
	}

	/// <summary>
	/// Analyzes the save version and determines if the save is readable
	/// Calls the current save load if reading a current save
	/// Calls the legacy save load if reading an old save
	/// </summary>
	public IEnumerator LoadGame (string filePath)
	{
		mSaveVersionNumber = PlayerPrefs.GetInt (VERSION_NUMBER_KEY, 0);

		// The version defaults to 0 when the key is absent, so a fresh install takes the legacy
		// branch and loads nothing if no autosave file exists. Versions equal to or above the
		// current one load from PlayerPrefs.
		if (mSaveVersionNumber >= kVersionNumber) { // current save version
			yield return StartCoroutine (LoadGameFromPlayerPrefs ());
		} else if (SaveManager.AutoSaveExists) { // old save version
			yield return StartCoroutine (LoadGameLegacy (filePath));
		}
		yield return null;
	}

	/// <summary>
	/// Loads the game legacy system file based save, used prior to save version 200.
	/// </summary>
	/// <returns>The game legacy.</returns>
	public IEnumerator LoadGameLegacy (string filePath)
	{
		if (!SaveManager.AutoSaveExists) {
			// save doesn't exist yet, return back to bootup to try again
			yield break;
		}

		SaveManager.IsLoadingSavedGame = true;
		SaveManager.DidLoadFail = false;

		// Handle loading from file on disk
		bool isCorrectSaveFile = false;
		bool usingBackupSave = false;

		// Runs at most twice. An empty autosave switches filePath to the backup once, and the
		// second pass accepts whatever it reads, even an empty file, whose tag loop then ends at
		// once.
		do {
			// Use FileStream object to read the entire file into memory
			// Once it's in memory, use MemoryStream object and BinaryReader object
			// to read in the save data types and values.
			using (FileStream fileStream = new FileStream (filePath, FileMode.Open, FileAccess.Read)) {
				byte[] fileBuffer = new byte[fileStream.Length];
				fileStream.Read (fileBuffer, 0, fileBuffer.Length);
				// Writable lets the hash check overwrite the key slot, and publiclyVisible lets
				// GetBuffer hand the whole buffer to MD5. Without either flag those calls throw.
				MemoryStream memoryStream = new MemoryStream (fileBuffer, 0, fileBuffer.Length, true, true);

				// Workaround: if we are currently trying to load the autosave file, and the autosave file is zero, then load our backup instead.
				// This is to work around the MemoryStream memory corruption issue.
				using (mBReader = new BinaryReader (memoryStream)) {
					if (!usingBackupSave && mBReader.BaseStream.Length == 0) {
						filePath = SaveManager.BackupSavePath;
						usingBackupSave = true;
					} else {
						isCorrectSaveFile = true;

						// Each loaded data section is tagged, starting with "ver" or Version
						while (mBReader.BaseStream.Position < mBReader.BaseStream.Length) {
							string tag = mBReader.ReadString ();

							if (tag == "ver") { // version tag
								mSaveVersionNumber = mBReader.ReadInt32 ();

								// IsVersion100 => mSaveVersionNumber == 9;
								if (mSaveVersionNumber != kVersionNumber) {
									// Version 1.0 saves go through CanadaSave for citizens and
									// dragons. Other versions below 1.1.0 stop tag reading here,
									// and the steps after the tag loop still run with whatever was
									// read.
									if (IsVersion100) {
										mCanadaSave = new CanadaSave ();
									} else if (mSaveVersionNumber < kVersion_1_1_0) {
										break; // no longer supported
									}
								}

								// Save file verification hash key check
								if (mSaveVersionNumber >= kVersion_1_2_0) {
									// From 1.2.0 on, the version is followed by the save time and
									// then the 16-byte hash key. The time is read here only to
									// move past it.
									DateTime saveTime = DateTime.FromBinary (ReadData_Long ());

									// check our hash ID
									long hashKeyPos = mBReader.BaseStream.Position;
									// ValidateLoadedHashKey works on the same stream this reader
									// uses. It rewrites the key slot in the buffer and leaves the
									// position at hashKeyPos + 16, which is exactly where the two
									// volume floats below start.
									var validHash = ValidateLoadedHashKey (memoryStream, hashKeyPos);
									if (!validHash) {
										// save file corrupt!
										Main.instance.SetLoadingPopupEnabled (false);
										Popup.CreateOK(GameText.GetString(GameText.ID.VisitFriendDungeonLoadFailure), null, false);
										SaveManager.IsLoadingSavedGame = false;
										// This break leaves only the tag loop. The file still
										// counts as the correct save, and the steps after the loop
										// still run.
										break;
									}
								}

								AudioManager.instance.MusicVolume = mBReader.ReadSingle ();
								AudioManager.instance.SFXVolume = mBReader.ReadSingle ();
							} else if (tag == "playerData") {
								PlayerData.instance.Load (this);
							} else if (tag == "floors") {
								FloorManager.instance.CreateInitialFloors ();
								PlayerData.instance.ConfigureElevator ();

								int numFloors = mBReader.ReadInt32 ();

								if (IsVersion100) { // this is to skip reading the tag "other shit" before "floor"
									SkipToNextFloorTag ();
								}

								for (int i = 0; i < numFloors; i++) {
									if (i < FloorManager.kUserFloorStart) {
										if (IsVersion100) {
											// Version 1.0 stores nothing for floors below
											// kUserFloorStart; those come from CreateInitialFloors
											// alone. This continue also skips the asset unloading
											// check for those indices.
											continue;
										}

										// Lobby and elevator
										Floor floor = FloorManager.instance.GetFloor (i);
                                        if (floor != null) {
											floor.Load (this);
										} else {
                                            OnLoadFail();
										}
									} else {
										// Each user floor must begin with a "floor" tag followed
										// by its type and entry index. Any other tag fails the
										// load.
										tag = mBReader.ReadString ();

										if (tag == "floor") {
											Floor.FloorType type = (Floor.FloorType)mBReader.ReadInt32 ();
											int entryIndex = mBReader.ReadInt32 ();
											Floor floor = FloorManager.instance.CreateFloor (type, entryIndex);

                                            if (floor != null) {
												floor.Load (this);
											} else {
                                                OnLoadFail();
											}
										} else {
                                            OnLoadFail();
										}
									}

									if (i > 0 && i % 5 == 0) {
                                        AsyncOperation async = Resources.UnloadUnusedAssets();
										yield return async;
										System.GC.Collect ();
									}
								}

								FloorManager.instance.UpdateFloorStats ();
							} else if (tag == "citizens") {
								Citizen.CitizenSaveData citSaveData = new Citizen.CitizenSaveData ();

								int numCitizens = mBReader.ReadInt32 ();

								for (int i = 0; i < numCitizens; i++) {
									tag = mBReader.ReadString ();

									if (tag == "citizen") {
										if (IsVersion100) {
											// For version 1.0 the shared CitizenSaveData is
											// replaced by the one CanadaSave builds.
											citSaveData = mCanadaSave.LoadCitizen (this);
										} else {
											citSaveData.Load (this);
										}

										Floor floor = FloorManager.instance.GetFloor (citSaveData.mLiveFloorNumber);
										if ((bool)floor) {
											switch (citSaveData.mType) {
											case CitizenManager.CitizenType.Worker:

												Citizen citizen = floor.MoveInNewCitizen (Floor.CitizenAddedMethod.Unspecified, citSaveData);
												if ((bool)citizen) {
													citizen.Load (citSaveData);

													if (citSaveData.mWorkFloorNumber != 0) {
														ProductFloor workFloor =
                                                            FloorManager.instance.GetFloor (citSaveData.mWorkFloorNumber) as
														ProductFloor;
														if ((bool)workFloor) {
                                                            citizen.worker.AssignJob(workFloor);
														}
													}
												}

												break;
											case CitizenManager.CitizenType.Pet:
												CitizenManager.instance.LoadPet (citSaveData);
												break;
											case CitizenManager.CitizenType.VIP:
												break;
											}
										} else {
                                            OnLoadFail();
										}
									}
								}

								CitizenManager.instance.UpdatePetCount ();

								if (IsVersion100) {
									mCanadaSave.HandleDragonCitizens ();
								}
								// citizens created in v1.0 have residence but they are lost on save.
								// need to count up the number of dragons that live in residences to make sure
								// there are no lingering dragon incubators built
							} else if (tag == "achievementData") {
								Achievements.instance.Load (this);
							} else if (tag == "collectibles") {
								CollectibleManager.instance.Load (this);
							} else if (tag == "bundlePackData") {
								BundlePackManager.instance.Load (this);
							} else if (tag == "end") {
								break;
							}
						}

						mBReader.Close ();
						// Clearing mCanadaSave ends the 1.0 conversion state, and
						// SetNumIcubatingEggs has no effect after this.
						mCanadaSave = null;

						// Not all terrain tiles are loaded, so unload assets that may not be needed
						// Also may have unbuilt floors and products that were not used
						FloorManager.instance.ForceUnloadUnusedAssets ();
					}
				}
			}
		} while(!isCorrectSaveFile);

		int floorCount = FloorManager.instance.GetFloorCount ();

		if (IsVersion100) {
			SaveManager.ScheduleAutoSave ();

			// Runs after the do loop, so the tutorial flag is set only once all floors from the
			// file exist.
			if (floorCount > 3) { // lobby + elevator
				PlayerData.instance [PlayerData.TutorialFlag.TutorialStarted] = true;
			}
		}

		// Some events occur on the start of a game (like the Tutorial).
		// We need to reset these events to the starting game state.
		Hud.instance.HandleGameEvent (new GameEventHandler.GameMessageBase (GameEventHandler.MessageID.BuiltAFloor));

		SaveManager.IsLoadingSavedGame = false;
		yield return null;
	}

	private void OnLoadFail()
    {
		// Stops every coroutine started on this component, including the loader that reported the
		// failure.
		StopAllCoroutines ();

		if (SaveManager.AutoSaveExists) {
			var newFilePath = SaveManager.AutoSavePath + "_bad";
			// The autosave is copied to "_bad" so the failing data is kept, replacing any earlier
			// copy.
			File.Copy (SaveManager.AutoSavePath, newFilePath, true);
		}
		SaveManager.DidLoadFail = true;
		SaveManager.IsLoadingSavedGame = false;
	}

	/// <summary>
	/// Determines whether the specified file is a valid version.
	/// </summary>
	public static bool IsValidateSaveVersion (string filePath)
	{
		bool retVal = false;

		if (File.Exists (filePath)) {
			using (FileStream fileStream = new FileStream (filePath, FileMode.Open, FileAccess.Read)) {
				using (BinaryReader reader = new BinaryReader (fileStream)) {
					string tag = reader.ReadString ();

					if (tag == "ver") { // version tag
						int loadedVersionNumber = reader.ReadInt32 ();

						// Accepts 1.1.0 and later only, so a version 1.0 file, which
						// LoadGameLegacy can read, is reported invalid here. Returns false when
						// the file is absent or does not start with a "ver" tag.
						if (loadedVersionNumber >= kVersion_1_1_0) {
							retVal = true;
						}
					}
				}
			}
		}

		return retVal;
	}

	/// <summary>
	/// Reflects the version of the last load. LoadGame sets it from PlayerPrefs, and a legacy load
	/// replaces it with the file's "ver" value.
	/// </summary>
	public bool IsVersion100 {
		get {
			return mSaveVersionNumber == kVersion_1_0_0;
		}
	}

	public bool IsVersionGreaterOrEqual130 {
		get {
			return mSaveVersionNumber >= kVersion_1_3_0;
		}
	}

	public int VersionNumber {
		get {
			return mSaveVersionNumber;
		}
	}

	#region Write

	/// <summary>
	/// Writer helpers do nothing when no writer is set.
	/// </summary>
	public void WriteData (bool value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (ref bool[] array)
	{
		if (mBWriter != null) {
			for (int i = 0; i < array.Length; i++) {
				mBWriter.Write (array [i]);
			}
		}
	}

	public void WriteData (ref int[] array)
	{
		if (mBWriter != null) {
			for (int i = 0; i < array.Length; i++) {
				mBWriter.Write (array [i]);
			}
		}
	}

	public void WriteData (char value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (short value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (int value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (float value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (long value)
	{
		if (mBWriter != null) {
			mBWriter.Write (value);
		}
	}

	public void WriteData (string text)
	{
		if (mBWriter != null) {
			mBWriter.Write (text);
		}
	}

	#endregion

	#region Read

	/// <summary>
	/// Reader helpers return the type's default, without touching any stream, when no reader is
	/// set.
	/// </summary>
	public bool ReadData_Bool ()
	{
		bool retVal = false;

		if (mBReader != null) {
			retVal = mBReader.ReadBoolean ();
		}

		return retVal;
	}

	/// <summary>
	/// Reads exactly array.Length values into the caller's array, so the array must be sized to the
	/// count that was written.
	/// </summary>
	public void ReadData_Bool (ref bool[] array)
	{
		if (mBReader != null) {
			for (int i = 0; i < array.Length; i++) {
				array [i] = mBReader.ReadBoolean ();
			}
		}
	}

	/// <summary>
	/// Same rule as the bool overload: the array length decides how many ints are read.
	/// </summary>
	public void ReadData_Int (ref int[] array)
	{
		if (mBReader != null) {
			for (int i = 0; i < array.Length; i++) {
				array [i] = mBReader.ReadInt32 ();
			}
		}
	}

	public char ReadData_Char ()
	{
		char retVal = '\0';

		if (mBReader != null) {
			retVal = mBReader.ReadChar ();
		}

		return retVal;
	}

	public short ReadData_Short ()
	{
		short retVal = 0;

		if (mBReader != null) {
			retVal = mBReader.ReadInt16 ();
		}

		return retVal;
	}

	public int ReadData_Int ()
	{
		int retVal = 0;

		if (mBReader != null) {
			retVal = mBReader.ReadInt32 ();
		}

		return retVal;
	}

	public long ReadData_Long ()
	{
		long retVal = 0;

		if (mBReader != null) {
			retVal = mBReader.ReadInt64 ();
		}

		return retVal;
	}

	public float ReadData_Float ()
	{
		float retVal = 0f;

		if (mBReader != null) {
			retVal = mBReader.ReadSingle ();
		}

		return retVal;
	}

	public String ReadData_String ()
	{
		String retVal = String.Empty;

		if (mBReader != null) {
			retVal = mBReader.ReadString ();
		}

		return retVal;
	}

	#endregion

	/// <summary>
	/// Does something only during a version 1.0 legacy load, while mCanadaSave exists.
	/// </summary>
	public void SetNumIcubatingEggs (int numEggs)
	{
		if (mCanadaSave != null) {
			mCanadaSave.AddDragonEggs (numEggs);
		}
	}

	/// <summary>
	/// Scans for the next "floor" string. BinaryReader prefixes each string with its 7-bit encoded
	/// length, so a 5-character string starts with the byte 5.
	/// </summary>
	private void SkipToNextFloorTag ()
	{
		long oldPosition = mBReader.BaseStream.Position;
		int tries = 80;

		do {
			int stringSize = mBReader.PeekChar ();
			if (stringSize == 5) {
				long tempPosition = mBReader.BaseStream.Position;
				string testString = mBReader.ReadString ();

				if (testString == "floor") {
					// back to before we read string
					mBReader.BaseStream.Position = tempPosition;
					return;
				} else {
					// back to after we skipped first character of the string
					mBReader.BaseStream.Position = tempPosition + 1;
				}
			} else {
				// Advances by one character, which may be more than one byte.
				stringSize = mBReader.ReadChar ();
			}
		} while(--tries > 0);

		// After 80 tries without a match, the reader goes back to where the scan began.
		mBReader.BaseStream.Position = oldPosition;
	}
}
