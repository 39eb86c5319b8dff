using UnityEngine;

/// <summary>
/// Movement and loop-sound tuning for one elevator level, indexed by PlayerData.ElevatorLevel.
/// </summary>
[System.Serializable]
public class ElevatorParams
{
    public float    maxSpeed            = 3.0f;
    public float    acceleration        = 6.0f;
    public float    deceleration        = 3.0f;
    public float    syncToFloorSpeed    = 1.0f;

    public float    minLoopVolume       = 0.5f;
    public float    minLoopPitch        = 0.35f;
    public float    loopPitchScalar     = 0.65f;
    public float    idleLoopVolume      = 0.5f;
    public float    idleLoopPitch       = 0.35f;
    public float    fadeToIdleTime      = 1.0f;
}

/// <summary>
/// Moves the elevator between floors by touch, by seeking to a target floor, or by coasting to rest
/// on the nearest floor.
/// </summary>
public class ElevatorControl : MonoBehaviour 
{
	public const float		kScreenWidthPercent = 0.97f;

	const int kButtonStateNormal = 0;
	/// <summary>
	/// Button state indices passed to UIButton.SetState.
	/// </summary>
	const int kButtonStatePushed = 2;

	float mDownTouchLine;
	float mUpTouchLine;
	
	GameObject mElevatorGeo;										// elevator geometry
    Animation mElevatorAnim;                                        // animations on elevator
	public ElevatorParams[] mElevatorLevel;							// elevator params from XMLs
	public float mMaxElevatorSpeed = 3.0f;							// max speed elevator can go
	public float mElevatorAcceleration = 6.0f;						// how fast elevator will up it's speed when being controlled
	public float mElevatorDeceleration = 3.0f;						// how fast it will slow down
	public float mSyncToFloorSpeed = 1.0f;							// for when it's close to the floor, how fast should we go to it
    PlayerData.ElevatorLevel        mPlayerElevatorLevel = PlayerData.ElevatorLevel.Num; // track the elevator level to see if we need to swap geo out
	public float mSettleCutoffPercent = 0.25f;						// when to start syncing to next (if going up) or starting (if going down)
	float mSettleCutoffOffset;										// how far along shelf should we start to stop
	float mMaxHeight = -5.0f;										// max height the elevator can go to
	float mMinHeight = -10.0f;										// min height the elevator can go to
	float mSeekToHeight;											// height to seek to, if in goto state
	
	float mElevatorSpeed;											// the current speed the elevator
	Transform mElevatorTransform;									// elevator's position.
	
	ControlState mElevatorState = ControlState.Idle;				// which state the elevator is in
	
	bool mElevatorIsStopped = false;								// catered for the settling process, only cared when the elevator is still
	GameObject mSoundTheme = null;
	string mSoundThemeName = null;

	AudioSource mLoopSound = null;
	public float mMinLoopVolume = 0.5f;
	public float mMinLoopPitch = 0.35f;
	public float mLoopPitchScalar = 0.65f;
	public float mIdleLoopVolume = 0.5f;
	public float mIdleLoopPitch = 0.35f;
	public float mFadeToIdleTime = 1.0f;
	
	// button prefab
	GameObject	mElevatorGob;
	UIButton[]	mElevatorButton;

    public string GetThemeString() { return mSoundThemeName; }
	
	public bool IsStopped()
    {
        return mElevatorIsStopped;
    }
	
	public int GetClosestFloor() 
	{
		// Floors lie at y = floor * -kFloorYOffset, so dividing and rounding gives the nearest
		// floor number.
		return Mathf.RoundToInt(mElevatorTransform.position.y / -FloorManager.kFloorYOffset);
	}
	
	public float GetDistToClosestFloor() 
	{
		return Mathf.Abs(mElevatorTransform.position.y - (GetClosestFloor() * -FloorManager.kFloorYOffset));
	}

	public ControlState GetControlState()
	{
		return mElevatorState;
	}
	
	// seekToFloorNum is abused for goto state only.  default is 0 of course, so it will equate to floor 0
	public void SetControlState(ControlState state, int seekToFloorNum = 0)
	{
		// set state!
		mElevatorState = state;
		
		// opinionated on special cases
		if (state == ControlState.User)
		{
			// The top limit is floor 1's height, the courtyard where the elevator starts; the lobby
			// above it is out of reach.
			mMaxHeight = 1.0f * -FloorManager.kFloorYOffset;						// make sure theres some work space at very top.
			// The lowest reachable height is the last floor's height.
			mMinHeight = (FloorManager.instance.GetFloorCount() - 1) * -FloorManager.kFloorYOffset;		// max height is the negative floor count * offset (floor 0 is 0, floor 2 is -2*-FloorManager.kFloorYOffset)
		}
		else if (state == ControlState.GoTo)
		{
			// Only used in GoTo state; the default floor number of 0 seeks to floor 0.
			mSeekToHeight = seekToFloorNum * -FloorManager.kFloorYOffset;			// set the height
		}
		
		// enable buttons if we're controllable
		SetElevatorButtonActive(mElevatorState == ControlState.User);
	}

