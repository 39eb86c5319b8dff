using UnityEngine;

[RequireComponent (typeof(Camera))]
public class CameraScroll : MonoBehaviour
{
	private const float kHalfFloorViewWidth = 5.36f;
	private const float kListenerZ = 6;

	private const float kOutRangeMultiplier = 6;	//acceleration for getting back in range
	private const float kOutRangeOverShoot = .2f;	//distance to go outside the range to snap back in
	
	public const float kCameraCenterX = .475f;		//this is the center x for title screen and end of other stuff
	public const float kCameraStandardZ = 20;
	private const float kChampionCloseUpTime = 3.65f;
	private const float kElfCloseUpTime = 3;
	private const float kWizardCloseUpTime = 1.40f;
	private const float kDwarfCloseUpTime = 1;
	private const float kEggHatchCloseUpTime = 3;

	public const float mKeyboardScrollSpeed = 10;

	public float mSensitivity = 1.0f;				//how sensitive scrolling is
	public float mMomentumDampening = .9f;			//percentage speed is dampened by per second
	public float mMaxScrollSpeed = 100;				//max speed camera can scroll
	public float mMinAutoScrollSpeed = 2.7f;		//speed camera has to be going for momentum
	private float mInitialScrollThreshold = 10;		//distance in y before scrolling begins next to touch
	
	private float mMaxHeight = 5;		          //max height in world coordinates
	private float mMinHeight = -5;		        //min height in world coordinates
	
	
	public enum ControlState	{ User,Game,Disabled,FollowElevator,TransitionToPoint}
	public enum PositionState	{ InRange,AboveMax,BelowMin}
	private ControlState mControlState = ControlState.Disabled;
	
	// could be same as control state, but leaving old behavior as is
	private int mDisabledStack = 1; // > 0 means disabled

	
	private Vector2 mInitialTouchPosition = new Vector2 ();	//the position of the initial touch

	private CameraBehavior mCameraBehavior;
	private int mDelayFrames;
	private float mGoToHeight;
	private bool mInputEventStartedInRange;
	private bool mScrolledDuringInputEvent;
	private Vector2 mPrevPosition;
	private float mSpeed;
	private Transform mCameraTransform;
	private float mZDistance;
	private float mYInputScale;
	private ElevatorControl mElevator;
	private Transform mElevatorTransform;
	private Transform mListenerTransform;
	private Vector3 mTransitionToPosition;
	private Vector3 mTransitionStartPosition;
	private Quaternion mTransitionToRotation;
	private Quaternion mTransitionStartRotation;
	private float mTransitionTime;
	private float mTransitionTimer;
	private bool mTransitionReturnControl;
	

	//call these to set the height at which the scroll wont allow to go and be in range

	public void SetMinHeight(float height)
	{
		mMinHeight = height;
	}
	
	public void SetMaxHeight(float height)
	{
		mMaxHeight = height;
	}
	
	public float EggHatchCloseupTime {
		get {
			return kEggHatchCloseUpTime;
		}
	}
	
	
	//id set camera to go toward y position
	public void GoToHeight(float height, float time = .25f)
	{
		// A running transition owns the camera, so height requests are dropped rather than
		// interrupting it.
		if (mControlState == ControlState.TransitionToPoint)
			return;
		
		mGoToHeight = height;
		
		// The target is clamped to the range, so GoToHeight can never leave the camera out of
		// range.
		mGoToHeight = Mathf.Clamp(mGoToHeight,mMinHeight,mMaxHeight);
		
		Vector3 p = mCameraTransform.position;
		float distance = mGoToHeight - p.y;
		
		// A time of 0 moves instantly and leaves the control state and disabled stack untouched.
		if (time == 0){
			p.y = mGoToHeight;
			mCameraTransform.position = p;
			p.z = kListenerZ; // keep in front of eyes
			mListenerTransform.position = p;
		} else {
			bool scroll = true;
			if (Utils.IsLowEndDevice) {
				// on low end devices, do instant if we would be loading many zones
				int targetZone = FloorManager.instance.CalcGeoZoneForFloor (FloorManager.instance.CalcFloorAtPosition (mGoToHeight));
				// Jumps of more than 4 geo zones beyond the loaded ones warp instead of scrolling,
				// to avoid streaming every zone in between.
				if (targetZone < FloorManager.instance.MinGeoZoneLoaded - 4 || targetZone > FloorManager.instance.MaxGeoZoneLoaded + 4) {
					scroll = false;
					mDelayFrames = 1; // one frame to show the loading indication
					// Dividing by 0.0001 makes the first Game-state step overshoot the target, so
					// it snaps there once the delay frame has passed.
					mSpeed = distance / 0.0001f; // hacky way to finish instantly after that

					Hud.instance.SetLoadingIndicatorVisible (true);

					FloorManager.instance.CameraWarped = true;
				}
			}
			if (scroll) {
				// Speed is distance/time capped at mMaxScrollSpeed, e.g. 10 units over .25s gives
				// 40/s.
				mSpeed = Mathf.Sign (distance) * Mathf.Min (mMaxScrollSpeed, Mathf.Abs (distance / time));
			}

			// Entering Game state only once pushes the stack once, matched by the single
			// EnableUserCameraControl when the target is reached.
			if (mSpeed != 0 && mControlState != ControlState.Game) {
				mDisabledStack++;
				mControlState = ControlState.Game;
			}
		}
	}
	
