/*
 * Serves as the base for special floors and holds static tables for their unlock floors, gem costs
 * and flags, indexed by SpecialFloorType. Unlock levels and costs come from dynamic values when
 * those are found, else from the tables. GetSpecialFloorUnlockLevel sits under the ordering,
 * availability and buildability checks. All of them compare the result with the floor depth and
 * the player's built floors.
 */
using UnityEngine;

public class SpecialFloor : Floor
{
    public enum SpecialFloorType
    {
        WheelOfRewards = 0,
        LuxurySuite,
        GnomePunter,
        DragonHatchery,
        UnicornHatchery,
        FairyGlen,
        OgreMuck,
        Num,
    }

    /// <summary>
    /// Stays Num until InitFloor sets it from the floor details.
    /// </summary>
    protected SpecialFloorType mSpecialFloorType = SpecialFloorType.Num;
    public const int kNumSpecialFloorsActuallyInGame = 4;

    // Special Floor costs and unlocks defines
    private const int kNeverUnlocks = 1000;
    /// <summary>
    /// One entry per type in enum order. The first three never unlock unless a dynamic override is
    /// found, and none exists for them.
    /// </summary>
    private static readonly short[] mSpecialFloorUnlocks = { kNeverUnlocks, kNeverUnlocks, kNeverUnlocks, 5, 6, 9, 12 };
    public static readonly short[] mSpecialFloorGemCost = { 5, 10, 20, 5, 50, 60, 40 };
    /// <summary>
    /// A remapping from type index to flag value; for example, UnicornHatchery (4) gives 6 and
    /// FairyGlen (5) gives 4.
    /// </summary>
    public static readonly short[] mSpecialFloorFlag = { 0, 1, 2, 3, 6, 4, 5 };

