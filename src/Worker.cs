/// <summary>
/// Holds a worker's five skill values and the worker behaviour built on them. CitizenStats keeps
/// one value per floor type, drawn from 0 to 9 with adjacent values differing and clamped on
/// increase. The fairy's defense skill and the ogre's mining skill have a higher cap of 15. The
/// Worker constructor runs three steps in order: roll the stats, boost the special skill, then pick
/// the dream job from the highest stat, so a boosted skill can win. AssignJob moves the worker
/// between floors and awards gems once for a dream job placement. CanReassignJob and the popup
/// handlers guide the player through stocking or hurrying a locked floor, Save writes to
/// PlayerPrefs, and Load rebuilds the worker from save data.
/// </summary>
public struct CitizenStats
{
	public const int kNumStats = 5; //one for each floor type
	public const int kMaxStatValue = 9;
	public const int kMaxSpecialStatValue = 15;
	private int[] mStats;
	
	public void Init()
	{
		//number range, from 0 to 9 for each stat, but no two adjacent stats will have the same number
		mStats = new int[kNumStats];
		for(int i=0; i<kNumStats; ++i)
		{
			// Range with int bounds excludes the upper bound, hence the +1 to allow 9. Each stat
			// is redrawn until it differs from the one before it, so a 4 after a 4 is rerolled.
			// Values that are not neighbours may still match.
			int stat = UnityEngine.Random.Range(0, kMaxStatValue +1);
			if(i > 0)
			{
				while(stat == mStats[i-1])
				{
					stat = UnityEngine.Random.Range(0, kMaxStatValue +1);
				}
			}
			mStats[i] = stat;
		}
	}

	/// <summary>
	/// Copies into the existing array, so Init must have run first; the Worker constructor does
	/// that.
	/// </summary>
	public void Load(Citizen.CitizenSaveData saveData)
	{
		for(int i=0; i<kNumStats; ++i)
		{
			mStats[i] = saveData.mStats[i];
		}
	}

    public string StatName(int index)
    {
        // Stat name text IDs are found by adding 59 to the stat index, so index 0 reads ID 59 and
        // index 4 reads ID 63.
        index += 59;
        return GameText.GetString((GameText.ID)index);
    }

	public string StatsToString()
	{
		// Every value is followed by a space, e.g. stats 3 7 2 9 0 give "3 7 2 9 0 " with a
		// trailing space.
		string str = mStats[0] +" ";
		for( int i=1; i<CitizenStats.kNumStats; ++i)
		{
			str += mStats[i] +" ";
		}
		return str;
	}

    public int GetMaxSkillForIndex(int index, CitizenManager.WorkerType workerType)
    {
        // Index 1 for a fairy and index 0 for an ogre are capped at 15; every other type and index
        // pair is capped at 9.
        if (workerType == CitizenManager.WorkerType.Fairy && index == 1)
        {
            // This is the defense skill so allow them to have a higher value for that skill
            return kMaxSpecialStatValue;
        }
        else if (workerType == CitizenManager.WorkerType.Ogre && index == 0)
        {
            // This is the mine skill so allow them to have a higher value for that skill.
            return kMaxSpecialStatValue;
        }
        else
        {
            // otherwise this is the max value.
            return kMaxStatValue;
        }
    }

    public void IncreaseSkill(int index, int amount, CitizenManager.WorkerType workerType)
    {
        // Indices outside 0..4 are ignored.
        if (index >= kNumStats || index < 0)
        {
            return;
        }

        // Clamping works in both directions. An ogre's mining skill at 14 plus 2 stops at 15, and
        // a peasant's skill at 8 plus 2 stops at 9. A negative amount cannot take a value below 0.
        mStats[index] = UnityEngine.Mathf.Clamp(mStats[index] + amount, 0, GetMaxSkillForIndex(index, workerType));
    }
	
	/// <summary>
	/// Raw access with no clamp or range check; AdjustSpecialDenizenSkills writes through it.
	/// </summary>
	public int this[int index]
	{
		get {return mStats[index];}
		set{mStats[index] = value;}
	}

}

