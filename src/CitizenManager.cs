/*
 * Builds and tracks the game's characters. MakeNewCitizen, MakeNewVIP and MakeNewPet instantiate a
 * controller prefab from inspector tables indexed by type and attach a Worker, VIP or Pet object.
 * InitCitBodyVals then fills any unset appearance values at random before InitCitizen runs, and
 * GetBody and GetHead build the parts from the same tables. Worker and pet bodies can be reused
 * from a fixed 30-slot pool keyed by worker and pet type, and FreeBodyAndHead returns bodies to
 * that pool or destroys them. A coroutine started by StartCitizenThought keeps attaching thought
 * bubbles to random citizens until Reset stops it; timings, caps and VIP weights come from
 * DynamicValueGrabber with constant fallbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using FloorType = Floor.FloorType;

/// <summary>
/// One entry per character type in mCharacterList, mVIPList or mPetList, looked up by the type's
/// enum value, so inspector order must follow enum order. Controller is instantiated first; Body is
/// what GetBody instantiates.
/// </summary>
[System.Serializable]
public class CharacterParts
{
    public string type;
    public GameObject Controller;
    public GameObject Body;
    public CharacterVariant[] Variant;
}
/// <summary>
/// One look of a character type: the citizen's TextureIndex picks the variant, BodyTexture goes on
/// the body material, and HeadIndex indexes into Heads.
/// </summary>
[Serializable]
public class CharacterVariant
{
    public Texture BodyTexture;    
    public GameObject[] Heads;
}

public class CitizenManager : MonoBehaviour
{
	public enum CitizenType
	{
		None = 0,
		VIP,
		Worker,
		Pet,
		Jester,
		Princess,

        End
	}
	
	/// <summary>
	/// Values up to LastNormalCitizenIndex, which Goblin shares, are ordinary workers; every later
	/// type is special and is made at random only once a floor is restricted to it.
	/// </summary>
	public enum WorkerType
	{
		None = -1,
		PeasantMale,
		PeasantFemale,	
        LastNormalCitizenIndex,
		/// <summary>
		/// Goblin equals LastNormalCitizenIndex (2), so MakeNewCitizen's "type &gt;
		/// LastNormalCitizenIndex" test treats it as ordinary; only Fairy (3) and Ogre (4) need a
		/// restricted floor.
		/// </summary>
		Goblin = LastNormalCitizenIndex,
		Fairy,
		Ogre,
		
		Num
	}

	public enum PetType
	{
		None = -1,
		Dragon,
		DragonBaby = Dragon,
		Unicorn,
		Flywacket,
		
		Num
	}
	
	/// <summary>
	/// MakeNewVIP builds its weight array in this same order and casts the chosen index back to
	/// VIPType, so reordering these values changes which weight belongs to which VIP.
	/// </summary>
	public enum VIPType
	{
		None = -1,
		Elf,
		Champion,
		Dwarf,	
		Wizard,
		Merchant,	
		
		Num
	}
	
	public enum CarryObject
	{
		Egg = 0,
		Chest,
		UnicornEgg,
	}
	
	public enum Effect
	{
		Coins = 0,
		Sleep,
		FireworksCoins,
		FireworksGems,
		FireworksPlain,
		FairySparkle,		
		
		Num,
	}

    public const int kStartThoughtAtFloor = 6;

    const int kInitialCitizenMgrListSize = 185;
    /// <summary>
    /// Default VIP weights used when no dynamic value overrides them; together they total 108, not
    /// 100. kPercentChanceChampion is also the default floors-per-extra-thought divisor in Awake
    /// and GetNumberOfCitizenThoughts, so changing it changes the thought cap too.
    /// </summary>
    const int kPercentChanceWizard = 40;
    const int kPercentChanceDwarf = 30;
    const int kPercentChanceChampion = 20;
    const int kPercentChanceElf = 10;
    const int kPercentChanceMerchant = 8;
    /// <summary>
    /// Texture index at which a Flywacket pet gets mOlympicFlywacketBody and skips the body pool;
    /// its texture still comes from the Flywacket entry's Variant[6], so that array needs at least
    /// seven entries.
    /// </summary>
    const int kOlympicFlywacketIndex = 6;

    private List<Citizen> mCitizenList = null;
    private bool mThoughtStarted = false;
    private List<CitizenThought> mThoughtList = null;
	private Transform mTransform;
	private static CitizenManager s_instance = null;
	/// <summary>
	/// Refreshed only by UpdatePetCount; GetNumPets returns it as stored.
	/// </summary>
	private int mPetCount = 0;

	readonly Vector3 kBodyPoolPos = new Vector3(15.0f, 0f, 0f);

	/// <summary>
	/// Bounds InitCitBodyVals uses for random saturation and value; the float overload of
	/// Random.Range may return either bound.
	/// </summary>
	public float mMinSaturation = 0.5f;
    public float mMaxSaturation = 3.0f;
	public float mMinValue = 0.5f;
	public float mMaxValue = 1.5f;
    /// <summary>
    /// The array object is a CitizenBody[] held in a CitizenPart[] variable, so by array covariance
    /// storing anything that is not a CitizenBody throws ArrayTypeMismatchException.
    /// </summary>
    CitizenPart[] mBodyPool = new CitizenBody[30];
	CitizenPart[] mHeadPool = new CitizenPart[0]; 

    public CharacterParts[] mCharacterList;
	public CharacterParts[] mVIPList;
	public CharacterParts[] mPetList;
	public GameObject[]     mCarryObjectPrefabs;
	public GameObject[]     mEffectPrefabs;
    public GameObject mOlympicFlywacketBody;
	
	/// <summary>
	/// Lists are created only if still null; the thought list starts with room for 5 plus one per
	/// 20 possible floors.
	/// </summary>
	void Awake()
	{
		if (mCitizenList == null)
		{
			mCitizenList = new List<Citizen>(kInitialCitizenMgrListSize);
		}
		if (mThoughtList == null)
		{
			mThoughtList = new List<CitizenThought>(5 + FloorManager.kMaxFloorCount/kPercentChanceChampion);
		}
		mTransform = transform;
	}
	void OnDestroy()
	{
		s_instance = null;
	}

    /// <summary>
    /// Each controller gets OnReset before the list is cleared, live thoughts are killed, and the
    /// coroutine is stopped by name, which works only because StartCitizenThought used the string
    /// overload.
    /// </summary>
    public void Reset()
    {
        foreach (Citizen citizen in mCitizenList)
        {
            citizen.Controller.OnReset();
        }
        mCitizenList.Clear();

        for (int i = 0; i < mThoughtList.Count; ++i)
        {
            mThoughtList[i].KillThought(true);
        }
        mThoughtList.Clear();

        if (mThoughtStarted)
        {
            mThoughtStarted = false;
            StopCoroutine("AddThought");
        }
    }
	
	// @note Only use this for clearing floors and other cleanup. JUST DO NOT ADD TO THIS LIST DIRECTLY
	public List<Citizen> GetCitizenList() 
	{
		return mCitizenList;
	}
	// for subscribing to pets
	public List<Pet> GetPetList() 
	{
		// Builds a new list on each call, so callers can change it without touching mCitizenList.
		List<Pet> petList = new List<Pet>();
		foreach (Citizen citizen in mCitizenList) 
		{
			if (citizen.Type == CitizenType.Pet) 
			{
				petList.Add(citizen.pet);	
			}
		}
		return petList;
	}
	public int GetNumberOfCitizens()
	{
        int numCitizens = 0;
        if (mCitizenList != null)
        {
            numCitizens = mCitizenList.Count;
        }
        return numCitizens;
	}

    public int GetNumCitizensOfType(WorkerType type) 
	{
		int num = 0;
		foreach(Citizen citizen in mCitizenList) {
			if(citizen.worker && citizen.worker.WorkerType == type) { 
				num++;
			}
		}
		return num;
	}
	
	public int GetNumCitizensOfType(PetType type) 
	{
		int num = 0;
		foreach(Citizen citizen in mCitizenList) 
        {
			if(citizen.pet && citizen.pet.PetType == type) { 
				num++;
			}
		}
		return num;
	}
	
	public void UpdatePetCount() 
	{
		mPetCount = 0;
		foreach(Citizen citizen in mCitizenList) 
        {
			if(citizen.pet) { 
				mPetCount++;
			}
		}	
	}
	
	public int GetNumPets() 
	{
		return mPetCount;	
	}

	/// <summary>
	/// Prefers a floor no other pet occupies. The floor list is copied into an array indexed by
	/// floor number, slots 0 and 1 are blanked, and each pet's current floor is blanked once,
	/// lowering floorMapCount. Example: 10 floors with pets on 2, 5 and 5 leave 8 - 1 - 1 = 6 open,
	/// as the second pet on floor 5 finds its slot already null. With nothing open it falls back to
	/// FloorManager's random floor, which may hold a pet.
	/// </summary>
	public Floor GetFloorForPet(Pet pet)
	{		
		Floor[] floorSearched = FloorManager.instance.FloorList.ToArray();
		floorSearched[0] = null; // Remove lobby
		floorSearched[1] = null; // Remove court yard
		int floorMapCount = floorSearched.Length - 2;
		
		List<Pet> petList = GetPetList();
		foreach (Pet p in petList)
		{
			Floor floor = p.CurrentFloor;
			if(floor && floorSearched[floor.GetFloorNumber])
			{
				floorSearched[floor.GetFloorNumber] = null;
				floorMapCount--;
			}
		}
		
		if(floorMapCount > 0)
		{
			List<Floor> possibleFloors = new List<Floor>();
			// DateTime.MinValue marks a pet never activated; it draws only from open floors whose
			// type sorts below FloorType.Bonus when any exist.
			if(System.DateTime.MinValue.CompareTo( pet.TimeActivated ) == 0) { 
				// Never been hatched let's prioritize the lower quadtile
				for(int i=0; i<floorSearched.Length; ++i)
				{
					if (floorSearched[i] && floorSearched[i].GetFloorType < FloorType.Bonus)
					{
						possibleFloors.Add(floorSearched[i]);
					}
				}
				
				if(possibleFloors.Count > 0) {
					return possibleFloors[UnityEngine.Random.Range(0, possibleFloors.Count)];
				}
			} 
			
			// Give remaining open floors
			for(int i=0; i<floorSearched.Length; ++i)
			{
				// possibleFloors is empty whenever this loop runs, because the preferred pass was
				// skipped or found nothing, so no floor is added twice.
				if (floorSearched[i])
				{
					possibleFloors.Add(floorSearched[i]);
				}
			}
			
			if(possibleFloors.Count > 0) {
				return possibleFloors[UnityEngine.Random.Range(0, possibleFloors.Count)];
			}
		}
		
		return FloorManager.instance.GetFloor( FloorManager.instance.GetRandomFloorNum() );	
	}

    // CITIZEN THOUGHTS

    // Dynamic Values
    
    public int GetPercentChanceWizard()
    {
        // Each getter looks up a named int in the IntValues group on every call and falls back to
        // its constant when the lookup returns null.
        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceWizard", "IntValues");
        if (dynamicInt != null) return dynamicInt.mValue;

        return kPercentChanceWizard;
    }
    public int GetPercentChanceDwarf()
    {
        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceDwarf", "IntValues");
        if (dynamicInt != null) return dynamicInt.mValue;

        return kPercentChanceDwarf;
    }
    public int GetPercentChanceChampion()
    {
        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceChampion", "IntValues");
        if (dynamicInt != null) return dynamicInt.mValue;

        return kPercentChanceChampion;
    }

    public int GetPercentChanceElf()
    {
        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceElf", "IntValues");
        if (dynamicInt != null) return dynamicInt.mValue;

        return kPercentChanceElf;
    }
    public int GetPercentChanceMerchant()
    {
        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceMerchant", "IntValues");
        if (dynamicInt != null) return dynamicInt.mValue;

        return kPercentChanceMerchant;
    }
    /// <summary>
    /// Base 3 plus one per N floors, N defaulting to 20; both can be overridden. Example: 45 floors
    /// gives 3 + 45 / 20 = 3 + 2 = 5 with integer division. N must be non-zero, being an integer
    /// divisor.
    /// </summary>
    public int GetNumberOfCitizenThoughts()
    {
        int numberOfCitizenThoughts = 3;
        int numberOfFloorsPerAdditionalThought = kPercentChanceChampion;

        DynamicIntInfo dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("BaseNumberOfCitizenThoughts", "IntValues");
        if (dynamicInt != null) numberOfCitizenThoughts = dynamicInt.mValue;

        dynamicInt = DynamicValueGrabber.instance.GetDynamicIntInfo("NumberOfFloorsPerAdditionalThought", "IntValues");
        if (dynamicInt != null) numberOfFloorsPerAdditionalThought = dynamicInt.mValue;

        return (numberOfCitizenThoughts + FloorManager.instance.GetFloorCount()/numberOfFloorsPerAdditionalThought);
    }
    public float GetMinSecBetweenThoughts()
    {
        // Uses the entry's mDefaultValue when present, else 15 seconds; the max getter below falls
        // back to 45.
        DynamicFloatValue dynamicFloat = DynamicValueGrabber.instance.GetDynamicFloatValue("MinSecBetweenThoughts", "FloatValues");
        if (dynamicFloat != null) return dynamicFloat.mDefaultValue;

        return 15f;
    }
    public float GetMaxSecBetweenThoughts()
    {
        DynamicFloatValue dynamicFloat = DynamicValueGrabber.instance.GetDynamicFloatValue("MaxSecBetweenThoughts", "FloatValues");
        if (dynamicFloat != null) return dynamicFloat.mDefaultValue;

        return 45f;
    }

	public static void RemoveCitizen(Citizen citizen)
	{
		citizen.Kill();
		instance.mCitizenList.Remove(citizen);
	}
	
	#region save-load methods
	////// loading/saving methods

    public GameObject MakeLoadedCharacter(Citizen.CitizenSaveData citizenSaveData)
    {
        // Saved appearance values pass straight through, so only fields still holding sentinels
        // get randomized; other saved types, such as Jester or Princess, yield null.
        switch (citizenSaveData.mType)
        {
            case CitizenType.VIP:
                return MakeNewVIP(citizenSaveData.mVIPType, citizenSaveData.mAbility, citizenSaveData.mTextureIndex, citizenSaveData.mTextureHue, citizenSaveData.mTextureSat, citizenSaveData.mTextureVal, citizenSaveData.mHeadIndex);
            case CitizenType.Worker:
                return MakeNewCitizen(citizenSaveData.mWorkerType, citizenSaveData.mTextureIndex, citizenSaveData.mTextureHue, citizenSaveData.mTextureSat, citizenSaveData.mTextureVal, citizenSaveData.mHeadIndex);
            case CitizenType.Pet:
                return MakeNewPet(citizenSaveData.mPetType, citizenSaveData.mTextureIndex, citizenSaveData.mTextureHue, citizenSaveData.mTextureSat, citizenSaveData.mTextureVal, citizenSaveData.mHeadIndex, citizenSaveData.mPetIndex);
            default:
                break;
        }
        return null;
    }
   
    public void LoadPet(Citizen.CitizenSaveData citSaveData)
    {
        GameObject citGob = MakeLoadedCharacter(citSaveData);
        
        if (citGob != null)
        {
            Floor floor = FloorManager.instance.GetFloor(citSaveData.mLiveFloorNumber);
            
            // Load is reached only when the live floor exists, so a missing live floor leaves the
            // character unloaded.
            if (floor != null)
            {
                // Position is off screen, do not use MarkerType.Middle as the marker will be in the middle
                CitizenController ctrl = floor.AddCharacterToFloor(citGob, Marker.MarkerType.LiveWorkEntrance, Floor.CitizenAddedMethod.Unspecified, 0.1f, true);
                // Do not do this after adding to floor, as float.MinValue gets checked in that method
                ctrl.Citizen.Load(citSaveData);
            }            
            
            // Work floor 0 means none; otherwise the same GameObject is also placed on its work
            // floor, even when the live floor was missing.
            if (citSaveData.mWorkFloorNumber != 0)
            {
                floor = FloorManager.instance.GetFloor(citSaveData.mWorkFloorNumber);
                if (floor != null)
                {
                    // Position is off screen, do not use MarkerType.Middle as the marker will be in the middle
                    floor.AddCharacterToFloor(citGob, Marker.MarkerType.JustInsideRightDoor, Floor.CitizenAddedMethod.Unspecified, 2f, false);
                }
            }
        }
    }
	#endregion

    public GameObject MakeNewRandomCharacter(bool isVIP)
    {
        // Every sentinel is passed (-1 for indices, float.MinValue for colours), so type and all
        // appearance values are random.
        if (isVIP == true)
        {
            return MakeNewVIP(VIPType.None, VIP.VIPAbility.None, -1, float.MinValue, float.MinValue, float.MinValue, -1);
        }
        return MakeNewCitizen(WorkerType.None, -1, float.MinValue, float.MinValue, float.MinValue, -1);
    }

    public GameObject MakeNewCitizen(WorkerType type, int textureIndex = -1, float textureHue = float.MinValue, float textureSat = float.MinValue, float textureVal = float.MinValue, int headIndex = -1) 
	{
        if (type == WorkerType.None)
        {
            // Select a Type to create
            type = (WorkerType)UnityEngine.Random.Range((int)WorkerType.None + 1, (int)WorkerType.Num);

            // not enough events to show off new types yet - try again
            if (type > WorkerType.LastNormalCitizenIndex && !FloorManager.instance.HaveFloorWithThisCitizenTypeRestriction(type))
            {
                // Int Random.Range excludes its upper bound, so the first roll gives 0..4 and this
                // reroll 0..2. Example: a first roll of 4 (Ogre) with no Ogre-restricted floor
                // rerolls among PeasantMale, PeasantFemale and Goblin.
                type = (WorkerType)UnityEngine.Random.Range((int)WorkerType.None + 1, (int)WorkerType.LastNormalCitizenIndex + 1);
            }
        }
		CharacterParts charList = mCharacterList[(int)type];

		// Create
		GameObject controller = Instantiate(charList.Controller) as GameObject;
		if (controller)
		{		
			CitizenController citController = controller.GetComponent<CitizenController>();

			// CitizenController subClass
			Worker worker = new Worker(citController, type);
			citController.Citizen = worker;

            // Runs before InitCitizen so it receives concrete indices and colours rather than
            // sentinels.
            InitCitBodyVals(charList, ref textureIndex, ref textureHue, ref textureSat, ref textureVal, ref headIndex);

            // Initialize the citizen - This call will make the citizen's body and head from the citizen manager
            worker.InitCitizen(textureIndex, textureHue, textureSat, textureVal, headIndex);
 
			return controller;
		}
		return null;
	}

	public GameObject MakeNewVIP(VIPType type, VIP.VIPAbility ability, int textureIndex = -1, float textureHue = float.MinValue, float textureSat = float.MinValue, float textureVal = float.MinValue, int headIndex = -1)
	{

		// VIP type selection is weighted
		if (type == VIPType.None)
		{
            // Weights are reread on each roll, defaulting to 10, 20, 30, 40 and 8 for Elf,
            // Champion, Dwarf, Wizard and Merchant.
            int[] weights = new int[] { GetPercentChanceElf(), GetPercentChanceChampion(), GetPercentChanceDwarf(), GetPercentChanceWizard(), GetPercentChanceMerchant() };

			type = (VIPType)RandomUtils.WeightedChoice(ref weights);
		}

		CharacterParts charList = mVIPList[(int)type];
		
		// Create
		GameObject controller = Instantiate(charList.Controller) as GameObject;
		if (controller)
		{		
			CitizenController citController = controller.GetComponent<CitizenController>();
			
			// CitizenController subClass
			VIP vip = new VIP(citController, type, ability);
			citController.Citizen = vip;
			
            InitCitBodyVals(charList, ref textureIndex, ref textureHue, ref textureSat, ref textureVal, ref headIndex);

            // Initialize the citizen - This call will make the citizen's body and head from the citizen manager
            vip.InitCitizen(textureIndex, textureHue, textureSat, textureVal, headIndex);
            
			
			return controller;
		}
		return null;
	}	
	
	public GameObject MakeNewPet(PetType type, int textureIndex, float textureHue = float.MinValue, float textureSat = float.MinValue, float textureVal = float.MinValue, int headIndex = -1, int petIndex = -1)
	{
		if (type == PetType.None)
		{
			type = (PetType)UnityEngine.Random.Range((int)PetType.None + 1, (int)PetType.Num);
		}
		CharacterParts charList = mPetList[(int)type];
		
		// Create
		GameObject controller = Instantiate(charList.Controller) as GameObject;
		if (controller)
		{		
			CitizenController citController = controller.GetComponent<CitizenController>();
			
			// CitizenController subClass
			Pet pet = new Pet(citController, type, petIndex);
			citController.Citizen = pet;
 
            // A petIndex of -1 uses the Index the new Pet already holds.
            int useIndex = petIndex;
            if (petIndex == -1)
            {
                useIndex = pet.Index;
            }

			PetData.PetEntry entry = PetData.instance.GetPetEntry(pet.PetType, useIndex);
			// A PetData entry overrides hue, saturation and value even when the caller supplied
			// them, such as from a save.
			if(entry != null) {
				textureHue = entry.mColorHue;
				textureSat = entry.mColorSat;
				textureVal = entry.mColorValue;
			}

            InitCitBodyVals(charList, ref textureIndex, ref textureHue, ref textureSat, ref textureVal, ref headIndex);
            
			// Initialize the citizen - This call will make the citizen's body and head from the citizen manager
			pet.InitCitizen(textureIndex, textureHue, textureSat, textureVal, headIndex);
			
			
			return controller;
		}
		return null;
	}

    /// <summary>
    /// Fills only sentinels: -1 for indices, float.MinValue for colours. Texture is settled before
    /// the head, because the head is picked from that variant's Heads. Hue spans -π to π. An empty
    /// Variant array makes Random.Range(0, 0) return 0 and Variant[0] fail; an empty Heads array
    /// yields head 0, which GetHead skips.
    /// </summary>
    public void InitCitBodyVals(CharacterParts charList, ref int textureIndex, ref float textureHue, ref float textureSat, ref float textureVal, ref int headIndex)
    {
        if (textureIndex == -1)
        {
            textureIndex = UnityEngine.Random.Range(0, charList.Variant.Length);
        }
        if (textureHue == float.MinValue)
        {
            textureHue = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
        }
        if (textureSat == float.MinValue)
        {
            textureSat = UnityEngine.Random.Range(mMinSaturation, mMaxSaturation);
        }
        if (textureVal == float.MinValue)
        {
            textureVal = UnityEngine.Random.Range(mMinValue, mMaxValue);
        }
        if (headIndex == -1)
        {
            headIndex = UnityEngine.Random.Range(0, charList.Variant[textureIndex].Heads.Length);
        }
    }
	
	/// <summary>
	/// Returns false only for VIPs, which still get their list but stay out of the body pool; types
	/// other than Worker, VIP and Pet leave list null and return true.
	/// </summary>
	bool GetCharacterList(Citizen citizen, ref CharacterParts list)
	{
		switch (citizen.Type)
        {
			case CitizenType.Worker: 
				list = mCharacterList[(int)citizen.WorkerType];
				break;
			case CitizenType.VIP:
				list = mVIPList[(int)citizen.VIPType];
				return false;
			case CitizenType.Pet:
				list = mPetList[(int)citizen.PetType];
				break;
			default:
				break;
		}
		
		return true;
	}
	
	/// <summary>
	/// Workers and pets first reuse a free pooled body of the same worker and pet type, or fill an
	/// empty slot with a new body that records its slot, type and used flag. VIPs, the Olympic
	/// Flywacket, and a full pool with no free match get a new body whose PoolIndex stays -1, so
	/// FreeBodyAndHead destroys it later.
	/// </summary>
	public CitizenBody GetBody(Citizen citizen)
	{
		CitizenBody body = null;
        GameObject bodyGob;

		CharacterParts list = null;
		if(GetCharacterList(citizen, ref list) && !(citizen.Type == CitizenType.Pet && citizen.TextureIndex == kOlympicFlywacketIndex && citizen.PetType == PetType.Flywacket))
		{
			// Try to find
			CitizenPart part = null;
			int emptyIndex = FindPartByTypeAndIndex(mBodyPool, citizen.WorkerType, citizen.PetType, 0, ref part);
			
			if(part != null)
			{
				body = part as CitizenBody;
			}
			else if(emptyIndex != -1)
			{
                if (citizen.Type == CitizenType.Pet && citizen.TextureIndex == kOlympicFlywacketIndex && citizen.PetType == PetType.Flywacket)
                {
                    bodyGob = Instantiate(mOlympicFlywacketBody) as GameObject;
                    body = bodyGob.GetComponent<CitizenBody>();
                }
                else
                {
                    bodyGob = Instantiate(list.Body) as GameObject;
                    body = bodyGob.GetComponent<CitizenBody>();
                    body.PoolIndex = emptyIndex;

                    mBodyPool[emptyIndex] = body;
                    mBodyPool[emptyIndex].mUsed = true;
                    mBodyPool[emptyIndex].mType = citizen.WorkerType;	
                    mBodyPool[emptyIndex].mPetType = citizen.PetType;	
                }
			}
		}
		
		if (body == null)
        {
            if (citizen.Type == CitizenType.Pet && citizen.TextureIndex == kOlympicFlywacketIndex && citizen.PetType == PetType.Flywacket)
            {
                bodyGob = Instantiate(mOlympicFlywacketBody) as GameObject;
            }
            else
            {
                bodyGob = Instantiate(list.Body) as GameObject;
            }
            body = bodyGob.GetComponent<CitizenBody>();
        }
			
		// Set common values
		Material newMaterial = body.mSMRenderer.material;
		newMaterial.mainTexture = list.Variant[citizen.TextureIndex].BodyTexture;
		
		newMaterial.SetFloat( "_HueShift", citizen.TextureHue);
		newMaterial.SetFloat( "_Sat", citizen.TextureSat);
		newMaterial.SetFloat( "_Val", citizen.TextureVal);
		
		body.mSMRenderer.material = newMaterial;
		
		
		return body;
	}
	
	/// <summary>
	/// Unicorns and Flywackets get no head. Heads are not pooled here: each call instantiates the
	/// prefab at HeadIndex in the citizen's texture variant, or returns null when that variant
	/// lists none. VIPs still get a head from their list because the GetCharacterList result is
	/// ignored.
	/// </summary>
	public CitizenPart GetHead(Citizen citizen)
	{
		CitizenPart head = null;
        GameObject headGob;

		CharacterParts list = null;
        if(citizen.pet != null)
        {
            switch(citizen.pet.PetType)
            {
                case PetType.Unicorn:
                case PetType.Flywacket:
                    return null;
            }
        }
		if(GetCharacterList(citizen, ref list))
		{
		}
		
		if (list.Variant[citizen.TextureIndex].Heads.Length >0)
		{
			headGob = Instantiate(list.Variant[citizen.TextureIndex].Heads[citizen.HeadIndex]) as GameObject;
			head = headGob.GetComponent<CitizenPart>();
		}
		return head;
	}
	
	/// <summary>
	/// Scans every slot once, starting at a random slot and wrapping, so reuse spreads across the
	/// pool. A free part of matching types is marked used, returned through part, and ends the
	/// scan. emptyIndex keeps the latest null slot passed before that: with 4 slots, start 2, nulls
	/// at 3 and 0 and a match at 1, it returns 0 plus slot 1's part. It returns -1 when no null
	/// slot was passed.
	/// </summary>
	int FindPartByTypeAndIndex( CitizenPart[] pool, WorkerType searchType, PetType searchPetType, int searchIndex, ref CitizenPart part )
	{
		// Start at a random index
		int emptyIndex = -1;
		int startIndex = UnityEngine.Random.Range(0, pool.Length);
		
		for(int i = 0; i<pool.Length; ++i)
		{	
			int index = (startIndex + i) % pool.Length;
			
			// Find the first empty pace
			if(pool[index] == null)
			{
				emptyIndex = index;
			}
			// Client assets exist and type is matched
			else if(pool[index].mType == searchType && pool[index].mPetType == searchPetType && !pool[index].mUsed)
			{
				// Close enough use this one
				pool[index].mUsed = true;
				part = pool[index];
				break;
			}
		}
		
		return emptyIndex;
	}
	
	/// <summary>
	/// The body is parked under this manager at kBodyPoolPos. idx is -1 throughout, so the head is
	/// always destroyed and unlinked. An unpooled body loses its material instance, which
	/// destroying the GameObject would not free, and then the GameObject; a pooled body is only
	/// marked unused for GetBody to hand out again.
	/// </summary>
	public void FreeBodyAndHead(CitizenBody citizenBody)
	{
		int idx = -1;
		int bodyIdx = citizenBody.PoolIndex;
        Transform trans = citizenBody.transform;
		trans.parent = mTransform;
        trans.position = kBodyPoolPos;

        if (idx == -1)
		{
			// Destroy
			if (citizenBody.mHead != null)
			{
				Destroy(citizenBody.mHead.gameObject);
				citizenBody.mHead = null;
			}
		}
		else
		{
            if (citizenBody.mHead != null)
            {
                Transform headTrans = citizenBody.mHead.transform;
                headTrans.parent = mTransform;
            }
			mHeadPool[idx].mUsed = false;
			
		}
		
		if (bodyIdx == -1)
		{
			// Make sure either this object is pointed at, or 
			// something somewhere points at this object
			citizenBody.mHead = null;
			
			Destroy(citizenBody.mSMRenderer.material);
			citizenBody.mSMRenderer = null;
			Destroy(citizenBody.gameObject);
		}
		else
		{
			mBodyPool[bodyIdx].mUsed = false;
		}
	}
    public void UpdateSinceLastPlay(TimeSpan timeSinceLastPlay)
    {
        // Truncated to whole seconds, with a negative span clamped to 0 before each citizen gets
        // it.
        int totalSeconds = (int)timeSinceLastPlay.TotalSeconds;
        if (totalSeconds < 0)
        {
            totalSeconds = 0;
        }

        if (mCitizenList != null)
        {
            foreach (Citizen citizen in mCitizenList)
            {
                citizen.UpdateSinceLastPlay(totalSeconds);
            }
        }
    }

    /// <summary>
    /// Uses the local date and stops at the first matching denizen, so one call opens at most one
    /// popup; citizens without a denizen are skipped.
    /// </summary>
    public void CheckForBirthdays()
    {
        const int kBirthdayHardCurrencyAward = 1;
        DateTime time = DateTime.Now;
        int month = time.Month;
        int day = time.Day;
        for (int index = 0; index < mCitizenList.Count; ++index)
        {
            Denizen citizen = mCitizenList[index].denizen;
            if (citizen && citizen.BirthDay == day && citizen.BirthMonth == month)
            {
                Popup popup = Popup.CharacterDialog(GameText.BuildString(GameText.ID.PopupBirthday, citizen.Name), null, Popup.CharacterDialogID.Gem);
                popup.mHardCurrenyParameterOnOpen = kBirthdayHardCurrencyAward;
                popup.mHardCurrencyAwardDescription = "Citizen birthday award";
                break;
            }
        }
    }

    /// <summary>
    /// Starts AddThought at most once until Reset clears the flag.
    /// </summary>
    public void StartCitizenThought()
    {
        if (!mThoughtStarted)
        {
            mThoughtStarted = true;
            StartCoroutine("AddThought");
        }
    }

    /// <summary>
    /// Runs until stopped: each pass waits a random delay between the min and max seconds, reread
    /// each pass, and adds at most one thought while under the cap. Random.Range(-2, count) yields
    /// -2 for the lobby princess, -1 for the courtyard jester, or a list index; with 10 citizens
    /// each of the 12 outcomes has chance 1/12.
    /// </summary>
    private IEnumerator AddThought()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(GetMinSecBetweenThoughts(), GetMaxSecBetweenThoughts()));

            // do we already have the max number of thoughts going?
            if (mThoughtList.Count < GetNumberOfCitizenThoughts())
            {
                // pick a citizen at random an add them to the thought list
                bool useThisChar = true;
                // Set for a ready princess, a jester in Task elevator mode, a sleeping citizen or
                // an activatable pet; the thought is still created, but paused.
                bool startPaused = false;
                Citizen citizen = null;

                int citIndex = UnityEngine.Random.Range(-2, mCitizenList.Count);

                if (citIndex == -2)
                {
                    if (FloorManager.instance.GetLobbyFloor)
                    {
                        citizen = FloorManager.instance.GetLobbyFloor.PrincessController.Citizen;

                        if (Princess.instance && (Princess.instance.taskState == Princess.TaskState.Ready))
                        {
                            startPaused = true;
                        }
                    }
                }
                else if (citIndex == -1)
                {
                    CourtYardFloor court = FloorManager.instance.GetCourtYardFloor;
                    if (court)
                    {
                        citizen = court.mJester.Citizen;

                        if (court.GetElevatorMode() == CourtYardFloor.ElevatorMode.Task)
                        {
                            startPaused = true;
                        }
                    }
                }
                else
                {
                    citizen = mCitizenList[citIndex];
                }

                // A missing lobby or courtyard leaves citizen null, and the pass adds nothing.
                if (citizen)
                {
                    for (int i = 0; i < mThoughtList.Count; ++i)
                    {
                        // One thought per floor: a thought already on the candidate's floor
                        // rejects it, as do teleporting or an existing thought on its controller.
                        if (citizen.CurrentFloor == mThoughtList[i].citizen.CurrentFloor)
                        {
                            useThisChar = false;
                            break;
                        }
                    }

                    // No thoughts during special behaviors
                    switch (citizen.Controller.MetaBehavior)
                    {
                        case CitizenController.BehaviorType.TeleportToFloor:
                            useThisChar = false;
                            break;
                        case CitizenController.BehaviorType.Sleep:
                            startPaused = true;
                            break;
                        default:
                            break;
                    }

                    if (citizen.pet && citizen.pet.CanBeActivated())
                    {
                        startPaused = true;
                    }

                    if (useThisChar && !citizen.Controller.Thought)
                    {
                        GameObject gob = Instantiate(UIHelper.instance.mSpritePrebs[7]) as GameObject;
                        if (gob)
                        {
                            CitizenThought thought = gob.GetComponent<CitizenThought>();
                            if (thought)
                            {
                                thought.InitThought(citizen);
                                mThoughtList.Add(thought);
                                if (startPaused)
                                {
                                    thought.Pause = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void RemoveThought(CitizenThought thought)
    {
        mThoughtList.Remove(thought);
    }
    /// <summary>
    /// Finds the scene's CitizenManager on first use and caches it; OnDestroy clears the cache so
    /// the next access searches again, and with none found it logs and returns null.
    /// </summary>
    public static CitizenManager instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType(typeof(CitizenManager)) as CitizenManager;
				if (s_instance == null)
					Debug.Log("Could not locate CitizenManager object");
			}
			
			return s_instance;
		}
	}
}