    public static int GetSpecialFloorFlag(int type)
    {
        return SpecialFloor.mSpecialFloorFlag[(int)type];
    }
    public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details)
    {
        base.InitFloor(floorType, floorNumber, details);

        // The details index is taken directly as the floor type.
        mSpecialFloorType = (SpecialFloorType)details.mIndex;
    }

    public static string GetSpecialFloorKeyName(SpecialFloorType type) 
    {
        string dynamicKeyName = string.Empty;

        // Types not listed keep the empty key.
        switch (type)
        {
        case SpecialFloorType.DragonHatchery:
            {
                dynamicKeyName = "HatcheryPrice";
                break;
            }
        case SpecialFloorType.FairyGlen:
            {
                dynamicKeyName = "FairyGlenPrice";
                break;
            }
        case SpecialFloorType.OgreMuck:
            {
                dynamicKeyName = "OgreMuckPrice";
                break;
            }
        case SpecialFloorType.UnicornHatchery:
            {
                dynamicKeyName = "UnicornHatcheryPrice";
                break;
            }

        }
        return dynamicKeyName;
    }

    public static int GetSpecialFloorCost(SpecialFloorType type)
    {
        string dynamicKeyName = GetSpecialFloorKeyName(type);

        PricingInfo pricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo(dynamicKeyName, "OtherPricing");
        if (pricingInfo != null)
        {
            return pricingInfo.GetCurrentCost();
        }
        // Without dynamic pricing the table cost is used, for example 50 for UnicornHatchery.
        return mSpecialFloorGemCost[(int)type];
    }

    public static int GetSpecialFloorUnlockLevel(int index)
    {
        // An index past the table counts as never unlocking.
        if (index >= mSpecialFloorUnlocks.Length)
        {
            return kNeverUnlocks;
        }

        int defaultUnlockLevel = mSpecialFloorUnlocks[index];

        DynamicIntInfo dynamicIntInfo = null;
        switch ( (SpecialFloorType) index)
        {
        case SpecialFloorType.DragonHatchery:
            {
                dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("HatcheryUnlockFloor", "IntValues");
                break;
            }
        case SpecialFloorType.UnicornHatchery:
            {
                dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("UnicornHatcheryUnlockFloor", "IntValues");
                break;
            }
        case SpecialFloorType.FairyGlen:
            {
                dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("FairyGlenUnlockFloor", "IntValues");
                break;
            }
        case SpecialFloorType.OgreMuck:
            {
                dynamicIntInfo = DynamicValueGrabber.instance.GetDynamicIntInfo("OgreMuckUnlockFloor", "IntValues");
                break;
            }
        }

        // A dynamic value, when found, replaces the table value.
        if (dynamicIntInfo != null)
        {
            defaultUnlockLevel = dynamicIntInfo.mValue;
        }

        return defaultUnlockLevel;
    }

    public SpecialFloorType GetSpecialFloorType
    {
        get { return mSpecialFloorType; }
    }
    
    /// <summary>
    /// Get the special floors that will be in a game.
    /// </summary>
    public static int[] GetSpecialFloorsInGame()
    {
        // Slots past the last picked type keep the default 0.
        int[] specialFloors = new int[(int)SpecialFloorType.Num];
        bool[] usedFloors = new bool[(int)SpecialFloorType.Num];

        int index = 0;
        int numFloors = 0;

        // Put Floor type with lowest unlock level first
        while( numFloors < (int)SpecialFloorType.Num )
        {
            int lowestUnlockLevel = kNeverUnlocks;
            int unlockLevel = kNeverUnlocks;
            int lowestID = -1;
            for(int i = 0;i < (int)SpecialFloorType.Num;i++)
            {
                if( usedFloors[i] == true )
                {
                    continue;
                }

                unlockLevel = GetSpecialFloorUnlockLevel(i);
                if( unlockLevel >= kNeverUnlocks )
                {
                    usedFloors[i] = true;
                    ++numFloors;
                    continue;
                }
                if( unlockLevel < lowestUnlockLevel )
                {
                    lowestUnlockLevel = unlockLevel;
                    lowestID = i;
                }
            }

            if( lowestID > -1 )
            {
                specialFloors[index++] = lowestID;
                usedFloors[lowestID] = true;
                ++numFloors;
            }
        }

        return specialFloors;
    }


    public static int[] SpecialFloorsAvailableToBuild(out int numSpecialFloorsAvail)
    {
        // Only logs a warning; a shorter table makes GetSpecialFloorUnlockLevel treat the missing
        // types as never unlocking.
        if (SpecialFloor.mSpecialFloorUnlocks.Length != (int)SpecialFloorType.Num)
        {
            Debug.Log("Warning - SpecialFloorUnlock array size doesn't match number of SpecialFloorType's");
        }

        int floorDepth = FloorManager.instance.GetFloorDepth();

        int[] types = new int[(int)SpecialFloorType.Num];

        numSpecialFloorsAvail = 0;

        for (int i = 0; i < (int)SpecialFloorType.Num; i++)
        {
            // A type is available when the current floor depth has reached its unlock level and it
            // hasn't been built.
            if ( (floorDepth >= GetSpecialFloorUnlockLevel(i)) && ( !PlayerData.instance.HasBuiltSpecialFloor(i) ) )
            {
                types[numSpecialFloorsAvail] = i;
                numSpecialFloorsAvail++;
            }
        }

        // Unused slots are filled with Num as an end marker. For example, depth 7 with nothing
        // built gives 3, 4 followed by Num, and a count of 2.
        for (int j = numSpecialFloorsAvail; j < types.Length; j++)
        {
            types[j] = (int)SpecialFloorType.Num;
        }

        return types;
    }

    public static bool CanBuildSpecialFloor(SpecialFloorType type)
    {
        int floorDepth = FloorManager.instance.GetFloorDepth();
        if( (floorDepth >= GetSpecialFloorUnlockLevel((int)type) ) && ( !PlayerData.instance.HasBuiltSpecialFloor((int)type) ) )
        {
            return true;   
        }

        return false;
    }

    /// <summary>
    /// Returns true at the first buildable type.
    /// </summary>
    public static bool CanBuildAnySpecialFloor()
    {
        for(int i = 0;i < (int)SpecialFloorType.Num;i++)
        {
            if(CanBuildSpecialFloor((SpecialFloorType)i) == true)
            {
                return true;
            }
        }

        return false;
    }

    public static int SpecialFloorUnlockFloorNumber(SpecialFloorType type) { return SpecialFloor.GetSpecialFloorUnlockLevel((int)type); }

}
