using UnityEngine;

/// <summary>
/// Tracks counts for five collectibles; a set completes when each count is at least 1, and
/// completion takes one from every count.
/// </summary>
public class CollectibleSet {

	public const int kNumCollectiblesPerSet = 5;	//how many collectible entries there are in a set

	private const int kDefaultPriority = -1;	//default priority to be used when not a priority collectible.

	//holds how many times we've completed a collection
	public int mNumCompleted;

	//amount of money reward
	private int mRewardAmount;
	public float mRewardModifier; //multiplied into the reward amount
	
	//type of reward
	public enum RewardType{Coins,Gems,Default,Num};
	private RewardType mRewardType = RewardType.Default;


	//weights stored for each individual collectible entry
	public int[] mWeights = new int[kNumCollectiblesPerSet];

	//number of collected stickers of each type
	public int[] mCollectedCount = new int[kNumCollectiblesPerSet];

	public GameText.ID mDisplayName;     // title text, eg. Batman Keychains


	private int mPriority;
	public int mDisplayOrder;


	public bool mHideOnMenu;

	//inits the maximum values of this set.
	public void Init(CollectibleInfo info, bool resetState)
	{
		mWeights[0] = info.mWeight0;
		mWeights[1] = info.mWeight1;
		mWeights[2] = info.mWeight2;
		mWeights[3] = info.mWeight3;
		mWeights[4] = info.mWeight4;
		mDisplayName = info.mTitleID;
		mPriority = info.mPriority;
		
		mDisplayOrder = info.mDisplayOrder;

		mHideOnMenu = info.mHideOnMenu;

		if (resetState)
		{
			//reset the collection to 0
			mNumCompleted = 0;
			
			//also reset the reward type
			mRewardType = RewardType.Default;
		
			for(int i = 0; i < mCollectedCount.Length; i++)
			{
				mCollectedCount[i] = 0;
			}
		}
	}

	
	//given an index turns on the field that says we've collected one of that type. returns true if set is done
	public bool AddCollectibleToSet(int index)
	{
		bool ret = false;

		//if this is the first time you've found one of these (ie, your count was 0, then it's later on been incremented to 1 and subsequEntly higher)
		int prevCount = mCollectedCount[index];
		// Throws if index is outside 0 to 4.
		mCollectedCount[index]++;

		// Completion can only change when an entry goes from 0 to 1, so repeat finds skip the
		// scan.
		if (prevCount == 0)
		{
			//see if this set is complete
			int foundAll = 0;
			for (int i = 0; i < mCollectedCount.Length; i++)
			{
				if (mCollectedCount[i] != 0)
				{
					foundAll++;
				}
			}
			
			if (foundAll == kNumCollectiblesPerSet)
			{
				ret = true;
				
				//mark complete
				MarkCollectionCompleted();
			}
		}

		return ret;
	}
	
	//called right after incrementing number of collectibles. If every entry has at least 1, a set is complete.
	private void MarkCollectionCompleted()
	{
		//remove one from every entry slot (because when there's two of one, it sits 2,1,1,1,0, not 1,0,0,0,-1)
		for (int i = 0; i < mCollectedCount.Length; i++)
		{
			if (mCollectedCount[i] > 0)
			{
				mCollectedCount[i]--;
			}
		}
		
		//note: we want to be able to tell if a collection is complete without checking the count, so had to do the modification above
		mNumCompleted++;

		// A completed set stays off priority until Init sets the priority again.
		mPriority = kDefaultPriority;//take it off priority
	}
	
	//using the type and amount, will add to the player's money with notification
	public void ApplyReward()
	{
		// A Default reward pays nothing but still picks the first reward.
		if (mRewardType != RewardType.Default)
		{
			int amount = ModifiedRewardAmount;
			
			if (mRewardType == RewardType.Coins)
			{
				PlayerData.instance.AddSoftMoney(amount);
			}
			else if (mRewardType == RewardType.Gems)
			{
				PlayerData.instance.AddHardMoney(amount,PlayerData.HardMoneySource.Collection,"Collectible","CREDIT_IN_GAME_AWARD");
			}
		}
		PickNextReward();
	}
	
	
	private void PickNextReward()
	{
		//only pick another reward type if we don't have a default one (pick 20/80 gems or coins)
		if (mRewardType == RewardType.Default)
		{
			int[] rewardWeights = new int[] {20,80};
			int rewardIndex = RandomUtils.WeightedChoice(ref rewardWeights);
			if (rewardIndex == 0)
			{
				//gems
				mRewardType = RewardType.Gems;
				// Random.Range with ints excludes the upper bound, so this gives 3 to 9.
				mRewardAmount = Random.Range(3,10);
			}
			else
			{
				//coin
				mRewardType = RewardType.Coins;
			}
		}
		else
		{
			//otherwise toggle the reward type
			if (mRewardType == RewardType.Coins)
			{
				mRewardType = RewardType.Gems;
			}
			else
			{
				mRewardType = RewardType.Coins;
			}
		}
		
		//now use the reward type to determine the amount
		if (mRewardType == RewardType.Coins)
		{
			float floorCost = FloorManager.instance.GetConstructionPrompt().GetFloorCost();
			//amount is floor cost/1.5
			mRewardAmount = (int)(floorCost*0.6667f);
		}
		else
		{
			//amount is 3-9
			mRewardAmount = Random.Range(3,10);
		}
	}

