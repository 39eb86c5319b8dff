/*
 * Models a VIP citizen whose special ability is fixed at construction and kept across saves. The
 * constructor either reuses an ability passed in from loaded data or derives one from the VIP
 * type. Champions roll at random against the hatchery floors that exist. AttachObjects then acts
 * on that ability, giving a champion an egg incubator prop or a freshly made worker to carry, and
 * the carry queries check both the ability and the carried object. Save writes type and ability to
 * PlayerPrefs by citizen index, and Load restores them from the save data passed in.
 */
using System.Collections.Generic;

public class VIP : Citizen
{
    public enum VIPAbility
    {
        InstantBuild,
        ElfWorkerBonus,
        ChampionDragonEgg,
        ChampionUnicornEgg,
        ChampionWorker,
        WizardInstaStocking,
        SellCollectible,
        None
    }

    UnityEngine.GameObject mCarryObject;	
    CitizenManager.VIPType mVIPType = CitizenManager.VIPType.None;
    VIPAbility mAbility = VIPAbility.None;

    public VIP(CitizenController controller, CitizenManager.VIPType type, VIPAbility vipType): base(controller)
    {
        mType = CitizenManager.CitizenType.VIP;
        mVIPType = type;
        mCarryObject = null;

        if (vipType != VIPAbility.None)
        {
            // If the vip already has an ability we imported his vip type when we load it
            mAbility = vipType;
        }
        else
        {
            // VIP types not listed here keep VIPAbility.None.
            switch (type)
            {
                case CitizenManager.VIPType.Champion:
                    assignChampionVIPAbility();
                    break;
                case CitizenManager.VIPType.Elf:
                    mAbility = VIPAbility.ElfWorkerBonus;
                    break;
                case CitizenManager.VIPType.Dwarf:
                    mAbility = VIPAbility.InstantBuild;
                    break;
                case CitizenManager.VIPType.Wizard:
                    mAbility = VIPAbility.WizardInstaStocking;	
                    break;
                case CitizenManager.VIPType.Merchant:
                    mAbility = VIPAbility.SellCollectible;	
                    break;	
            }
        }
    }

    /// <summary>
    /// Picks a champion ability. An egg ability is eligible only when its hatchery floor exists and
    /// reports that it can use that VIP ability. With neither eligible, the champion always carries
    /// a worker.
    /// </summary>
    void assignChampionVIPAbility()
    {
        bool hasDragon;
        bool hasUnicorn;
        bool isDebug = false;
        SpecialFloor floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery);
        hasDragon = (floor != null && (floor.CanUseVIP(VIPAbility.ChampionDragonEgg) || isDebug));

        floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.UnicornHatchery);
        hasUnicorn = (floor != null && (floor.CanUseVIP(VIPAbility.ChampionUnicornEgg) || isDebug));

        List<VIPAbility> allowedAbilities = new List<VIPAbility>();
        if (hasDragon)
        {
            allowedAbilities.Add(VIPAbility.ChampionDragonEgg);
        }
        if (hasUnicorn)
        {
            allowedAbilities.Add(VIPAbility.ChampionUnicornEgg);
        }

        if (allowedAbilities.Count > 0)
        {
            int defaultWorkerPercentChance = 50; //percent of time the champion carries an incubator object instead of a worker
            DynamicIntInfo iInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("PercentChanceIncubatorObject", "IntValues", -1);
            if (iInfo != null)
            {
                defaultWorkerPercentChance = iInfo.mValue;
            }

            // Range(0, 100) yields 0 to 99, so the value compared is the egg chance in percent.
            // With 50 and both hatcheries, rolls 0-49 pick dragon or unicorn evenly and rolls
            // 50-99 give ChampionWorker. A value of 0 never gives an egg, and 100 always does.
            int randWorkerRoll = UnityEngine.Random.Range(0, 100);
            if (randWorkerRoll < defaultWorkerPercentChance)
            {
                int randomIndex = UnityEngine.Random.Range(0, allowedAbilities.Count);
                mAbility = allowedAbilities[randomIndex];
            }
            else
            {
                mAbility = VIPAbility.ChampionWorker;
            }
        }
        else
        {
            mAbility = VIPAbility.ChampionWorker;
        }

    }
	
    public UnityEngine.GameObject CarryObject
    {
        get { return mCarryObject; }
        set { mCarryObject = value; }
    }

    public void AttachObjects(UnityEngine.GameObject body, UnityEngine.GameObject head)
    {
        // Abilities other than the three champion ones attach nothing.
        switch (mAbility)
        {
            case VIPAbility.ChampionDragonEgg:
            case VIPAbility.ChampionUnicornEgg:
                {
                    if (CitizenManager.instance.mCarryObjectPrefabs.Length > 0)
                    {
						// Dragon eggs use slot 0 of the carry prefab array, and unicorn eggs use
						// slot 2.
						int index = 0;
						switch(mAbility)
						{
							case VIPAbility.ChampionDragonEgg:
								index = 0;
								break;
							case VIPAbility.ChampionUnicornEgg:
								index = 2;
								break;
						}
                        mCarryObject = UnityEngine.Object.Instantiate(CitizenManager.instance.mCarryObjectPrefabs[index]) as UnityEngine.GameObject;
                        if (mCarryObject != null)
                        {
                            // The creation event is raised only when the instantiated object comes
                            // back as a GameObject.
                            GameEventHandler.CitizenMsg msg = new GameEventHandler.CitizenMsg(GameEventHandler.MessageID.IncubatorObjectCreated, mCitizenController.Citizen);
                            GameEventHandler.instance.HandleEvent(msg);

                            IncubatorObject obj = mCarryObject.GetComponentInChildren<IncubatorObject>();
                            if (obj)
                            {
                                UnityEngine.BoxCollider collider = obj.GetComponent<UnityEngine.BoxCollider>();
                                if (collider != null)
                                {
                                    // The incubator's BoxCollider is turned off while it rides on
                                    // the champion.
                                    collider.enabled = false;
                                }
                            }

                            UnityEngine.Transform propTransform = mCitizenController.PropTransform;
                            if (propTransform)
                            {
                                UnityEngine.Transform cT = mCarryObject.transform;
                                // Parented at the controller's prop point with zero local offset.
                                // Without a prop transform, it stays unparented where it was
                                // instantiated.
                                cT.parent = propTransform;
                                cT.localPosition = UnityEngine.Vector3.zero;
                            }
                        }
                    }
                }
                break;

            case VIPAbility.ChampionWorker:
                {
					// Range(0, 3) gives 0, 1 or 2, so only the first three WorkerType values can
					// be carried.
					int workerTypeIndex = UnityEngine.Random.Range(0, 3);
                    UnityEngine.GameObject citizen = CitizenManager.instance.MakeNewCitizen((CitizenManager.WorkerType)workerTypeIndex);
                    if (citizen)
                    {
                        mCarryObject = citizen;
                        CitizenController carryCitizenController = citizen.GetComponent<CitizenController>();
                        if (carryCitizenController != null && carryCitizenController.Citizen)
                        {
                            Worker worker = carryCitizenController.Citizen as Worker;
                            if (worker != null)
                            {
                                // Flags the carried citizen as carried, but only if its controller
                                // holds a Worker.
                                worker.Carried = true;
                            }						
                        }
					

                        // attach this worker under vip body
                        citizen.transform.parent = body.transform;
                        // Snapped to the body origin with no local rotation, so it moves with the
                        // VIP body.
                        citizen.transform.localPosition = UnityEngine.Vector3.zero;
                        citizen.transform.localRotation = UnityEngine.Quaternion.identity;

                        // change anim to idle carry
                        mCitizenController.PlayAnim(mCitizenController.GetIdleAnimName());
                    }
                }
                break;
        }
    }

    public override CitizenManager.VIPType VIPType
    {
        get
		{
			return mVIPType; 
		}
    }

    public override VIP vip
    {
        get { return this; }
    }

    public VIPAbility Ability
	{
        get 
		{ 
			return mAbility; 
		}
    }

    public bool IsCarryingIncubatorObject()
    {
        // Both checks need an attached object, so a champion whose prop or worker failed to spawn
        // reports false even with a carry ability.
        return (mCarryObject != null && (mAbility == VIPAbility.ChampionDragonEgg || mAbility == VIPAbility.ChampionUnicornEgg));
    }

    public bool IsCarryingWorker()
    {
        return (mCarryObject != null && mAbility == VIPAbility.ChampionWorker);
    }

    public override void Save(SaveData saveData, int citizenIndex)
    {
        base.Save(saveData, citizenIndex);

        // Keys carry the citizen index as a suffix, so saving overwrites that index's slot in
        // PlayerPrefs.
        UnityEngine.PlayerPrefs.SetInt("CitizenVipTypeAtCitizenIndex_" + citizenIndex, (int)mVIPType);
        UnityEngine.PlayerPrefs.SetInt("CitizenVipAbilityAtCitizenIndex_" + citizenIndex, (int)mAbility);
    }

    public override void Load(Citizen.CitizenSaveData citSaveData)
    {
        base.Load(citSaveData);

        // Loading overwrites whatever ability the constructor assigned.
        mVIPType = citSaveData.mVIPType;
        mAbility = citSaveData.mAbility;
    }
}
