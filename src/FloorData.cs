/// <summary>
/// Keeps, for each floor type, a catalogue of floor entries and build-tracking state: which entries
/// are built, how many were built and finished, and whether the type is enabled. It also pools two
/// kinds of gate objects. On Awake it registers itself as the singleton and builds the catalogue
/// once. Each utility type from Lobby to Construction gets a single entry chosen through
/// mUtilityFloorIndexTable. Callers get a floor through GetFloorDetails, which either picks a
/// random unbuilt entry or claims a given index. The same build state feeds the availability
/// counts. A pooled gate counts as free while it has no parent; freeing it detaches it and parks it
/// at (0,100,0).
/// </summary>
public class FloorData : UnityEngine.MonoBehaviour
{
	public static FloorData instance
	{
		get
		{
			// Looks the component up in the scene when it is asked for before Awake has run, or
			// after OnDestroy has cleared the field.
			if (s_instance == null)
			{
				s_instance = UnityEngine.Object.FindObjectOfType(typeof(FloorData)) as FloorData;
			}
			return s_instance;
		}
	}

	private void Awake()
	{
		s_instance = this;
		InitFloorData();
	}

	private void OnDestroy()
	{
		s_instance = null;
	}

	public void FreeProductFloorAlphaGate(UnityEngine.GameObject alphaGate)
	{
		foreach (UnityEngine.GameObject gameObject in mAlphaGatePool)
		{
			if (gameObject == alphaGate)
			{
				// Clearing the parent is the only thing that makes the gate free again for
				// GetFreeProductFloorAlphaGate. The position matches the spot used when the pool
				// is created.
				gameObject.transform.parent = null;
				gameObject.transform.localPosition = new UnityEngine.Vector3(0f, 100f, 0f);
			}
		}
	}

	public UnityEngine.GameObject GetFreeProductFloorAlphaGate()
	{
		foreach (UnityEngine.GameObject gameObject in mAlphaGatePool)
		{
			// The first unparented gate is returned but not claimed. The caller must parent it, or
			// the next call returns the same object. The result is null once all ten are parented.
			if (gameObject.transform.parent == null)
			{
				return gameObject;
			}
		}
		return null;
	}

	public void FreeProductFloorGate(UnityEngine.GameObject gate)
	{
		foreach (UnityEngine.GameObject gameObject in mGatePool)
		{
			if (gameObject == gate)
			{
				gameObject.transform.parent = null;
				gameObject.transform.localPosition = new UnityEngine.Vector3(0f, 100f, 0f);
			}
		}
	}

	public UnityEngine.GameObject GetFreeProductFloorGate()
	{
		foreach (UnityEngine.GameObject gameObject in mGatePool)
		{
			if (gameObject.transform.parent == null)
			{
				return gameObject;
			}
		}
		return null;
	}

	public FloorDetails GetFloorDetails(Floor.FloorType type, int floorIndex = -1)
	{
		int index = 0;
		// For types ordered at or before Residential, -1 asks for a random unbuilt entry. If none
		// is left, PickRandomFloor returns -1, and the indexer then gives a null mEntry with
		// mIndex -1.
		if (type <= Floor.FloorType.Residential)
		{
			if (floorIndex == -1)
			{
				index = mFloorBuildData[(int)type].PickRandomFloor();
			}
			else
			{
				index = floorIndex;
				// Claiming the given index keeps later random picks from returning it again.
				mFloorBuildData[(int)type].MarkFloorBuilt(index);
			}
		}
		else if (floorIndex > -1)
		{
			index = floorIndex;
			if (type == Floor.FloorType.Special)
			{
				mFloorBuildData[(int)type].MarkFloorBuilt(index);
			}
		}
		return new FloorDetails
		{
			mIndex = index,
			mEntry = mFloorBuildData[(int)type][index]
		};
	}

	public void MarkFloorBuilt(Floor.FloorType type, int floorIndex)
	{
		mFloorBuildData[(int)type].MarkFloorBuilt(floorIndex);
	}

