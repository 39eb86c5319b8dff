/*
 * Relays a player's selection of this object to the Incubator given through SetOwner; until an
 * owner is set, selections are ignored.
 */
using UnityEngine;

public class IncubatorObject : MonoBehaviour 
{
    private Incubator mOwner;

    void Awake()
    {
        mOwner = null;
    }

	public void SetOwner(Incubator incubator)
    {
        mOwner = incubator;
	}
	
    public void OnPlayerSelected()
    {
        if (mOwner != null) {
            mOwner.HandleIncubatorObjectSelected();
        }
    }
}