	public void TransitionToPoint(Vector3 position, Vector2 rotationAngles, float transitionTime = 0.0f, bool returnUserControl = false)
	{
		// Returning to user control forces the default z so the standard view is restored.
		if (returnUserControl)
			position.z = mZDistance;
		
		if (mControlState != ControlState.TransitionToPoint)
		{
			mControlState = ControlState.TransitionToPoint;
			mDisabledStack++;
			FloorManager.instance.SetFloorSpritesEnabled(false); // don't slide until transition is complete
		}
		
		Quaternion yRotation = Quaternion.AngleAxis(180.0f + rotationAngles.x, Vector3.up);
		Quaternion xRotation = Quaternion.AngleAxis(rotationAngles.y, Vector3.right);
		
		mTransitionToRotation = yRotation * xRotation;
		mTransitionStartRotation = mCameraTransform.rotation;
		
		mTransitionToPosition = position;
		mTransitionStartPosition = mCameraTransform.position;
		
		mTransitionReturnControl = returnUserControl;
		
		mTransitionTimer = 0;
		
		// Zero or negative times finish on the next update because the timer immediately exceeds
		// 0.0001.
		if (transitionTime <= 0){
			mTransitionTime = 0.0001f;	// avoid divide by zero
			// selfUpdate skips the camera behavior update, so a behavior calling this from its
			// constructor or End is not re-entered.
			UpdateInternal (true);	// this is unecessary, but will help eliminate the sliding
			
		} else {
			mTransitionTime = transitionTime;
		}
		
		
	}
	
	public ControlState GetControlState()
	{
		return mControlState;
	}
	
	public bool IsTransitionDone()
	{
		if (mControlState != ControlState.TransitionToPoint)
			return true;
		
		// Exact equality holds because the timer is clamped to mTransitionTime when it passes it.
		return mTransitionTimer == mTransitionTime;
	}
	
	public bool GameHasControl()
	{
		return mControlState == ControlState.Game;
	}
	
	public bool UserHasControl()
	{
		return mControlState == ControlState.User;
	}
	
	public void DisableUserCameraControl()
	{
		if (UserHasControl())
		{
			mControlState = ControlState.Disabled;
		}
		mDisabledStack++;
	}
	
	public void EnableUserCameraControl()
	{
		// Extra enables never push the count below zero.
		if (mDisabledStack > 0)
		{
			mDisabledStack--;
		}
		if (mDisabledStack == 0)
			mControlState = ControlState.User;
	}
	
	public void FollowElevator(ElevatorControl elevator)
	{
		mSpeed = 0.0f;
		mControlState = ControlState.FollowElevator;
		mElevator = elevator;
		mDisabledStack++;
	}
	
	public void StopElevatorFollow()
	{
		// Leaves other states such as a transition alone; the enable still pops the push made by
		// FollowElevator.
		if (mControlState == ControlState.FollowElevator)
			mControlState = ControlState.Disabled;
		
		EnableUserCameraControl();
	}
	
