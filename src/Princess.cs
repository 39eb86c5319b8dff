using System;

using UnityEngine;

/// <summary>
/// Princess of Heights.
/// The princess waits on the fifth floor and assigns tasks for the player to do.
/// On task completion, rewards the player.
/// </summary>

public class Princess : MonoBehaviour {
	// Variables.
	#region Variables
	public static int kStartTasksAtFloor = 5;				// The floor number of the princess.
	private const float kPrincessOffset = 2;		// Offset of the princess tap from the player.
	private readonly Vector3 kOffScreenTapPos = new Vector3(-0.5f, 0.75f, kPrincessOffset); // Where the tap starts.
	private readonly Vector3 kPrincessTapPos = new Vector3(-0.1f, 7.4f, kPrincessOffset + 0.75f); // Where the tap ends.
	private const float kTapIndicatorFloorDepth = 8.8f; 	// The floor depth to set the tap notification to be at.
	public const float kCheatTaskMinutes = 0.2f;

	private static Princess s_instance;
	public static Princess instance {
		get {
			return s_instance;
		}
	}

	// Task Variables.
	private TaskState mTaskState;
	public TaskState taskState {
		get {
			return mTaskState;
		}
	}
	
	public enum TaskState {
		None,
		Ready,
		Active,
	}
	
	private PrincessTask mPrincessTask;

	protected float mTaskDelayRealTimeMinutes = 10.0f;		// How many real minutes to wait between task attempts.
	protected float mTaskDelayPlayTimeMinutes = 10.0f;		// How many minutes of play to wait between task attempts.
	
	protected int mTaskMinCoinPerFloorReward = 15;			// The minimum number of coins awarded per floor on task completion.
	protected int mTaskMaxCoinPerFloorReward = 20;			// The max number of coins awarded per floor on task completion.
	protected int mTaskMinGemReward = 2;					// The minimum number of gems awarded on task completion.
	protected int mTaskMaxGemReward = 6;					// The max number of gems awarded on task completion.
	protected float mBonusRewardMultiplier = 5;				// How much the player is paid for a bonus task.  
	protected float mTaskTimeBase = 5;						// The amount of seconds figured into the minimum time for a task.
	protected float mTaskMinTimePerFloor = 0.8f;			// The minimum amount of time to do one recent task.
	protected float mTaskMaxTimePerFloor = 1.1f;			// The maximum amount of time to do one recent task.

	public float TaskDelayPlayTimeMinutes { get { return mTaskDelayPlayTimeMinutes; } }

	private DateTime mNextTaskRealTime = DateTime.MaxValue;
	private float mNextTaskGameTime;
	
	protected enum PrincessSaveFlag {
		None			= 0,
		GameTutorial	= (1 << 0),
	}

	// Tap var.
	private GameTutorial mGameTutorial;
	private Transform mTapTransform;
	#endregion

	#region Initialization
	public void Awake() {
		// The most recent Awake replaces the static instance.
		s_instance = this;
		SetTaskDelayTimes();
	}
	
	public void OnDestroy() {
		// Destroy the tap object.
		if (mTapTransform != null) {
			Destroy(mTapTransform.gameObject);
			mTapTransform = null;
		}
		
		// Destroy the tutorial.
		if (mGameTutorial != null) {
			mGameTutorial.OnDestroy();
			mGameTutorial = null;
		}
	}

	public void StartTasks() {
		// Sets the first countdown only once. Both timers are 15 seconds (play time is kept in
		// seconds), and a loaded or running countdown is left alone.
		if (mNextTaskRealTime.Equals(DateTime.MaxValue)) {
			mNextTaskRealTime = DateTime.Now.AddSeconds(15);
			mNextTaskGameTime = 15;
		}
	} 
	#endregion
	
	#region Task State Machine
	/// <summary>
	/// A tap does nothing unless a task is Ready, so a second tap cannot start a second task.
	/// </summary>
	public void OnPlayerSelected() {
		// Princess MUST be ready if she is able to be selected.
		if (mTaskState == TaskState.Ready) {
			ChangeTaskState(TaskState.Active);
		}
	}
	
