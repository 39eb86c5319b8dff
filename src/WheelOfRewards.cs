/*
 * A special floor whose setup only defers to the SpecialFloor initialization.
 */
using UnityEngine;

public class WheelOfRewards : SpecialFloor
{
    public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details)
    {
        base.InitFloor(floorType, floorNumber, details);
    }
}
