/*
 * Converts citizens read from an older save layout into the current CitizenSaveData form, and
 * turns that layout's dragons into pets. LoadCitizen runs once per saved citizen and raises a
 * shared dragon count, and AddDragonEggs adds to the same count. HandleDragonCitizens later spends
 * the count by spawning one dragon pet per unit on the hatchery floor, so it has to run after the
 * floors exist.
 */
using UnityEngine;
using System;

class CanadaSave
{
  /// <summary>
  /// Dragons found by LoadCitizen plus eggs from AddDragonEggs. HandleDragonCitizens doesn't reset
  /// it, so each call spawns the full count.
  /// </summary>
  private int mNumDragons = 0;
  //===============================
  public CanadaSave()
  {
  }
 
  //===============================
  public Citizen.CitizenSaveData LoadCitizen(SaveData saveData)
  {
    var canadaCit = new Citizen.CitizenSaveDataCanada();
    canadaCit.Load(saveData);
    if (canadaCit.IsDragon)
      mNumDragons++;
    return ConvertCitizen(canadaCit);
  }

  //===============================
  public void AddDragonEggs(int numEggs)
  {
    mNumDragons += numEggs;
  }
  
  //===============================
  private Citizen.CitizenSaveData ConvertCitizen(Citizen.CitizenSaveDataCanada canadaCit)
  {
    var cit = new Citizen.CitizenSaveData();
    cit.mType = CitizenManager.CitizenType.Worker;
    switch (canadaCit.mType)
    {
      case Citizen.CitizenSaveDataCanada.CitizenType.PeasantMale:
      // Any type not listed here falls through this shared label to PeasantMale.
      default:
        cit.mWorkerType = CitizenManager.WorkerType.PeasantMale;
        break;
      case Citizen.CitizenSaveDataCanada.CitizenType.PeasantFemale:
        cit.mWorkerType = CitizenManager.WorkerType.PeasantFemale;
        break;
      case Citizen.CitizenSaveDataCanada.CitizenType.Goblin:
        cit.mWorkerType = CitizenManager.WorkerType.LastNormalCitizenIndex;
        break;
      case Citizen.CitizenSaveDataCanada.CitizenType.Dragon:
        // These we will replace with pets later on.
        int smIndex = UnityEngine.Random.Range(0, 3);
        // Range with int bounds excludes the upper bound, so the worker type is one of the first
        // three enum values: 0, 1 or 2.
        cit.mWorkerType = (CitizenManager.WorkerType)smIndex;
        break;
    }

    // In UK version, all citizens have a first and last name.  Canada did not.
    // So generate a random first and last name for each citizen.
    int gFirstName, gLastName;
    Worker.GenerateWorkerName(cit.mWorkerType, out gFirstName, out gLastName, true);
    // The generated indices are narrowed to short on the source record and then copied across with
    // the other fields below.
    canadaCit.mFirstNameIndex = (short)gFirstName;
    canadaCit.mLastNameIndex = (short)gLastName;

    cit.mTextureIndex = canadaCit.mTextureIndex;
    cit.mHeadIndex = canadaCit.mHeadIndex;
    cit.mLiveFloorNumber = (short)canadaCit.mLiveFloor;
    cit.mWorkFloorNumber = (short)canadaCit.mWorkFloor;
    cit.mFirstNameIndex = canadaCit.mFirstNameIndex;
    cit.mLastNameIndex = canadaCit.mLastNameIndex;
    cit.mBirthMonth = canadaCit.mBirthMonth;
    cit.mBirthDay = canadaCit.mBirthDay;
    cit.mPlacedInDreamJob = canadaCit.mPlacedInDreamJob;
    cit.mDreamJobType = canadaCit.mDreamJobType;
    cit.mDreamJobIndex = canadaCit.mDreamJobIndex;
    // Only the first five stats are copied, so both arrays must hold at least five entries.
    for (int i = 0; i < 5; i++)
      cit.mStats[i] = canadaCit.mStats[i];
    return cit;
  }
  
  //===============================
  public void HandleDragonCitizens()
  {
    // With no dragons counted, or with no hatchery floor, nothing spawns and no notice is shown.
    if (mNumDragons == 0)
      return;

    SpecialFloor dragonF = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery);
    if (dragonF == null)
      return;

    for (int i = 0; i < mNumDragons; i++)
    {
        GameObject go = CitizenManager.instance.MakeNewPet(CitizenManager.PetType.Dragon, -1);
        // Each pet is placed at the hatchery's LiveWorkEntrance marker and then set wandering.
        CitizenController newCharacter = dragonF.AddCharacterToFloor(go, Marker.MarkerType.LiveWorkEntrance, Floor.CitizenAddedMethod.Unspecified, 0.1f, true);
        newCharacter.WanderPet(true);
    }

    // One notice is queued per call, not one per dragon.
    Popup.QueueOK(GameText.GetString(GameText.ID.UpdateNotice1));
  }
}