	public bool HasScrolledDuringInputEvent()
	{
		return mScrolledDuringInputEvent;
	}
	
	public float CameraDefaultZDistance {
		get {
			return mZDistance;
		}
	}

	private void Awake()
	{
		mCameraTransform = transform;
		AudioListener listener = GetComponentInChildren<AudioListener>();
		mListenerTransform = listener.transform;
		// Unparented so the listener can sit at a fixed z while the camera zooms and rotates.
		mListenerTransform.parent = null;
		Vector3 p = mCameraTransform.position;
		p.z = kListenerZ;
		mListenerTransform.position = p;

		Camera camera = GetComponent<Camera>();//start, gets a height at which the plane takes up half of screen width.
		// Picks the z distance at which a half width of 5.36 fills half the horizontal field of
		// view.
		mZDistance = kHalfFloorViewWidth / Mathf.Tan ((camera.fieldOfView * camera.aspect / 2) * Mathf.Deg2Rad);
		p = transform.position;
		p.z = mZDistance;
		transform.position = p;

		// Normalises pixel deltas to a 960-high, 2:3 screen; on a 1920-high 2:3 screen the scale
		// is 0.5.
		mYInputScale = (960f / Screen.height) * (2f / 3f / camera.aspect);	//scales input to be more consistent on different resolutions. 960 is arbitrary, ideal resolution.
	}
	private void Update()
	{
		UpdateInternal();
	}
	