	public int ModifiedRewardAmount {
		get {
			if (mRewardType != RewardType.Default)
			{
				//modified by the reward modifers
				int amount = (int) (mRewardAmount * mRewardModifier );
				
				return amount;
			}
			
			return 0;
		}
	}

	//returns sum of weights of this set. Used for when calculating chances of drop.
	public int SetWeight() {
		
		int weight = 0;
		
		for (int i = 0; i < mWeights.Length; ++i) {
			weight += mWeights[i];
		}
		return weight;
	}
	
	//learn if this is a priority collectible
	public bool IsPriorityCollectible {
		
		get {
			
			return (mPriority != kDefaultPriority);
		}
	}

	public int Priority
	{
		get {
			return mPriority;
		}
	}
	public RewardType GetRewardType {
		get {
			return mRewardType;
		}
	}

	//call this to get a random index for which collectible in the set to pop for. The selected entry ALWAYS has a chance (weight doesn't matter) to be revealed.
	public int RandomCollectible (CollectibleManager.RandomType type) {
		int[] foo;

		if (type == CollectibleManager.RandomType.Risky) {

			foo = new int[mCollectedCount.Length];

			for (int i = 0; i < mCollectedCount.Length; ++i) {
				foo [i] = i;
			}
		} else {
		
			// Gives an empty array if every count is nonzero, since an entry only qualifies when
			// it is 0.
			FindUnCollectedEntries (out foo);
		}
		
		// A single candidate is returned without a weight draw.
		if (foo.Length == 1) {
			return foo [0];
		} 
		
		//get the weights for the items found
		int[] weights = new int[foo.Length];
		
		for (int i = 0; i < foo.Length; i++) {
			weights [i] = mWeights [foo [i]];
		}
		
		//get random index
		int randomIndex = RandomUtils.WeightedChoice (ref weights);
		
		//get the actual collectible index using the array
		int index = foo [randomIndex];
		
		return index;
	}

	//finds all the uncollected or lowest counts collectible slots and hands them back in collectibleEntry
	private void FindUnCollectedEntries (out int[] collectibleEntry) {

		System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
		
		int lowestCount = 0x0FFFFFFF;
		for (int i = 0; i < mCollectedCount.Length; i++) {
			lowestCount = Mathf.Min (lowestCount, mCollectedCount [i]);
		}
		
		for (int i = 0; i < mCollectedCount.Length; i++) {

			// lowestCount is the minimum, so no count is ever below it; only zero counts qualify.
			if (mCollectedCount [i] == 0 || mCollectedCount [i] < lowestCount) {
				list.Add (i);
			}
		}

		collectibleEntry = list.ToArray ();
	}

	
	//save the mCollectedCount for our set. set int is meant to be an index for which set we're on so it can be saved with a unique key. Passed in to avoid it using the getter (which uses a for loop and checks)
	public void Save (SaveData saveData, int setIndex)
	{
		for (int i = 0; i < mCollectedCount.Length; i++) 
		{
			// Key names must match LoadFromPlayerPrefs exactly; saveData is not used here.
			PlayerPrefs.SetInt("CollectiblesSetAtSetIndex_" + setIndex + "_AndCollectionIndex_" + i,mCollectedCount[i]);
		}
		
		PlayerPrefs.SetInt("CollectiblesRewardTypeAtSetIndex_" + setIndex,(int)mRewardType);
		PlayerPrefs.SetInt("CollectiblesRewardAmountAtSetIndex_" + setIndex,mRewardAmount);
		PlayerPrefs.SetInt("CollectiblesNumCompletedAtSetIndex_" + setIndex,mNumCompleted);
	}
	//load version
	public void LoadFromPlayerPrefs(SaveData saveData, int setIndex)
	{
		for (int i = 0; i < mCollectedCount.Length; i++) 
		{
			mCollectedCount[i] = PlayerPrefs.GetInt("CollectiblesSetAtSetIndex_" + setIndex + "_AndCollectionIndex_" + i);
		}
		
		// Missing keys read as 0, which is RewardType.Coins, not Default.
		mRewardType = (RewardType)PlayerPrefs.GetInt("CollectiblesRewardTypeAtSetIndex_" + setIndex);
		mRewardAmount = PlayerPrefs.GetInt("CollectiblesRewardAmountAtSetIndex_" + setIndex);
		mNumCompleted = PlayerPrefs.GetInt("CollectiblesNumCompletedAtSetIndex_" + setIndex);
	}
	
	public void Load(SaveData saveData)
	{				
		// The read order must match the order the data was written in.
		for (int i = 0; i < mCollectedCount.Length; i++) 
		{
			mCollectedCount[i] = saveData.ReadData_Int();
		}
		
		mRewardType = (RewardType)saveData.ReadData_Int();
		mRewardAmount = saveData.ReadData_Int();
		mNumCompleted = saveData.ReadData_Int();
	}
}
