/*
 * Holds citizen save records and the base runtime citizen. CitizenSaveData is filled from one of
 * two sources: PlayerPrefs keys suffixed with the citizen index, or a sequential SaveData stream.
 * Both read the shared fields first and then let the type pick which extra blocks follow.
 * CitizenSaveDataCanada reads a separate flat record with its own enums. Citizen stores
 * controller, type, floors and appearance, and its virtual accessors return None or null by
 * default. It writes its shared fields back under the keys the loader reads and detaches itself
 * from controller and floor when killed.
 */
using UnityEngine;

public class Citizen
{
	/// <summary>
	/// Plain record for one citizen's loaded data; fields that a type's loaders don't touch keep
	/// these defaults, e.g. a VIP keeps mPetIndex -1 and mWorkerType None.
	/// </summary>
	public class CitizenSaveData
	{
		public CitizenManager.CitizenType mType;

		public short mLiveFloorNumber;

		// Denizen data:
		public short mWorkFloorNumber;

		public short mFirstNameIndex;
		public short mLastNameIndex;

		public short mBirthMonth;
		public short mBirthDay;

		// Worker data:
		public bool mPlacedInDreamJob;
		public char mDreamJobType;
		public char mDreamJobIndex;

		// VIP data:
		public CitizenManager.VIPType mVIPType = CitizenManager.VIPType.None;
		public VIP.VIPAbility mAbility = VIP.VIPAbility.None;

		// Worker data:
		public CitizenManager.WorkerType mWorkerType = CitizenManager.WorkerType.None;

		/// <summary>
		/// Five stat slots; both worker loaders fill indices 0 to 4.
		/// </summary>
		public char[] mStats = new char[5];

		// Pet data:
		public CitizenManager.PetType mPetType = CitizenManager.PetType.None;
		public short mPetIndex = -1;
		public Pet.PetState mPetState;
		/// <summary>
		/// Set to the construction time and replaced only when a pet block is loaded.
		/// </summary>
		public System.DateTime mPetTimeActivated = System.DateTime.Now;

		public int mTextureIndex = -1;
        public float mTextureHue = float.MinValue;
        public float mTextureSat = float.MinValue;
        public float mTextureVal = float.MinValue;
		public int mHeadIndex = -1;

		public void LoadFromPlayerPrefs(SaveData saveData, int citizenIndex)
		{
			// PlayerPrefs.GetInt returns 0 for a missing key, so an index with nothing saved loads
			// as type value 0 with zeroed fields.
			mType = (CitizenManager.CitizenType)PlayerPrefs.GetInt("CitizenTypeAtCitizenIndex_" + citizenIndex);

			mTextureIndex = PlayerPrefs.GetInt("CitizenTextureIndexAtCitizenIndex_" + citizenIndex);
			mTextureHue = PlayerPrefs.GetFloat("CitizenTextureHueAtCitizenIndex_" + citizenIndex);
			mTextureSat = PlayerPrefs.GetFloat("CitizenTextureSatAtCitizenIndex_" + citizenIndex);
			mTextureVal = PlayerPrefs.GetFloat("CitizenTextureValAtCitizenIndex_" + citizenIndex);
			mHeadIndex = PlayerPrefs.GetInt("CitizenHeadIndexAtCitizenIndex_" + citizenIndex);

			mLiveFloorNumber = (short)PlayerPrefs.GetInt("CitizenLiveFloorNumAtCitizenIndex_" + citizenIndex);

			// VIPs read no denizen block, while workers and pets read the denizen block before
			// their own; any other type stops after the shared fields.
			switch (mType)
			{
				case CitizenManager.CitizenType.VIP:
					LoadVIPFromPlayerPrefs(saveData, citizenIndex);
					break;

				case CitizenManager.CitizenType.Worker:
					LoadDenizenFromPlayerPrefs(saveData, citizenIndex);
					LoadWorkerFromPlayerPrefs(saveData, citizenIndex);
					break;

				case CitizenManager.CitizenType.Pet:
					LoadDenizenFromPlayerPrefs(saveData, citizenIndex);
					LoadPetFromPlayerPrefs(saveData, citizenIndex);
					break;
			}
		} // LoadFromPlayerPrefs

		/// <summary>
		/// Reads in a fixed order and width (int, three floats, int, short), so the writer must
		/// emit exactly this sequence; any mismatch shifts every later read.
		/// </summary>
		public void Load(SaveData saveData)
		{
			mType = (CitizenManager.CitizenType)saveData.ReadData_Int();

			mTextureIndex = saveData.ReadData_Int();
			mTextureHue = saveData.ReadData_Float();
			mTextureSat = saveData.ReadData_Float();
			mTextureVal = saveData.ReadData_Float();
			mHeadIndex = saveData.ReadData_Int();

			mLiveFloorNumber = saveData.ReadData_Short();

			// Same type dispatch and block order as LoadFromPlayerPrefs.
			switch (mType)
			{
				case CitizenManager.CitizenType.VIP:
					LoadVIP(saveData);
					break;

				case CitizenManager.CitizenType.Worker:
					LoadDenizen(saveData);
					LoadWorker(saveData);
					break;

				case CitizenManager.CitizenType.Pet:
					LoadDenizen(saveData);
					LoadPet(saveData);
					break;
			}
		} // Load

