/*
 * Tracks a floor being built toward a target floor type. Progress comes from a start time, a
 * completion time and the minutes taken off by dwarf visits. SetBuildTime starts the clock.
 * UpdateFloor polls it each frame to drive the progress meter; once the completion time passes and
 * the camera is free, it asks FloorManager to create the finished floor and destroys this one. Gem
 * hurries set the build time to zero, while an InstantBuild VIP goes through ActivateVIP and then
 * HandleDwarfConstruction, which cuts three hours. Save writes the timing state to PlayerPrefs,
 * and both load paths restore it before building the meter sprites.
 */
using System;
using System.Collections;
using UnityEngine;

public class FloorUnderConstruction : Floor
{
	/// <summary>
	/// The one-time hurry reminder is offered only on floors whose number is a multiple of this
	/// value.
	/// </summary>
	private const int kNumFloorTillFillResPR = 3;
	
	/// <summary>
	/// Total minutes set by the last SetBuildTime call; GetPercentBuilt divides by it.
	/// </summary>
	protected float mMinToBuild = 0;
	/// <summary>
	/// Minutes removed by dwarf visits, 180 per visit. GetPercentBuilt adds them to elapsed time
	/// because a visit moves the completion time but not the start time.
	/// </summary>
	protected float mMinShavedByDwarf = 0;
	protected DateTime mTimeStarted; //time when construction began
	protected DateTime mTimeCompleted; //time Construction is supposed to complete
	/// <summary>
	/// NumFloorTypes and -1 mean "not set"; GetBuiltFloorTypeColor and both load paths check for
	/// them.
	/// </summary>
	protected Floor.FloorType mBuiltFloorType = FloorType.NumFloorTypes;
	protected int mBuiltFloorIndex = -1;	
	/// <summary>
	/// A direct gem hurry clears this, so on completion the camera pans without the general dialog.
	/// </summary>
	private bool mShowGeneralCompletionDialog = true;

	private UIButton mProgressButton;
	private UIProgressBar mProgressBar;
	private SpriteText mHurryText;
	/// <summary>
	/// Seconds until the meter's time text is rebuilt; zero forces a refresh on the next in-view
	/// update.
	/// </summary>
	private float mTextUpdateTimer = 0;
	
	/// <summary>
	/// Non-null while a hurry menu is open; OnPlayerSelected opens one only when this is null, and
	/// the menu clears it through ClearHurryMenu when it exits.
	/// </summary>
	private FloorUnderConstructionMenu mFloorHurryMenu = null;
	
	private CitizenController mDwarf = null;
	/// <summary>
	/// The VIP doing an instant build; it is kept until the floor finishes or
	/// HandleDwarfConstruction sends it back through the elevator.
	/// </summary>
	private CitizenController mDwarfVIP = null;
	
	public GameObject mDwarfDustEffectPrefab = null;
	
	private const float kVIPCloseUpX = 3.15f;
	private const float kVIPCloseUpYOffset = 1.7f;
	private const float kVIPCloseUpZ = 6.2f;
	
	/// <summary>
	/// Set when the hurry reminder appears. mHurryPRTimer then counts down in UpdateFloor, and a
	/// gem hurry made while it is positive logs its cost.
	/// </summary>
	public bool mHurryPRShown = false;
	public float mHurryPRTimer = 0;

	public void SetFloorToBuildType(Floor.FloorType type, int floorIndex=-1)
	{
		mBuiltFloorType = type;
		mBuiltFloorIndex = floorIndex;
	}
	
	public Floor.FloorType GetFloorBuiltType()
	{
		return mBuiltFloorType;
	}
	
	public int GetFloorBuiltIndex()
	{
		return mBuiltFloorIndex;
	}
	
	public void ShowGeneralCompletionDialog(bool show)
	{
		mShowGeneralCompletionDialog = show;
	}