	public bool HasFloorBeenBuilt(Floor.FloorType type, int floorIndex)
	{
		return mFloorBuildData[(int)type].mBuilt[floorIndex];
	}

	public void RecordFloorFinished(Floor.FloorType type)
	{
		// Finishes are counted apart from builds and are cleared only by ResetFloorData.
		mFloorBuildData[(int)type].mNumFinished += 1;
	}

	public void SetFloorTypeEnabled(Floor.FloorType type, bool enabled)
	{
		mFloorBuildData[(int)type].mEnabled = enabled;
	}

	public int GetNumberOfFloorTypeBuilt(Floor.FloorType type)
	{
		return (int)mFloorBuildData[(int)type].mNumBuilt;
	}

	public int GetNumberOfFloorTypeFinished(Floor.FloorType type)
	{
		return (int)mFloorBuildData[(int)type].mNumFinished;
	}

	public int GetNumRandomlyBuildableFloorsAvailable(Floor.FloorType type)
	{
		FloorBuildData floorBuildData = mFloorBuildData[(int)type];
		// A disabled type reports zero even when it still has unbuilt entries.
		if (!floorBuildData.mEnabled)
		{
			return 0;
		}
		return floorBuildData.NumRandomlyBuildableFloors;
	}

	public int GetNumSpecialFloorsAvailable()
	{
		// Starts from a fixed budget of 4. It subtracts each built Special floor and each built
		// residential entry that has a residence restriction. Example: 1 special and 2 restricted
		// residences built gives 4 - 1 - 2 = 1.
		int available = 4;
		available -= GetNumberOfFloorTypeBuilt(Floor.FloorType.Special);
		FloorBuildData floorBuildData = mFloorBuildData[(int)Floor.FloorType.Residential];
		for (int i = 0; i < floorBuildData.NumFloors; i++)
		{
			if (floorBuildData[i].mResidenceRestriction != CitizenManager.WorkerType.None && floorBuildData.mBuilt[i])
			{
				available--;
			}
		}
		return available;
	}

	public int GetFloorByName(Floor.FloorType type, string floorName)
	{
		FloorBuildData floorBuildData = mFloorBuildData[(int)type];
		for (int i = 0; i < floorBuildData.NumFloors; i++)
		{
			// The name must equal mItemBaseName exactly. The result is -1 when nothing matches.
			if (floorBuildData[i].mItemBaseName == floorName)
			{
				return i;
			}
		}
		return -1;
	}

	public static string GetFloorTypeName(Floor.FloorType type)
	{
		// Floor type names sit in consecutive text IDs starting at FloorType0, one per FloorType value.
		int index = (int)GameText.ID.FloorType0 + (int)type;
		return GameText.GetString((GameText.ID)index);
	}

	public UnityEngine.Color GetFloorTypeColor(int type)
	{
		// Types beyond the colour array fall back to the first colour.
		if (type >= floorTextColors.Length)
		{
			type = 0;
		}
		return floorTextColors[type];
	}

	public int NumFloorsOfType(Floor.FloorType type)
	{
		return mFloorBuildData[(int)type].NumFloors;
	}

	public FloorEntry GetFloorEntry(Floor.FloorType type, int index)
	{
		// Only the upper bound is checked here; the indexer also returns null for negative
		// indices.
		if (index < mFloorBuildData[(int)type].NumFloors)
		{
			return mFloorBuildData[(int)type][index];
		}
		return null;
	}

