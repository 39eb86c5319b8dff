/*
 * Turns single-finger vertical drags into a clamped scroll position with momentum. While the state
 * is User, Update reads the first touch each frame. During a drag, the per-frame finger delta
 * becomes the speed, capped at mMaxScrollSpeed, and is applied at once. After release, the last
 * speed keeps scrolling and decays until it falls to mMinAutoScrollSpeed. ScrollCamera is the only
 * place mPosition.y changes: it clamps the value between the height limits and zeroes the speed at
 * either limit. Three IComparer classes order CitizenJobEntry lists by a worker stat, by floor
 * type and by employment.
 */
using UnityEngine;
using System.Collections.Generic;

class JobScrollInput : MonoBehaviour
{
    public enum ControlState
    {
        User,
        None,
    }
	/// <summary>
	/// None skips all input handling, so mPosition stays put unless it is set through Position.
	/// </summary>
	public ControlState mControlState;
	public const float mKeyboardScrollSpeed = 20;
	
	public float mSensitivity = 1;
	public float mMomentumDampening = 2.5f;
	public float mMaxScrollSpeed = 100;
	public float mMinAutoScrollSpeed = 2.7f;
	
	private float mMinHeight = 0.0f;
	/// <summary>
	/// Defaults to 2940 until SetMaxHeight replaces it; mMinHeight defaults to 0.
	/// </summary>
	private float mMaxHeight = 294.0f*10;
	
	/// <summary>
	/// Becomes true once a drag moves more than 0.1 pixels in one frame, and is reset only when a
	/// new touch begins; HasScrolledDuringInputEvent and AllowSelection both return it.
	/// </summary>
	private bool mScrolledDuringInputEvent;
	
	private Vector2 mPrevPosition = Vector2.zero;
	public Vector2 mPosition = Vector2.zero;
	
	/// <summary>
	/// Pixels of finger travel per frame; positive when the finger moves down the screen, which
	/// lowers mPosition.y in ScrollCamera.
	/// </summary>
	private float mSpeed;

    public void SetMinHeight(float height)
    {
        mMinHeight = height;
    }

    public void SetMaxHeight(float height)
    {
        mMaxHeight = height;
    }

    public bool HasScrolledDuringInputEvent()
    {
        return mScrolledDuringInputEvent;
    }
    public Vector2 Position
    {
        get { return mPosition; }
        set { mPosition = value; }
    }

    protected virtual void Update()
    {
        switch (mControlState)
        {
			case ControlState.User:
				// Stays true when there is no touch or the first touch has just ended, so the
				// speed from the last drag frame carries on as momentum.
				bool autoscroll = true;
				
				//Touch input
				if(Input.touchCount > 0)
				{
					Touch touch = Input.GetTouch(0);
					if(touch.phase != TouchPhase.Ended)
					{
						autoscroll = false;
						
						if(touch.phase == TouchPhase.Began)
						{
							mScrolledDuringInputEvent = false;
							mPrevPosition = touch.position;
							mSpeed = 0;
						}
						else
						{
							// Example: previous y 300 and current y 290 give speed 10, and with
							// sensitivity 1 ScrollCamera lowers mPosition.y by 10. A stationary
							// finger gives speed 0.
							mSpeed = mPrevPosition.y - touch.position.y;
							mPrevPosition = touch.position;
						}
					}
				}
				
				if(autoscroll)
				{
					if(Mathf.Abs(mSpeed) > mMinAutoScrollSpeed)
					{
						ScrollCamera();

						// Decay per frame: with dampening 2.5 and a 0.02 s frame the speed is
						// multiplied by 0.95, so 10 becomes 9.5. Momentum stops once the absolute
						// speed is at or below mMinAutoScrollSpeed.
						mSpeed = mSpeed - (mSpeed * mMomentumDampening * Time.deltaTime);
					}
					
				}
				else
				{
					if(mScrolledDuringInputEvent == false && Mathf.Abs(mSpeed) > 0.1f)
					{
                        mScrolledDuringInputEvent = true;				
					}

                    // The cap applies only while the finger is down, so momentum after release
                    // starts from at most mMaxScrollSpeed.
                    if (Mathf.Abs(mSpeed) > mMaxScrollSpeed)
                    {
                        if (mSpeed > 0)
                        {
                            mSpeed = mMaxScrollSpeed;
                        }
                        else
                        {
                            mSpeed = -mMaxScrollSpeed;
                        }
                    }
					
					ScrollCamera();
				}
				
				break;
            case ControlState.None:
                break;
			
		}
    }
	