public class Worker : Denizen
{
	bool mInDreamJob; //if worker has job which matches his highest stat
	bool mPlacedInDreamJob; //if worker has been placed in his dream job, triggers a gem bonus
	/// <summary>
	/// Holds the floor type as a number; GenerateDreamJob sets it to the index of the best stat.
	/// </summary>
	char mDreamJobType; //type of floor
	/// <summary>
	/// Which floor of that type is the dream job, drawn at random.
	/// </summary>
	char mDreamJobIndex;
	FloorData.FloorEntry mDreamJobFloor;
	bool mIsCarried = false;
	public CitizenStats mStats;
	
	CitizenManager.WorkerType mWorkerType = CitizenManager.WorkerType.None;
	
	/// <summary>
	/// Num stands for no claimed bed, and Kill resets to it.
	/// </summary>
	Marker.MarkerType mClaimedBed = Marker.MarkerType.Num;

    /// <summary>
    /// -1 means no elf-chosen skill; any other value makes IncreaseSkill raise that skill.
    /// </summary>
    int mSkillForElfToIncrease = -1;

	public Worker(CitizenController controller, CitizenManager.WorkerType workerType): base(controller)
	{
		// Creates the stats array, which the special boost and the dream job pick below both read.
		mStats.Init();
		mType = CitizenManager.CitizenType.Worker;
		mWorkerType = workerType;

        // Special case for the Fairy and Ogre. They always have a stat of at least 9 for their skill.
        AdjustSpecialDenizenSkills();

		GenerateDreamJob();
	}
	
	public override void InitCitizen(int textureIndex, float textureHue, float textureSat, float textureLum, int headIndex)
	{
		base.InitCitizen(textureIndex, textureHue, textureSat, textureLum, headIndex);

		//generate name. Happens here because we need to compare male vs. female names based on gender
		int fNameIndex;
		int lNameIndex;
		// Base init has already run at this point; the name indexes are then drawn and narrowed to
		// short.
		GenerateWorkerName( mWorkerType, out fNameIndex, out lNameIndex );
		FirstNameIndex = (short)fNameIndex;
		LastNameIndex = (short)lNameIndex;
	}

    public static void GetNameIDIndexes(CitizenManager.WorkerType type, out short fNameStart, out short fNameRange, out short lNameStart, out short lNameRange)
    {
        // Defaults to human male first names and human last names, then narrows by type.
        // LastNormalCitizenIndex keeps male first names but takes goblin last names, and
        // PeasantFemale takes female first names. Fairies and ogres get their own first names and
        // a zero last-name range. Each range is the end ID minus the start ID.
        fNameStart = (short)GameText.ID.HumanMaleFName_0;
        fNameRange = (short)((int)GameText.ID.HumanMaleFirstNamesEnd - fNameStart);


        lNameStart = (short)GameText.ID.HumanLName_0;
        lNameRange = (short)((int)GameText.ID.HumanLastNamesEnd - lNameStart);

        switch (type)
        {
            case CitizenManager.WorkerType.LastNormalCitizenIndex:
                lNameStart = (short)GameText.ID.GoblinLName_0;
                lNameRange = (short)((int)GameText.ID.GoblinLastNamesEnd - lNameStart);
                break;

            case CitizenManager.WorkerType.PeasantFemale:
                fNameStart = (short)GameText.ID.HumanFemaleFName_0;
                fNameRange = (short)((int)GameText.ID.HumanFemaleFirstNamesEnd - fNameStart);
                break;

            case CitizenManager.WorkerType.Fairy:
                fNameStart = (short)GameText.ID.FairyFName_0;
                fNameRange = (short)((int)GameText.ID.FairyFirstNamesEnd - fNameStart);
                lNameStart = 0;
                lNameRange = 0;
                break;

            case CitizenManager.WorkerType.Ogre:
                fNameStart = (short)GameText.ID.OgreFName_0;
                fNameRange = (short)((int)GameText.ID.OgreFirstNamesEnd - fNameStart);
                lNameStart = 0;
                lNameRange = 0;
                break;

        }
    }

    public static void GenerateWorkerName(CitizenManager.WorkerType type, out int fNameIndex, out int lNameIndex, bool forCanadaSave = false )
    {
        short fNameStart;
        short fNameRange;
        short lNameStart;
        short lNameRange;

        GetNameIDIndexes(type, out fNameStart, out fNameRange, out lNameStart, out lNameRange);

        // With this flag the starts are zeroed, so the indexes come back as offsets within each
        // range rather than as text IDs.
        if( forCanadaSave == true )
        {
            fNameStart = 0;
            lNameStart = 0;
        }
        // Int Range excludes its upper bound: a start of 100 with a range of 20 gives 100 to 119.
        // A zero range, as for fairies and ogres, returns the lower bound 0, so the last name
        // index equals lNameStart.
        fNameIndex = UnityEngine.Random.Range(0, fNameRange) + fNameStart;
        lNameIndex = UnityEngine.Random.Range(0, lNameRange) + lNameStart;

    }