	private void InitFloorData()
	{
		// The catalogue is built only once, but the gate pools below are created anew on every
		// call.
		if (mFloorBuildData == null)
		{
			// FloorBuildData is a struct, so Init is called on each array element in place, and
			// the state it sets persists in the array.
			mFloorBuildData = new FloorBuildData[11];
			mFloorBuildData[(int)Floor.FloorType.Food].Init(ref foodFloors);
			mFloorBuildData[(int)Floor.FloorType.Service].Init(ref serviceFloors);
			mFloorBuildData[(int)Floor.FloorType.Recreation].Init(ref recFloors);
			mFloorBuildData[(int)Floor.FloorType.Retail].Init(ref retailFloors);
			mFloorBuildData[(int)Floor.FloorType.Creative].Init(ref creativeFloors);
			mFloorBuildData[(int)Floor.FloorType.Residential].Init(ref residentialFloors);
			mFloorBuildData[(int)Floor.FloorType.Special].Init(ref specialFloors);
			int utilityIndex = 0;
			// Each type in the Lobby-to-Construction range takes the next slot of
			// mUtilityFloorIndexTable. The table therefore needs one entry per type in that range.
			for (int i = (int)Floor.FloorType.Lobby; i <= (int)Floor.FloorType.Construction; i++)
			{
				FloorEntry[] utilityEntry = new FloorEntry[1];
				utilityEntry[0] = utilityFloors[this.mUtilityFloorIndexTable[utilityIndex++]];
				mFloorBuildData[i].Init(ref utilityEntry);
			}
		}
		mAlphaGatePool = new UnityEngine.GameObject[10];
		mGatePool = new UnityEngine.GameObject[10];
		// Ten gates of each kind are created unparented, so all of them start out free.
		for (int j = 0; j < 10; j++)
		{
			mAlphaGatePool[j] = UnityEngine.Object.Instantiate(mAlphaGatePrefab) as UnityEngine.GameObject;
			mAlphaGatePool[j].transform.localPosition = new UnityEngine.Vector3(0f, 100f, 0f);
			mGatePool[j] = UnityEngine.Object.Instantiate(mRetailFloorGatePrefab) as UnityEngine.GameObject;
			mGatePool[j].transform.localPosition = new UnityEngine.Vector3(0f, 100f, 0f);
		}
	}

	public void ResetFloorData()
	{
		if (mFloorBuildData != null)
		{
			for (int i = 0; i < mFloorBuildData.Length; i++)
			{
				// Clears flags and counters but keeps each type's entries.
				mFloorBuildData[i].Reset();
			}
		}
	}

	private static FloorData s_instance = null;

	public const int kNumCitizensPerStore = 3;

	public const int kNumCitizensPerResidence = 5;

	public UnityEngine.GameObject mRetailFloorGatePrefab;

	public UnityEngine.GameObject mAlphaGatePrefab;

	public UnityEngine.GameObject mFloorAddOnsBase;

	public UnityEngine.GameObject mFloorAddOnsProduct;

	public UnityEngine.GameObject mFloorAddOnsResidential;

	public UnityEngine.GameObject mFloorAddOnsPower;

	public UnityEngine.Color[] floorTextColors;

	public FloorEntry[] residentialFloors;

	public FloorEntry[] foodFloors;

	public FloorEntry[] serviceFloors;

	public FloorEntry[] recFloors;

	public FloorEntry[] retailFloors;

	public FloorEntry[] creativeFloors;

	public FloorEntry[] utilityFloors;

	public FloorEntry[] specialFloors;

	private FloorBuildData[] mFloorBuildData;

	private UnityEngine.GameObject[] mAlphaGatePool;

	private UnityEngine.GameObject[] mGatePool;

	/// <summary>
	/// Maps a position in the utility range to an index in utilityFloors. The first utility type
	/// uses utilityFloors[1], the second uses [0], then [2] and [3].
	/// </summary>
	private readonly int[] mUtilityFloorIndexTable = new int[]
	{
		1,
		0,
		2,
		3
	};

	[System.Serializable]
	public class FloorEntry
	{
		/// <summary>
		/// None means unrestricted. Built residential entries with any other value use up the
		/// special floor budget.
		/// </summary>
		public CitizenManager.WorkerType mResidenceRestriction = CitizenManager.WorkerType.None;

		public GameText.ID TextID
		{
			get
			{
				// Resolved from mItemBaseName on first access, then cached.
				if (mTitleTextID == GameText.ID.Undefined)
				{
					mTitleTextID = GameText.GetStringID(ref mItemBaseName);
				}
				return mTitleTextID;
			}
		}

		public string Name
		{
			get
			{
				return GameText.GetString(TextID);
			}
		}