	private void UpdateInternal(bool selfUpdate = false)
	{
		// Behaviors run before the state switch so a transition they start takes effect in the
		// same frame.
		if (mCameraBehavior != null) // prioritize cam. behavior above catch (since self update wants to end camera behavior)
		{
			if (!selfUpdate)
			{
				if (mCameraBehavior.Update())
				{
					mCameraBehavior.End();
					mCameraBehavior = null;
				}
			}
		}

		switch(mControlState)
		{
			case ControlState.User:
				Vector3 p = mCameraTransform.position;
				PositionState posState;
				if (p.y > mMaxHeight)
				{
					posState = PositionState.AboveMax;
				}
				else if (p.y < mMinHeight)
				{
					posState = PositionState.BelowMin;
				}
				else 
				{
					posState = PositionState.InRange;
				}
				
				
				bool updatePosition = true;
				if (Input.touchCount > 0) {
					Touch touch = Input.GetTouch (0);	//one finger scrolling

					// While a finger is down the position is driven by touch; on Ended it falls
					// through to momentum and snap-back.
					if (!touch.phase.Equals (TouchPhase.Ended)) {
						updatePosition = false;
						
						if (touch.phase.Equals (TouchPhase.Began)) {	// distance between touch found, start the scroll
							
							if (posState == PositionState.InRange)
							{
								mInputEventStartedInRange = true;
							}
							mScrolledDuringInputEvent = false;
							mPrevPosition = touch.position;
							mSpeed = 0;
							mInitialTouchPosition = touch.position;
						} else {
							if (mScrolledDuringInputEvent)
							{
								if (touch.position.y != mPrevPosition.y) { // if not start of event, and finger has moved
									mSpeed = mPrevPosition.y - touch.position.y;
									mSpeed *= mYInputScale;
									mPrevPosition = touch.position;			//save position for momentum
								}	
							}
							else
							{
								// Drags under mInitialScrollThreshold pixels count as taps and do
								// not scroll.
								if (Mathf.Abs (touch.position.y - mInitialTouchPosition.y) > mInitialScrollThreshold) {	//if finger has moved the threshold distance start scrolling
									mScrolledDuringInputEvent = true;
									mSpeed = mPrevPosition.y - touch.position.y;
									mSpeed *= mYInputScale;
								}
								mPrevPosition = touch.position;			//save position for first scroll momentum
							}
						}
					}
					else
					{
						mInputEventStartedInRange = false;
					}
				}
				
				if (updatePosition)
				{
					switch(posState)
					{
						case PositionState.AboveMax:
							// Aims kOutRangeOverShoot inside the limit so the proportional pull
							// does not slow to nothing just before the edge.
							mSpeed = (mMaxHeight - kOutRangeOverShoot - p.y) * kOutRangeMultiplier;
							ScrollCamera();
							break;
						case PositionState.BelowMin:
							mSpeed = (mMinHeight + kOutRangeOverShoot - p.y) * kOutRangeMultiplier;
							ScrollCamera();
							break;
						default:
							if (Mathf.Abs(mSpeed) > mMinAutoScrollSpeed)		//momentum scrolling
							{
								ScrollCamera();
								// Exponential decay of mMomentumDampening per second until the
								// speed drops under mMinAutoScrollSpeed.
								mSpeed -= mSpeed * mMomentumDampening * Time.deltaTime;
							}
							break;
					}
				}
				else
				{
					if (!mScrolledDuringInputEvent && Mathf.Abs(mSpeed) > mMinAutoScrollSpeed)
					{
						mScrolledDuringInputEvent = true;//for low speed case, just automatically mark that we scrolled with a fast enough push
					}
					// A drag that began out of range cannot push further out; one that began in
					// range may, and is pulled back on release.
					if (!mInputEventStartedInRange)
					{
						switch (posState)
						{
						case PositionState.AboveMax:
							if (mSpeed > 0)//if already over the max height, dont let them add to the position
								mSpeed = 0;
							break;
						case PositionState.BelowMin:
							if (mSpeed < 0)//if already under the min height, dont let them add to the position
								mSpeed = 0;
							break;
						}
					}
					if (Mathf.Abs(mSpeed) > mMaxScrollSpeed)
					{
						if (mSpeed > 0)
							mSpeed = mMaxScrollSpeed;
						else
							mSpeed = -mMaxScrollSpeed;
					}
					
					ScrollCamera();
				}
					
				break;
			case ControlState.Game:
				
				if (mDelayFrames > 0)
				{
					--mDelayFrames;
					break;
				}
				
				Vector3 position = mCameraTransform.position;
				float distance = mGoToHeight - position.y;
				float scrollDist = mSpeed*Time.deltaTime;
				
				if (Mathf.Abs(distance) < Mathf.Abs(scrollDist))
				{
					position.y = mGoToHeight;
					
					EnableUserCameraControl();
					// Another owner still holds a disable, so the camera stays disabled instead of
					// going to User.
					if (mDisabledStack > 0) {
						mControlState = ControlState.Disabled;
					}

					mSpeed = 0;
				}
				else
				{
					position.y += mSpeed*Time.deltaTime;
				}
				
				mCameraTransform.position = position;
				position.z = kListenerZ; // keep in front of eyes
				mListenerTransform.position = position;
				break;
			case ControlState.FollowElevator:
				float elevatorSpeed = mElevator.GetSpeed ();
				// Leads the elevator by speed/15 so the camera looks ahead of its motion.
				float elevatorHeight = mElevator.GetTransform ().position.y + elevatorSpeed / 15f;
				
				Vector3 camera = mCameraTransform.position;
				float cameraHeight = elevatorHeight - camera.y;
				
				if (elevatorSpeed == 0)
				{
					// With the elevator stopped, the step uses the gap itself so the camera closes
					// 3x the gap per second.
					elevatorSpeed = cameraHeight;
				}
				float floatDelta = Mathf.Abs (elevatorSpeed*3*Time.deltaTime);
				if ( floatDelta > Mathf.Abs (cameraHeight))
				{
					camera.y = elevatorHeight;
				}
				else
				{
					camera.y += floatDelta * Mathf.Sign(cameraHeight);
				}
				
				mCameraTransform.position = camera;
				camera.z = kListenerZ; // keep in front of eyes
				mListenerTransform.position = camera;
				break;
			case ControlState.TransitionToPoint:
				if (mTransitionTimer < mTransitionTime)
				{
					mTransitionTimer += Time.deltaTime;
					if (mTransitionTimer > mTransitionTime)
					{
						mTransitionTimer = mTransitionTime;
						if (mTransitionReturnControl)
						{
							EnableUserCameraControl();
							if (mDisabledStack > 0) {
								mControlState = ControlState.Disabled;
							}
							FloorManager.instance.SetFloorSpritesEnabled(true);
						}
					}
					// Cosine ease in and out: dt is 0 at the start, .5 halfway and 1 at the end.
					float dt = -Mathf.Cos(mTransitionTimer/mTransitionTime*Mathf.PI)*.5f+.5f;
					Vector3 temp = Vector3.Lerp(mTransitionStartPosition,mTransitionToPosition,dt );
					mCameraTransform.position = temp;
					mCameraTransform.rotation = Quaternion.Lerp(mTransitionStartRotation,mTransitionToRotation,dt);
					temp.z = kListenerZ; // keep in front of eyes
					mListenerTransform.position = temp;
				}
				break;
		}
	}
	
