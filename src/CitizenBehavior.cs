/*
 * Plain record of one citizen behavior: its type, floor, marker, animation name and delay.
 */
using UnityEngine;

public class CitizenBehavior
{
    public CitizenController.BehaviorType mBehaviorType;
    public Floor mFloor;
    public Marker.MarkerType mMarker = Marker.MarkerType.Num;
    public string mAnimName;
    public float mTimeDelay;

    public CitizenBehavior(CitizenController.BehaviorType type)
    {
        mBehaviorType = type;
    }
}
