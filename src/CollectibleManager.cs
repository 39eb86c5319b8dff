/*
 * Tracks progress through a fixed list of collectible sets, each with five slots, and refers to
 * one collectible by a flat ID equal to setIndex * 5 + slot. A lazily created singleton builds one
 * CollectibleSet per CollectibleType entry, then InitDynamicData loads each set's data and scales
 * its reward modifier by relative set weight. RandomCollectible picks an ID. MarkCollectibleEarned
 * splits the ID back into set and slot, updates the set, and raises the tutorial, completion
 * dialogs and achievements. A first completion can build a floor that OnPopupOK pans to before the
 * set's reward is applied. State is written either to PlayerPrefs or to a SaveData stream.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CollectibleManager
{
	/// <summary>
	/// The enum order doubles as the index into mCollectibleSets and into CreatePowerFloor's
	/// ten-entry tables; Num is the set count, not a set.
	/// </summary>
	public enum CollectibleType
	{
		SmugglerDen = 0,
		Rumplestiltskin,
		Rainbow,
		CountingHouse,
		Goosie,
		Fireworks,
		Wonka,
		Midas,
		Magic,
		Alchemy,
		Num
	}
	
	/// <summary>
	/// Rare draws only from uncollected slots 3 and 4 across all sets; the other values are passed
	/// on to CollectibleSet.RandomCollectible.
	/// </summary>
	public enum RandomType
	{
		Guaranteed = 0,
		Risky,
		Rare,
	}
	
	static private CollectibleManager s_instance = null;
	
	/// <summary>
	/// Counts every earned collectible, duplicates included; it gates the first-collectible
	/// tutorial and the 5 and 25 achievements.
	/// </summary>
	private int mNumCollectiblesFound = 0;
	/// <summary>
	/// A set index in [0, Num) that gets a 50% pull until it has been completed once; loading
	/// overwrites the random pick.
	/// </summary>
	private int mSetToEarnFirst = 0;
	public CollectibleSet[] mCollectibleSets = new CollectibleSet[(int)CollectibleType.Num];
	
	
	public CollectibleManager()
	{
		// The integer Random.Range excludes its max, so this yields 0 to 9 for the ten sets.
		mSetToEarnFirst = UnityEngine.Random.Range(0, ((int)CollectibleType.Num));
		
		for (CollectibleType set = CollectibleType.SmugglerDen; set < CollectibleType.Num; set++)
		{
			mCollectibleSets[(int)set] = new CollectibleSet();
		}
	}
	
	static public CollectibleManager instance
	{
		get {
			if (s_instance == null)
			{
				s_instance = new CollectibleManager();
				s_instance.InitDynamicData(false);
			}
			
			return s_instance;
		}
	}
	
	/// <summary>
	/// Runs in two passes. The first initializes each set that has data and finds the smallest
	/// SetWeight among them. The second sets each nonzero-weight set's modifier to min / own
	/// weight. For example, weights 20 and 50 give modifiers 1.0 and 0.4, so heavier sets pay less.
	/// If no data is found, the minimum stays 10000.
	/// </summary>
	public void InitDynamicData(bool resetState)
	{
		float minSetWeight = 10000f;
		for (CollectibleType set = CollectibleType.SmugglerDen; set < CollectibleType.Num; set++)
		{
			// The key is the enum name plus "Key". An offset of -1 stops a numeric suffix from
			// being appended.
			CollectibleInfo info = DynamicValueGrabber.instance.GetDynamicCollectibleInfo(set.ToString() + "Key", "Collectibles", -1);
			if (info != null)
			{
				mCollectibleSets[(int)set].Init(info, resetState);
				
				float setWeight = mCollectibleSets[(int)set].SetWeight();
				if (setWeight < minSetWeight)
				{
					minSetWeight = setWeight;
				}
			}
		}
		
		for (CollectibleType set = CollectibleType.SmugglerDen; set < CollectibleType.Num; set++)
		{
			float setWeight = mCollectibleSets[(int)set].SetWeight();
			if (setWeight != 0)
			{
				mCollectibleSets[(int)set].mRewardModifier = minSetWeight / setWeight;
			}
		}
	}
	
	/// <summary>
	/// In the Rare case, if no slot 3 or 4 is left open anywhere, it falls back to Guaranteed.
	/// Otherwise it takes the highest-priority set, or a set chosen by set weight. Then a coin flip
	/// may override the choice with mSetToEarnFirst.
	/// </summary>
	public int RandomCollectible(RandomType type)
	{
		if (type == RandomType.Rare)
		{
			List<int> possibleRares = new List<int>();
			List<int> possibleRareWeights = new List<int>();
			
			int collectionIndex = 0;
			foreach (CollectibleSet set in mCollectibleSets)
			{
				for (int i=3; i<5; i++)
				{
					if (set.mCollectedCount[i] == 0)
					{
						// For example, set 2 slot 4 gives ID 14.
						int possibleIndex = (collectionIndex * 5) + i;
						possibleRares.Add(possibleIndex);
						possibleRareWeights.Add(set.mWeights[i]);
					}
				}
				
				collectionIndex++;
			}
			
			if (possibleRares.Count == 0)
			{
				return RandomCollectible(RandomType.Guaranteed);
			}
			else
			{
				int[] weights = possibleRareWeights.ToArray();
				// The two lists are appended together, so the chosen weight index also indexes
				// possibleRares.
				int index = RandomUtils.WeightedChoice(ref weights);
				int result = possibleRares[index];
				
				return result;
			}
		}
		else
		{
			// find out what we want to give them
			int collectionIndex = GetPriorityCollectible();
			if (collectionIndex == -1)
			{
				int[] setWeights = new int[mCollectibleSets.Length];
				for (int i=0; i<mCollectibleSets.Length; i++)
				{
					setWeights[i] = mCollectibleSets[i].SetWeight();
				}
				
				collectionIndex = RandomUtils.WeightedChoice(ref setWeights);
			}
			
			// Range(0, 2) returns 0 or 1. This override can also replace a priority set, and it
			// forces a guaranteed pick.
			if (mCollectibleSets[mSetToEarnFirst].mNumCompleted == 0 && UnityEngine.Random.Range(0, 2) == 0)
			{
				collectionIndex = mSetToEarnFirst;
				type = RandomType.Guaranteed;
			}
			
			// pick them a collectible out of that set
			CollectibleSet set = mCollectibleSets[collectionIndex];
			int result = set.RandomCollectible(type);
			
			// The set's result is a slot from 0 to 4, combined into the flat ID.
			return (collectionIndex * 5) + result;
		}
	}
	
	public bool MarkCollectibleEarned(int collectibleID)
	{
		// For example, ID 23 gives set 4, slot 3.
		int setIndex = collectibleID / 5;
		int collectibleIndex = collectibleID % 5;
		
		return MarkCollectibleEarned(setIndex, collectibleIndex);
	}

	/// <summary>
	/// The tutorial check runs before the counter increments, so it fires only on the very first
	/// collectible. When the set reports true, a completion dialog is shown and the reward is
	/// applied on OK; otherwise only an autosave is scheduled.
	/// </summary>
	public bool MarkCollectibleEarned(int setIndex, int collectibleIndex)
	{
		CollectibleSet set = mCollectibleSets[setIndex];
		
		bool addedToSet = set.AddCollectibleToSet(collectibleIndex);
		
		if (mNumCollectiblesFound == 0)
		{
			// bring up the tutorial popup
			Popup.CreatePurchaseReminderSlideInMenu(GameText.GetString(GameText.ID.TutorialCollectibles),
				GameText.GetString(GameText.ID.TutorialCollectiblesButton),
				null, OnPopup_FirstCollectible, Popup.PopupType.OKWithGeneralButton, Popup.BannerMenuType.Collectibles);
		}
		
		CFlurry.LogCustomEvent("CollectibleEarned", set.mDisplayName + ": " + collectibleIndex, set.mNumCompleted, FloorManager.instance.GetFloorDepth());

		if (addedToSet)
		{
			// The set's completion count is already updated here, so 1 means this is the first
			// completion.
			bool firstCompletion = (set.mNumCompleted == 1);
			
			int rewardAmount = set.ModifiedRewardAmount;
			GameText.ID message = GameText.ID.Collectible_FirstCompletion;
			if (!firstCompletion)
			{
				if (set.GetRewardType == CollectibleSet.RewardType.Coins)
				{
					message = GameText.ID.Collectible_CompletionCoin;
				}
				else
				{
					message = GameText.ID.Collectible_CompletionGem;
				}
			}
			
			Popup popup = Popup.CharacterDialog(GameText.BuildString(message, GameText.GetString(set.mDisplayName), rewardAmount),
				OnPopupOK, Popup.CharacterDialogID.Jester);
			
			popup.mStinger = MusicManager.StingerID.CollectionComplete;
			popup.mLaunchFireworks = true;
			// Carries the set index so OnPopupOK can find the set to reward.
			popup.mPopupParameter = setIndex;
			
			if (firstCompletion)
			{
				MusicManager.instance.PlayerStinger(MusicManager.StingerID.FloorComplete);
				Achievements.instance.earn(Achievements.eType.Complete1CollectibleSet);
				// This is null when that floor was already built, and OnPopupOK then skips the
				// pan.
				popup.mPopupFloorParameter = CreatePowerFloor(setIndex);
			}
		}
		else
		{
			SaveManager.ScheduleAutoSave();
		}
		
		mNumCollectiblesFound++;
		// Exact equality makes each achievement fire once, as the count reaches 5 and 25.
		if (mNumCollectiblesFound == 5)
		{
			Achievements.instance.earn(Achievements.eType.Obtain5Collectibles);
		}
		else if (mNumCollectiblesFound == 25)
		{
			Achievements.instance.earn(Achievements.eType.Obtain25Collectibles);
		}

		return addedToSet;
	}

	/// <summary>
	/// Returns the priority-flagged set with the highest Priority, or -1 if there is none. Because
	/// the test is a strict &gt;, ties keep the lowest index, and only a Priority above -1 can win.
	/// </summary>
	int GetPriorityCollectible()
	{
		int result = -1;
		
		List<int> priorityList = new List<int>();
		
		int collectionIndex = 0;
		foreach (CollectibleSet set in mCollectibleSets)
		{
			if (set.IsPriorityCollectible)
			{
				priorityList.Add(collectionIndex);
			}
			
			collectionIndex++;
		}
		
		if (priorityList.Count > 0)
		{
			int highestPriority = -1;
			for (int i=0; i<priorityList.Count; i++)
			{
				int priorityIndex = priorityList[i];
				if (mCollectibleSets[priorityIndex].Priority > highestPriority)
				{
					highestPriority = mCollectibleSets[priorityIndex].Priority;
					result = priorityIndex;
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// A completed set counts all 5 slots; otherwise each slot with a nonzero count adds 1. For
	/// example, with ten sets, one completed set plus two slots in another gives 7 / 50 = 0.14.
	/// </summary>
	public float GetPercentComplete()
	{
		int numCollectibles = 0;
		for (int i=0; i<mCollectibleSets.Length; i++)
		{
			if (mCollectibleSets[i].mNumCompleted > 0)
			{
				numCollectibles += 5;
			}
			else
			{
				for (int j=0; j<5; j++)
				{
					if (mCollectibleSets[i].mCollectedCount[j] > 0)
					{
						numCollectibles += 1;
					}
				}
			}
		}
		
		return (float)numCollectibles / (float)(mCollectibleSets.Length * 5);
	}

	void OnPopup_FirstCollectible(Popup popup)
	{
		new CollectibleMenu();
	}
	
	void OnPopupOK(Popup popup)
	{
		if (popup != null)
		{
			int setIndex = (int)popup.mPopupParameter;
			
			CollectibleSet set = mCollectibleSets[setIndex];
			// Only the first completion with a built floor resets the task counter, fires
			// BuiltAFloor and pans the camera; every completion dialog then applies the reward.
			if (set.mNumCompleted == 1 && popup.mPopupFloorParameter != null)
			{
				Floor floor = popup.mPopupFloorParameter;
				if (floor != null)
				{
					PlayerData.instance.NumTaskCollectiblesAwardedSinceBuiltFloor = 0;
					GameEventHandler.instance.HandleEvent(new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.BuiltAFloor));
					
					CameraScroll camScroll = UIHelper.instance.GetCameraScroll;
					camScroll.StartFloorPan(floor);
					Popup floorComplete = new Popup(((ProductFloor)floor).GetFloorConstructionCompleteDescription(),
						camScroll.OnPopup_EndFloorPan, null, Popup.PopupType.CharacterDialog, false, false);
					floorComplete.SetCharacterID(Popup.CharacterDialogID.Jester);
				}
			}
			
			set.ApplyReward();
		}
	}
	
	/// <summary>
	/// Both tables are indexed by set index. It fires FloorTypeSelected and then creates the floor,
	/// and returns null without acting when that type and style already exist.
	/// </summary>
	Floor CreatePowerFloor(int setIndex)
	{
		Floor.FloorType[] FLOORTYPE_SEQUENCE = {
			Floor.FloorType.Service, Floor.FloorType.Retail, Floor.FloorType.Recreation, Floor.FloorType.Creative, Floor.FloorType.Food,
			Floor.FloorType.Retail, Floor.FloorType.Food, Floor.FloorType.Service, Floor.FloorType.Recreation, Floor.FloorType.Creative
		};
		
		int[] FLOORSTYLE_SEQUENCE = { 10, 9, 9, 10, 9, 11, 12, 11, 11, 11 };
		
		Floor.FloorType type = FLOORTYPE_SEQUENCE[setIndex];
		int style = FLOORSTYLE_SEQUENCE[setIndex];
		
		// Find a floor of that type and create it
		if (!FloorData.instance.HasFloorBeenBuilt(type, style))
		{
			// Mark this floor type selected
			{
				GameEventHandler.FloorTypeMsg floorTypeMsg = new GameEventHandler.FloorTypeMsg(GameEventHandler.MessageID.FloorTypeSelected, type, SpecialFloor.SpecialFloorType.Num, true);
				GameEventHandler.instance.HandleEvent(floorTypeMsg);
			}
			
			return FloorManager.instance.CreateFloor(type, style);
		}
		
		return null;
	}

	/// <summary>
	/// LoadFromPlayerPrefs reads back these same keys, and each set saves under its own index.
	/// </summary>
	public void Save(SaveData saveData)
	{
		PlayerPrefs.SetInt("CollectiblesNumFound", mNumCollectiblesFound);
		PlayerPrefs.SetInt("CollectiblesSetToEarnFirst", mSetToEarnFirst);
		
		int numSets = mCollectibleSets.Length;
		
		PlayerPrefs.SetInt("CollectiblesNumSets", numSets);
		
		for (int setIndex=0; setIndex<numSets; setIndex++)
		{
			mCollectibleSets[setIndex].Save(saveData, setIndex);
		}
	}
	
	public void LoadFromPlayerPrefs(SaveData saveData)
	{
		mNumCollectiblesFound = PlayerPrefs.GetInt("CollectiblesNumFound");
		mSetToEarnFirst = PlayerPrefs.GetInt("CollectiblesSetToEarnFirst");
		
		// Unity's GetInt returns 0 for a missing key, so with no saved data no sets are loaded.
		int numSets = PlayerPrefs.GetInt("CollectiblesNumSets");
		for (int setIndex=0; setIndex<numSets; setIndex++)
		{
			mCollectibleSets[setIndex].LoadFromPlayerPrefs(saveData, setIndex);
		}
	}
	
	/// <summary>
	/// Reads must follow the writer's order: found count, first set, then the set count (version 28
	/// and later), then each set. Older saves hold a fixed 5 sets.
	/// </summary>
	public void Load(SaveData saveData)
	{
		mNumCollectiblesFound = saveData.ReadData_Int();
		mSetToEarnFirst = saveData.ReadData_Int();

		// Support original save version and Set based changes
		int numSets = 5;
		if (saveData.VersionNumber >= 28)
		{
			numSets = saveData.ReadData_Int();
		}
		
		for (int setIndex=0; setIndex<numSets; setIndex++)
		{
			mCollectibleSets[setIndex].Load(saveData);
		}
	}
}