	public override void Kill()
	{
		base.Kill ();
		mClaimedBed = Marker.MarkerType.Num;
	}
	
	private void AdjustSpecialDenizenSkills()
	{
		if( mWorkerType == CitizenManager.WorkerType.Fairy )
		{
			// Range(9,16) gives 9 to 15, matching the cap of 15 that GetMaxSkillForIndex allows
			// for these two skills.
			mStats[1] = UnityEngine.Random.Range(9,16); //sets her defense skill
		}
		if( mWorkerType == CitizenManager.WorkerType.Ogre )
		{
			mStats[0] = UnityEngine.Random.Range(9,16); //sets his mining skill
		}
	}
	
	protected override void GenerateBirthday()
	{
		// February always has 28 days here. Example: month index 1 draws day 0 to 27, stored as
		// month 2, day 1 to 28.
		int[] numOfDaysInMonth = {31,28,31,30,31,30,31,31,30,31,30,31};
		int monthIndex = UnityEngine.Random.Range(0,12); //0-11, month of year

		int day = UnityEngine.Random.Range(0,numOfDaysInMonth[monthIndex]); //0-daysInMonthArray size

		mBirthMonth = (short)(monthIndex+1); //+1 so -- 1-indexed
		mBirthDay = (short)(day+1); //+1 so -- 1-indexed
	}

	private void GenerateDreamJob()
	{
        //first, find the highest skill
        int bestSkillType = -1;
        int max = -1;

        // A strictly higher stat always becomes the best. An equal stat replaces the current best
        // only when SplitChance returns true, so a tie can move to the later index at random.
        // Example: stats 3 8 2 8 1 pick index 1 or 3.
        for (int i = 0; i < CitizenStats.kNumStats; i++)
        {
            if (mStats[i] >= max)
            {
                bool overwriteBest = false;
                if (mStats[i] == max)
                {
                    // In case of a tie, randomly choose one over the other
                    if (bestSkillType != -1 && RandomUtils.SplitChance()) 
                    { 
                        overwriteBest = true; 
                    }
                }
                else { overwriteBest = true; }

                if (overwriteBest)
                {
                    bestSkillType = i;
                    max = mStats[i];
                }
            }
        }

		mDreamJobType = (char)bestSkillType;
        // The index is drawn among the floors of the winning type, and the entry is looked up from
        // type and index. Load rebuilds the entry the same way.
        mDreamJobIndex = (char)UnityEngine.Random.Range(0, FloorData.instance.NumFloorsOfType((Floor.FloorType)mDreamJobType));

        mDreamJobFloor = FloorData.instance.GetFloorEntry((Floor.FloorType)mDreamJobType, mDreamJobIndex);
	}

	public override CitizenManager.WorkerType WorkerType
    {
        get { return mWorkerType; }
	}

    public override Worker worker
    {
        get { return this; }
    }
	
	public bool HasJob
	{
		get 
		{ 
            return mWorkFloor != null ? true : false;
		}
	}

	public bool InDreamJob
	{
		get { return mInDreamJob; }
	}
	
	public string DreamJobName
	{
		// Puts the floor type's color string in front of the floor name.
		get { return FloorData.instance.GetFloorTypeColor((int)DreamJobType) + mDreamJobFloor.Name; }
	}
	
	public Floor.FloorType DreamJobType
	{
		get { return mDreamJobFloor.mType; }
	}
	
	public FloorData.FloorEntry DreamJobFloorEntry
	{
		get{ return mDreamJobFloor; }
	}
	
