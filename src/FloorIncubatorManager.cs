/*
 * Wraps a single Incubator for an IncubatorFloor and passes the floor's queries, per-frame
 * updates, hurry requests and save/load calls straight through to it. The incubator is built in
 * the constructor with this manager as its owner. It reports each state change back here, and this
 * class relays it to the floor under index 0. Loading also converts older saves that held three
 * incubator records into the one incubator.
 */
using UnityEngine;

public class FloorIncubatorManager
{
    public const int kMaxIncubatorCount = 1;
    
    public IncubatorFloor mFloor;
    public Incubator mIncubator;

    public FloorIncubatorManager(IncubatorFloor floor)
    {
        mFloor = floor;

        mIncubator = new Incubator(this);
    }

    /// <summary>
    /// Returns the incubator only while it is Empty; null tells the caller there is no room for a
    /// new egg.
    /// </summary>
    public Incubator GetAvailableIncubator()
    {
        if (mIncubator.ReadyToIncubate())
        {
            return mIncubator;
        }

        return null;
    }

    public Incubator.IncubatorState GetState()
    {
        return mIncubator.GetState();
    }

    public bool IsIncubating()
    {
        return mIncubator.IsIncubating();
    }

    public bool ReadyToIncubate()
    {
        return mIncubator.ReadyToIncubate();
    }

    public float PercentIncubated()
    {
        return mIncubator.PercentIncubated();
    }

    public float FullIncubationTime()
    {
        return mIncubator.GetFullIncubationTime();
    }

    public Incubator Incubator { get { return mIncubator; } }

    public void HurryIncubation()
    {
        mIncubator.HurryIncubation();
    }

    public bool IsAnyIncubating()
    {
        return mIncubator.IsIncubating();
    }

    public bool IsAnyHatching()
    {
        return (mIncubator.GetState() == global::Incubator.IncubatorState.Hatching);
    }

    public void ClearIncubatorWithThisHatchedCharacter(GameObject character)
    {
        // Compares by reference, so only the exact GameObject this incubator hatched empties it;
        // Reset also destroys any leftover incubation object.
        if (mIncubator.HatchedCharacter == character)
        {   
            mIncubator.Reset();
        }
    }

    public void Update()
	{
        mIncubator.Update();
    }

	public int UpdateSinceLastPlay(int seconds)
	{
        if(mIncubator != null)
        {
            mIncubator.UpdateSinceLastPlay(seconds);
        }

		return 0;
	}

    public void IncubatorStateChange(Incubator.IncubatorState newState)
    {
        // The single incubator is always reported to the floor as index 0.
        mFloor.IncubatorStateChange(newState, 0);
    }

    /// <summary>
    /// Every index returns the same single incubator.
    /// </summary>
    public Incubator this [int index] 
    { 
        get 
        { 
            return mIncubator; 
        } 
    }
    
    public void Save(SaveData saveData, int floorIndex)
    {
        mIncubator.Save(saveData, floorIndex);
    }

    public void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
    {
        mIncubator.LoadFromPlayerPrefs(saveData, floorIndex);
    }

    public void Load(SaveData saveData)
    {
        // Older saves stored three incubator records, each an int state followed by three floats
        // and an int. All five values are read to keep the stream aligned, but only the state is
        // used. If, say, two records were non-empty, one egg is placed here and a count of 1 is
        // handed to SetNumIcubatingEggs.
        if (saveData.IsVersion100)
        {
            int count = 0;
            for (int i = 0; i < 3; ++i)
            {
                Incubator.IncubatorState state = (Incubator.IncubatorState)saveData.ReadData_Int();
                saveData.ReadData_Float();
                saveData.ReadData_Float();
                saveData.ReadData_Float();
                saveData.ReadData_Int();

                if (state != global::Incubator.IncubatorState.Empty)
                {
                    count++;
                }
            }

            if (count > 0)
            {
                // onLoad is false here, so the placement event, effect and a full countdown run as
                // for a newly placed egg.
                mIncubator.CreateEggForIncubator(false);
                count -= 1;

                if (count > 0)
                {
                    saveData.SetNumIcubatingEggs(count);
                }
            }
        }
        else
        {
            mIncubator.Load(saveData);
        }
    }
}
