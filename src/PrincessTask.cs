/*
 * Runs one timed delivery task as a state machine that UpdateTask advances each frame: Init picks
 * a product floor and a stocked product and rolls the coin reward, gem bonus and bonus time, then
 * waits for StartTask to switch to Active. While Active, an unpaused timer counts toward the bonus
 * time, driving the countdown display and sounds, until the courtyard floor reports the character
 * leaving the elevator. WaitForEnd then waits for the elevator's return before opening the results
 * menu. UpdateTask returns true only once EndTask has set Done; nothing in UpdateTask itself
 * leaves Results.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrincessTask
{

	//house keeping...
	protected CourtYardFloor mCourtFloor           = null;
	/// <summary>
	/// Countdown display returned by the courtyard floor in StartTask; destroyed and nulled on
	/// arrival or cancel, so every use checks for null.
	/// </summary>
	protected EarningsFadeOut mDisplayTimer        = null;
	protected PrincessTaskHUD mHUD                 = null; 
	/// <summary>
	/// Set only when the countdown crosses the two-second mark; KillLoopSound stops it and Pause
	/// pauses or resumes it.
	/// </summary>
	protected AudioSource     mLoopSound           = null;

	//task specific..
	protected int mDestFloorNum                    = 0;
	protected int mProdIndex                       = 0;
	/// <summary>
	/// Starting at Init makes the first UpdateTask call choose and price the task.
	/// </summary>
	protected TaskState mTaskState                 = TaskState.Init;
	protected int mCoinReward                      = 0;
	protected int mBonusReward                     = 0;
	protected float mBonusTime                     = 0;
	/// <summary>
	/// Seconds elapsed while Active and unpaused; the bonus holds while this stays at or below
	/// mBonusTime.
	/// </summary>
	protected float mTaskTimer                     = 0;
	protected bool mStarted                        = false;
	protected bool mDone                           = false;
	protected bool mPaused                         = false;

	public enum TaskState
	{	
		Init,
		WaitForStart,
		Active,
		WaitForEnd,
		Results,
		Done
	}

	private const float kJesterCloseUpX = 3.15f;
	private const float kJesterCloseUpYOffset = 1.7f;
	private const float kJesterCloseUpZ = 6.2f;

	private const float kAlmostGoneSoundTime = 2f;
	/// <summary>
	/// CanCreateTask and InitTask both require at least this stock on a selling product.
	/// </summary>
	private const int kMinStockToFind = 10;

	//____________________
	public PrincessTask()
	{

		mCourtFloor = FloorManager.instance.GetCourtYardFloor;
	}


	//___________________
	public static bool CanCreateTask()
	{
		//any ProductFloor that I can search for product...
		List<Floor> vFloors = FloorManager.instance.FloorList;

		foreach( Floor vFloor in vFloors )
		{	
			ProductFloor vProductFloor = vFloor as ProductFloor;
			
			if( vProductFloor != null )
			{
				// Each product floor is treated as having exactly three product slots, indexed 0
				// to 2.
				for( int vProdNum = 0; vProdNum < 3; ++vProdNum )
				{
					if( vProductFloor.ProductManager[ vProdNum ].NumStocked >= kMinStockToFind &&
					    vProductFloor.ProductManager[ vProdNum ].IsSelling )
					{
						return true;
					}
				}
			}
		}

		return false;
	}


	//__________________
	public bool UpdateTask()
	{
		// catch UI keybinding request and see what we can do about that...
		if( Input.GetKeyDown( KeyCode.Escape ) && MenuManager.GetCurrentMenu() != null && !MenuManager.IsMenuPopupActive() &&
			mCourtFloor.GetDeliveryState() != CourtYardFloor.DeliveryState.CharLeaveElevator )
		{
			Debug.Log( "PrincessTask handle back key " + MenuManager.GetCurrentMenu().ToString() );

			// The menu is identified by its type name as a string.
			if( MenuManager.GetCurrentMenu().ToString() == "PrincessTaskHUD" )
			{
				Debug.Log( "PrincessTask::UpdateTask back key handling" );
				mHUD.HandleDelegateCancel();
			}
		}

		//_________
		switch( mTaskState )
		{

		case TaskState.Init:
			// A failed init goes straight to EndTask, so this call returns false and the next
			// returns true from Done.
			if( InitTask() )
			{
				new PrincessTaskMenu( this, false );
				mTaskState = TaskState.WaitForStart;
			}
			else
				EndTask();
			break;

		//_________	
		case TaskState.Active:
		{
			// Bonus time left before this frame's increment; positive means the bonus is still
			// live.
			float vPrevTime = mBonusTime - mTaskTimer;

			if( mCourtFloor.GetDeliveryState() == CourtYardFloor.DeliveryState.CharLeaveElevator )
			{
				UIHelper.instance.GetCameraScroll.TransitionToPoint( new Vector3( kJesterCloseUpX, ((float)mDestFloorNum) * -FloorManager.kFloorYOffset + kJesterCloseUpYOffset, kJesterCloseUpZ ), Vector2.zero, 0, false );
				mHUD.DisableCancelButton();
				mTaskState = TaskState.WaitForEnd;	
	
				//if we're here then we made it in time.	
				if( mDisplayTimer != null )
					GameObject.Destroy( mDisplayTimer.gameObject );
				mDisplayTimer = null;

				// Arriving with time left scales the coins, truncated to int: 40 coins at a 1.5
				// multiplier gives 60.
				if( vPrevTime >= 0 )
				{
					//do a reward...
					mCoinReward = (int)((float)mCoinReward * Princess.instance.GetBonusRewardMultiplier());

					KillLoopSound();

					AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_Success", false );
				}
			}
			else if( !mPaused )
			{
				//update mTaskTimer... when time runs out we still want to deliver the plebian stuff...
				mTaskTimer += Time.deltaTime;

				float vNewTime = mBonusTime - mTaskTimer;

				// Fires only on the frame that crosses two seconds, e.g. 2.03 falling to 1.99, so
				// the loop starts once.
				if( vPrevTime > kAlmostGoneSoundTime && vNewTime <= kAlmostGoneSoundTime )
				{
					mLoopSound = AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_AlmostGone", true );
				}

				//out of time?
				if( vPrevTime > 0 )
				{
					if( vNewTime <= 0 )
					{
						KillLoopSound(); 

						AudioManager.PlayThemeEvent( "SFXTheme_Princess", "BonusTime_Missed", false );

						if( mDisplayTimer != null )
							mDisplayTimer.Init( 1f, GameText.GetString( GameText.ID.TaskBonusLost ) );
					}
					else if( ((int)(vPrevTime * 10.0f)) != ((int)(vNewTime * 10.0f)) && mDisplayTimer != null )
						mDisplayTimer.Init( float.MaxValue, vNewTime.ToString("F1") );
				}
			}
			break;
		}

		//_________
		case TaskState.WaitForEnd:

			// Camera return, completion count, HUD restore and results menu all wait until the
			// elevator heads back.
			if( mCourtFloor.GetDeliveryState() == CourtYardFloor.DeliveryState.ReturnElevator )
			{
				//transition camera back, init stuff		
				UIHelper.instance.GetCameraScroll.TransitionToPoint( new Vector3( 0.475f, ((float)mDestFloorNum) * -FloorManager.kFloorYOffset + kJesterCloseUpYOffset, 20 ), Vector2.zero, 0, true );
		
				PlayerData.instance.AddTaskCompleted();

				Hud.instance.SetVisible(true);
		
				new PrincessTaskMenu( this, true );

				mTaskState = TaskState.Results;
			}
			break;
		
		//_________
		case TaskState.Done:
			// Done is the only state that reports the task finished to the caller.
			return true;
		}

		return false;
	}


	//_________________
	public virtual string GetMenuInstructionText()
	{
		// Relies on InitTask having chosen a product floor; otherwise the cast yields null.
		ProductFloor vFloor = FloorManager.instance.GetFloor( mDestFloorNum ) as ProductFloor;

		return GameText.BuildString( GameText.ID.TaskInstructionMenu, new object[]{ vFloor.ProductManager[mProdIndex].Name } );
	}


	//_________________
	public virtual string GetHUDInstructionText()
	{
		ProductFloor vFloor = FloorManager.instance.GetFloor( mDestFloorNum ) as ProductFloor;

		return GameText.BuildString( GameText.ID.TaskInstructionHUD, new object[]{ vFloor.ProductManager[mProdIndex].Name } );
	}


	//________________
	public virtual string GetResultText()
	{
		// Same test as BonusEarned; finishing exactly on the bonus time still counts.
		if( mTaskTimer <= mBonusTime )
		{
			ProductFloor vFloor = FloorManager.instance.GetFloor( mDestFloorNum ) as ProductFloor;

			return GameText.BuildString( GameText.ID.TaskResultMenu, new object[]{ vFloor.ProductManager[mProdIndex].Name } );
		}
		else
			return GameText.GetString( GameText.ID.TaskResultMenuSad );
	}


	//________________
	protected virtual bool InitTask()
	{
		//any ProductFloor that I can search for product...
		List<Floor> vFloors = FloorManager.instance.GetProductFloors();
		List<ProductFloor> vValidTaskFloors = new List<ProductFloor>();

		foreach( Floor vFloor in vFloors )
		{	
			ProductFloor vProductFloor = vFloor as ProductFloor;
		
			if( vProductFloor != null )
			{
				for( int vProdNum = 0; vProdNum < 3; ++vProdNum )
				{
					if( vProductFloor.ProductManager[ vProdNum ].NumStocked >= kMinStockToFind &&
					    vProductFloor.ProductManager[ vProdNum ].IsSelling )
					{
						// The break adds each floor once, however many of its products qualify, so
						// every valid floor is equally likely.
						vValidTaskFloors.Add( vProductFloor );
						break;	
					}
				}
			}
		}

		if( vValidTaskFloors.Count == 0 )
			return false;

		//find a destination...
		ProductFloor vSelectedProductFloor = vValidTaskFloors[ Random.Range( 0, vValidTaskFloors.Count ) ];
		mDestFloorNum = vSelectedProductFloor.GetFloorNumber;

		// A random starting slot is tried first, then the others in rotation; starting at 2 tries
		// 2, 0, 1. The chosen floor has at least one qualifying slot.
		mProdIndex = Random.Range( 0, 3 ); //pick a random product.

		for( int vProdNum = 0; vProdNum < 3; ++vProdNum )
		{
			//pick our product from all the ones that are stocked...
			int vTryIndex = (mProdIndex + vProdNum) % 3;
			if( vSelectedProductFloor.ProductManager[ vTryIndex ].NumStocked >= kMinStockToFind &&
				vSelectedProductFloor.ProductManager[ vTryIndex ].IsSelling )
			{
				mProdIndex = vTryIndex;
				break;
			}
		}

		// Both bounds are ints, so Random.Range excludes the maximum; floor 4 at 5 coins per floor
		// gives 20.
		mCoinReward = mDestFloorNum * Random.Range( Princess.instance.GetTaskMinCoinPerFloorReward(), Princess.instance.GetTaskMaxCoinPerFloorReward() );
		mBonusReward= Random.Range( Princess.instance.GetTaskMinGemReward(), Princess.instance.GetTaskMaxGemReward() );
		// The completion value is scaled by ten and truncated before the lookup, so 0.37 becomes
		// 3.
		int vPercentComplete = (int)( CollectibleManager.instance.GetPercentComplete() * 10 );
		float vTimeMultiplier = Princess.instance.GetTaskTimeCollectibleMultiplier( vPercentComplete );
		// Base 10 plus floor 4 at 2.5 seconds per floor gives 20, and a 0.8 multiplier then makes
		// it 16.
		mBonusTime = Princess.instance.GetTaskTimeBase() + mDestFloorNum * Random.Range( Princess.instance.GetTaskMinTimePerFloor(), Princess.instance.GetTaskMaxTimePerFloor() );
		mBonusTime *= vTimeMultiplier;

		return true;
	}


	//_______________
	public void CancelTask()
	{
		// Cancelling outside Active does nothing.
		if( mTaskState == TaskState.Active )
		{
			if( mDisplayTimer != null )
				GameObject.Destroy( mDisplayTimer.gameObject );
			mDisplayTimer = null;

			KillLoopSound();
		
			Hud.instance.SetVisible(true);

			mCourtFloor.CancelTask();
			EndTask();
		}
	}


	//_________________
	public void StartTask()
	{
		UIHelper.instance.GetCameraScroll.GoToHeight( -1, 0 );

		// The returned display is used immediately, so StartTaskMode must return one.
		mDisplayTimer = mCourtFloor.StartTaskMode( mDestFloorNum );

		mDisplayTimer.Init( 1f, mBonusTime.ToString("F1") );
		
		Hud.instance.SetVisible( false );

		// The HUD lives from here until EndTask closes it.
		mHUD = new PrincessTaskHUD( this );

		mTaskState = TaskState.Active;
		AudioManager.PlayThemeEvent( "SFXTheme_Princess", "Task_TimerStart", false );
	}


	//_________________
	public void EndTask()
	{
		if( mHUD != null )
		{
			mHUD.CloseMenu();
			mHUD = null;
		}

		// Logged on every EndTask call, including cancels and failed inits.
		CFlurry.LogCustomEvent( "TaskCompleted", mBonusReward + " Gems", 2, FloorManager.instance.GetFloorCount() );

		mTaskState = TaskState.Done;
	}


	//stop that annoying loop sound...
	void KillLoopSound()
	{
		// Unity's object conversion makes this false for both null and destroyed sources.
		if( mLoopSound )
		{
			mLoopSound.Stop();
			mLoopSound = null;
		}
	}


	//_________________
	public bool BonusEarned()
	{
		return mTaskTimer <= mBonusTime;
	}


	//_________________
	//PROPERTIES
	//_________________
	public int CoinReward
	{
		get { return mCoinReward; }
	}

	//_________________
	public int BonusReward
	{
		get { return mBonusReward; }
	}

	//_________________
	public float BonusTime
	{
		get { return mBonusTime; }
	}

	//_________________
	public float TaskTime
	{
		get { return mTaskTimer; }
	}

	//_________________
	public int SearchIcon
	{
		get 
		{
			ProductFloor vFloor = FloorManager.instance.GetFloor( mDestFloorNum ) as ProductFloor;
			return vFloor.ProductManager[mProdIndex].ProductSpriteIcon;
		}
	}

	//_________________
	public bool Pause
	{
		set 
		{ 
		 	// The sound changes only on an actual flip of the flag, while the flag itself is
		 	// stored every time; pausing stops the timer but not arrival detection.
		 	if(mLoopSound) 
			{ 
				if( mPaused && !value )
					mLoopSound.Play(); 

				if( !mPaused && value )
					mLoopSound.Pause(); 
			}

			mPaused = value; 
		}

		get { return mPaused; }
	}
}