	private void ChangeTaskState(TaskState newState) {
		// Setup for the new state.
		switch (newState) {
			// The player has completed or cancelled a task.
			case TaskState.None:
				// Setup new wait times.
				mNextTaskRealTime = DateTime.Now.AddMinutes(mTaskDelayRealTimeMinutes);
				// Play time counts down in seconds of Time.deltaTime, so 10 minutes gives 600.
				mNextTaskGameTime = mTaskDelayPlayTimeMinutes * 60;
				break;
				
			// The princess has a task ready for the player.
			case TaskState.Ready:
				// Show hud and tap notification.
				ToggleIndicators(true);
					
				// Pause the Princess action controller so that the tap display disappears.
				if ((Floor)FloorManager.instance.GetLobbyFloor) {
					CitizenController princ = FloorManager.instance.GetLobbyFloor.PrincessController;
					// The thought display is paused only when it is not active, so a thought
					// already showing is not cut off.
					if (princ.Thought && !princ.Thought.Active) {
						princ.Thought.Pause = true;
					}
				}
				break;
				
			// The princess has activated a task.  Start the task.
			case TaskState.Active:
				// Remove tap notification.
				ToggleIndicators(false);
					
				// Play an emote to attract the player's attention.
				AudioManager.PlayThemeEvent("SFXTheme_Princess", "GetAttentionEmote");

				// Create and start the new task.
				mPrincessTask = new PrincessTask();
					
				// Restart princess action controller.
				if ((Floor)FloorManager.instance.GetLobbyFloor) {
					CitizenController princ = FloorManager.instance.GetLobbyFloor.PrincessController;
					if (princ.Thought) {
						princ.Thought.Pause = false;
					}
				}
				break;
		}

		// Set the new state.
		mTaskState = newState;
	}
		