	public void AssignJob(ProductFloor jobFloor)
	{
		// Cleared first, so a null job or a floor that is not the dream job leaves it false.
		mInDreamJob = false;
		if (mWorkFloor != null)
		{ 
			// The worker leaves its old floor even when the new floor is the same one; it is added
			// back below.
			mWorkFloor.RemoveCitizen(this);
		
		}
		
		//send character to desired floor
		if( mCitizenController  )
        {
            // The Floor cast uses Unity's object check, so a destroyed floor counts as none and
            // the worker walks home to its living floor.
            if ((Floor)jobFloor)
            {
                if (jobFloor != mWorkFloor)
                {
                    // The achievement hook fires only when an existing job is replaced by a
                    // different floor.
                    if (mWorkFloor != null) { GrSingleton<Achievements>.instance.HandleCitizenJobReplaced(); }
					mCitizenController.GoToFloor(jobFloor, true, false, false); //go to floor, don't queue, don't hide current floor content
                }
            }
            else
			{
				mCitizenController.GoToFloor(mLiveFloor, true, false, false); //go home, don't queue, don't hide current floor content					
			}
		}
		mWorkFloor = jobFloor;
		if (mWorkFloor != null)
		{
			mWorkFloor.AddCitizen(this, Floor.CitizenAddedMethod.AssignedJob);
			// The match compares floor entries, so any floor built from the dream entry counts as
			// the dream job.
			if(mWorkFloor.GetFloorDetails().mEntry == mDreamJobFloor)
			{
				mInDreamJob = true;
				
                // mPlacedInDreamJob is saved, so the gem award happens once per worker even across
                // reloads. Later placements only set InDreamJob.
                if (!mPlacedInDreamJob)
                {
					mPlacedInDreamJob = true;
					
					// The reward is 3 gems unless IdealJobPlacementReward is configured, in which
					// case that value replaces it.
					int numGems = 3;
                    DynamicIntInfo intInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("IdealJobPlacementReward");
                    if (intInfo != null)
                    {
                        numGems = intInfo.mValue;
                    }
					
					Popup popup = Popup.CreateOK(GameText.BuildString(GameText.ID.CitizenPlacedInDreamJob, numGems, Name), null, false);				
					popup.mHardCurrenyParameterOnOpen = numGems;
					popup.mHardCurrencyAwardDescription = "Dream job award";					
					if(popup.mHardCurrenyParameterOnOpen > 0)
					{							
						CFlurry.LogCustomEvent("GemsEarned", PlayerData.HardMoneySource.DreamJob.ToString(), popup.mHardCurrenyParameterOnOpen, FloorManager.instance.GetFloorDepth());					
					}
				}
			}
		}		
	}
	
	public enum HappyRating
	{
		Happy, Medium, Sad
	}
	
	public HappyRating GetHappyRating()
	{
		// No job gives Sad and a dream job gives Happy. Otherwise, a stat of 5 or more for the
		// work floor's type gives Medium. Example: stats 2 6 1 0 4 give Medium on a type-1 floor
		// and Sad on a type-0 floor.
		HappyRating retVal = HappyRating.Sad;
		if(HasJob)
		{
			if(InDreamJob)
			{
				retVal = HappyRating.Happy;
			}
			else
			{
				int floorTypeIndex = (int)mWorkFloor.GetFloorType;
				if( mStats[floorTypeIndex] >= 5 )
				{
					retVal = HappyRating.Medium;	
				}
			}
		}
		return retVal;
	}
	
	public bool CanReassignJob(bool displayPopupOnFalse)
	{
		ProductFloor floor = mWorkFloor as ProductFloor;
		// Only a product floor that forbids reassigning blocks the move; every other case returns
		// true.
		if(HasJob && floor != null && floor.WorkersCannotBeReassignedOrEvicted() )
		{
			if(displayPopupOnFalse)
			{
				FloorProductManager productManager = floor.ProductManager;
				int stockIndex = productManager.ProductStockingIndex();
				// A stocking index of 3 or more is treated as nothing being stocked, so the popup
				// offers to start selling the stocked product instead.
				if(stockIndex >= 3)
				{
					stockIndex = productManager.ProductStockedIndex();
					Popup popup = Popup.CreateYesNo(GameText.BuildString(GameText.ID.CannotReassignCitizenJobStocked, Name, productManager[stockIndex].Name), new Popup.PopupDelegate(OnPopup_StockProduct), null, false);
					// The stocked index rides on the popup so that OnPopup_StockProduct knows
					// which product to sell.
					popup.mPopupParameter = stockIndex;
				}
				else
				{
					int hurryCost = productManager[stockIndex].GetHurryProductionCost();
					Popup popup = Popup.CreateOKWithMenuButton(GameText.BuildString(GameText.ID.CannotReassignCitizenJob, Name, productManager[stockIndex].Name, hurryCost), GameText.GetString(GameText.ID.PRHurryStockButton), 
						new Popup.PopupDelegate(OnPopup_HurryStockNo), new Popup.PopupDelegate(OnPopup_HurryStockYes), Popup.PopupType.OKWithGeneralButton, false);
					// OK goes to the no-handler, which only logs. The menu button goes to the
					// hurry path and leaves this popup open.
					popup.mRemainOpenAfterMenuButton = true;
				}
			}
			// False is returned whether or not a popup was shown.
			return false;
		}
		return true;
	}
	