		// VIP:
		public void LoadVIPFromPlayerPrefs(SaveData saveData, int citizenIndex)
		{
			mVIPType = (CitizenManager.VIPType)PlayerPrefs.GetInt("CitizenVipTypeAtCitizenIndex_" + citizenIndex);
			mAbility = (VIP.VIPAbility)PlayerPrefs.GetInt("CitizenVipAbilityAtCitizenIndex_" + citizenIndex);
		}

		public void LoadVIP(SaveData saveData)
		{
			// The VIP type is stored as a short but the ability as an int.
			mVIPType = (CitizenManager.VIPType)saveData.ReadData_Short();
			mAbility = (VIP.VIPAbility)saveData.ReadData_Int();
		}

		// Denizen:
		public void LoadDenizenFromPlayerPrefs(SaveData saveData, int citizenIndex)
		{
			mWorkFloorNumber = (short)PlayerPrefs.GetInt("CitizenWorkFloorNumberAtCitizenIndex_" + citizenIndex);
			mFirstNameIndex = (short)PlayerPrefs.GetInt("CitizenFirstNameAtCitizenIndex_" + citizenIndex);
			mLastNameIndex = (short)PlayerPrefs.GetInt("CitizenLastNameAtCitizenIndex_" + citizenIndex);
			mBirthMonth = (short)PlayerPrefs.GetInt("CitizenBirthMonthAtCitizenIndex_" + citizenIndex);
			mBirthDay = (short)PlayerPrefs.GetInt("CitizenBirthDayAtCitizenIndex_" + citizenIndex);
		}

		public void LoadDenizen(SaveData saveData)
		{
			mWorkFloorNumber = saveData.ReadData_Short();
			mFirstNameIndex = saveData.ReadData_Short();
			mLastNameIndex = saveData.ReadData_Short();

			// When IsVersion100 holds, one extra short comes before the birth month; it is read
			// into mBirthMonth and then overwritten, so it only advances the stream.
			if (saveData.IsVersion100)
			{
				mBirthMonth = saveData.ReadData_Short();
			}

			mBirthMonth = saveData.ReadData_Short();
			mBirthDay = saveData.ReadData_Short();
		}

		// Worker:
		public void LoadWorkerFromPlayerPrefs(SaveData saveData, int citizenIndex)
		{
			mWorkerType = (CitizenManager.WorkerType)PlayerPrefs.GetInt("CitizenWorkerTypeAtCitizenIndex_" + citizenIndex);
			// Stored as an int; only exactly 1 loads as true.
			mPlacedInDreamJob = (PlayerPrefs.GetInt("CitizenPlacedInDreamJobAtCitizenIndex_" + citizenIndex) == 1) ? true : false;
			mDreamJobType = (char)PlayerPrefs.GetInt("CitizenDreamJobTypeAtCitizenIndex_" + citizenIndex);
			mDreamJobIndex = (char)PlayerPrefs.GetInt("CitizenDreamJobIndexAtCitizenIndex_" + citizenIndex);

			// Keys end in the stat index, e.g. citizen 3 stat 2 uses
			// CitizenStatAtCitizenIndex_3_AndStatIndex_2.
			for (int i = 0; i < 5; ++i)
			{
				mStats[i] = (char)PlayerPrefs.GetInt("CitizenStatAtCitizenIndex_" + citizenIndex + "_AndStatIndex_" + i);
			}
		}

		public void LoadWorker(SaveData saveData)
		{
			mWorkerType = (CitizenManager.WorkerType)saveData.ReadData_Short();
			mPlacedInDreamJob = saveData.ReadData_Bool();
			mDreamJobType = saveData.ReadData_Char();
			mDreamJobIndex = saveData.ReadData_Char();

			for (int i = 0; i < 5; ++i)
			{
				mStats[i] = saveData.ReadData_Char();
			}
		}