	private void ScrollCamera()
	{
		
		mPosition.y = mPosition.y - (mSpeed * mSensitivity);
		mPosition.y = Mathf.Clamp( mPosition.y, mMinHeight, mMaxHeight);

        // Zeroing the speed at a limit keeps momentum from pushing against the clamp on later
        // frames.
        if (mPosition.y <= mMinHeight || mPosition.y >= mMaxHeight)
		{
			mSpeed = 0;
		}
	}

    public bool AllowSelection
    {
        get { return mScrolledDuringInputEvent; }
    }
}

/// <summary>
/// Puts non-pets first, in descending order of the worker stat at index mStat, and places all pets
/// after them.
/// </summary>
class StatSort : IComparer<CitizenJobEntry>
{
    public int mStat; //Where in the list the desired stat is
    public int Compare(CitizenJobEntry itemA, CitizenJobEntry itemB)
    {
        // When both entries are pets, they compare as equal, so pets keep no particular order
        // among themselves.
        if (itemA.mDenizen.pet)
        {
            return itemB.mDenizen.pet ? 0 : 1;
        }
        if (itemB.mDenizen.pet)
        {
            return -1;
        }
        Worker workerA = itemA.mDenizen.worker;
        Worker workerB = itemB.mDenizen.worker;
        if (workerA.mStats[mStat] > workerB.mStats[mStat]) return -1;
        else if (workerA.mStats[mStat] < workerB.mStats[mStat]) return 1;
        else return 0;
    }
}

/// <summary>
/// Orders entries with no floor first, then those whose floor type equals mStat, then every other
/// floor type in ascending numeric order. Example with mStat 5: no floor, 5, 1, 2, 3, 4, 6, 7.
/// </summary>
class FloorSort : IComparer<CitizenJobEntry>
{
    public Floor.FloorType mStat;
    public int Compare(CitizenJobEntry itemA, CitizenJobEntry itemB)
    {
        // Get the floor types from the assigned jobs.

        Floor.FloorType typeA = Floor.FloorType.NumFloorTypes;
        Floor.FloorType typeB = Floor.FloorType.NumFloorTypes;
        if (itemA.mFloor != null) typeA = itemA.mFloor.GetFloorType;
        else return itemB.mFloor == null ? 0 : -1;
        if (itemB.mFloor != null) typeB = itemB.mFloor.GetFloorType;
        else return 1;

        // Check for identical job floor before anything else (obv).

        if (typeA == typeB) return 0;

        // Check for the exact job we're looking for.

        if (typeA == mStat) return -1;
        if (typeB == mStat) return 1;

        // Check for job floor types that are before the order we're looking for.
        // This makes sure that things don't build off the deep end (i.e. floor 26 being in the middle of the list).

        if ((int)typeA > (int)mStat && (int)typeB < (int)mStat) return 1;
        if ((int)typeA < (int)mStat && (int)typeB > (int)mStat) return -1;

        // Now sort by job floor.

        if ((int)typeA > (int)typeB) return 1;
        if ((int)typeA < (int)typeB) return -1;

        if ((int)typeB > (int)typeA) return -1;
        if ((int)typeB < (int)typeA) return 1;

        return 0;
    }
}

/// <summary>
/// Puts non-pets before pets, and among non-pets puts workers without a job before those with one;
/// entries within each group compare equal.
/// </summary>
class JobSort : IComparer<CitizenJobEntry>
{
    public int Compare(CitizenJobEntry itemA, CitizenJobEntry itemB)
    {
        if (itemA.mDenizen.pet)
        {
            return itemB.mDenizen.pet ? 0 : 1;
        }
        if (itemB.mDenizen.pet)
        {
            return -1;
        }
        Worker workerA = itemA.mDenizen.worker;
        Worker workerB = itemB.mDenizen.worker;
        bool workingA = workerA.HasJob;
        bool workingB = workerB.HasJob;

        if (!workingA && !workingB)
        {
            return 0;
        }
        if (workingA && !workingB)
        {
            return 1;
        }
        if (!workingA && workingB)
        {
            return -1;
        }

        return 0;
    }
}