	public override void ConfigureUIPortrait(UIStateToggleBtn btn)
	{
		// Worker type, texture and head together select a portrait state, and combinations not
		// listed leave state 0. Example: PeasantFemale with texture 0 and head 1 gives 4.
		// PeasantMale with head 2 gives 0, the same as head 0.
		int state = 0;
		switch(WorkerType)
		{
		case CitizenManager.WorkerType.LastNormalCitizenIndex:
			switch(TextureIndex)
			{
			case 0:
				switch(HeadIndex)
				{
				case 0:
					state = 6;
					break;
				case 1:
					state = 10;
					break;
				case 2:
					state = 11;
					break;
				}
				break;
			}
			break;
		case CitizenManager.WorkerType.Ogre:
			state = 8;
			break;
		case CitizenManager.WorkerType.Fairy:
			state = 9;
			break;
		case CitizenManager.WorkerType.PeasantFemale:
			switch(TextureIndex)
			{
			case 0:
				switch(HeadIndex)
				{
				case 0:
					state = 3;
					break;
				case 1:
					state = 4;
					break;
				case 2:
					state = 5;
					break;
				}
				break;
			case 1:
				state = 15;
				break;
			case 2:
				state = 14;
				break;
			}
			break;
		case CitizenManager.WorkerType.PeasantMale:
			switch(TextureIndex)
			{
			case 0:
				switch(HeadIndex)
				{
				case 0:
					state = 0;
					break;
				case 1:
					state = 1;
					break;
				case 2:
					state = 0;
					break;
				}
				break;
			case 1:
				state = 2;
				break;
			case 2:
				state = 13;
				break;
			}
			break;
		}
		btn.SetState(state);
	
	
		// Base configuration runs after the state is set.
		base.ConfigureUIPortrait(btn);
	}
	
	public void OnPopup_StockProduct(Popup popup)
	{
		ProductFloor floor = mWorkFloor as ProductFloor;
		if(floor != null)
		{
			int stockIndex = (int)popup.mPopupParameter;
			// Applies the same limit of 3 as CanReassignJob before selling.
			if(stockIndex < 3)
			{
				floor.ProductManager[stockIndex].StartSellingProduct(stockIndex);
			}
		}
	}
	
	public void OnPopup_HurryStockYes(Popup popup)
	{
		ProductFloor floor = mWorkFloor as ProductFloor;
		if(floor != null)
		{
			FloorProductManager productManager = floor.ProductManager;
			// Index and cost are read again at tap time, because stocking may have moved on since
			// the first popup.
			int stockIndex = productManager.ProductStockingIndex();
			if(stockIndex < 3)
			{
				int hurryCost = productManager[stockIndex].GetHurryProductionCost();
				// Spending goes through the hard-currency validation popup, and only its yes
				// callback charges.
				PlayerData.instance.ValidateHardCurrencyPopup(hurryCost, GameText.BuildString(GameText.ID.HurryProductionPopup, productManager[stockIndex].Name, hurryCost), new Popup.PopupDelegate(OnPopupHurryStock_OnYes));
			}
		}
	}
	
	public void OnPopup_HurryStockNo(Popup popup)
	{
		CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Stocking to reassign worker job", 0, FloorManager.instance.GetFloorCount());
	}

