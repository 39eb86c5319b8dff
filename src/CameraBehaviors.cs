using UnityEngine;

/// <summary>
/// base class for any camera behavior classes
/// camera behaviors are special camera movements that the player doesn't have control of
/// since it is causing the camera movement.
/// started and ended through the CameraScroll behavior functions
/// best used for timed team scrolls or something
/// </summary>
public class CameraBehavior
{

	public enum CamBehType {FloorPan,GeneralCloseUp_VIP,GeneralCloseUp_Champion,GeneralPointTime,None};

	protected CameraScroll mCamScroll;	//reference to the camera scroll so you can call the transition to point function
	protected Floor mFloor;	//reference to any floor that was passed in. Not all behaviors really need their own floor but some will.

	protected CamBehType mCamBehType = CamBehType.None;

	/// <summary>
	/// set up function stores a reference to cam scroll because it will need to move the camera
	/// </summary>
	/// <param name="camScroll">Cam scroll.</param>
	public CameraBehavior (CameraScroll camScroll) {
		
		mCamScroll = camScroll;
	}
	public CameraBehavior (CameraScroll camScroll, Floor floor) {
		
		mCamScroll = camScroll;
		mFloor = floor;
	}



	/// <summary>
	/// Update this so that you can code up some behavior functionality for the camera.
	/// then return true when done with the camera behavior so it can destroy the behavior
	/// This two function way allows for a behavior to last as long as a popup or longer than a popup
	/// </summary>
	public virtual bool Update() {
		
		// The base never finishes, so a subclass must override Update or must be ended externally.
		return false;
	}
	
	/// <summary>
	/// End is where you will put your end functionality, called by camera scroll when Update returns true
	/// </summary>
	public virtual void End() {
		
	}

	public CamBehType GetCameraBehaviorType() {
		return mCamBehType;
	}
}

/// <summary>
/// Snaps to the right side of the floor, eases to the left over five seconds, pauses, then snaps
/// back to standard z with user control restored.
/// </summary>
public class CameraBehavior_FloorPan : CameraBehavior
{

	private const float kCameraPanMinX = -2.4f;	//the min x the camera can get to when panning
	private const float kCameraPanMaxX = 2.4f;	//the max x the camera can get to when panning
	private const float kCameraPanMaxYOffset = 3.5f;	//the y offset for the camera from the top of the vip floor
	private const float kCameraPanMaxZ = 8;	//the z the camera will snap to, making the view less wide so we can pan slower take up same amount of screen
	private const float kCameraPanTransitionTime = 5.0f;	//seconds the pan takes to go from start to finish
	private const float kCameraPanPauseTime = 0.5f;	//time in seconds the camera pauses for at the end of the pan
	
	//direction of the pan
	protected enum PanDirection {Left, Right}

	protected PanDirection mPanDir;	//direction the pan is going
	protected float mPanPauseTimer;	//time stored while the camera is paused at the end of the pan


	public CameraBehavior_FloorPan (CameraScroll camScroll, Floor floor) : base (camScroll, floor) {
		mCamBehType = CamBehType.FloorPan;


		//only product floors have cleanliness stuff right now.
		ProductFloor product = mFloor as ProductFloor;
		if (product != null) {
			product.UpdateFloor (true);	// make sure everything is black and stuff

			//also want to hide alpha gate so that it doesn't get dirty again
			product.HideAlphaGate (true);
		}


		//do initial snap to the floor, same height as end for direction up but z distance back so you're not zoomed in
		mCamScroll.TransitionToPoint(new Vector3(kCameraPanMaxX, mFloor.GetFloorNumber * -FloorManager.kFloorYOffset + kCameraPanMaxYOffset, kCameraPanMaxZ) ,Vector2.zero, 0.0f, false);
		
		//slow transition to the other side
		mCamScroll.TransitionToPoint(new Vector3(kCameraPanMinX, mFloor.GetFloorNumber * -FloorManager.kFloorYOffset + kCameraPanMaxYOffset, kCameraPanMaxZ), Vector2.zero, kCameraPanTransitionTime, false);
		
		//now pause at the end
		mPanPauseTimer = kCameraPanPauseTime;
		
		//save what type of pan that was set up on the mCamera
		mPanDir = PanDirection.Left;

	}
	
	
	public override bool Update() {
		
		//once the pan transition is done, count down the pause
		if (mCamScroll.IsTransitionDone())
		{
			mPanPauseTimer -= Time.deltaTime;

			//if pause finished delete self
			if (mPanPauseTimer <= 0)
			{
				return true;
			}
		}
		
		return false;
	}

	
	public override void End() {

		ProductFloor product = mFloor as ProductFloor;

		if (product != null) {
			product.CameraIntroComplete = true;
			product.HideAlphaGate (false);
		}

		//end back to standard height
		mCamScroll.TransitionToPoint (new Vector3(CameraScroll.kCameraCenterX, mFloor.GetFloorNumber * -FloorManager.kFloorYOffset + kCameraPanMaxYOffset, CameraScroll.kCameraStandardZ), Vector2.zero, 0.0f, true);
	}
}




/// <summary>
/// Snaps to a fixed point, holds for mHoldTime seconds, then returns to standard z at the same
/// height.
/// </summary>
public class CameraBehavior_GeneralCloseUp : CameraBehavior
{
	private const float kVIPCloseUpX = 3.15f;	//x position for general close up. Should be good for all vip's/egg
	private const float kChampionWorkerCloseUpX = 2.5f;	//for the ChampWorker, camera needs to be further over to the left
	private const float kVIPCloseUpYOffset = 1.7f;	//yoff like the cam pan one
	private const float kVIPCloseUpZ = 6.2f;	//less wide than cam pan so it feels more zoomed in

	protected float mYCamPos;	//y camera position we're going to use
	protected float mHoldTime;	//how long to hold for on this camera movement

	//construct the variables you need for this behavior and set up camera pan
	public CameraBehavior_GeneralCloseUp (CameraScroll camScroll, Floor floor, CamBehType type, float time) : base (camScroll, floor) {

		//save hold time
		mHoldTime = time;

		mCamBehType = type;

		float xToCloseUp = kVIPCloseUpX;
		switch (mCamBehType) {
		
		case CamBehType.GeneralCloseUp_Champion:
			xToCloseUp = kChampionWorkerCloseUpX;
			break;
		}

		mYCamPos = mFloor.GetFloorNumber * -FloorManager.kFloorYOffset + kVIPCloseUpYOffset;	//use this in end transition
		
		// Goes through UIHelper's camera rather than mCamScroll, so both are expected to be the
		// same CameraScroll.
		UIHelper.instance.GetCameraScroll.TransitionToPoint(new Vector3(xToCloseUp, mYCamPos, kVIPCloseUpZ), Vector2.zero, 0.0f, false);
	}
	public CameraBehavior_GeneralCloseUp (CameraScroll camScroll, Vector3 point, float time) : base (camScroll) {
		
		//save hold time
		mHoldTime = time;
		
		mCamBehType = CamBehType.GeneralPointTime;

		mYCamPos = point.y;	//use this in end
		UIHelper.instance.GetCameraScroll.TransitionToPoint(point, Vector2.zero, 0.0f, false);
	}

	//this function counts down the hold time and returns true when done
	public override bool Update() {
		
		mHoldTime -= Time.deltaTime;

		return mHoldTime <= 0;
	}
	//back to standard cam pos
	public override void End() {
		UIHelper.instance.GetCameraScroll.TransitionToPoint(new Vector3(CameraScroll.kCameraCenterX, mYCamPos, CameraScroll.kCameraStandardZ), Vector2.zero, 0.0f, true);
	}
}
