using UnityEngine;
using System.IO;

/// <summary>
/// Menu that saves progress to cloud storage or restores it. Every transition goes through
/// SetState, which ignores a request for the state already current.
/// </summary>
public class ICloudMenu : BaseMenu
{
	private enum State
	{
		None = 0,

		SaveToCloudConfirm,
		SaveToCloud,
		SaveToCloudComplete,

		LoadFromCloudConfirm,
		LoadFromCloudFileVerify,
		LoadFromCloud,
		LoadFromCloudLoadDungeon,
		LoadFromCloudSuccess,
		LoadFromCloudFailed,
		LoadFromCloudTimedOut,

		Num
	}
	
	// Members
	private State mState = State.None;
	private string mCloudSavePath = null;

	// Check for cloud load timeout
	private float mCloudLoadTimer;
	/// <summary>
	/// Seconds allowed for the cloud file load before the menu gives up and reports storage
	/// unavailable.
	/// </summary>
	private const float kCloudLoadTimer = 10.0f;

	public ICloudMenu() : base(UIHelper.MenuPrefab.ICloud)
	{
		// Setup all the text
		mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.ICloud_Menu));
		mPrefabSprite.SetText("LoadText", GameText.GetString(GameText.ID.ICloud_LoadBtn));
		mPrefabSprite.SetText("SaveText", GameText.GetString(GameText.ID.ICloud_SaveBtn));

		// Setup a couple of button callbacks
		mPrefabSprite.SetInputDelegate("LoadButton", InputDelegate_LoadButton);
		mPrefabSprite.SetInputDelegate("SaveButton", InputDelegate_SaveButton);
	}

	// Update
	public override void Update()
	{
		base.Update();

		// Is there a timer activated?
		if(mState == State.LoadFromCloud && mCloudLoadTimer != 0.0f)
		{
			// A timer of exactly zero means no load is being timed, so it is only counted down
			// while in LoadFromCloud.
			mCloudLoadTimer -= Time.deltaTime;
			if(mCloudLoadTimer <= 0.0f)
			{
				// Set to invalid but don't allow any more Updates to change this
				mCloudLoadTimer = 0.0f;

				// Timed out
				SetState(State.LoadFromCloudTimedOut);
			}
		}
	}

	// Set the state
	private void SetState(State newState)
	{
		// Entry actions run only on a real change; re-entering the current state does nothing
		// unless mState is reset first.
		if(mState != newState)
		{
			// The state is stored before the entry actions, so a request that reports back during
			// them sees the new state, and any state its callback moves to is kept.
			mState = newState;

			// Handle entry into a state
			switch(newState)
			{
				case State.None:
					EnableLoadingMessage(false);
					EnableExitButton(true);
					break;

				case State.SaveToCloudConfirm:
					// Query for cloud availability
					bool avail = FileManager.CheckCloudStorageAvailability();

					// Confirm to save or otherwise
					if(avail)Popup.CreateYesNo( GameText.GetString(GameText.ID.ICloud_SaveGame),
												OnPopupYes_SaveToCloud,
												OnPopupNo_ResetState);
					else Popup.CreateOK(GameText.GetString(GameText.ID.ICloud_Not_Available),
										OnPopupNo_ResetState);
					break;

				case State.SaveToCloud:
					// Save and reset when complete
					EnableExitButton(false);
					// The callback must be registered before AutoSave starts, or a save that
					// finishes at once would never move the menu to SaveToCloudComplete.
					SaveManager.SetICloudSaveCompleteCallback(iCloudSaveCompleteCallback);
					SaveManager.AutoSave(false);
					break;

				case State.SaveToCloudComplete:
					Popup.CreateOK(GameText.GetString(GameText.ID.ICloud_SaveGameComplete),
										OnPopupNo_ResetState);
					EnableExitButton(true);
					break;

				case State.LoadFromCloudConfirm:
					// Query for cloud availability
					bool avail2 = FileManager.CheckCloudStorageAvailability();

					// Confirm to load or otherwise
					if(avail2)Popup.CreateYesNo(GameText.GetString(GameText.ID.RestoreSaveFromICloud),
												OnPopupYes_LoadFromCloud,
												OnPopupNo_ResetState);
					else Popup.CreateOK(GameText.GetString(GameText.ID.ICloud_Not_Available),
										OnPopupNo_ResetState);
					break;

				case State.LoadFromCloudFileVerify:
					// Block out everything
					EnableLoadingMessage(true);
					EnableExitButton(false);

					// Look for save game
					FileManager.FindFilePathInCloud("autosave",  iCloudFindFileResultCallback);
					break;

				case State.LoadFromCloud:
					// Get the file now
					FileManager.LoadFile(mCloudSavePath, iCloudLoadFileResultCallback);
					// The timer starts after the load request, so a load that reports back and
					// changes state during LoadFile leaves a timer that Update no longer counts
					// down.
					mCloudLoadTimer = kCloudLoadTimer;
					break;

				case State.LoadFromCloudLoadDungeon:
					// Load current dungeon then go to an error or success message
					FloorManager.instance.ResetDungeon(true, OnLoadDungeonComplete);
					break;

				case State.LoadFromCloudSuccess:
					Popup.CreateOK(GameText.GetString(GameText.ID.RestoredSaveFromICloud),
										OnPopupNo_ResetState);
					break;

				// Offers a retry; Yes goes back through OnPopupYes_LoadFromCloud to search for the
				// file again.
				case State.LoadFromCloudFailed:
					EnableLoadingMessage(false);
					Popup.CreateYesNo(GameText.GetString(GameText.ID.FailedToRestoreSaveFromICloud),
										OnPopupYes_LoadFromCloud,
										OnPopupNo_ResetState);
					break;
					
				case State.LoadFromCloudTimedOut:
					EnableLoadingMessage(false);
					Popup.CreateOK(GameText.GetString(GameText.ID.ICloud_Not_Available),
										OnPopupNo_ResetState);
					break;
			}
		}
	}

	// Show/Hide the loading message
	private void EnableLoadingMessage(bool enabled)
	{
		Main.instance.SetLoadingPopupEnabled(enabled);
		Main.instance.SetOverlayEnabled(enabled);
	}

	// Show/Hide the back button
	private void EnableExitButton(bool enabled)
	{
		// Hiding rather than disabling the exit button keeps the player from leaving while a save
		// or load is in progress.
		UIButton exitButton = mPrefabSprite.ButtonEntry("Exit");
		exitButton.Hide(!enabled);
	}
	
	// Pop Up Yes/No pressed
	private void OnPopupNo_ResetState(Popup popup)
	{ 
		SetState(State.None);
	}

	// Pop Up Yes/No pressed
	private void OnPopupYes_SaveToCloud(Popup popup)
	{ 
		SetState(State.SaveToCloud);
	}

	// Pop Up Yes/No pressed
	private void OnPopupYes_LoadFromCloud(Popup popup)
	{
		// Force state update here
		mState = State.None;
		SetState(State.LoadFromCloudFileVerify);
	}

	// Cloud save completed, called
	private void iCloudSaveCompleteCallback()
	{
		SetState(State.SaveToCloudComplete);
	}

	// Find File complete results
	private void iCloudFindFileResultCallback(FileData fileData)
	{
		// A null result and a missing file are treated the same: the player is offered a retry.
		if(fileData != null && fileData.Exists)
		{
			// Store this now
			mCloudSavePath = fileData.Path;

			// Start the load process
			SetState(State.LoadFromCloud);
		}
		else
		{
			// File not found
			EnableLoadingMessage(false);
			Popup.CreateYesNo(GameText.GetString(GameText.ID.FailedToRestoreSaveFromICloud),
								OnPopupYes_LoadFromCloud,
								OnPopupNo_ResetState);
		}
	}

	// Load File complete results
	private void iCloudLoadFileResultCallback(FileData fileData)
	{
		// Timed out? Bail
		if(mState != State.LoadFromCloud)return;

		// Data found
		if(fileData.Exists && fileData.Data != null && fileData.Data.Length > 0)
		{
			// reset any existing auto save
			SaveManager.ClearScheduledAutoSave();

			// write autosave file
			using(FileStream fs = new FileStream(SaveManager.AutoSavePath, FileMode.Create, FileAccess.Write))
			{
				fs.Write(fileData.Data, 0, fileData.Data.Length);
			}

			// start load dungeon operation
			SetState(State.LoadFromCloudLoadDungeon);
		}
		else
		{
			// File couldn't be loaded for some reason
			SetState(State.LoadFromCloudFailed);
		}
	}

	// OnLoadDungeonComplete
	private void OnLoadDungeonComplete(int state)
	{
		// A result of 0 closes every menu at once without the success popup; any other value shows
		// the restored-save message.
		if(state == 0)
		{
			// Done
			EnableLoadingMessage(false);
			MenuManager.instance.CloseAllMenus();
		}
		else SetState(State.LoadFromCloudSuccess);
	}

	// Button Callback: LoadButton
	private void InputDelegate_LoadButton(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Select");
			SetState(State.LoadFromCloudConfirm);
		}
	}
	
	// Button Callback: SaveButton
	private void InputDelegate_SaveButton(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Select");
			SetState(State.SaveToCloudConfirm);
		}
	}
}