	/// <summary>
	/// Restarts the clock from now, dropping earlier progress and dwarf savings. With 0 minutes the
	/// completion time is now, so the next UpdateFloor that finds the camera free finishes the
	/// floor.
	/// </summary>
	public void SetBuildTime(float minutes)
	{
		mMinShavedByDwarf = 0;
		mMinToBuild = minutes;
		mTimeStarted = DateTime.Now;
		mTimeCompleted = mTimeStarted.AddMinutes(mMinToBuild);

		if (minutes > 0)
		{
			if (PlayerData.instance[PlayerData.TutorialFlag.SpecialFloorIntro])
			{
				if (!PlayerData.instance[PlayerData.TutorialFlag.PRHurryConstruction])
				{
					// The reminder shows at most once per player, because its flag is set here. It
					// needs the special floor intro to have been seen and a floor number that is a
					// multiple of 3.
					if (mFloorNumber % kNumFloorTillFillResPR == 0)
					{
						PlayerData.instance[PlayerData.TutorialFlag.PRHurryConstruction] = true;
						// The quoted price comes from GetHurryCost, which depends only on the time
						// left.
						Popup popup = Popup.CreatePurchaseReminderSlideInMenu(GameText.BuildString(GameText.ID.PRHurryConstructionText, GetHurryCost(GetPercentBuilt())),
																			 GameText.GetString(GameText.ID.PRHurryConstructionButton),
																			 null,
																			 OnPopup_PRHurryYes,
																			 Popup.PopupType.OKWithGeneralButton,
																			 Popup.BannerMenuType.HurryConstruction,
																			 true);

						mHurryPRShown = true;
						mHurryPRTimer = FloorManager.kPurchaseReminderTime;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Accepting the reminder builds a temporary menu and feeds it a synthetic tap, reusing its
	/// hurry path: it either pays at once or opens the currency popup. Nothing happens if a hurry
	/// menu is already open.
	/// </summary>
	public void OnPopup_PRHurryYes(Popup popup)
	{
		popup.Close();
		if (mFloorHurryMenu == null)
		{
			//Initialize the construction Menu here
			mFloorHurryMenu = new FloorUnderConstructionMenu(this);
		  
  			//Initialize the input ptr
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			
			//Show the Purchase Using Gems from the construction menu
			mFloorHurryMenu.InputDelegate_HurryButton(ref ptr);
			// Closing and clearing leaves no menu attached, so OnPlayerSelected can open a fresh
			// one later.
			mFloorHurryMenu.CloseMenu();
			ClearHurryMenu(); //Now set it to null again
		}
	}	

	/// <summary>
	/// Returns the fraction still to build, despite the name: 1 - (elapsed + shaved) / total,
	/// clamped to 0..1, or exactly 1 once the completion time has passed. Callers turn any value
	/// other than 1 into the built fraction with 1 - value. Example: total 600, 120 minutes
	/// elapsed, one dwarf visit of 180 gives 1 - 300/600 = 0.5.
	/// </summary>
	public float GetPercentBuilt()
	{
		//if the time now is greater than time the construction is complete, return 100%
		if (DateTime.Now.CompareTo(mTimeCompleted) > 0)
		{
			return 1;
		}

		TimeSpan timeSpentBuilding = DateTime.Now.Subtract(mTimeStarted);
		float percentLeft = 1 - ((float)timeSpentBuilding.TotalMinutes + mMinShavedByDwarf)/mMinToBuild;
		return Mathf.Clamp(percentLeft, 0, 1);
	}
    


	/// <summary>
	/// Minutes from now to completion, clamped so an overdue floor reports 0.
	/// </summary>
	public float GetTimeLeft()
	{
		TimeSpan timeSpentBuilding = mTimeCompleted.Subtract(DateTime.Now);
		float time = (float)timeSpentBuilding.TotalMinutes;
		if (time < 0)
		 	time = 0;
		return time;
	}
	
	/// <summary>
	/// Rounded up to whole seconds and not clamped, so the value is negative once the floor is
	/// overdue.
	/// </summary>
	private float GetTimeLeftSec()
	{
		return Mathf.Ceil((float)mTimeCompleted.Subtract(DateTime.Now).TotalSeconds);
	}

	/// <summary>
	/// One unit per started hour left, scaled by the dynamic HurryFloorConstructionModifier value
	/// when it exists (default 1); the percentBuilt argument is not used. Example: 150 minutes left
	/// with modifier 1 gives ceil(2.5) = 3. An overdue floor costs 0.
	/// </summary>
	public int GetHurryCost(float percentBuilt)
	{
		float modifier = 1.0f;
		DynamicFloatValue floatModifier = DynamicValueGrabber.instance.GetDynamicFloatValue("HurryFloorConstructionModifier", "FloatValues", -1);
		if(floatModifier != null)
		{
			modifier = floatModifier.GetCurrentValue();
		}
				
		return (Mathf.CeilToInt(GetTimeLeft()/60 * modifier));
	}

	public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details)
	{
		base.InitFloor(floorType, floorNumber, details);
		// When loading a save, Load or LoadFromPlayerPrefs builds the sprites instead, after
		// mBuiltFloorType is restored, because the meter and text are colored by that type.
		if (!SaveManager.IsLoadingSavedGame)
		{
			InitFloorSprites();
		}
		// The builder dwarf is a child of this floor and is destroyed when construction finishes.
		mDwarf = GetComponentInChildren<CitizenController>();
		if (mDwarf != null)
	        mDwarf.WanderDwarf();
	}
	
	public Color GetBuiltFloorTypeColor()
	{
		if (mBuiltFloorType == Floor.FloorType.NumFloorTypes)
			return Color.white;
		
		return FloorData.instance.GetFloorTypeColor((int)mBuiltFloorType);
	}
	
	/// <summary>
	/// Builds the status text and the progress meter, colored by the target floor type, so
	/// mBuiltFloorType must already be set. Everything is left hidden until OnInView.
	/// </summary>
	private void InitFloorSprites()
	{
		// Create the floor add-ons for the floor built type
		CreateFloorAddOns(GetFloorBuiltType());
		// Since we are under construction right now
		ToggleElevatorLights(Floor.LightState.Off);
		
  		//Set the floor type text. I use the floor type to color the text
		Color floorTypeColor = FloorData.instance.GetFloorTypeColor((int)mBuiltFloorType);
		mFloorStatusSprite.mSpriteText[1].color = floorTypeColor;
		mFloorStatusSprite.mSpriteText[1].Text = GameText.GetString(GameText.ID.FloorType9);
		mFloorStatusSprite.mSpriteText[1].Hide(true);
  
  		//Create the meter
		GameObject meterGob = Instantiate(UIHelper.instance[UIHelper.SpritePrefab.FloorUnderConstructionMeter]) as GameObject;
		mProgressButton = meterGob.GetComponent<UIButton>();
		if (((AutoSpriteControlBase)mProgressButton).spriteText != null)
		{
			((AutoSpriteControlBase)mProgressButton).spriteText.color = floorTypeColor;
		}
		mProgressBar = ((Component)mProgressButton).GetComponentInChildren<UIProgressBar>();
		mProgressBar.Color = floorTypeColor;
		
		//Find the text I need
		SpriteText[] texts = meterGob.GetComponentsInChildren<SpriteText>();
		// The meter's child named Hurry gets the localized label and is kept for show and hide.
		for(int i = 0; i < texts.Length; ++i)
		{
			if(texts[i].name == "Hurry") {
				((SpriteText)texts[i]).Text = GameText.GetString(GameText.ID.HurryQuestionMark);
				Utils.ScaleSpriteText(texts[i]);
				
				mHurryText = (SpriteText)texts[i];
			}
		}
  
  		//Set the Parent, place it correctly and configure the Widths
		((Component)mProgressButton).transform.parent = mFloorStatusSprite.mSpriteGob.transform;
		// Converts a screen X inset from the right edge by the button width × 0.8 × screen width
		// into orthographic camera units. It then subtracts the status text's X so the local
		// offset puts the meter at that point.
		float buttonRightScreen = Utils.ScreenXToOrthoCamX(Screen.width - ((SpriteRoot)mProgressButton).width*0.8f*Screen.width);
		Vector3 pos = new Vector3((buttonRightScreen - ((Component)mFloorStatusSprite.mSpriteText[0]).transform.position.x), 0, 0);
		((Component)mProgressButton).transform.localPosition = pos;
		
		SetFloorSpritesVisible(false);
	}
	
	/// <summary>
	/// Spawns a copy of the meter's time text showing how much time a dwarf visit removes. The cut
	/// is capped at 3 hours: 100 minutes left shows minus 100 minutes, while 5 hours left shows
	/// minus 3 hours.
	/// </summary>
	private void ShowTimeReduction()
	{
		if(mProgressButton != null && ((AutoSpriteControlBase)mProgressButton).spriteText != null)
		{
			GameObject go = Instantiate(((Component)((AutoSpriteControlBase)mProgressButton).spriteText).gameObject) as GameObject;
			if(go)
			{
				Transform tran = go.transform;
				tran.position = ((Component)((AutoSpriteControlBase)mProgressButton).spriteText).transform.position;
				SpriteText text = go.GetComponent<SpriteText>();
				if(text != null)
				{
					string textString;
					float timeRemaining = GetTimeLeft();
					if(timeRemaining/60 < 3)
					{
						textString = Utils.TimeToString(timeRemaining, true);
						// A leading '<' from TimeToString is dropped so the minus sign comes
						// first.
						if(textString[0] == '<')
							textString = textString.Remove(0, 1);
						textString = "-" + textString;
					}
					else
					{
						textString = "-" + Utils.TimeToString(180, true);
					}
					
					text.Text = textString;
					// Runs on FloorManager so the 3-second fade keeps going if this floor is
					// destroyed when construction finishes.
					FloorManager.instance.StartCoroutine(ConstructionTimeFade(tran, text, 3));
				}
			}
		}
	}
	
	/// <summary>
	/// As percent falls from 1 to 0 over time seconds, the text wobbles sideways through five sine
	/// cycles, sinks toward y -0.1, grows to twice its scale and fades out. The copy is destroyed
	/// at the end.
	/// </summary>
	private IEnumerator ConstructionTimeFade(Transform tran, SpriteText text, float time)
	{
		float timer = time;
		Vector3 pos = tran.position;
		float baseX = pos.x;
		
		float startY = pos.y;
		float endY = -0.1f;
		
		float startScale = tran.localScale.x;

		Color textColor = text.color;
				
		while(timer > 0)
		{
			float percent = timer/time;
			pos.x = baseX + Mathf.Sin(percent*Mathf.PI*10)*0.0025f;
			pos.y = Mathf.Lerp(endY, startY, percent);
			tran.position = pos;
			
			float scale = (2 - percent)*startScale;
			tran.localScale = new Vector3(scale, scale, scale);
			
			textColor.a = percent;
			text.SetColor(textColor);
			yield return new WaitForFixedUpdate();
			
			timer -= Time.deltaTime;
		}
		
		GameObject.Destroy(tran.gameObject);
	}

	private void SetFloorSpritesVisible(bool visible)
	{	 
		// The meter exists only after InitFloorSprites; before that, visibility calls do nothing.
		if (mProgressButton != null)
		{
			bool hide = visible == false;
			((AutoSpriteControlBase)mProgressButton).Hide(hide);
			mProgressBar.Hide(hide);
			mHurryText.Hide(hide);
		}
	}
		
	protected override void OnInView()
	{
		base.OnInView();
		SetFloorSpritesVisible(true);
	}
	protected override void OnNotInView()
	{
		base.OnNotInView();
		SetFloorSpritesVisible(false);
	}

  	public override void UpdateFloor(bool isVisible)
	{
		base.UpdateFloor(isVisible);
		
		//update the timer
		if (DateTime.Now.CompareTo(mTimeCompleted) > 0)
		{
			// Completion waits while the courtyard elevator is active or the user lacks camera
			// control, such as during the VIP close-up started by ActivateVIP, so an overdue floor
			// can stay here for several frames.
			if (FloorManager.instance.GetCourtYardFloor == null ||
			    !FloorManager.instance.GetCourtYardFloor.IsElevatorActive)
			{
				CameraScroll cameraScroll = UIHelper.instance.GetCameraScroll;
				if (cameraScroll.UserHasControl())
				{
					//Destroy the dwarf
					if (mDwarf != null) {
						GameObject.Destroy(mDwarf.gameObject);
					}
					
					// FinishFloor builds the real floor from this one's details; this object is
					// destroyed below even if nothing is returned.
					Floor floorFinished = FloorManager.instance.FinishFloor(new FloorManager.ConstructFloorDetails(this));
					if (floorFinished)
					{
						if (mFloorHurryMenu != null)
						{
							mFloorHurryMenu.CloseMenu();
						}
						
						// The instant-build VIP kept by HandleDwarfConstruction walks out into the
						// finished floor.
						if (mDwarfVIP != null)
						{
							mDwarfVIP.PassThroughFromElevator(floorFinished);
							mDwarfVIP = null;
						}

						//If the FloorManager is visiting, we need to center the camera on this floor
						if (FloorManager.instance.IsVisiting)
						{
							ProductFloor goodFloor = floorFinished as ProductFloor;
							if (goodFloor != null)
							{
								goodFloor.CameraIntroComplete = true;
							}
						}
						//Pan Camera to New Floor
						else
						{
							string description = floorFinished.GetFloorConstructionCompleteDescription();
							if (description != null)
							{
								Popup popup;
								// With the general dialog, the pan starts when that dialog is
								// dismissed; after a direct gem hurry it starts at once. In both
								// cases the description dialog ends the pan.
								if (mShowGeneralCompletionDialog)
								{
									popup = Popup.CharacterDialog(GameText.GetString(GameText.ID.ConstructionCompletedGeneral), cameraScroll.OnPopup_StartFloorPan, Popup.CharacterDialogID.Jester);
									popup.mPopupFloorParameter = floorFinished;
								}
								else
								{
									cameraScroll.StartFloorPan(floorFinished);
								}
								Popup.CharacterDialog(description, cameraScroll.OnPopup_EndFloorPan, Popup.CharacterDialogID.Jester);
                                // Once there are more than 3 floors, a finished residential floor
                                // also offers a paid move-in; the price falls back to 8 when no
                                // dynamic price exists.
                                if((floorFinished.GetFloorType == Floor.FloorType.Residential) && FloorManager.instance.GetFloorCount() > 3)
				                {
									PricingInfo pricingInfo = DynamicValueGrabber.instance.GetDynamicPricingInfo("FullMoveInPrice", "OtherPricing", -1);
									int popupDenizensCost = pricingInfo != null ? pricingInfo.GetCurrentCost() : 8;
				                    ResidentialFloor residentialFloor = floorFinished as ResidentialFloor;
									popup = Popup.CreatePurchaseReminderSlideInMenu(GameText.BuildString(GameText.ID.PRMoveInDenizens, Color.black + popupDenizensCost.ToString()),
																					     GameText.GetString(GameText.ID.PRMoveInButton),
																					     null,
																					     residentialFloor.OnPopup_CitizenFillYes,
																					     Popup.PopupType.OKWithGeneralButton,
																					     Popup.BannerMenuType.MoveInDenizens,
																						 true);
									popup.mRemainOpenAfterMenuButton = true;
								}
							}	
							// The finished-floor event is sent only when not visiting.
							GameEventHandler.FloorMsg floorMessage = new GameEventHandler.FloorMsg(GameEventHandler.MessageID.FinishedConstructingFloor, floorFinished);
							GameEventHandler.instance.HandleEvent(floorMessage);
						}
						MusicManager.instance.PlayerStinger(MusicManager.StingerID.FloorComplete);
					}

					Destroy(gameObject);
					return;
				}
			}
		}
		
		// GetPercentBuilt gives the remaining fraction, so it is flipped for the bar; a returned 1
		// stays as a full bar.
		if (mInView)
		{
			float percent = GetPercentBuilt();
			if (percent != 1)
				percent = 1 - percent;
			if(mProgressBar != null && percent != mProgressBar.Value)
	        	mProgressBar.Value = percent;
			
			mTextUpdateTimer -= Time.deltaTime;
			// The timer resets to 5 seconds only when the text actually changed, so an unchanged
			// string is checked again every frame.
			if (mTextUpdateTimer <= 0)
			{
	        	string newTimeString = Utils.TimeToString(GetTimeLeft(), true);
				if(newTimeString != mProgressButton.Text)
				{
					mProgressButton.Text = newTimeString;
					mTextUpdateTimer = 5;
				}
			}
		}
		
		if (mHurryPRTimer > 0)
		{
			mHurryPRTimer -= Time.deltaTime;
			// If the reminder window ends without a purchase, the event is logged with cost 0; a
			// gem hurry inside the window logs its cost instead.
			if (mHurryPRTimer <= 0)
			{
				CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Construction", 0, FloorManager.instance.GetFloorCount());
			}
		}
	}

	public override void GetNextEventInfo(ref int secondsTillEvent, ref string eventMessage, ref string messageType)
	{
		secondsTillEvent = (int)GetTimeLeftSec();
		eventMessage = GameText.BuildString(GameText.ID.Notification_ConstructionComplete, mFloorNumber.ToString());
		messageType = "Floor Construction Complete";
	}

	public override void OnPlayerSelected()
	{
		AudioManager.PlayUIEvent("SelectConstructionFloor");
		if (mFloorHurryMenu == null)
		{
			mFloorHurryMenu = new FloorUnderConstructionMenu(this);
			CameraScroll cameraScroll = UIHelper.instance.GetCameraScroll;
			// Camera height is (floor number - 1) × -kFloorYOffset, reached over 0.25 seconds;
			// floor 3 gives -2 × kFloorYOffset.
			cameraScroll.GoToHeight((GetFloorNumber - 1) * -FloorManager.kFloorYOffset, 0.25f);
		}
	}

	public override bool CanUseVIP(VIP.VIPAbility ability)
	{
		switch (ability)
		{
		case VIP.VIPAbility.InstantBuild:
			return true;
		}

		return base.CanUseVIP(ability);
	}

	/// <summary>
	/// An InstantBuild VIP on an unfinished floor starts the close-up with camera control disabled
	/// and is stored in mDwarfVIP; HandleDwarfConstruction later uses it and re-enables control.
	/// Any other ability, or a finished floor, falls back to the base behaviour.
	/// </summary>
	public override void ActivateVIP(CitizenController vipController)
	{
		if (vipController.Citizen.vip && vipController.Citizen.vip.Ability == VIP.VIPAbility.InstantBuild)
		{
			if (DateTime.Now.CompareTo(mTimeCompleted) < 0)
			{
				CameraScroll cameraScroll = UIHelper.instance.GetCameraScroll;
				cameraScroll.DisableUserCameraControl();
				cameraScroll.StartVIPCloseUp(this, VIP.VIPAbility.InstantBuild);
				mDwarfVIP = vipController;
				vipController.QueuePlayAnimAndWaitToFinish("workstart");
				vipController.QueuePlayAnimAndWaitToFinish("workend");
				vipController.PlayRetinaEffect();

				GameEventHandler.CitizenMsg citizenMessage = new GameEventHandler.CitizenMsg(GameEventHandler.MessageID.HeroUsedSuccessfully, vipController.Citizen);
				GameEventHandler.instance.HandleEvent(citizenMessage);
			}
			else
			{
				base.ActivateVIP(vipController);
			}
		}
		else
		{
			base.ActivateVIP(vipController);
		}
	}
	
	/// <summary>
	/// Cuts 3 hours by moving the completion time, and records 180 shaved minutes so
	/// GetPercentBuilt stays consistent. If the floor is still unfinished the VIP leaves now;
	/// otherwise it stays in mDwarfVIP for UpdateFloor to hand to the finished floor.
	/// </summary>
	public override void HandleDwarfConstruction(Citizen citizen)
	{
		if (mDwarfDustEffectPrefab)
		{
			GameObject dust = Instantiate(mDwarfDustEffectPrefab) as GameObject;
			// The dust is detached, placed at the floor's local position and destroyed after 6
			// seconds.
			dust.transform.parent = null;
			dust.transform.localPosition = transform.localPosition;
			Utils.SetParticleEmittersEnabled(dust, true);
			Destroy(dust, 6);
		}

		// Runs before the completion time moves, so it reads the time left before the cut.
		ShowTimeReduction();

		//Dwarves take 3 hours off the construction time
		mTimeCompleted = mTimeCompleted.AddHours(-3);
		mMinShavedByDwarf += 180;
		// Forces the meter text to refresh on the next in-view update.
		mTextUpdateTimer = 0;
		
		GameText.ID dialogId = GameText.ID.AdventurerFinishedConstructionPopup;
		if (DateTime.Now.CompareTo(mTimeCompleted) < 0)
		{
			mDwarfVIP.PassThroughFromElevator(this);
			mDwarfVIP = null;
			dialogId = GameText.ID.AdventurerSpedUpConstructionPopup;
		}
		Popup dialog = Popup.CharacterDialog(GameText.GetString(dialogId), null, Popup.CharacterDialogID.Dwarf);
		if (dialog != null)
		{
			dialog.mInitDelay = 2.5f;
		}

		if(mDwarf)
		{
			mDwarf.ClearAllBehaviors();
			mDwarf.QueuePlayAnimAndWaitToFinish("react");
			mDwarf.WanderDwarf();
		}

		UIHelper.instance.DoScreenShakeY(0.5f, -0.1f, 0.1f);
		// Restoring camera control lets UpdateFloor's completion branch proceed.
		UIHelper.instance.GetCameraScroll.EnableUserCameraControl();
	}
	
	public void ClearHurryMenu()
	{
		mFloorHurryMenu = null;
	}
	
	/// <summary>
	/// Each value is keyed by floor index. DateTime.ToBinary gives 64 bits but PlayerPrefs stores
	/// 32-bit ints, so each time is split into high and low halves.
	/// </summary>
	public override void Save(SaveData saveData, int floorIndex)
	{
		base.Save (saveData, floorIndex);
		
		PlayerPrefs.SetInt("FloorConstructionBuiltTypeAtFloorIndex_" + floorIndex, (int)mBuiltFloorType);
		PlayerPrefs.SetInt("FloorConstructionBuiltIndexAtFloorIndex_" + floorIndex, mBuiltFloorIndex);
		PlayerPrefs.SetFloat("FloorConstructionMinToBuildAtFloorIndex_" + floorIndex, mMinToBuild);
		PlayerPrefs.SetFloat("FloorConstructionMinShavedByDwarfAtFloorIndex_" + floorIndex, mMinShavedByDwarf);
		
		PlayerPrefs.SetInt("FloorConstructionTimeStarted_1of2_AtFloorIndex_" + floorIndex,  (int)(mTimeStarted.ToBinary() >> 32));
		PlayerPrefs.SetInt("FloorConstructionTimeStarted_2of2_AtFloorIndex_" + floorIndex,  (int)(mTimeStarted.ToBinary()));
		PlayerPrefs.SetInt("FloorConstructionTimeCompleted_1of2_AtFloorIndex_" + floorIndex,  (int)(mTimeCompleted.ToBinary() >> 32));
		PlayerPrefs.SetInt("FloorConstructionTimeCompleted_2of2_AtFloorIndex_" + floorIndex,  (int)(mTimeCompleted.ToBinary()));
	}
	
	public override void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
	{
		base.LoadFromPlayerPrefs (saveData, floorIndex);
		
		mBuiltFloorType = (Floor.FloorType)PlayerPrefs.GetInt("FloorConstructionBuiltTypeAtFloorIndex_" + floorIndex);
		mBuiltFloorIndex = PlayerPrefs.GetInt("FloorConstructionBuiltIndexAtFloorIndex_" + floorIndex);
		mMinToBuild = PlayerPrefs.GetFloat("FloorConstructionMinToBuildAtFloorIndex_" + floorIndex);	
		mMinShavedByDwarf = PlayerPrefs.GetFloat("FloorConstructionMinShavedByDwarfAtFloorIndex_" + floorIndex);
		
		// The low half is cast to uint before the OR so a negative int does not sign-extend over
		// the high half; a stored low half of -1 becomes 0xFFFFFFFF instead of setting all 64
		// bits.
		long tempInt = (((long)PlayerPrefs.GetInt("FloorConstructionTimeStarted_1of2_AtFloorIndex_" + floorIndex)) << 32) | ((uint)PlayerPrefs.GetInt("FloorConstructionTimeStarted_2of2_AtFloorIndex_" + floorIndex));
		mTimeStarted = DateTime.FromBinary(tempInt);
		tempInt = (((long)PlayerPrefs.GetInt("FloorConstructionTimeCompleted_1of2_AtFloorIndex_" + floorIndex)) << 32) | ((uint)PlayerPrefs.GetInt("FloorConstructionTimeCompleted_2of2_AtFloorIndex_" + floorIndex));
		mTimeCompleted = DateTime.FromBinary(tempInt);
		
		InitFloorSprites();
	    // Marks the target floor as built in FloorData again after a reload; skipped while the
	    // type or index is still unset.
	    if (mBuiltFloorType != Floor.FloorType.NumFloorTypes && mBuiltFloorIndex != -1)
	    {
			FloorData.instance.MarkFloorBuilt(mBuiltFloorType, mBuiltFloorIndex);
	    }
	}
	
	/// <summary>
	/// Reads the stream in a fixed order: type, index, minutes to build, minutes shaved, then the
	/// start and completion times as binary longs. The writer must use the same order.
	/// </summary>
	public override void Load(SaveData saveData)
	{
		base.Load (saveData);
		
		mBuiltFloorType = (Floor.FloorType)saveData.ReadData_Int();
		mBuiltFloorIndex = saveData.ReadData_Int();
		mMinToBuild = saveData.ReadData_Float();
		mMinShavedByDwarf = saveData.ReadData_Float();
		mTimeStarted = DateTime.FromBinary(saveData.ReadData_Long());
		mTimeCompleted = DateTime.FromBinary(saveData.ReadData_Long());
		
		InitFloorSprites();
	    if (mBuiltFloorType != Floor.FloorType.NumFloorTypes && mBuiltFloorIndex != -1)
	    {
			FloorData.instance.MarkFloorBuilt(mBuiltFloorType, mBuiltFloorIndex);
	    }
	}
}