	/// <summary>
	/// Jumps straight to the GoTo target and runs one Update so the elevator settles and switches
	/// to Idle at once.
	/// </summary>
	public void TeleportToSeekHeight()
	{
		if (mElevatorState == ControlState.GoTo)
		{
			Vector3 pos = mElevatorTransform.position;
			pos.y = mSeekToHeight;														// set height to seek to
			mElevatorTransform.position = pos;
			mElevatorSpeed = 0;
			Update();
		}
	}
	
	void SetElevatorButtonActive(bool isActive)
	{
		mElevatorGob.SetActiveRecursively(isActive);
	}
	
	public Transform GetTransform()
	{
		return mElevatorTransform;
	}
	
	public float GetSpeed()
	{
		return mElevatorSpeed;
	}
	
    public void SetElevatorLevel(PlayerData.ElevatorLevel level)
    {
        // Same level again does nothing, so geometry and sounds are not rebuilt.
        if (mPlayerElevatorLevel == level)
            return;

        mPlayerElevatorLevel = level;

        // The old loop sound is stopped and unparented so it survives the geometry being replaced.
        if (mLoopSound) {
            mLoopSound.Stop();
            mLoopSound.transform.parent = null;
            mLoopSound = null;
        }

        ElevatorParams elevatorParams = mElevatorLevel[(int)level];
        if (elevatorParams != null)
        {
	        if (mElevatorGeo != null)
	        {
	            Destroy(mElevatorGeo);
	        }
	        // Level resources are numbered from 1, so Iron at index 0 loads Elevator_01.
	        mElevatorGeo = Instantiate(Resources.Load("Elevator/Elevator_0" + ((int)level + 1))) as GameObject;
			FloorManager.instance.ForceUnloadUnusedAssets();						// level was loaded so just force unload if client needs the extra memory
	        Transform t = mElevatorGeo.transform;
	        t.parent = mElevatorTransform;
	        t.localPosition = Vector3.zero;
	
	        mMaxElevatorSpeed           = elevatorParams.maxSpeed;
	        mElevatorAcceleration       = elevatorParams.acceleration;
	        mElevatorDeceleration       = elevatorParams.deceleration;
	        mSyncToFloorSpeed           = elevatorParams.syncToFloorSpeed;

			mMinLoopVolume				= elevatorParams.minLoopVolume;
			mMinLoopPitch				= elevatorParams.minLoopPitch;
			mLoopPitchScalar			= elevatorParams.loopPitchScalar;
			mIdleLoopVolume				= elevatorParams.idleLoopVolume;
			mIdleLoopPitch				= elevatorParams.idleLoopPitch;
			
	        mElevatorAnim = mElevatorGeo.GetComponentInChildren<Animation>();
			
			if (mSoundTheme != null)
			{
				// Destroyed at once so the old theme's name cannot match the new theme when it is
				// looked up.
				DestroyImmediate(mSoundTheme);
				mSoundTheme = null;
			}
		
	        mSoundThemeName = "SFXTheme_Elevator" + ((int)level + 1);
			if (Utils.IsLowEndDevice)
			{
	        	mSoundThemeName += "_lowres";
			}

	        mSoundTheme = Instantiate(Resources.Load("Elevator/" + mSoundThemeName)) as GameObject;
	        // Instantiate appends "(Clone)" to the object name, and the theme is looked up by that
	        // name.
	        mSoundThemeName += "(Clone)";

			mLoopSound = AudioManager.PlayThemeEvent(GetThemeString(), "Loop", true);
			if (mLoopSound)
			{
				mLoopSound.volume = mIdleLoopVolume * AudioManager.instance.SFXVolume;
				mLoopSound.pitch = mIdleLoopPitch;
		        Transform sfxTransform = mLoopSound.transform;
		        sfxTransform.parent = mElevatorTransform;
				sfxTransform.position = mElevatorTransform.position;
			}
        }
    }
	
	void Awake() 
	{
		mElevatorTransform = transform;
	}
		
