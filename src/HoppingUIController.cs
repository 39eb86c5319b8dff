/*
 * Bobs the transform of a child UIStateToggleBtn up and down in bursts. Each burst is a set number
 * of half-sine hops that shrink from the maximum towards the minimum height, followed by a set
 * number of resting half-periods, and the pattern repeats. Start must find the child button before
 * Update runs, and SetToExclaimPoint switches that button to state 1.
 */
using UnityEngine;

public class HoppingUIController : MonoBehaviour 
{
    public float mMaxAmplitude = 0.01f;
    public float mMinAmplitude = 0.01f;
    public float mPeriodScalar = 3.0f;
    public int mOnCycles = 3;
    public int mOffCycles = 2;
    protected Transform mTransform = null;
    protected float mTimer = 0.0f;
    protected float mAmplitude = 0.0f;
    protected int mCycleCounter = 0;
    protected bool mOn = false;

	// Use this for initialization
	void Start () 
    {
        // This needs a UIStateToggleBtn below this object; without one ib is null and the next
        // line throws.
        UIStateToggleBtn ib = GetComponentInChildren<UIStateToggleBtn>();
        mTransform = ib.transform;
	}
	
	// Update is called once per frame
	void Update () 
    {
        // One hop spans a phase of PI, so at the default scalar of 3.0 a hop takes about PI/3, or
        // 1.05 seconds.
        mTimer += ((Time.deltaTime) * mPeriodScalar);

        if (mTimer >= (Mathf.PI)) {
            mTimer -= (Mathf.PI);

            if (mCycleCounter > 0) {
                --mCycleCounter;

                if (mOn && mOnCycles > 0) {
                    // Height falls linearly with the hops left: with min 0, max 0.03 and 3
                    // on-cycles, the first hop uses 0.03, the next two use 0.02 and 0.01, and the
                    // counter then reaches 0 and the burst ends.
                    mAmplitude = mMinAmplitude + ((mMaxAmplitude - mMinAmplitude) * ((float)mCycleCounter / (float)mOnCycles));
                }
            }

            // mCycleCounter and mOn start at 0 and false, so the first wrap begins an on phase
            // whenever mOnCycles is above 0; with mOffCycles 0 the bobbing never rests, and with
            // mOnCycles 0 it never starts.
            if (0 == mCycleCounter) {
                bool turnOn = false;

                if (mOn) {
                    if (mOffCycles <= 0) {
                        turnOn = true;
                    }
                    else {
                        turnOn = false;
                    }
                }
                else {
                    if (mOnCycles > 0) {
                        turnOn = true;
                    }
                    else {
                        turnOn = false;
                    }
                }

                if (turnOn) {
                    mOn = true;
                    mCycleCounter = mOnCycles;
                    mAmplitude = mMaxAmplitude;
                }
                else {
                    mOn = false;
                    mCycleCounter = mOffCycles;
                }
            }
        }

        // The position is written only while on, with x and z forced to 0; while off it keeps the
        // last offset, which is near zero because the switch happens right after the phase wraps
        // past PI.
        if (mOn) {
            float yValue = Mathf.Sin(mTimer) * mAmplitude;
            mTransform.localPosition = new Vector3(0, yValue, 0);
        }
	}

    public void SetToExclaimPoint() 
    {
        UIStateToggleBtn ib = GetComponentInChildren<UIStateToggleBtn>();
        if (ib != null) {
            ib.SetState(1);
        }
    }  
}
