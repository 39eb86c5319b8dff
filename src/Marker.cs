using UnityEngine;

// A Marker tags a place on the floor by its type, so characters can find the spots
// they need to walk to.
public class Marker : MonoBehaviour
{
    public enum MarkerType
    {
        DoorEntrance,
        CustomerEntrance,
        CustomerPurchase,
        LiveWorkEntrance,
        Elevator,
        ElevatorExit,
        Incubator1,
        Incubator2,
        Incubator3,
        Bed1,
        Bed2,
        Bed3,
        BedExit01,
        LeftSideFloorEntrance,
        PassThrough01,
		JustInsideRightDoor,
		MoveIn,
		Lane,
		/// <summary>
		/// Num is a count of the real types, not a marker type, so it must stay last.
		/// </summary>
		Num
    };
	
    public MarkerType mMarkerType;

	/// <summary>
	/// The marker needs no per-frame work; disabling stops Unity calling its update methods while
	/// the type field stays readable.
	/// </summary>
	private void Awake ()
	{
		// Hide this script during runtime as an optimization
		enabled = false; 
	}
}