	void OnDestroy()
	{		
		if (mLoopSound) {
			mLoopSound.Stop();
			mLoopSound.transform.parent = null;
			mLoopSound = null;
		}
		
 		Destroy(mElevatorGeo);
		mElevatorGeo = null;
		
		Destroy(mElevatorGob);
		mElevatorGob = null;
		
		Destroy(mSoundTheme);
		mSoundTheme = null;
	}

	// Use this for initialization
	void Start () 
	{		
		mDownTouchLine = UnityEngine.Screen.height / 3.0f;
		mUpTouchLine = UnityEngine.Screen.height * 2.0f / 3.0f;
		
        if (mElevatorGeo == null)
        {
            // Num marks that no level has been set yet; in that case Iron is used.
            SetElevatorLevel((mPlayerElevatorLevel == PlayerData.ElevatorLevel.Num)
                ? PlayerData.ElevatorLevel.Iron
                : mPlayerElevatorLevel);
        }

		// How far past a floor's midpoint the elevator must go before it settles on the next floor
		// instead of the current one.
		mSettleCutoffOffset = mSettleCutoffPercent * FloorManager.kFloorYOffset - FloorManager.kHalfFloorYOffset;
				
		// instansiate the control buttons, so that they can be activated and deactivated at will.
		mElevatorGob = Instantiate(UIHelper.instance[UIHelper.SpritePrefab.ElevatorControls]) as GameObject;
		Transform mElevatorControlsTransform = mElevatorGob.transform;

		Vector3 pos = mElevatorControlsTransform.position;
		pos.x = Utils.ScreenXToOrthoCamX(Screen.width * kScreenWidthPercent);
		mElevatorControlsTransform.position = pos;

		// The control buttons are only scaled when menus are shrunk, not enlarged.
		if (MenuManager.instance.MenuScale < 0.99f)
		{
			mElevatorControlsTransform.localScale = new Vector3(MenuManager.instance.MenuScale, MenuManager.instance.MenuScale, MenuManager.instance.MenuScale);
		}

		// The order depends on the prefab hierarchy: index 0 is treated as the down button and 1
		// as up.
		mElevatorButton = mElevatorGob.GetComponentsInChildren<UIButton>();
		SetElevatorButtonActive(false);
	}

	float MaxElevatorSpeed
	{
		get { return mMaxElevatorSpeed; }
	}

	// Update is called once per frame
	void Update () 
	{
		switch (mElevatorState)
		{
			case ControlState.User:
		{
				UpdateElevatorControl(); 
				break;							// if user controlled, scan screen for user interaction and go that way
		}
		
			case ControlState.GoTo:						// if just moving to a floor, slow down if it get's close
		{			
				Vector3 elevatorPos = mElevatorTransform.position;
				float dist = mSeekToHeight - elevatorPos.y;

				// Stopping distance is estimated as speed divided by deceleration; the elevator
				// keeps driving until inside it.
				if (Mathf.Abs(dist) > Mathf.Abs(mElevatorSpeed / mElevatorDeceleration))		// start slowing up once the point is breached
				{
					if (dist > 0)
					{
						UpdateElevatorControl((int)MoveDirection.Up); 
					}
					else
					{
						UpdateElevatorControl((int)MoveDirection.Down); 
					}
				}
				else
				{				
					if (SlowToStop())	{
						UpdatePositionBasedOnSpeed();
					}

					if (IsStopped())
					{
						SetControlState(ControlState.Idle);					// set state
					}
				}
		
				// GoTo returns to Idle only after SlowToStop has snapped it onto a floor.
				break;		// if we're closer to floor than that, don't UpdateElevatorControl, just slow down and call UpdatePositionBasedOnSpeed()
        }

			default:
            {
				if (SlowToStop())
                {
					UpdatePositionBasedOnSpeed(); 
				}
				break;							// if used not controlling it, just slow down and stop
			}
		}
	}
	
	enum MoveDirection
	{
		None = 0,
		Up,
		Down,
	}
	