	//convenience function to help separate out the momentum and speed dependent code to scroll.
	private void ScrollCamera()
	{
		Vector3 pos = mCameraTransform.position;
		// Speed is applied per frame without deltaTime, so scroll distance depends on frame rate.
		pos.y += mSpeed*mSensitivity;
		mCameraTransform.position = pos;
		pos.z = kListenerZ; // keep in front of eyes
		mListenerTransform.position = pos;
	}
	
	
	#region Camera Behavior Stuff
	
	/// <summary>
	/// this function is meant to start a floor pan across whatever floor is at the param popup.
	/// this will be stopped when the param popup is ending
	/// </summary>
	/// <param name="popup">Popup. a popup that has a floor stored (use mPopupFloorParameter)</param>
	public void OnPopup_StartFloorPan(Popup popup) {

		if (popup != null) {
			StartFloorPan (popup.mPopupFloorParameter);
		}
	}

	//this starts a camera floor pan across the given floor (horizontally slowly going side to side)
	public void StartFloorPan (Floor floor) {
		// Only one behavior runs at a time; a request made while one is active is dropped.
		if (mCameraBehavior == null && floor != null) 
		{
			mCameraBehavior = new CameraBehavior_FloorPan (this,floor);
		}
	}

	/// <summary>
	/// Call this to end a running floor pan.
	/// Only used for camera behaviors that run as long as a popup stays up
	/// </summary>
	/// <param name="popup">Popup. a popup that has a floor stored (use mPopupFloorParameter)</param>
	public void OnPopup_EndFloorPan(Popup popup) {

		if (mCameraBehavior != null)
		{
			// Only floor pans end with the popup; close-ups run to their own timeout.
			switch (mCameraBehavior.GetCameraBehaviorType())
			{
			case CameraBehavior.CamBehType.FloorPan:
				mCameraBehavior.End();
				mCameraBehavior = null;
				break;
			}
		}
	}

	//sets the camera to close up on the point you give. Holds for the given time then zooms back to start
	public void StartTimedCloseUp (Vector3 point, float time)
	{
		if (mCameraBehavior == null) 
		{
			mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, point, time);
		}
	}

	//sets the camera to closeup the floor and holds it for a time depending on the ability
	public void StartVIPCloseUp (Floor floor, VIP.VIPAbility ability)
	{
		// Abilities not listed here start no close-up.
		if (mCameraBehavior == null && floor != null) 
		{
			switch (ability)
			{
			case VIP.VIPAbility.ChampionDragonEgg:
			case VIP.VIPAbility.ChampionUnicornEgg:
				mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, floor, CameraBehavior.CamBehType.GeneralCloseUp_Champion, kChampionCloseUpTime);
				break;
			case VIP.VIPAbility.ChampionWorker:
				mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, floor, CameraBehavior.CamBehType.GeneralCloseUp_Champion, kChampionCloseUpTime);
				break;
			case VIP.VIPAbility.ElfWorkerBonus:
				mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, floor, CameraBehavior.CamBehType.GeneralCloseUp_VIP, kElfCloseUpTime);
				break;
			case VIP.VIPAbility.InstantBuild:
				mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, floor, CameraBehavior.CamBehType.GeneralCloseUp_VIP, kDwarfCloseUpTime);
				break;
			case VIP.VIPAbility.WizardInstaStocking:
				mCameraBehavior = new CameraBehavior_GeneralCloseUp (this, floor, CameraBehavior.CamBehType.GeneralCloseUp_VIP, kWizardCloseUpTime);
				break;
			}
		}
	}
	#endregion
}