		public string mItemBaseName;

		public int mUnlockLevel;

		public bool mNotToBeBuildRandomly;

		public Floor.FloorType mType;

		public string mPreFabName;

		private GameText.ID mTitleTextID;
	}

	/// <summary>
	/// Reads through a local copy, as several FloorData methods do, see current values. A write to
	/// such a copy would not reach the array element.
	/// </summary>
	public struct FloorBuildData
	{
		public int NumFloors
		{
			get
			{
				if (mFloorEntries != null)
				{
					return mFloorEntries.Length;
				}
				return 0;
			}
		}

		public int NumRandomlyBuildableFloors
		{
			get
			{
				if (mFloorEntries != null)
				{
					int buildable = mFloorEntries.Length;
					for (int i = 0; i < mFloorEntries.Length; i++)
					{
						// Entries excluded from random building and built entries are subtracted.
						// Unlike PickRandomFloor, this count ignores unlock level.
						if (mFloorEntries[i].mNotToBeBuildRandomly || mBuilt[i])
						{
							buildable--;
						}
					}
					return buildable;
				}
				return 0;
			}
		}

		public FloorEntry this[int index]
		{
			get
			{
				if (index >= 0 && index < mFloorEntries.Length)
				{
					return mFloorEntries[index];
				}
				return null;
			}
		}

		public void Init(ref FloorEntry[] floorEntries)
		{
			mFloorEntries = floorEntries;
			mEnabled = true;
			mNumBuilt = 0;
			// mNumFinished is left as it was; only Reset clears it.
			mBuilt = new bool[floorEntries.Length];
		}

		public void Reset()
		{
			mEnabled = true;
			mNumBuilt = 0;
			mNumFinished = 0;
			for (int i = 0; i < mBuilt.Length; i++)
			{
				mBuilt[i] = false;
			}
		}

		public int PickRandomFloor()
		{
			// Makes two passes. The first pass takes only unbuilt, randomly buildable entries
			// whose unlock level is at most the current floor count. If none qualify, the second
			// pass ignores unlock level. Example: floor count 3, unbuilt entries unlocking at 2
			// and 5: entry 0 is picked. Once entry 0 is built, entry 1 is picked despite level 5.
			if (mNumBuilt < mFloorEntries.Length)
			{
				int count = 0;
				int[] candidates = new int[mFloorEntries.Length];
				int floorCount = FloorManager.instance.GetFloorCount();
				for (int i = 0; i < mFloorEntries.Length; i++)
				{
					if (mFloorEntries[i].mUnlockLevel <= floorCount && !mBuilt[i] && !mFloorEntries[i].mNotToBeBuildRandomly)
					{
						candidates[count] = i;
						count++;
					}
				}
				if (count > 0)
				{
					int picked = candidates[UnityEngine.Random.Range(0, count)];
					mBuilt[picked] = true;
					mNumBuilt += 1;
					return picked;
				}
				count = 0;
				for (int j = 0; j < mFloorEntries.Length; j++)
				{
					if (!mBuilt[j] && !mFloorEntries[j].mNotToBeBuildRandomly)
					{
						candidates[count] = j;
						count++;
					}
				}
				if (count > 0)
				{
					int picked = candidates[UnityEngine.Random.Range(0, count)];
					mBuilt[picked] = true;
					mNumBuilt += 1;
					return picked;
				}
			}
			return -1;
		}

		public void MarkFloorBuilt(int index)
		{
			// Marking an index twice does not count it twice.
			if (index < mFloorEntries.Length && !mBuilt[index])
			{
				mBuilt[index] = true;
				mNumBuilt += 1;
			}
		}

		public FloorEntry[] mFloorEntries;

		public short mNumBuilt;

		public short mNumFinished;

		public bool mEnabled;

		public bool[] mBuilt;
	}

	/// <summary>
	/// Result of GetFloorDetails, pairing the chosen index with its entry.
	/// </summary>
	public class FloorDetails
	{
		public FloorEntry mEntry;

		public int mIndex;
	}
}