	void UpdateElevatorControl(int forceDir = 0)
	{
		MoveDirection dir = MoveDirection.None;
		
		// Touches are ignored while a menu is open, except the princess task HUD.
		if (!MenuManager.IsMenuActive() ||
			MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.PrincessTaskHUD) {		// no touches if there's a menu up!
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase != TouchPhase.Ended)
				{
					// The bottom third of the screen moves down, the middle third moves up, and
					// the top third is ignored.
					if (touch.position.y < mDownTouchLine)
                    {
						dir = MoveDirection.Down;
					}
                    else if (touch.position.y < mUpTouchLine)
                    {
						dir = MoveDirection.Up;
					}
				}
			}
		}
		// A forced direction overrides touch input.
		if (forceDir != 0)
		{
			dir = (MoveDirection)forceDir;
		}
		
		bool playSFX = false;
		
		bool updatePosition = true;
		switch (dir)
		{
			case MoveDirection.Up:
			case MoveDirection.Down:
			{
				// The start sound plays only when leaving a full stop.
				playSFX = (mElevatorSpeed == 0 && mElevatorIsStopped);
				mElevatorIsStopped = false;
				
				// Acceleration scales with max speed; for example 3 * 6 gives 18 units per second
				// squared.
				float change = MaxElevatorSpeed * mElevatorAcceleration * Time.deltaTime;
				if (dir == MoveDirection.Up)
				{
					mElevatorButton[1].SetState(kButtonStatePushed);
					mElevatorButton[0].SetState(kButtonStateNormal);
					mElevatorSpeed += change;
				}
				else
				{					
					mElevatorButton[0].SetState(kButtonStatePushed);
					mElevatorButton[1].SetState(kButtonStateNormal);
					mElevatorSpeed -= change;
				}
				PlayAnim(dir);
				
				mElevatorSpeed = Mathf.Clamp(mElevatorSpeed, -MaxElevatorSpeed, MaxElevatorSpeed);
				break;
			}
				
			default:
			{
				mElevatorButton[0].SetState(kButtonStateNormal);
				mElevatorButton[1].SetState(kButtonStateNormal);
				updatePosition = SlowToStop();
				break;
			}
		}
				
		if (updatePosition) {
			UpdatePositionBasedOnSpeed();
		}
		
		Vector3 elevatorPos = mElevatorTransform.position;
		bool positionWasClamped = false;
		// Hitting a limit stops the elevator dead and fades the loop sound to idle.
		if (elevatorPos.y < mMinHeight)
		{
			elevatorPos.y = mMinHeight;
			positionWasClamped = true;
		}
		else if (elevatorPos.y > mMaxHeight)
		{
			elevatorPos.y = mMaxHeight;
			positionWasClamped = true;
		}
		
		if (positionWasClamped)
		{			
			mElevatorTransform.position = elevatorPos;
			mElevatorSpeed = 0;
			
			UpdateStoppedElevatorLoopSound();
			PlayAnim(MoveDirection.None);
		}
		else
		{
			if (updatePosition && mLoopSound)
			{					
				// Volume and pitch rise linearly with speed; at full speed the volume is 1 and the
				// pitch is minLoopPitch plus loopPitchScalar.
				mLoopSound.volume = (mMinLoopVolume + Mathf.Abs(mElevatorSpeed) / MaxElevatorSpeed * (1.0f - mMinLoopVolume)) * AudioManager.instance.SFXVolume;
				mLoopSound.pitch = mMinLoopPitch + Mathf.Abs(mElevatorSpeed) / MaxElevatorSpeed * mLoopPitchScalar;
			}
			if (playSFX)
			{	
				PlaySoundAtElevator("Start");
			}
		}
	}
	
	void UpdatePositionBasedOnSpeed()
	{				
		// get current position, move by speed
		Vector3 elevatorPos = mElevatorTransform.position;
		elevatorPos.y += mElevatorSpeed * Time.deltaTime;		
		mElevatorTransform.position = elevatorPos;
	}
	
	/// <summary>
	/// Returns true while normal deceleration is still running; false once it is stopped or in the
	/// final glide to a floor.
	/// </summary>
	bool SlowToStop()
	{
		// if we're stopped already, don't process further
		if (mElevatorIsStopped)
		{			
			UpdateStoppedElevatorLoopSound();
			return false;
		}
		
		// store off the sign
		bool movingPositive = mElevatorSpeed > 0;	
		
		// slow down based on current speed
		mElevatorSpeed -= mElevatorSpeed * mElevatorDeceleration * Time.deltaTime;
		
		// if we went pass zero, just make it syncToFloorSpeed
		if (movingPositive && mElevatorSpeed < 0 ||
			!movingPositive && mElevatorSpeed > 0)
		{
			// An overshoot past zero in one frame (when deceleration times deltaTime is above 1)
			// is replaced by a small positive speed.
			mElevatorSpeed = mSyncToFloorSpeed;
		}
		
		// if we're slow enough, we want to make sure we gracefully idle next to a shelf
		if (Mathf.Abs(mElevatorSpeed) <= mSyncToFloorSpeed)
		{			
			// grab current position
			Vector3 elevatorPos = mElevatorTransform.position;
			// Rounding with an offset chooses which floor to settle on, depending on how far the
			// elevator has passed the midpoint.
			float dest = Mathf.Round((elevatorPos.y + mSettleCutoffOffset) / FloorManager.kFloorYOffset);
			
			// set final destination to nearest shelf
			float destination = dest * FloorManager.kFloorYOffset;
			
			// set speed for this frame only (no acceleration/deceleration)
			float seekChange = mSyncToFloorSpeed * Time.deltaTime;
			if (destination < elevatorPos.y)																	// we should idle closer to bottom edge, move down
			{
				seekChange = -seekChange;
				PlayAnim(MoveDirection.Down);
			}
			else
			{
				PlayAnim(MoveDirection.Up);																	// we should idle closer to top edge, move up
			}
			
			// scale the speed to get there
			if (Mathf.Abs(destination - elevatorPos.y) < seekChange)											// if we're going to cross the destination, just snap there and stop
			{
				// The int cast truncates toward zero, so floor heights are only exact when
				// kFloorYOffset is a whole number.
				elevatorPos.y = (int)destination;																// fix drift
				mElevatorSpeed = 0;
				mElevatorIsStopped = true;						
				PlayAnim(MoveDirection.None);
			}
			else
			{
				elevatorPos.y += seekChange;																	// move in said direction
				mElevatorSpeed = mSyncToFloorSpeed * Mathf.Sign(seekChange);									// speed is the direction toward destination * control speed
			}
			
			mElevatorTransform.position = elevatorPos;			
			return false;
		}
		
		return true;
	}
		
    public void PlayAnim(string name)
    {
        // Geometry without this clip is skipped; "activate" is followed by the idle animation.
        if (mElevatorAnim && mElevatorAnim[name])
        {
            mElevatorAnim.Play(name);
            if (name == "activate")
            {
                mElevatorAnim.PlayQueued("idle");
            }
        }
    }
	
	public void OnSFXVolumeChange(float volume)
	{
	}

    private void PlayAnim(MoveDirection dir)
    {
        string newAnim = string.Empty;        
        switch (dir)
        {
            case MoveDirection.Up:
                newAnim = "up";
                break;
            case MoveDirection.Down:
                newAnim = "down";
                break;
            default:	
                newAnim = "idle";
                break;
        }        
        if (mElevatorAnim && mElevatorAnim[newAnim])
        {
            mElevatorAnim.CrossFade(newAnim);
        }
        else if (mElevatorAnim && mElevatorAnim["moving"] && dir != MoveDirection.None)
        {
            mElevatorAnim.CrossFade("moving");
        }
    }
	
	void PlaySoundAtElevator(string EventName)
	{
        AudioSource audioSource = AudioManager.PlayThemeEvent(GetThemeString(), EventName, false);
        if (audioSource)
        {
            audioSource.transform.position = mElevatorTransform.position;
        }   
	}
	
	/// <summary>
	/// Fades the loop from its moving level down to idle over mFadeToIdleTime, playing "Stop" once
	/// when the volume passes below the minimum moving volume.
	/// </summary>
	void UpdateStoppedElevatorLoopSound()
	{
		if (mLoopSound) {
			float sfxVolume = AudioManager.instance.SFXVolume;
			if (sfxVolume > 0)
			{
				float goalVol = mIdleLoopVolume * sfxVolume;
				if (mLoopSound.volume > goalVol)
				{
					float minVolume = mMinLoopVolume * sfxVolume;
					float originalVolume = mLoopSound.volume;
					mLoopSound.volume -= (1.0f - mIdleLoopVolume) * (Time.deltaTime / mFadeToIdleTime) * sfxVolume;
					mLoopSound.pitch -= (mLoopPitchScalar + mMinLoopPitch - mIdleLoopPitch) * (Time.deltaTime / mFadeToIdleTime);
		
					// play "stop" sound at the change over
					if (originalVolume >= minVolume && mLoopSound.volume < minVolume)
					{					
						PlaySoundAtElevator("Stop");
					}
				}
				else if (mLoopSound.volume < goalVol)
				{
					// Below the idle level, volume and pitch snap straight to idle.
					mLoopSound.volume = goalVol;
					mLoopSound.pitch  = mIdleLoopPitch;
				}
			}
			else
			{
				mLoopSound.volume = 0;
			}
		}
	}
	
	public enum ControlState
	{
		Idle,
		User,
		GoTo,
	}
}