    public void OnPopupHurryStock_OnYes(Popup popup)
    {
        ProductFloor floor = mWorkFloor as ProductFloor;
        if (floor != null)
        {
            FloorProductManager productManager = floor.ProductManager;
            // Recomputed once more, so the charge matches the product being hurried now.
            int stockIndex = productManager.ProductStockingIndex();
            if (stockIndex < 3)
            {
                int hurryCost = productManager[stockIndex].GetHurryProductionCost();
                PlayerData.instance.SubtractHardMoney(hurryCost, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");
				productManager.HurryProductProduction(stockIndex);

                CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Stocking to reassign worker job", hurryCost, FloorManager.instance.GetFloorCount());

                productManager[stockIndex].Update(stockIndex, false);
                productManager.StartSellingProduct(stockIndex);

                AudioManager.PlayUIEvent("Restock");

                MenuManager.instance.CloseMenus(2);
            }
        }
    }

	public string JobName
	{
		get
		{
			if(mWorkFloor != null)
			{
				return (mWorkFloor.FloorTextColor + mWorkFloor.GetFloorName);
			}
			// Color.white is turned into its string form and placed in front of the no-job text.
			return UnityEngine.Color.white + GameText.GetString(GameText.ID.NoJob);
		}
	}

    /// <summary>
    /// Raises one skill by 1 or 2 and returns its index. An elf-chosen skill takes priority.
    /// Otherwise the work floor's type is used when it is below 5, and a random skill from 0 to 4
    /// is used if not. The raise is clamped, so the returned skill may not have changed.
    /// </summary>
    public int IncreaseSkill()
    {
        if (mSkillForElfToIncrease > -1)
        {
            mStats.IncreaseSkill(mSkillForElfToIncrease, UnityEngine.Random.Range(1, 3), mWorkerType);
            return mSkillForElfToIncrease;
        }

        int skillIndex = -1;

        if (mWorkFloor != null)
        {
            skillIndex = (int)mWorkFloor.GetFloorType;
            if (skillIndex >= CitizenStats.kNumStats)
            {
                skillIndex = -1;
            }
        }

        if (skillIndex == -1)
        {
            skillIndex = UnityEngine.Random.Range(0, CitizenStats.kNumStats);
        }

        mStats.IncreaseSkill(skillIndex, UnityEngine.Random.Range(1, 3), mWorkerType);

        return skillIndex;
    }

    public int this[int index] { get { return mStats[index]; } }

    public bool Carried
    {
        get { return mIsCarried; }
        set { mIsCarried = value; }
    }

    public Marker.MarkerType ClaimedBed
    {
        get { return mClaimedBed; }
        set { mClaimedBed = value; }
    }

    public int SkillForElfToIncrease
    {
        get { return mSkillForElfToIncrease; }
        set { mSkillForElfToIncrease = value; }
    }

	public override void Save(SaveData saveData, int citizenIndex)
	{
		base.Save (saveData, citizenIndex);

		UnityEngine.PlayerPrefs.SetInt("CitizenWorkerTypeAtCitizenIndex_" + citizenIndex, (int)mWorkerType);
		UnityEngine.PlayerPrefs.SetInt("CitizenPlacedInDreamJobAtCitizenIndex_" + citizenIndex, mPlacedInDreamJob ? 1 : 0);
		// The char fields are stored as their int values.
		UnityEngine.PlayerPrefs.SetInt("CitizenDreamJobTypeAtCitizenIndex_" + citizenIndex, mDreamJobType);
		UnityEngine.PlayerPrefs.SetInt("CitizenDreamJobIndexAtCitizenIndex_" + citizenIndex, mDreamJobIndex);

		for(int statIndex = 0; statIndex < CitizenStats.kNumStats; ++ statIndex)
		{
			// Uses one key per stat, e.g. citizen 4, stat 2 gives
			// CitizenStatAtCitizenIndex_4_AndStatIndex_2.
			UnityEngine.PlayerPrefs.SetInt("CitizenStatAtCitizenIndex_" + citizenIndex + "_AndStatIndex_" + statIndex, mStats[statIndex]);
		}
	}

	public override void Load(Citizen.CitizenSaveData citSaveData)
	{
		// Set before base.Load, so WorkerType already returns the saved type during the base load.
		mWorkerType = citSaveData.mWorkerType;

		base.Load(citSaveData);

		mPlacedInDreamJob = citSaveData.mPlacedInDreamJob;
		mDreamJobType = citSaveData.mDreamJobType;
		mDreamJobIndex = citSaveData.mDreamJobIndex;

		// The dream floor entry is not stored; it is rebuilt from the type and index.
		mDreamJobFloor = FloorData.instance.GetFloorEntry((Floor.FloorType)mDreamJobType, mDreamJobIndex);

		// Overwrites the stats rolled by the constructor.
		mStats.Load(citSaveData);
	}
}