		// Pet:
		public void LoadPetFromPlayerPrefs(SaveData saveData, int citizenIndex)
		{
			mPetType = (CitizenManager.PetType)PlayerPrefs.GetInt("CitizenPetTypeAtCitizenIndex_" + citizenIndex);
			mPetIndex = (short)PlayerPrefs.GetInt("CitizenPetIndexAtCitizenIndex_" + citizenIndex);
			mPetState = (Pet.PetState)PlayerPrefs.GetInt("CitizenPetStateAtCitizenIndex_" + citizenIndex);
			// The 64-bit DateTime binary value is split across two int keys. The first holds the
			// high 32 bits and the second the low 32, masked with 0xFFFFFFFF so a negative int
			// doesn't sign-extend over the high half; e.g. high 1 and low -1 give 0x1FFFFFFFF.
			long timeActivated = ((long)PlayerPrefs.GetInt("CitizenPetTimeActivated_1of2_AtCitizenIndex_" + citizenIndex) << 32) | (PlayerPrefs.GetInt("CitizenPetTimeActivated_2of2_AtCitizenIndex_" + citizenIndex) & 0xFFFFFFFFL);
			mPetTimeActivated = System.DateTime.FromBinary(timeActivated);
		}

		public void LoadPet(SaveData saveData)
		{
			mPetType = (CitizenManager.PetType)saveData.ReadData_Int();
			mPetIndex = saveData.ReadData_Short();
			mPetState = (Pet.PetState)saveData.ReadData_Short();
			mPetTimeActivated = System.DateTime.FromBinary(saveData.ReadData_Long());
		}

	} // CitizenSaveData

	/// <summary>
	/// Separate flat citizen record with its own type and VIP enums, read by Load in one fixed
	/// field order.
	/// </summary>
	public class CitizenSaveDataCanada
	{
		/// <summary>
		/// Alias names share values: FirstCitizenIndex equals PeasantMale (0) and
		/// LastNormalCitizenIndex equals Goblin (2). So Dragon is 3, Ogre and LastCitizenIndex are
		/// 5, Elf and FirstVIPIndex 6, Wizard and LastVIPIndex 9, Random 10 and None 11.
		/// </summary>
		public enum CitizenType
		{
			PeasantMale = 0, FirstCitizenIndex = 0,
			PeasantFemale,
			Goblin, LastNormalCitizenIndex = 2,
			Dragon,
			Fairy,
			Ogre, LastCitizenIndex = 5,
			Elf, FirstVIPIndex = 6,
			Champion,
			Adventurer,
			Wizard, LastVIPIndex = 9,
			Random,
			None
		};

		public enum VIPType
		{
			InstantBuild = 0,
			BigSpender,
			RealEstateAgent,
			ElfWorkerBonus,
			ChampionDragonEgg,
			ChampionFairyCocoon,
			ChampionOgreHeap,
			ChampionWorker,
			WizardInstaStocking,
			None
		}

		const int kDragonFirstNamesStart = 206;

		public int mLiveFloor;
		public int mWorkFloor;

		public short mFirstNameIndex;
		public short mLastNameIndex;
		public short mPortIndex;

		public short mBirthMonth;
		public short mBirthDay;

		public VIPType mVIPType = VIPType.None;

		public bool mPlacedInDreamJob;
		public char mDreamJobType;
		public char mDreamJobIndex;

		public CitizenType mType = CitizenType.None;

		public char[] mStats = new char[5];

		public int mTextureIndex = -1;
		public float mTextureHue = -1.0f;
		public int mHeadIndex = -1;
        
		public bool IsDragon
		{
			get { return mType == CitizenType.Dragon; }
		}

		/// <summary>
		/// Every field is read unconditionally in this order, with floors and both enums as ints,
		/// so the stream must match it exactly.
		/// </summary>
		public void Load(SaveData saveData)
		{
			mLiveFloor = saveData.ReadData_Int();
			mWorkFloor = saveData.ReadData_Int();
			mFirstNameIndex = saveData.ReadData_Short();
			mLastNameIndex = saveData.ReadData_Short();
			mPortIndex = saveData.ReadData_Short();
			mBirthMonth = saveData.ReadData_Short();
			mBirthDay = saveData.ReadData_Short();
			mVIPType = (VIPType)saveData.ReadData_Int();
			mType = (CitizenType)saveData.ReadData_Int();
			mPlacedInDreamJob = saveData.ReadData_Bool();
			mDreamJobType = saveData.ReadData_Char();
			mDreamJobIndex = saveData.ReadData_Char();

			for (int i = 0; i < 5; ++i)
			{
				mStats[i] = saveData.ReadData_Char();
			}

			mTextureIndex = saveData.ReadData_Int();
			mTextureHue = saveData.ReadData_Float();
			mHeadIndex = saveData.ReadData_Int();
            
		} // Load
	} // CitizenSaveDataCanada

	protected CitizenController mCitizenController;
	protected CitizenManager.CitizenType mType;
	
	protected Floor mLiveFloor;
	protected Floor mCurrentFloor;

	protected bool mIsKilled;

	protected int mTextureIndex;
	protected float mTextureHue;
	protected float mTextureSat;
	protected float mTextureVal;
	protected int mHeadIndex;

