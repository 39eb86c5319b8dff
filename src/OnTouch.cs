using UnityEngine;

public class OnTouch : MonoBehaviour
{
    private CameraScroll mCamScroll;
    private UIManager mUIManager;
	
    private void Start()
	{
        // We don't want multi-touch because we get bugs in the CameraScroll class
		Input.multiTouchEnabled = false;
		
		GameObject cameraGO = GameObject.Find( "Main Camera" );
		if ( cameraGO )
		{
			mCamScroll = cameraGO.GetComponent< CameraScroll >();
		}
		
		mUIManager = UIManager.instance;
	}
	
	// Update is called once per frame
	private void Update()
	{
        // If the touch input is over UI, do nothing.
        if (mUIManager.DidAnyPointerHitUI() || FloorManager.instance.IsVisiting)
        {
            return;
        }

		// Without a CameraScroll, a tap counts whenever no menu is open; with one, a drag that
		// scrolled the camera or a moment without user control does not count as a tap.
		bool touchDown = ( !mCamScroll || (
			 !mCamScroll.HasScrolledDuringInputEvent()
			&& mCamScroll.UserHasControl()))
			&& !MenuManager.IsMenuActive();
		
		if ( !touchDown ) return;

        // If there is no touch input, do nothing
        if (Input.touchCount < 1)
        {
            return;
        }

        // If the touching does not ended, do nothing
        if (!Input.GetTouch(0).phase.Equals(TouchPhase.Ended))
        {
            return;
        }
	
		// step 1 find out which object the user was near
		
		Vector3 touchPos = Input.GetTouch( 0 ).position;
		
		Ray ray = Camera.main.ScreenPointToRay( touchPos );
		RaycastHit hit = new RaycastHit();
		
		// First, we test everything that isn't on the physical layer
        // Then we test the physical layer alone
        int sphysicalLayer = 256;
		int flow_layer_range = ~sphysicalLayer;
		// Objects on other layers take priority; layer 8 is hit only when the ray meets nothing
		// else.
		if( Physics.Raycast( ray, out hit, Mathf.Infinity, flow_layer_range ) )
		{
			hit.transform.gameObject.SendMessage( "OnPlayerSelected" );
		}
		else
		{
			flow_layer_range = ~flow_layer_range;
			if( Physics.Raycast( ray, out hit, Mathf.Infinity, flow_layer_range ) )
			{
				hit.transform.gameObject.SendMessage( "OnPlayerSelected" );
			}
		}
	}
}