	private void ToggleIndicators(bool on) {
		if (on) {
			// Activate hud icon.
			Hud.instance.AddNotification(HudNotificationManager.NotificationType.QuestReady);
	
			// Activate tap notification.
			if (mTapTransform == null) {
				GameObject newObj = GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]) as GameObject;
				if (newObj != null) {
					// Play the cute hopping animation.
					HoppingUIController hopper = newObj.GetComponent<HoppingUIController>();
					if (hopper != null) {
						hopper.SetToExclaimPoint();
					}
					
					// Make sure we have a transform ref and put it off screen.
					mTapTransform = newObj.transform;
					mTapTransform.position = kOffScreenTapPos;
				}
			}
		} else {
			// Remove icon and tap notification.
			Hud.instance.RemoveNotification(HudNotificationManager.NotificationType.QuestReady);
			if (mTapTransform != null) {
				Destroy(mTapTransform.gameObject);
				mTapTransform = null;
			}
		}
	}
	#endregion

	#region Getters
	public bool BonusEarned() {
		if (mPrincessTask != null) {
			return mPrincessTask.BonusEarned();
		}
		return false;
	}
	#endregion

	/// <summary>
	/// Only an active task with an existing PrincessTask is cancelled. In other states this does
	/// nothing.
	/// </summary>
	public void CancelTask() {
		if (mTaskState == TaskState.Active && mPrincessTask != null) {
			mPrincessTask.CancelTask();
		}
	}

	#region Update
	public void UpdatePrincess() {
		if (!PlayerData.instance[PlayerData.TutorialFlag.TutorialStarted]) {
			// Start the introductory dialogue with the princess.
			PlayerData.instance[PlayerData.TutorialFlag.TutorialStarted] = true;
			mGameTutorial = new GameTutorial(); 
		}
		
		// Update the intro tutorial.
		if (mGameTutorial != null && mGameTutorial.UpdateTutorial()) {
			mGameTutorial = null;
		}
		
		// Update the state machine.
		switch (mTaskState) {
			case TaskState.None:
				if (mNextTaskGameTime > 0) {
					mNextTaskGameTime -= Time.deltaTime;
				}

				// A gametime or realtime passes, make the task becomes ready.
				if (!mNextTaskRealTime.Equals(DateTime.MaxValue) && 
					(mNextTaskGameTime <= 0 || DateTime.Now.CompareTo(mNextTaskRealTime) > 0)) {
					
					// Can the task be created?
					if (PrincessTask.CanCreateTask()) {
						ChangeTaskState(TaskState.Ready);
					}
				}
				break;
				
			case TaskState.Ready:
				// Update the tap indicator.
				if (mTapTransform != null) {
					// The tap marker follows the princess: a world point is turned into screen
					// pixels, then into ortho-camera x and into y as a fraction of screen height.
					Vector3 targetPos = UIHelper.instance.mMainCamera.WorldToScreenPoint(kPrincessTapPos);
					targetPos.x = Utils.ScreenXToOrthoCamX(targetPos.x);
					targetPos.y = targetPos.y / Screen.height;
					targetPos.z = kTapIndicatorFloorDepth;
					
					mTapTransform.position = targetPos;
				}

				// Cancel the ready check if a task can no longer be created.
				if (!PrincessTask.CanCreateTask()) {
					ToggleIndicators(false);
					mTaskState = TaskState.None;
				}
				break;
				
			case TaskState.Active:
				// UpdateTask returning true ends the task, and the state returns to None so the
				// delays start again.
				if (mPrincessTask != null && mPrincessTask.UpdateTask()) {
					mPrincessTask = null;
					ChangeTaskState(TaskState.None);
				}
				break;
		}
	}
	#endregion

	#region SetTaskTimes
	/// <summary>
	/// A negative value restores the configured delays. Any other value sets both delays in
	/// minutes; kCheatTaskMinutes of 0.2 gives 12 seconds.
	/// </summary>
	public void SetTaskTimes(float mins) {
		if (mins < 0) {
			// Use the configured times.
			SetTaskDelayTimes();
		} else {
			mTaskDelayRealTimeMinutes = mins;
			mTaskDelayPlayTimeMinutes = mins;
		}

		// Entering None again restarts the countdown with the new delay. A Ready or Active task
		// keeps its state.
		if (mTaskState == TaskState.None) {
			// Start the countdown.
			ChangeTaskState(TaskState.None);
		}
	}
	#endregion

	#region Save/Load
	public void Save(SaveData saveData, int floorIndex) {
		// Set flags.
		int flag = 0;
		if (mGameTutorial != null) {
			flag |= (int)PrincessSaveFlag.GameTutorial;
		}
		// Keys end in the floor index, so each floor keeps its own princess values.
		PlayerPrefs.SetInt("PrincessFlag" + floorIndex, flag);
			
		if (mGameTutorial != null) {
			mGameTutorial.Save(saveData, floorIndex);
		}
		
		// Save state.
		PlayerPrefs.SetInt("PrincessTaskState" + floorIndex, (int)mTaskState);
		// DateTime.ToBinary gives a long, but PlayerPrefs stores only ints, so the value is split
		// into a high and a low 32-bit half and joined again on load.
		PlayerPrefs.SetInt("PrincessNextTaskRealTime_1of2" + floorIndex, (int)(mNextTaskRealTime.ToBinary() >> 32));
		PlayerPrefs.SetInt("PrincessNextTaskRealTime_2of2" + floorIndex, (int)(mNextTaskRealTime.ToBinary() & 0xFFFFFFFF));
		PlayerPrefs.SetFloat("PrincessNextTaskGameTime" + floorIndex, mNextTaskGameTime);
	}
	
	public void LoadFromPlayerPrefs(SaveData saveData, int floorIndex) {
		// Load flag.
		int flag = PlayerPrefs.GetInt("PrincessFlag" + floorIndex);

		if ((flag & (int)PrincessSaveFlag.GameTutorial) != 0 && !FloorManager.instance.IsVisiting) {
			mGameTutorial = new GameTutorial();
			mGameTutorial.LoadFromPlayerPrefs(saveData, floorIndex);
		}
		
		// Load state.
		TaskState tempTaskState = (TaskState) PlayerPrefs.GetInt("PrincessTaskState" + floorIndex);
		// The low half is masked with 0xFFFFFFFF so a negative int does not sign-extend over the
		// high half; for example a low half of -1 adds 0x00000000FFFFFFFF, not all ones.
		long ticks = ((long)PlayerPrefs.GetInt("PrincessNextTaskRealTime_1of2" + floorIndex) << 32) |
			(PlayerPrefs.GetInt("PrincessNextTaskRealTime_2of2" + floorIndex) & 0xFFFFFFFF);
		mNextTaskRealTime = DateTime.FromBinary(ticks);
		mNextTaskGameTime = PlayerPrefs.GetFloat("PrincessNextTaskGameTime" + floorIndex);
		
		// An active task is not restored. Entering None restarts both countdowns from the current
		// delays, replacing the times just loaded, and a fresh task is offered once they run out.
		if (tempTaskState == TaskState.Active) {
			// Trick the state machine into recreating the task.
			ChangeTaskState(TaskState.None);
		}
	}
	
	public void Load(SaveData saveData) {
		// Load.
		if ( saveData.IsVersion100 ) {
			// The older format holds no task state or timers, so after reading it the countdown is
			// started from the configured delays.
			CanadaReleaseLoad( saveData );
			ChangeTaskState( TaskState.None );
		} else {
			int flag = saveData.ReadData_Int();
			if ((flag & (int)PrincessSaveFlag.GameTutorial) != 0) {
				if (!FloorManager.instance.IsVisiting) {
					mGameTutorial = new GameTutorial();
					mGameTutorial.Load(saveData);
				} else {
					// When visiting, the tutorial is not created, but this int is still read so
					// the following fields are read from the right position in the stream.
					saveData.ReadData_Int();
				}
			}
			
			TaskState tempTaskState = (TaskState)saveData.ReadData_Int();
			mNextTaskRealTime = DateTime.FromBinary(saveData.ReadData_Long());
			mNextTaskGameTime = saveData.ReadData_Float();
			
			// Switch to active if we were active.
			if (tempTaskState == TaskState.Active) {
				// Trick the state machine into recreating the task.
				ChangeTaskState(TaskState.None);
			}
		}
	}

	/// <summary>
	/// Reads the older save format. Every branch must consume exactly the fields that version
	/// wrote, or every later read in the same stream is shifted.
	/// </summary>
	public void CanadaReleaseLoad(SaveData saveData) {
		int taskVersion = saveData.ReadData_Int();
		switch (taskVersion) {
		case 2:
			int tutorialFlag = saveData.ReadData_Int();
			switch (tutorialFlag) {
			case 1:
				// These three ints come before the tutorial data in this format and are read only
				// to skip them.
				saveData.ReadData_Int();
				saveData.ReadData_Int();
				saveData.ReadData_Int();

				mGameTutorial = new GameTutorial();
				mGameTutorial.Load(saveData);
				break;
			case 0:
				break;
			default:
				// Any other flag value is taken to be followed by three ints that are skipped, and
				// no tutorial is created.
				saveData.ReadData_Int();
				saveData.ReadData_Int();
				saveData.ReadData_Int();
				break;
			}
			break;
		case 1:
			break;
		case 0:
			// Version 0 stored one float that is skipped.
			saveData.ReadData_Float();
			break;
		}
	}
	#endregion
	
	#region Override Getters
	public bool IsInTutorial() {
		return mGameTutorial != null;
	}
	
	/// <summary>
	/// Like the getters below, a dynamic value takes priority and the field is used only when none
	/// is found.
	/// </summary>
	public int GetTaskMinCoinPerFloorReward() {
		DynamicIntInfo info = DynamicValueGrabber.instance.GetDynamicIntInfo("MinTaskCoinPerFloorReward", "IntValues");
		if (info != null) {
			return info.mValue;
		}
		return mTaskMinCoinPerFloorReward;
	}

	public int GetTaskMaxCoinPerFloorReward() {
		DynamicIntInfo info = DynamicValueGrabber.instance.GetDynamicIntInfo("MaxTaskCoinPerFloorReward", "IntValues");
		if (info != null) {
			return info.mValue;
		}
		return mTaskMaxCoinPerFloorReward;
	}

	public int GetTaskMinGemReward() {
		DynamicIntInfo info = DynamicValueGrabber.instance.GetDynamicIntInfo("MinTaskGemReward", "IntValues");
		if (info != null) {
			return info.mValue;
		}
		return mTaskMinGemReward;
	}

	public int GetTaskMaxGemReward() {
		DynamicIntInfo info = DynamicValueGrabber.instance.GetDynamicIntInfo("MaxTaskGemReward", "IntValues");
		if (info != null) {
			return info.mValue;
		}
		return mTaskMaxGemReward;
	}
	
	public float GetBonusRewardMultiplier() {
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue("BonusRewardMultiplier", "FloatValues");
		if (val != null) {
			return val.GetCurrentValue();
		}
		return mBonusRewardMultiplier;
	}
	
	public float GetTaskTimeBase() {
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue("TaskTimeBase", "FloatValues");
		if (val != null) {
			return val.GetCurrentValue();
		}
		return mTaskTimeBase;
	}
	
	public float GetTaskMinTimePerFloor() {
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue("TaskMinTimePerFloor", "FloatValues");
		if (val != null) {
			return val.GetCurrentValue();
		}
		return mTaskMinTimePerFloor;
	}
	public float GetTaskMaxTimePerFloor() {
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue("TaskMaxTimePerFloor", "FloatValues");
		if (val != null) {
			return val.GetCurrentValue();
		}
		return mTaskMaxTimePerFloor;
	}

	/// <summary>
	/// A dynamic value overrides a field only when it exists. Otherwise the value already in the
	/// field is kept, which may be one set by SetTaskTimes.
	/// </summary>
	public void SetTaskDelayTimes() {
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue("TaskDelayRealTimeMinutes", "FloatValues");
		if (val != null) {
			mTaskDelayRealTimeMinutes = val.GetCurrentValue();
		} 
		
		val = DynamicValueGrabber.instance.GetDynamicFloatValue("TaskDelayPlayTimeMinutes", "FloatValues");
		if (val != null) {
			mTaskDelayPlayTimeMinutes = val.GetCurrentValue();
		}
	}

	/// <summary>
	/// The tier is clamped to 0..9 and builds a key such as "30-40%collectibles" for tier 3. A
	/// missing value gives a multiplier of 1.
	/// </summary>
	public float GetTaskTimeCollectibleMultiplier(int percentTier) {
		percentTier = Mathf.Clamp(percentTier, 0, 9);
		DynamicFloatValue val = DynamicValueGrabber.instance.GetDynamicFloatValue(percentTier + "0-" + (percentTier + 1) + "0%collectibles", "TaskTimeMultipliers");
		if (val != null) {
			return val.GetCurrentValue();
		}
		return 1.0f;
	}
	#endregion
}