	// INIT
	public Citizen(CitizenController controller)
	{
		mCitizenController = controller;
		mIsKilled = false;
	}

	/// <summary>
	/// This overload also sets the type; the other leaves mType at its default until Load.
	/// </summary>
	public Citizen(CitizenController controller, CitizenManager.CitizenType type)
	{
		mCitizenController = controller;
		mType = type;
		mIsKilled = false;
	}

	/// <summary>
	/// Only stores the appearance values; it is virtual so subclasses can extend it.
	/// </summary>
	public virtual void InitCitizen(int textureIndex, float textureHue, float textureSat, float textureVal, int headIndex)
	{
		mTextureIndex = textureIndex;
		mTextureHue = textureHue;
		mTextureSat = textureSat;
		mTextureVal = textureVal;
		mHeadIndex = headIndex;
	}

	// GETTER AND SETTER
	public CitizenController Controller { get { return mCitizenController; } }
	public CitizenManager.CitizenType Type { get { return mType; } }
	/// <summary>
	/// Default answers for a plain Citizen: None for each subtype and null for each role object.
	/// </summary>
	public virtual CitizenManager.VIPType VIPType { get { return CitizenManager.VIPType.None; } }
	public virtual CitizenManager.WorkerType WorkerType { get { return CitizenManager.WorkerType.None; } }
	public virtual CitizenManager.PetType PetType { get { return CitizenManager.PetType.None; } }
	public virtual Denizen denizen { get { return null; } }
	public virtual VIP vip { get { return null; } }
	public virtual Worker worker { get { return null; } }
	public virtual Pet pet { get { return null; } }

	public Floor CurrentFloor { get { return mCurrentFloor; } set { mCurrentFloor = value; } }
	public Floor LiveFloor { get { return mLiveFloor; } set { mLiveFloor = value; } }
	public int TextureIndex { get { return mTextureIndex; } set { mTextureIndex = value; } }

	public float TextureHue { get { return mTextureHue; } set { mTextureHue = value; } }
	public float TextureSat { get { return mTextureSat; } set { mTextureSat = value; } }
	public float TextureVal { get { return mTextureVal; } set { mTextureVal = value; } }

	public int HeadIndex { get { return mHeadIndex; } set { mHeadIndex = value; } }
	public bool IsKilled { get { return mIsKilled; } }

	public virtual string Name { get { return "Citizen"; } }

	public virtual void UpdateSinceLastPlay( int seconds ) { }

	/// <summary>
	/// Writes the shared fields under the same keys that CitizenSaveData.LoadFromPlayerPrefs reads
	/// for this index.
	/// </summary>
	public virtual void Save(SaveData saveData, int citizenIndex)
	{
		PlayerPrefs.SetInt("CitizenTypeAtCitizenIndex_" + citizenIndex, (int)mType);
		PlayerPrefs.SetInt("CitizenTextureIndexAtCitizenIndex_" + citizenIndex, mTextureIndex);
		PlayerPrefs.SetFloat("CitizenTextureHueAtCitizenIndex_" + citizenIndex, mTextureHue);
		PlayerPrefs.SetFloat("CitizenTextureSatAtCitizenIndex_" + citizenIndex, mTextureSat);
		PlayerPrefs.SetFloat("CitizenTextureValAtCitizenIndex_" + citizenIndex, mTextureVal);
		PlayerPrefs.SetInt("CitizenHeadIndexAtCitizenIndex_" + citizenIndex, mHeadIndex);
		// A citizen without a live floor is saved with floor number 0, narrowed to short to match
		// the short the loader casts back.
		short liveFloorNumber = (short)((mLiveFloor != null) ? mLiveFloor.GetFloorNumber : 0);
		PlayerPrefs.SetInt("CitizenLiveFloorNumAtCitizenIndex_" + citizenIndex, liveFloorNumber);
	}
	/// <summary>
	/// Copies only the type from the record; appearance is set separately through InitCitizen or
	/// the setters.
	/// </summary>
	public virtual void Load(CitizenSaveData citSaveData)
	{
		mType = citSaveData.mType;
	}

	/// <summary>
	/// Clearing mLiveFloor means a second Kill skips the floor removal, while the controller steps
	/// run again on each call.
	/// </summary>
	public virtual void Kill()
	{
		if (mCitizenController)
		{
			mCitizenController.InteruptCurrBehavior();
			mCitizenController.ClearAllBehaviors();
			mCitizenController.PassThrough();
		}

		if (mLiveFloor)
		{
			mLiveFloor.RemoveCitizen(this);
			mLiveFloor = null;
		}

		mIsKilled = true;
	}
	
	// useful operators
	public static implicit operator bool(Citizen citizen)
	{
		// Lets callers write if (citizen); with no == overload here, this is a plain reference
		// check.
		return (citizen != null);
	}
}
