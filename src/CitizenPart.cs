/*
 * Tags a part for CitizenManager's body pool: mUsed and the worker and pet type pair match free
 * parts, and PoolIndex reads byte 255 back as -1, meaning unpooled.
 */
using UnityEngine;

public class CitizenPart : MonoBehaviour
{
    public bool mUsed = false;
	private byte mPoolIndex = 255;
	public CitizenManager.WorkerType mType;
	public CitizenManager.PetType mPetType;

    void Awake()
    {
        enabled = false;
    }

    public int PoolIndex
    {
        get { int tempWorkerType; if (mPoolIndex == 255) { tempWorkerType = -1; } else { tempWorkerType = mPoolIndex; } return tempWorkerType; }
        set { mPoolIndex = (byte)value; }
    }
}
