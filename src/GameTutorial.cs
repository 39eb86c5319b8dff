/*
 * Runs the first-play tutorial as a two-level state machine that a caller ticks once per frame
 * through UpdateTutorial: mState picks the tutorial step and mSubState the stage within it. Each
 * stage reads game state (floor count, floor types, the active menu, delivery state, keyboard
 * input) and then does one of three things: it waits, it moves the tap indicator and message
 * banner, or it sets advance, which bumps mState and resets mSubState to 0. Popups created with
 * OnMessage_OK as their callback move the substate forward when dismissed, so several steps park
 * on substate numbers that have no case. The constructor must run before the first update, and
 * OnDestroy releases the indicator and banner. Save and LoadFromPlayerPrefs persist only mState,
 * so a reload restarts the current step from substate 0.
 */
using System;
using UnityEngine;

/// <summary>
/// Plain class with no base type, so its Unity objects are created in the constructor and released
/// only through the explicit OnDestroy or the End step.
/// </summary>
public class GameTutorial
{
	/// <summary>
	/// Steps run in declaration order because advancing does mState++. UpdateTutorial's visibility
	/// block and the load-time knocker check compare states with &lt; and &gt;, and the value is
	/// stored as an int, so reordering or inserting members changes both the flow and the meaning
	/// of saved values.
	/// </summary>
	protected enum State : int
	{
		NameCastle,
		JesterIntro,
		FirstFloor,
		AssignHomeFloor,
		HurryHomeFloor,
		RecruitDenizens,
		SecondFloor,
		AssignWorkers,
		StartProject,
		CompleteProject,
		NamePrincess,
		PrincessIntro,
		End,
	}

	/// <summary>
	/// Logo object and the per-renderer copy of its material, alive only during the opening logo
	/// stages of NameCastle.
	/// </summary>
	protected GameObject mLogoGob = null;
	protected Material mLogoMat = null;
	/// <summary>
	/// Single countdown shared by all timed stages: each stage sets MaxValue, calls SetToMax, then
	/// decrements by Time.deltaTime and checks IsZero.
	/// </summary>
	protected Utils.Counter mStateCounter = new Utils.Counter(0f, 0f);
	protected CameraScroll mCameraScroll = null;
	protected PrefabSprite mPrefabSprite = null;
	protected SpriteText mMessageText = null;
	/// <summary>
	/// Seconds left during which the banner stays hidden even with no menu open. Several
	/// transitions set it to 0.25, and it counts down at the end of each update.
	/// </summary>
	protected float mHideTime = 0f;
	/// <summary>
	/// Tap indicator, placed each frame either at a tap target or at kOffScreenTapPos to hide it;
	/// destroyed once the first product sells.
	/// </summary>
	protected Transform mTapTransform = null;
	/// <summary>
	/// Menu the indicator was last aimed at; Num means none. Comparing against it lets a stage aim
	/// at a menu button once when the menu opens instead of every frame, and it tells when to
	/// restore the downward arrow.
	/// </summary>
	protected UIHelper.MenuPrefab mOpenMenu = UIHelper.MenuPrefab.Num;
	protected Transform mNameBannerTran = null;
	/// <summary>
	/// Delivery state seen on the previous RecruitDenizens update, used to detect the frame on
	/// which the state leaves CharToElevator.
	/// </summary>
	protected CourtYardFloor.DeliveryState mPrevElevatorState;
	protected State mState = State.NameCastle;
	/// <summary>
	/// Stage within the current step; reset to 0 on every advance and incremented either by the
	/// stage itself or by OnMessage_OK.
	/// </summary>
	protected int mSubState = 0;
	/// <summary>
	/// Randomly picked name, passed to the keyboard as its placeholder and used when the player
	/// submits an empty name.
	/// </summary>
	protected string mDefaultName = null;
	protected SpriteText mNameBanner = null;
	private iPhoneKeyboard mKeyboard = null;

	// static values
	protected const float kLogoShowTime = 3f;
	/// <summary>
	/// Length of the logo fade that follows kLogoShowTime; it is also the window in which already
	/// emitted logo particles die out.
	/// </summary>
	protected const float kStartDelayTime = 3f;
	/// <summary>
	/// Emitters whose maxEnergy reaches this many seconds are stopped 5 s before the logo is
	/// destroyed, so their particles can finish.
	/// </summary>
	protected const float kMaxParticleLife = 5f;
	protected const float kStartCastleViewY = 9f;
	/// <summary>
	/// Name banner y positions: it slides from kBannerStartY down to kBannerEndY over
	/// kBannerTransitionTime.
	/// </summary>
	protected const float kBannerStartY = 1.05f;
	protected const float kBannerEndY = 0.91f;
	protected const float kBannerTransitionTime = 0.5f;
	protected const float kCastleViewHeight = 5f;
	protected const float kCastleNameBannerViewTime = 1.5f;
	protected const float kTransitionToJesterTime = 2.5f;
	/// <summary>
	/// Camera heights passed to GoToHeight for the first floor, the knocking door and the second
	/// floor.
	/// </summary>
	protected const float kFirstFloorHeight = -4f;
	protected const float kKnockDoorHeight = -1f;
	protected const float kSecondFloorHeight = -9f;
	/// <summary>
	/// Fixed z depth for the tap indicator, and the x values it uses in place of a projected x for
	/// centred or left-hand floor targets.
	/// </summary>
	protected const float kTapIndicatorFloorDepth = 8.8f;
	protected const float kTapIndicatorCenterX = 0.5f;
	protected const float kTapIndicatorLeftX = 0.35f;
	/// <summary>
	/// The banner menu slides from kBannerMenuStart to kBannerMenuEnd when the jester first speaks;
	/// both share the centre x and differ only in y.
	/// </summary>
	protected readonly Vector3 kBannerMenuStart = new Vector3(kTapIndicatorCenterX, 1.13f, 1.5f);
	protected readonly Vector3 kBannerMenuEnd = new Vector3(kTapIndicatorCenterX, 0.95f, 1.5f);
	protected readonly Vector3 kJesterCamPos = new Vector3(-1.34f, -2.5f, 11f);
	protected readonly Vector3 kFirstFloorTapPos = new Vector3(0f, -5f, 0f);
	protected readonly Vector3 kKnockingDoorTapPos = new Vector3(3.24f, -1.4f, -1.7f);
	protected readonly Vector3 kSecondFloorTapPos = new Vector3(0f, -10f, 0f);
	protected readonly Vector3 kOffScreenTapPos = new Vector3(-0.5f, 0.75f, 2f);
	/// <summary>
	/// Offsets from a menu button to the indicator, scaled by MenuManager.instance.MenuScale at
	/// each use. Below pairs with kArrowUp, above with the default kArrowDown.
	/// </summary>
	protected readonly Vector3 kBelowButtonTapOffset = new Vector3(0f, -0.08f, -0.5f);
	protected readonly Vector3 kAboveButtonTapOffset = new Vector3(0f, 0.08f, -0.5f);
	/// <summary>
	/// Elevator button tap position; only its y and z are used, since x is recomputed from the
	/// screen width.
	/// </summary>
	protected readonly Vector3 kElevatorButtonTapPos = new Vector3(0.7585f, 0.35f, 4f);
	/// <summary>
	/// Camera position and rotation for the princess view; its y is also the height target in
	/// NamePrincess and End.
	/// </summary>
	protected readonly Vector3 kPrincessCamPos = new Vector3(0f, 6.5f, 10f);
	protected readonly Vector3 kPrincessCamRot = new Vector2(0f, 15f);
	/// <summary>
	/// Quaternion (0,0,1,0) is a 180 degree turn about z that flips the indicator to point up;
	/// (0,0,0,1) is the identity, its normal downward pose.
	/// </summary>
	protected readonly Quaternion kArrowUp = new Quaternion(0f, 0f, 1f, 0f);
	protected readonly Quaternion kArrowDown = new Quaternion(0f, 0f, 0f, 1f);

	/// <summary>
	/// Creates the tap indicator parked off-screen, blocks floor building until FirstFloor enables
	/// it, caches the camera scroller and builds the hidden message banner.
	/// </summary>
	public GameTutorial()
	{
		GameObject tapIndicator = (GameObject)GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.TapIndicator]);
		if (tapIndicator != null)
		{
			mTapTransform = tapIndicator.transform;
			mTapTransform.position = kOffScreenTapPos;
		}

		ConstructionPrompt constructionPrompt = FloorManager.instance.GetConstructionPrompt();
		if (constructionPrompt != null)
		{
			constructionPrompt.SetBuildingFloorsEnabled(false);
		}
		
		mCameraScroll = UIHelper.instance.GetCameraScroll;
		
		InitMessageBanner();
	}

	/// <summary>
	/// Builds the tutorial message banner from the BannerMenu prefab. It strips the prefab down to
	/// its background, the text field named Text (kept in mMessageText) and the Portrait toggle,
	/// which is set to the princess icon. The Resources path comes from the enum member name, so
	/// the prefab under Menus must share that name. It ends parked at kBannerMenuEnd and invisible;
	/// UpdateTutorial's visibility block and PrincessIntro show it later.
	/// </summary>
	private void InitMessageBanner()
	{
		string unmovingMenu = UIHelper.MenuPrefab.BannerMenu.ToString();
		string sceneMenuPrefabPath = "Menus/" + unmovingMenu;
		GameObject menuPrefab = (GameObject)Resources.Load(sceneMenuPrefabPath);
		mPrefabSprite = new PrefabSprite( menuPrefab, false );
		
		if (mPrefabSprite != null)
		{
			// disable all but the bg
			foreach (UIButton btn in mPrefabSprite.mButtons)
			{
				// Keeps only the root button, whose name carries Unity's (Clone) suffix from
				// instantiation.
				if (btn.name != "BannerMenu(Clone)")
				{
					btn.Hide(true);
				}
			}
			
			foreach (PackedSprite ps in mPrefabSprite.mPackedSprites)
			{
				ps.Hide(true);
			}
			
			foreach (SpriteText text in mPrefabSprite.mSpriteText)
			{
				if (text.name == "Text")
				{
					mMessageText = text;
					mMessageText.Text = string.Empty;
				}
				else
				{
					text.Hide(true);
				}
			}
			
			foreach (UIStateToggleBtn toggle in mPrefabSprite.mToggleButtons)
			{
				if (toggle.name == "Portrait")
				{
					toggle.SetState((int)UIHelper.BannerMenuState.PrincessIcon);
				}
				else
				{
					toggle.Hide(true);
				}
			}
			
			// stop making the starburst, but it will draw after the ShowMenu so we hide it
			string starburstKey = "MenuStarburst";
			PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref starburstKey);
			if (starburst)
			{
				mPrefabSprite.HideWithParticle(starburst, true);
			}
			
			// move the menu aside
			mPrefabSprite.mGob.transform.position = kBannerMenuEnd;
			mPrefabSprite.Visible = false;
		}
	}

	/// <summary>
	/// Releases the indicator and the banner. Each field is nulled, so the call can repeat and
	/// skips objects already released by CompleteProject or End.
	/// </summary>
	public void OnDestroy()
	{
		if (mTapTransform != null)
		{
			GameObject.Destroy(mTapTransform.gameObject);
			mTapTransform = null;
		}
		
		if (mPrefabSprite != null)
		{
			mPrefabSprite.Delete();
			mPrefabSprite = null;
		}
	}

	/// <summary>
	/// Advances the tutorial by one frame. It returns true only once, on the frame the End step
	/// finishes, and false on every other call. When a stage sets advance, the switch to the next
	/// step's substate 0 happens before the banner visibility check at the bottom.
	/// </summary>
	public bool UpdateTutorial()
	{
		bool advance = false;

		switch (mState)
		{
		// NameCastle: show the logo, fade it out, then ask for a castle name with the on-screen
		// keyboard.
		case State.NameCastle:
			switch (mSubState)
			{
			case 0:
				// The camera jumps instantly (duration 0) to the opening view, and user camera
				// control stays off until the name is entered.
				mCameraScroll.GoToHeight(kStartCastleViewY, 0f);
				mCameraScroll.DisableUserCameraControl();

				Hud.instance.SetVisible(false);

				CourtYardFloor courtYardFloor = FloorManager.instance.GetCourtYardFloor;
				Vector3 pos = Vector3.zero;
				// Parks the jester idle at the LiveWorkEntrance marker for the later intro.
				courtYardFloor.GetMarkerPosition(Marker.MarkerType.LiveWorkEntrance, ref pos);
				courtYardFloor.mJester.transform.position = pos;
				courtYardFloor.mJester.QueueIdle();

				mLogoGob = (GameObject)GameObject.Instantiate(Resources.Load("Menus/Logo", typeof(GameObject)));
				if (mLogoGob != null)
				{
					PackedSprite packedSprite = mLogoGob.GetComponentInChildren<PackedSprite>();
					if (packedSprite)
					{
						// Picks the logo animation by device language; English and any language
						// not listed get the English one.
						switch (GetDeviceLanguageSet.getLanguage())
						{
						case GetDeviceLanguageSet.Language.Chinese:
							packedSprite.DoAnim("Chinese");
							break;
						case GetDeviceLanguageSet.Language.French:
							packedSprite.DoAnim("French");
							break;
						case GetDeviceLanguageSet.Language.Italian:
							packedSprite.DoAnim("Italian");
							break;
						case GetDeviceLanguageSet.Language.German:
							packedSprite.DoAnim("German");
							break;
						case GetDeviceLanguageSet.Language.Spanish:
							packedSprite.DoAnim("Spanish");
							break;
						case GetDeviceLanguageSet.Language.Korean:
							packedSprite.DoAnim("Korean");
							break;
						case GetDeviceLanguageSet.Language.Japanese:
							packedSprite.DoAnim("Japanese");
							break;
						case GetDeviceLanguageSet.Language.English:
						default:
							packedSprite.DoAnim("English");
							break;
						}
					}
					
					Renderer renderer = mLogoGob.GetComponentInChildren<Renderer>();
					if (renderer)
					{
						// Renderer.material returns a per-renderer copy, which is why stage 2
						// destroys mLogoMat separately from the object.
						mLogoMat = renderer.material;
					}
				}
				
				mStateCounter.MaxValue = kLogoShowTime;
				mStateCounter.SetToMax();
				
				mSubState++;
				break;

			case 1:
				// Value plus kLogoShowTime is the time left before the logo is destroyed, because
				// the fade that follows also lasts 3 s. startValue holds that figure from before
				// this frame's decrement, so the long-lived emitter check fires only on the frame
				// it crosses kMaxParticleLife. Example: Value going from 2.01 to 1.99 gives 5.01 >
				// 5 and 4.99 < 5, leaving 2 s here plus the 3 s fade.
				float startValue = mStateCounter.Value + kLogoShowTime;
				mStateCounter.Decrement(Time.deltaTime);
				// Once the show time runs out, the counter is rearmed for the fade and every
				// emitter is stopped, so existing particles die out.
				if (mStateCounter.IsZero)
				{
					// still need the end value till the particle life ends
					mStateCounter.MaxValue = kStartDelayTime;
					mStateCounter.SetToMax();
					mSubState++;

					if (mLogoGob != null)
					{
						ParticleEmitter[] particles = mLogoGob.GetComponentsInChildren<ParticleEmitter>();
						foreach (ParticleEmitter ps in particles)
						{
							ps.emit = false;
						}
					}
				}
				else if (startValue > kMaxParticleLife &&
					mStateCounter.Value + kLogoShowTime < kMaxParticleLife &&
					mLogoGob != null)
				{
					ParticleEmitter[] particles = mLogoGob.GetComponentsInChildren<ParticleEmitter>();
					foreach (ParticleEmitter ps in particles)
					{
						// Only emitters whose particles can live 5 s or more stop this early;
						// shorter-lived ones keep emitting until the show time ends.
						if (ps.maxEnergy >= kMaxParticleLife)
						{
							ps.emit = false;
						}
					}
				}
				break;

			case 2:
				mStateCounter.Decrement(Time.deltaTime);
				if (mStateCounter.IsZero)
				{
					if (mLogoGob != null)
					{
						GameObject.Destroy(mLogoGob);
						mLogoGob = null;
					}
					if (mLogoMat != null)
					{
						GameObject.Destroy(mLogoMat);
						mLogoMat = null;
					}

					// The camera eases down to the castle view over 0.5 s as the name banner
					// appears.
					mCameraScroll.GoToHeight(kCastleViewHeight, kBannerTransitionTime);

					GameObject nameBanner = (GameObject)GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.NameBanner]);
					if (nameBanner != null)
					{
						mNameBannerTran = nameBanner.transform;
						Vector3 nameBannerPos = mNameBannerTran.position;
						nameBannerPos.y = kBannerEndY;
						mNameBannerTran.position = nameBannerPos;

						mNameBanner = nameBanner.GetComponent<SpriteText>();
						if (mNameBanner != null)
						{
							mNameBanner.Text = GameText.GetString(GameText.ID.EnterNameQuestCastleName);
						}
					}

					// Random.Range with int bounds excludes the upper bound, hence the + 1 so
					// CastleNameLast can be picked.
					mDefaultName = GameText.GetString((GameText.ID)UnityEngine.Random.Range((int)GameText.ID.CastleNameFirst, (int)GameText.ID.CastleNameLast + 1));

					// Menus are closed before the keyboard opens.
					MenuManager.instance.CloseAllMenus();

					iPhoneKeyboardType ttype = iPhoneKeyboardType.Default;
					mKeyboard = iPhoneKeyboard.Open("", ttype, false, false, false, false, mDefaultName);
					
					mSubState++;
				}
				else
				{
					// Fades the logo linearly: alpha is the fraction of the 3 s fade left, so 1.5
					// s left gives 0.5.
					Color color = mLogoMat.color;
					color.a = mStateCounter.Value / kStartDelayTime;
					mLogoMat.color = color;
				}
				break;
				
			case 3:
				if (mStateCounter.IsNotZero)
				{
					mStateCounter.Decrement(Time.deltaTime);
					pos = mNameBannerTran.position;
					// Slides the banner by the fraction of kBannerTransitionTime left on the
					// counter. With Value 0.25, y = 0.91 + 0.14 * 0.25 / 0.5 = 0.98, reaching 0.91
					// at zero.
					pos.y = kBannerEndY + (kBannerStartY - kBannerEndY) * mStateCounter.Value / kBannerTransitionTime;
					mNameBannerTran.position = pos;
				}

				// Live input is cut to 10 characters each frame, except for Chinese, where the
				// 8-character limit is applied only on submission.
				if (mKeyboard.text.Length > 10 && GetDeviceLanguageSet.getLanguage() != GetDeviceLanguageSet.Language.Chinese)
				{
					mKeyboard.text = mKeyboard.text.Remove(10);
				}

				// Finishes both when the player confirms and when the keyboard closes any other
				// way; empty text falls back to the default name.
				if (mKeyboard.done || !mKeyboard.active)
				{
				    if (mKeyboard.text.Length > 0)
				    {
                        int maxNameChars = 10;
						GetDeviceLanguageSet.Language language = GetDeviceLanguageSet.getLanguage();
						switch (language)
						{
						case GetDeviceLanguageSet.Language.Chinese:
							maxNameChars = 8;
							break;
						default: break;
						}
                        if (mKeyboard.text.Length > maxNameChars)
                        {
                            mKeyboard.text = mKeyboard.text.Remove(maxNameChars);
                        }
				        PlayerData.instance.CastleName = mKeyboard.text;
				    }
				    else
				    {
				        PlayerData.instance.CastleName = mDefaultName;
                    }

					// The lobby banner is refreshed so it shows the new castle name.
					LobbyFloor lobbyFloor = FloorManager.instance.GetLobbyFloor;
					if (lobbyFloor)
					{
						lobbyFloor.UpdateBannerText();
					}

                    if (mNameBanner != null)
                    {
                        GameObject.Destroy(mNameBanner.gameObject);
                        mNameBanner = null;
                        mNameBannerTran = null;
                    }
                    
					mCameraScroll.EnableUserCameraControl();
					advance = true;
				}
				break;
			}
			break;

		// JesterIntro: pan the camera up, move to the jester and play his intro, then slide in the
		// banner and show two jester popups.
		case State.JesterIntro:
			switch (mSubState)
			{
			case 0:
				mCameraScroll.DisableUserCameraControl();
				mCameraScroll.GoToHeight(kStartCastleViewY, kBannerTransitionTime);
				
				// Holds the camera at the start view for 2 s before moving to the jester.
				mStateCounter.MaxValue = 2f;
				mStateCounter.SetToMax();
				
				mSubState++;
				break;

			case 1:
				mStateCounter.Decrement(Time.deltaTime);
				if (mStateCounter.IsZero)
				{
					mSubState++;
				}
				break;

			case 2:
				mCameraScroll.EnableUserCameraControl();
				// Gives control back, then pans to the jester over 2.5 s; the counter times the
				// pan so his intro plays when the camera arrives.
				mCameraScroll.TransitionToPoint(kJesterCamPos, Vector2.zero, kTransitionToJesterTime, false);

				mStateCounter.MaxValue = kTransitionToJesterTime;
				mStateCounter.SetToMax();
				
				CourtYardFloor courtYardFloor = FloorManager.instance.GetCourtYardFloor;
				Vector3 pos = Vector3.zero;
				courtYardFloor.GetMarkerPosition(Marker.MarkerType.LiveWorkEntrance, ref pos);
				// The jester restarts one unit left of the entrance, with any queued behaviour
				// interrupted.
				courtYardFloor.mJester.transform.position = pos + Vector3.left;
				courtYardFloor.mJester.InteruptCurrBehavior();
				courtYardFloor.mJester.QueueIdle();
				
				mSubState++;
				break;
				
			case 3:
				mStateCounter.Decrement(Time.deltaTime);
				if (mStateCounter.IsZero)
				{
					CourtYardFloor floor = FloorManager.instance.GetCourtYardFloor;
					floor.mJester.PlayAnim("intro", false);
					// Queues the intro and then idle, so IsIdling in the next stage reports the
					// end of the intro.
					floor.mJester.QueueWaitForAnimToFinish("intro");
					floor.mJester.QueuePlayAnim("idle");
					mSubState++;
				}
				break;
				
			case 4:
				courtYardFloor = FloorManager.instance.GetCourtYardFloor;
				// Waits for the intro to end, pinning the jester to the Lane marker every frame
				// meanwhile; a missing jester skips the wait.
				if (courtYardFloor.mJester == null || courtYardFloor.mJester.IsIdling())
				{
					mSubState++;
				}
				else
				{
					pos = Vector3.zero;
					courtYardFloor.GetMarkerPosition(Marker.MarkerType.Lane, ref pos);
					courtYardFloor.mJester.transform.position = pos;
				}
				break;

			case 5:
				Hud.instance.SetVisible(true);
				Hud.instance.TransitionIn();
				// Slides the banner from kBannerMenuStart to kBannerMenuEnd over 1 s, using the
				// Princess instance to run the coroutine, and fills it with the first intro line.
				Princess.instance.StartCoroutine(Utils.Transition(mPrefabSprite.mGob.transform, 1f, kBannerMenuStart, kBannerMenuEnd));
				mMessageText.Text = Color.black + GameText.BuildString(GameText.ID.TutorialJesterIntro1, PlayerData.instance.CastleName);
				mStateCounter.MaxValue = 1f;
				mStateCounter.SetToMax();
				mSubState++;
				break;

			case 6:
				mStateCounter.Decrement(Time.deltaTime);
				if (mStateCounter.IsZero)
				{
					// The popup's OK moves substate 7 to 8; 7 has no case, so nothing runs while
					// the popup is open.
					Popup.CreateBannerMenu(GameText.BuildString(GameText.ID.TutorialJesterIntro1, PlayerData.instance.CastleName), null, OnMessage_OK,
                        null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false);
					mSubState++;
				}
				break;

			// Second jester line, with a leading space for Chinese and Japanese. OK moves 9 to 10,
			// which advances to FirstFloor.
			case 8:
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					Popup.CreateBannerMenu(" " + GameText.GetString(GameText.ID.TutorialJesterIntro2), null, OnMessage_OK,
						null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false);
				}
				else
				{
					Popup.CreateBannerMenu(GameText.GetString(GameText.ID.TutorialJesterIntro2), null, OnMessage_OK,
						null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false);
				}
				mSubState++;
				break;

			case 10:
				advance = true;
				break;
			}
			break;

		// FirstFloor: pan to the first floor and wait for the player to build it, guided by the
		// indicator.
		case State.FirstFloor:
			switch(mSubState)
			{
			case 0:
				// Floor building stays disabled until this 2 s pan finishes in stage 1, and only
				// then is the indicator activated.
				mCameraScroll.TransitionToPoint(new Vector3(0.475f, kFirstFloorHeight, 20f), Vector2.zero, 2f, true);
				CourtYardFloor floor = FloorManager.instance.GetCourtYardFloor;
				floor.mJester.WanderJester();
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					mMessageText.Text = Color.black + "  " + GameText.GetString(GameText.ID.TutorialFirstFloor1);
				}
				else
				{
					mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialFirstFloor1);
				}
				mSubState++;
				break;
				
			case 1:
				if (mCameraScroll.IsTransitionDone())
				{
					ConstructionPrompt constructionPrompt = FloorManager.instance.GetConstructionPrompt();
					if (constructionPrompt != null)
					{
						constructionPrompt.SetBuildingFloorsEnabled(true);
					}
					mTapTransform.gameObject.SetActiveRecursively(true);
					mSubState++;
				}
				break;

			case 2:
				// Projects the first floor point to screen pixels, divides y by Screen.height to
				// get a 0 to 1 fraction, and replaces x and z with fixed values; later steps
				// repeat the same recipe.
				Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kFirstFloorTapPos);
				target.x = kTapIndicatorCenterX;
				target.y = target.y / Screen.height;
				target.z = kTapIndicatorFloorDepth;
				mTapTransform.position = target;

				// A third floor in the count means the new floor exists. Food, Retail, Service,
				// Recreation, Creative and Special are disabled, Residential is left alone, and
				// building is blocked again.
				if (FloorManager.instance.GetFloorCount() >= 3)
				{
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Food, false);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Retail, false);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Service, false);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Recreation, false);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Creative, false);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Special, false);
					
					ConstructionPrompt constructionPrompt = FloorManager.instance.GetConstructionPrompt();
					if (constructionPrompt != null)
					{
						constructionPrompt.SetBuildingFloorsEnabled(false);
					}
					
					mTapTransform.position = kOffScreenTapPos;					
					// Keeps the banner hidden for 0.25 s after the change.
					mHideTime = 0.25f;
					advance = true;
				}
				break;
			}
			break;

		// AssignHomeFloor: guide the player to pick Residential for floor 2 through the
		// SelectFloorType menu.
		case State.AssignHomeFloor:
			switch (mSubState)
			{
			case 0:
				mCameraScroll.GoToHeight(kFirstFloorHeight, 0.25f);
				// Repeating the restrictions here also covers a load into this step, since loading
				// restarts at substate 0 without running FirstFloor.
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Food, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Retail, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Service, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Recreation, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Creative, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Special, false);
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					mMessageText.Text = Color.black + " " + GameText.GetString(GameText.ID.TutorialAssignHome1);
				}
				else
				{
					mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialAssignHome1);
				}
				mSubState++;
				break;

			case 1:
				// Floor index 2 is the floor just built. Once it turns to Construction the type
				// has been chosen, so Residential is disabled and the step advances.
				Floor parentFloor = FloorManager.instance.GetFloor(2);
				if (parentFloor && parentFloor.GetFloorType == Floor.FloorType.Construction)
				{
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Residential, false);
					mTapTransform.position = kOffScreenTapPos;
					advance = true;
				}
				else if (MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.SelectFloorType)
				{
					if (mOpenMenu != UIHelper.MenuPrefab.SelectFloorType)
					{
						mOpenMenu = UIHelper.MenuPrefab.SelectFloorType;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefab = currMenu.PrefabSprite;
							if (prefab != null)
							{
								UIButton residentialBtn = prefab.ButtonEntry("Menu5");
								if (residentialBtn != null)
								{
									mTapTransform.position = residentialBtn.transform.position + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
								}
							}
						}
					}
				}
				else if (parentFloor && parentFloor.GetFloorType == Floor.FloorType.Empty && !MenuManager.IsMenuActive())
				{
					mOpenMenu = UIHelper.MenuPrefab.Num;
					Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kFirstFloorTapPos);
					target.x = kTapIndicatorLeftX;
					target.y = target.y / Screen.height;
					target.z = kTapIndicatorFloorDepth;
					mTapTransform.position = target;
				}
				else
				{
					// Any other situation, such as a different menu being open, hides the
					// indicator.
					mTapTransform.position = kOffScreenTapPos;
				}
				break;
			}
			break;

		// HurryHomeFloor: wait for floor 2 to finish as Residential, pointing at the
		// FloorUnderConstruction menu's Button while that menu is open.
		case State.HurryHomeFloor:
			switch(mSubState)
			{
			case 0:
				mCameraScroll.GoToHeight(kFirstFloorHeight, 0.25f);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Food, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Retail, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Service, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Recreation, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Creative, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Special, false);
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					mMessageText.Text = Color.black + " " + GameText.GetString(GameText.ID.TutorialHurryHome1);
				}
				else
				{
					mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialHurryHome1);
				}
				mSubState++;
				break;

			case 1:
				Floor parentFloor = FloorManager.instance.GetFloor(2);
				if (parentFloor && parentFloor.GetFloorType == Floor.FloorType.Residential)
				{
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Residential, false);
					mTapTransform.position = kOffScreenTapPos;
					
					// Restores the downward arrow if it was flipped for the menu.
					if (mOpenMenu == UIHelper.MenuPrefab.FloorUnderConstruction)
					{
						mTapTransform.rotation = kArrowDown;
						mOpenMenu = UIHelper.MenuPrefab.Num;
					}
					
					advance = true;
				}
				else if (MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.FloorUnderConstruction)
				{
					if (mOpenMenu != UIHelper.MenuPrefab.FloorUnderConstruction)
					{
						mOpenMenu = UIHelper.MenuPrefab.FloorUnderConstruction;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefab = currMenu.PrefabSprite;
							if (prefab != null)
							{
								UIButton button = prefab.ButtonEntry("Button");
								if (button != null)
								{
									// The indicator sits below the button and is turned 180
									// degrees to point up at it.
									mTapTransform.position = button.transform.position + kBelowButtonTapOffset * MenuManager.instance.MenuScale;
									mTapTransform.rotation = kArrowUp;
								}
							}
						}
					}
					// Refreshed every frame while the menu is open, so the banner stays hidden for
					// 0.25 s after it closes.
					mHideTime = 0.25f;					
				}
				else
				{
					if (mOpenMenu == UIHelper.MenuPrefab.FloorUnderConstruction)
					{
						mTapTransform.rotation = kArrowDown;
						mOpenMenu = UIHelper.MenuPrefab.Num;
					}
					Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kFirstFloorTapPos);
					target.x = kTapIndicatorLeftX;
					target.y = target.y / Screen.height;
					target.z = kTapIndicatorFloorDepth;
					mTapTransform.position = target;
				}
				break;
			}
			break;

		// RecruitDenizens: once popups clear, guide the player through answering a knock and the
		// elevator delivery until floor 2 has a resident.
		case State.RecruitDenizens:
			switch(mSubState)
			{
			case 0:
				if (!MenuManager.IsMenuPopupActive())
				{
					mSubState++;
				}
				break;

			case 1:
				mCameraScroll.GoToHeight(kKnockDoorHeight, 0.25f);
				mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialAnswerDoor1);
				mSubState++;
				break;

			case 2:
				CourtYardFloor courtYardFloor = FloorManager.instance.GetCourtYardFloor;
				if (courtYardFloor != null)
				{
					if (courtYardFloor.GetDeliveryState() == CourtYardFloor.DeliveryState.ElevatorActive)
					{
						Vector3 elevTap = kElevatorButtonTapPos;
						// Places the indicator near the right edge: 97% of Screen.width converted
						// to camera x, minus 0.075 scaled by MenuScale. On a 1024 px screen that
						// is the camera x for pixel 993.28, less 0.075 * MenuScale.
						elevTap.x = Utils.ScreenXToOrthoCamX(Screen.width * 0.97f) - 0.075f * MenuManager.instance.MenuScale;
						mTapTransform.position = elevTap;
					}
					else if (courtYardFloor.GetDeliveryState() == CourtYardFloor.DeliveryState.DoorKnocking)
					{
						// The door target is projected, and its x is converted with
						// ScreenXToOrthoCamX instead of using the fixed x the floor targets use.
						Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kKnockingDoorTapPos);
						target.x = Utils.ScreenXToOrthoCamX(target.x);
						target.y = target.y / Screen.height;
						target.z = kTapIndicatorFloorDepth;
						mTapTransform.position = target;
					}
					else
					{
						CourtYardFloor.DeliveryState elevatorState = courtYardFloor.GetDeliveryState();
						// On the single frame the state leaves CharToElevator, shows the recruit
						// message and pushes both knocker times to float.MaxValue, so no new
						// knocker arrives.
						if (mPrevElevatorState == CourtYardFloor.DeliveryState.CharToElevator && elevatorState != CourtYardFloor.DeliveryState.CharToElevator)
						{
							mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialRecruitDenizens1);
							courtYardFloor.SetNextKnockerTimes(float.MaxValue, float.MaxValue);
						}
						mPrevElevatorState = elevatorState;
						mTapTransform.position = kOffScreenTapPos;
					}
				}
				
				Floor firstFloor = FloorManager.instance.GetFloor(2);
				if (firstFloor.NumCitizens() > 0)
				{
					Citizen citizen = firstFloor.GetCitizen(0);
					if (citizen.worker)
					{
						Worker worker = citizen.worker;
						// Gives the new resident a Food value of at least 5: a value below 5 is
						// raised to a random 5 to 9, since int Range excludes 10. Example: a start
						// of 2 with a roll of 7 adds 5.
						int startEnergy = worker[(int)Floor.FloorType.Food];
						if (startEnergy < 5)
						{
							int endEnergy = UnityEngine.Random.Range(5, 10);
							worker.mStats.IncreaseSkill((int)Floor.FloorType.Food, endEnergy - startEnergy, worker.WorkerType);
						}
						
						mMessageText.Text = string.Empty;
						// Colour values joined into the string set the floor name in white, then
						// switch back to black. The popup's OK moves substate 3 to 4, which
						// advances; 3 has no case.
						Popup.CreateBannerMenu(GameText.BuildString(
                            GameText.ID.TutorialRecruitDenizens2, citizen.worker.Name, Color.white + firstFloor.GetFloorName + Color.black),
                            null, OnMessage_OK, null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false);
					}
					
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Residential, false);
					mSubState++;
				}
				break;

			case 4:
				advance = true;
				break;
			}
			break;

		// SecondFloor: have the player build floor 3 and make it a Food floor, keeping citizen
		// menus from evicting.
		case State.SecondFloor:
			switch (mSubState)
			{
			case 0:
				mCameraScroll.GoToHeight(kSecondFloorHeight, 0.25f);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Residential, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Retail, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Service, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Recreation, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Creative, false);
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Special, false);
				// Food is the only floor type enabled for this step.
				FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Food, true);
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					mMessageText.Text = Color.black + "  " + GameText.GetString(GameText.ID.TutorialSecondFloor1);
				}
				else
				{
					mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialSecondFloor1);
				}

				ConstructionPrompt constructionPrompt = FloorManager.instance.GetConstructionPrompt();
				if (constructionPrompt != null)
				{
					constructionPrompt.SetBuildingFloorsEnabled(true);
				}
				mSubState++;
				break;

			case 1:
				// A fourth floor means the second floor has been placed; building is blocked again
				// and the banner stays hidden for 0.25 s.
				if (FloorManager.instance.GetFloorCount() >= 4)
				{
					constructionPrompt = FloorManager.instance.GetConstructionPrompt();
					if (constructionPrompt != null)
					{
						constructionPrompt.SetBuildingFloorsEnabled(false);
					}
					
					mTapTransform.position = kOffScreenTapPos;
					mHideTime = 0.25f;
					mSubState++;
				}
				else
				{
					Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kSecondFloorTapPos);
					target.x = kTapIndicatorCenterX;
					target.y = target.y / Screen.height;
					target.z = kTapIndicatorFloorDepth;
					mTapTransform.position = target;
					if (mOpenMenu == UIHelper.MenuPrefab.FloorUnderConstruction)
					{
						mTapTransform.rotation = kArrowDown;
						mOpenMenu = UIHelper.MenuPrefab.Num;
					}
				}
				// Eviction is blocked in any citizen details menu opened during this step.
				if (MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.Citizen)
				{
					BaseMenu currMenu = MenuManager.GetCurrentMenu();
					if (currMenu != null)
					{
						CitizenDetailsMenu citizenMenu = (currMenu as CitizenDetailsMenu);
						if (citizenMenu != null)
						{
							citizenMenu.DisableEvictButton();
						}
					}
				}
				break;

			case 2:
				// Aims the indicator by the active menu, then checks floor 3's type.
				UIHelper.MenuPrefab newMenu = MenuManager.GetActiveMenuType();
				switch (newMenu)
				{
				case UIHelper.MenuPrefab.SelectFloorType:
					if (mOpenMenu != UIHelper.MenuPrefab.SelectFloorType)
					{
						mOpenMenu = UIHelper.MenuPrefab.SelectFloorType;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefab = currMenu.PrefabSprite;
							if (prefab != null)
							{
								// In the type menu, the Menu0 button is the target.
								UIButton residentialBtn = prefab.ButtonEntry("Menu0");
								if (residentialBtn != null)
								{
									mTapTransform.position = residentialBtn.transform.position + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
								}
							}
						}
					}
					break;

				case UIHelper.MenuPrefab.FloorUnderConstruction:
					if (mOpenMenu != UIHelper.MenuPrefab.FloorUnderConstruction)
					{
						mOpenMenu = UIHelper.MenuPrefab.FloorUnderConstruction;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefab = currMenu.PrefabSprite;
							if (prefab != null)
							{
								UIButton button = prefab.ButtonEntry("Button");
								if (button != null)
								{
									mTapTransform.position = button.transform.position + kBelowButtonTapOffset * MenuManager.instance.MenuScale;
									mTapTransform.rotation = kArrowUp;
								}
							}
						}
					}
					mHideTime = 0.25f;
					break;
					
				// Popups, dialogs and banners hide the indicator.
				case UIHelper.MenuPrefab.Popup:
				case UIHelper.MenuPrefab.CharacterDialog:
				case UIHelper.MenuPrefab.BannerMenu:
					mTapTransform.position = kOffScreenTapPos;
					break;
					
				default:
					// The floor target returns only once the hide timer has run out and no menu is
					// open.
					if (mHideTime <= 0f && !MenuManager.IsMenuActive())
					{
						Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kSecondFloorTapPos);
						target.x = kTapIndicatorLeftX;
						target.y = target.y / Screen.height;
						target.z = kTapIndicatorFloorDepth;
						mTapTransform.position = target;
					}
					break;
				}
				
				// Any menu other than the construction one restores the arrow and clears
				// mOpenMenu.
				if (newMenu != UIHelper.MenuPrefab.FloorUnderConstruction && mOpenMenu != UIHelper.MenuPrefab.Num)
				{
					mTapTransform.rotation = kArrowDown;
					mOpenMenu = UIHelper.MenuPrefab.Num;
				}

				// Floor 3 turning Food ends the step and re-enables every type disabled above.
				Floor checkingFloor = FloorManager.instance.GetFloor(3);
				switch(checkingFloor.GetFloorType)
				{
				case Floor.FloorType.Food:
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Residential, true);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Retail, true);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Service, true);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Recreation, true);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Creative, true);
					FloorData.instance.SetFloorTypeEnabled(Floor.FloorType.Special, true);
					mTapTransform.position = kOffScreenTapPos;
					mHideTime = 0.25f;
					advance = true;
					break;

				case Floor.FloorType.Construction:
						// The second message is set only when the banner text differs from the
						// black-prefixed message.
						if (mMessageText.Text != (Color.black + GameText.GetString(GameText.ID.TutorialSecondFloor2)))
						{
							if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
								GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
							{
								mMessageText.Text = Color.black + " " + GameText.GetString(GameText.ID.TutorialSecondFloor2);
							}
							else
							{
								mMessageText.Text = Color.black + GameText.GetString(GameText.ID.TutorialSecondFloor2);
							}
						}
					break;
				}
				
				if (MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.Citizen)
				{
					BaseMenu currMenu = MenuManager.GetCurrentMenu();
					if (currMenu != null)
					{
						CitizenDetailsMenu citizenMenu = (currMenu as CitizenDetailsMenu);
						if (citizenMenu != null)
						{
							citizenMenu.DisableEvictButton();
						}
					}
				}
				break;
			}
			break;

		// AssignWorkers: lead the player from a resident on floor 2 through the Residents, Citizen
		// and Job menus until someone works on floor 3.
		case State.AssignWorkers:
			switch (mSubState)
			{
			case 0:
				if (!MenuManager.IsMenuPopupActive())
				{
					mSubState++;
				}
				break;

			case 1:
				Floor residentialFloor = FloorManager.instance.GetFloor(2);
				Floor checkingFloor = FloorManager.instance.GetFloor(3);
				// Both floor names are inserted, floor 3 in its own text colour and floor 2 in
				// white, each followed by black.
				mMessageText.Text = Color.black + GameText.BuildString(GameText.ID.TutorialAssignWorkers1, checkingFloor.FloorTextColor + checkingFloor.GetFloorName + Color.black, Color.white + residentialFloor.GetFloorName + Color.black);
				mCameraScroll.GoToHeight(kSecondFloorHeight, 0.25f);
				mSubState++;
				break;

			case 2:
				switch (MenuManager.GetActiveMenuType())
				{
				case UIHelper.MenuPrefab.Residents:
					if (mOpenMenu != UIHelper.MenuPrefab.Residents)
					{
						mOpenMenu = UIHelper.MenuPrefab.Residents;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefab = currMenu.PrefabSprite;
							if (prefab != null)
							{
								// In the Residents menu, aims above the toggle named pcit0.
								UIStateToggleBtn prefabWorkBtn = prefab.ToggleButtonEntry("pcit0");
								if (prefabWorkBtn != null)
								{
									mTapTransform.position = prefabWorkBtn.transform.position + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
								}
							}
						}
					}
					break;

				case UIHelper.MenuPrefab.Citizen:
					BaseMenu detailsMenu = MenuManager.GetCurrentMenu();
					if (detailsMenu != null)
					{
						CitizenDetailsMenu citizenMenu = (detailsMenu as CitizenDetailsMenu);
						if (citizenMenu != null)
						{
							citizenMenu.DisableEvictButton();
						}
					}
					if (mOpenMenu != UIHelper.MenuPrefab.Citizen)
					{
						mOpenMenu = UIHelper.MenuPrefab.Citizen;
						if (detailsMenu != null)
						{
							PrefabSprite prefab = detailsMenu.PrefabSprite;
							if (prefab != null)
							{
								UIButton workBtn = prefab.ButtonEntry("JobIcon");
								if (workBtn != null)
								{
									Vector3 pos = workBtn.transform.position + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
									// For the Citizen menu, drops z one unit below what the offset
									// alone gives.
									pos.z--;
									mTapTransform.position = pos;
								}
							}
						}
					}
					break;

				case UIHelper.MenuPrefab.Job:
					// The Job menu is guided only when a Citizen menu is queued behind it;
					// otherwise the indicator hides.
					if (MenuManager.IsMenuQueued(UIHelper.MenuPrefab.Citizen))
					{
						if (mOpenMenu != UIHelper.MenuPrefab.Job)
						{
							mOpenMenu = UIHelper.MenuPrefab.Job;
							BaseMenu currMenu = MenuManager.GetCurrentMenu();
							if (currMenu != null)
							{
								PrefabSprite prefab = currMenu.PrefabSprite;
								if (prefab != null)
								{
									Vector3 lobbyTap = prefab.mGob.transform.position;
									mTapTransform.position = lobbyTap + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
								}
							}
						}
					}
					else
					{
						mTapTransform.position = kOffScreenTapPos;
					}
					break;

				default:
					// With no guided menu open, the indicator points at the first floor target.
					mOpenMenu = UIHelper.MenuPrefab.Num;
					Vector3 shopTap = UIHelper.instance.mMainCamera.WorldToScreenPoint(kFirstFloorTapPos);
					shopTap.x = kTapIndicatorLeftX;
					shopTap.y = shopTap.y / Screen.height;
					shopTap.z = kTapIndicatorFloorDepth;
					mTapTransform.position = shopTap;
					break;
				}

				checkingFloor = FloorManager.instance.GetFloor(3);
				// The step ends as soon as floor 3 has any citizen, whichever menu is open.
				if (checkingFloor.NumCitizens() > 0)
				{
					mTapTransform.position = kOffScreenTapPos;
					advance = true;
				}
				break;
			}
			break;

		// StartProject: get the new worker to start floor 3's first product through the Product
		// menu's PButton0.
		case State.StartProject:
			switch(mSubState)
			{
			case 0:
				mCameraScroll.GoToHeight(kSecondFloorHeight, 0.25f);
				// Relies on floor 3 being a ProductFloor with at least one citizen, which
				// AssignWorkers waited for.
				ProductFloor productFloor = FloorManager.instance.GetFloor(3) as ProductFloor;
				Citizen citizen = productFloor.GetCitizen(0);
				mMessageText.Text = Color.black + GameText.BuildString(GameText.ID.TutorialStartProject1, citizen.Name, productFloor.FloorTextColor + productFloor.ProductManager[0].Name + Color.black);
				mSubState++;
				break;

			case 1:
				Floor floor = FloorManager.instance.GetFloor(3);
				ProductFloor checkingFloor = floor as ProductFloor;
				FloorProductManager productManager = checkingFloor.ProductManager;
				if (productManager != null)
				{
					int stockingIndex = productManager.ProductStockingIndex();
					// A stocking index below NumProducts counts as a product started: the player
					// gets 1 hard money, the arrow is reset and the step advances.
					if (stockingIndex < productManager.NumProducts())
					{
						PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Unspecified, "Tutorial", "CREDIT_IN_GAME_AWARD");
						mTapTransform.rotation = kArrowDown;
						advance = true;
					}
					else
					{
						switch (MenuManager.GetActiveMenuType())
						{
						case UIHelper.MenuPrefab.Citizen:
							BaseMenu currMenu = MenuManager.GetCurrentMenu();
							if (currMenu != null)
							{
								CitizenDetailsMenu citizenMenu = (currMenu as CitizenDetailsMenu);
								if (citizenMenu != null)
								{
									citizenMenu.DisableEvictButton();
									// Both eviction and job change are blocked in the citizen menu
									// during this step.
									citizenMenu.DisableJobButton();
								}
							}
							mTapTransform.position = kOffScreenTapPos;
							if (mOpenMenu == UIHelper.MenuPrefab.Product)
							{
								mTapTransform.rotation = kArrowDown;
								mOpenMenu = UIHelper.MenuPrefab.Num;
							}
							break;
							
						case UIHelper.MenuPrefab.Product:
							if (mOpenMenu != UIHelper.MenuPrefab.Product)
							{
								mOpenMenu = UIHelper.MenuPrefab.Product;
								currMenu = MenuManager.GetCurrentMenu();
								if (currMenu != null)
								{
									PrefabSprite prefabSprite = currMenu.PrefabSprite;
									if (prefabSprite != null)
									{
										UIButton buyBtn = prefabSprite.ButtonEntry("PButton0");
										if (buyBtn != null)
										{
											mTapTransform.position = buyBtn.transform.position + kBelowButtonTapOffset * MenuManager.instance.MenuScale;
											mTapTransform.rotation = kArrowUp;
										}
									}
								}
							}
							break;
							
						default:
							Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kSecondFloorTapPos);
							target.x = kTapIndicatorLeftX;
							target.y = target.y / Screen.height;
							target.z = kTapIndicatorFloorDepth;
							mTapTransform.position = target;
							
							if (mOpenMenu == UIHelper.MenuPrefab.Product)
							{
								mTapTransform.rotation = kArrowDown;
								mOpenMenu = UIHelper.MenuPrefab.Num;
							}
							break;
						}
					}
				}
				break;
			}
			break;

		// CompleteProject: have the player hurry the product through the ProductStocking menu,
		// then wait for it to sell.
		case State.CompleteProject:
			switch (mSubState)
			{
			case 0:
				ProductFloor productFloor = FloorManager.instance.GetFloor(3) as ProductFloor;
				if (productFloor != null)
				{
					FloorProductManager productManager = productFloor.ProductManager;
					if (productManager != null)
					{
						if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
							GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
						{
							mMessageText.Text = Color.black + " " + GameText.BuildString(GameText.ID.TutorialCompleteProject1, productFloor.FloorTextColor + productManager[0].Name + Color.black);
						}
						else
						{
							mMessageText.Text = Color.black + GameText.BuildString(GameText.ID.TutorialCompleteProject1, productFloor.FloorTextColor + productManager[0].Name + Color.black);
						}
					}
				}
				mCameraScroll.GoToHeight(kSecondFloorHeight, 0.25f);
				mSubState++;
				break;
				
			case 1:
				if (MenuManager.GetActiveMenuType() == UIHelper.MenuPrefab.ProductStocking)
				{
					// Aims above HurryButton once when ProductStocking opens; otherwise the
					// indicator points at floor 3.
					if (mOpenMenu != UIHelper.MenuPrefab.ProductStocking)
					{
						mOpenMenu = UIHelper.MenuPrefab.ProductStocking;
						BaseMenu currMenu = MenuManager.GetCurrentMenu();
						if (currMenu != null)
						{
							PrefabSprite prefabSprite = currMenu.PrefabSprite;
							if (prefabSprite != null)
							{
								UIButton hurryBtn = prefabSprite.ButtonEntry("HurryButton");
								if (hurryBtn != null)
								{
									mTapTransform.position = hurryBtn.transform.position + kAboveButtonTapOffset * MenuManager.instance.MenuScale;
								}
							}
						}
					}
				}
				else
				{
					mOpenMenu = UIHelper.MenuPrefab.Num;
					Vector3 target = UIHelper.instance.mMainCamera.WorldToScreenPoint(kSecondFloorTapPos);
					target.x = kTapIndicatorLeftX;
					target.y = target.y / Screen.height;
					target.z = kTapIndicatorFloorDepth;
					mTapTransform.position = target;
				}

				Floor checkingFloor = FloorManager.instance.GetFloor(3);
				
				productFloor = checkingFloor as ProductFloor;
				if (productFloor != null)
				{
					FloorProductManager productManager = productFloor.ProductManager;
					if (productManager != null)
					{
						// A stocked index of 0 means the first product is stocked, so menus close
						// and the next message appears.
						if (productManager.ProductStockedIndex() == 0)
						{
							MenuManager.instance.CloseAllMenus();
							mMessageText.Text = GameText.BuildString(GameText.ID.TutorialCompleteProject2, productFloor.FloorTextColor + productManager[0].Name + Color.black);
							mSubState++;
						}
					}
				}
				break;
				
			case 2:
				// Keeps pointing at floor 3 every frame until a sale starts.
				Vector3 sellTap = UIHelper.instance.mMainCamera.WorldToScreenPoint(kSecondFloorTapPos);
				sellTap.x = kTapIndicatorLeftX;
				sellTap.y = sellTap.y / Screen.height;
				sellTap.z = kTapIndicatorFloorDepth;
				mTapTransform.position = sellTap;
				
				productFloor = FloorManager.instance.GetFloor(3) as ProductFloor;
				if (productFloor != null)
				{
					FloorProductManager productManager = productFloor.ProductManager;
					if (productManager != null)
					{
						// Once any product is selling, the indicator is destroyed; no later step
						// uses it.
						if (productManager.IsAnyProductSelling())
						{
							GameObject.Destroy(mTapTransform.gameObject);
							mTapTransform = null;
							advance = true;
						}
					}
				}
				break;
			}
			break;

		// NamePrincess: a jester popup, a camera move to the princess, then the same naming flow
		// as the castle.
		case State.NamePrincess:
			switch (mSubState)
			{
			case 0:
				if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Chinese ||
					GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.Japanese)
				{
					Popup.CreateBannerMenu(" " + GameText.GetString(GameText.ID.NamePrincessPeasantIntro), null, OnMessage_OK,
						null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false); //jester
				}
				else
				{
					Popup.CreateBannerMenu(GameText.GetString(GameText.ID.NamePrincessPeasantIntro), null, OnMessage_OK,
						null, Popup.PopupType.YesNo, Popup.BannerMenuType.Jester, false); //jester
				}
				// OK on the popup moves substate 1 to 2.
				mSubState++;
				break;
				
			case 2:
				// Raises the camera to the princess height of 6.5 over 0.5 s; the next stage waits
				// for user control before the 2 s move.
				mCameraScroll.GoToHeight(kPrincessCamPos.y, 0.5f);
				mSubState++;
				break;

			case 3:
				if (mCameraScroll.UserHasControl())
				{
					mCameraScroll.TransitionToPoint(kPrincessCamPos, kPrincessCamRot, 2f, false);
					mSubState++;
				}
				break;

			case 4:
				if (mCameraScroll.IsTransitionDone())
				{
					GameObject nameBanner = (GameObject)GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.NameBanner]);
					if (nameBanner != null)
					{
						mNameBannerTran = nameBanner.transform;
						Vector3 nameBannerPos = mNameBannerTran.position;
						nameBannerPos.y = kBannerEndY;
						mNameBannerTran.position = nameBannerPos;

						mNameBanner = nameBanner.GetComponent<SpriteText>();
						if (mNameBanner != null)
						{
							mNameBanner.Text = GameText.GetString(GameText.ID.EnterNameQuestPrincessName);
						}
					}

					// As with the castle name, the + 1 makes PrincessNameLast reachable.
					mDefaultName = GameText.GetString((GameText.ID)UnityEngine.Random.Range((int)GameText.ID.PrincessNameFirst, (int)GameText.ID.PrincessNameLast + 1));

					MenuManager.instance.CloseAllMenus();

					iPhoneKeyboardType ttype = iPhoneKeyboardType.Default;
					mKeyboard = iPhoneKeyboard.Open("", ttype, false, false, false, false, mDefaultName);

					mSubState++;
				}
				break;

			case 5:
				if (mStateCounter.IsNotZero)
				{
					mStateCounter.Decrement(Time.deltaTime);
					Vector3 pos = mNameBannerTran.position;
					pos.y = kBannerEndY + (kBannerStartY - kBannerEndY) * mStateCounter.Value / kBannerTransitionTime;
					mNameBannerTran.position = pos;
				}

				// Same length limits as the castle name: 10 characters while typing except in
				// Chinese, and 8 for Chinese on submission.
				if (mKeyboard.text.Length > 10 && GetDeviceLanguageSet.getLanguage() != GetDeviceLanguageSet.Language.Chinese)
				{
					mKeyboard.text = mKeyboard.text.Remove(10);
				}

				if (mKeyboard.done || !mKeyboard.active)
				{
				    if (mKeyboard.text.Length > 0)
				    {
                        int maxNameChars = 10;
						GetDeviceLanguageSet.Language language = GetDeviceLanguageSet.getLanguage();
						switch (language)
						{
						case GetDeviceLanguageSet.Language.Chinese:
							maxNameChars = 8;
							break;
						default: break;
						}
                        if (mKeyboard.text.Length > maxNameChars)
                        {
                            mKeyboard.text = mKeyboard.text.Remove(maxNameChars);
                        }
				        PlayerData.instance.PrincessName = mKeyboard.text;
				    }
				    else
				    {
				        PlayerData.instance.PrincessName = mDefaultName;
				    }

                    if (mNameBanner != null)
                    {
                        GameObject.Destroy(mNameBanner.gameObject);
                        mNameBanner = null;
                        mNameBannerTran = null;
                    }
                    
					// The lobby banner is refreshed after the princess name is stored.
					LobbyFloor lobbyFloor = FloorManager.instance.GetLobbyFloor;
					if (lobbyFloor)
					{
						lobbyFloor.UpdateBannerText();
					}

				    advance = true;
				}
				break;
			}
			break;

		// PrincessIntro: three princess popups, the first two waiting on OK, then the starting
		// currency grant.
		case State.PrincessIntro:
			switch(mSubState)
			{
			case 0:
				// Snaps the camera to the princess view with a zero duration.
				mCameraScroll.TransitionToPoint(kPrincessCamPos, kPrincessCamRot, 0f, false);

				Popup popupMenu = Popup.CreateBannerMenu(GameText.BuildString(GameText.ID.NamePrincessPrincessIntro, PlayerData.instance.PrincessName), null, OnMessage_OK,
					null, Popup.PopupType.YesNo, Popup.BannerMenuType.Princess, false);
				popupMenu.mPopupSoundTheme = "SFXTheme_Princess";
				popupMenu.mPopupSoundEvent = "GetAttentionEmote";
				// The banner is shown again with empty text and the portrait switched to the emote
				// state.
				mPrefabSprite.Visible = true;
				mMessageText.Text = string.Empty;
				UIStateToggleBtn icon = mPrefabSprite.ToggleButtonEntry("Portrait");
				if (icon)
				{
					icon.SetState((int)UIHelper.BannerMenuState.PrincessEmote);
				}
				// OK moves substate 1 to 2 and, after the next popup, 3 to 4.
				mSubState++;
				break;

			case 2:
				Popup.CreateBannerMenu(GameText.GetString(GameText.ID.NamePrincessTaskIntro), null, OnMessage_OK,
                    null, Popup.PopupType.YesNo, Popup.BannerMenuType.Princess, false);
				mSubState++;
				break;

			case 4:
				// Starting gems default to 5 unless the dynamic value StartingGems is found. The
				// amount is both shown and granted, and the step advances without waiting for OK.
				int hardMoneyAmount = 5;
				DynamicIntInfo startingHardMoney = DynamicValueGrabber.instance.GetDynamicIntInfo(
					"StartingGems", "IntValues", -1);
				if (startingHardMoney != null)
				{
					hardMoneyAmount = startingHardMoney.mValue;
				}
				Popup.CreateBannerMenu(GameText.BuildString(GameText.ID.NamePrincessPeasantExit, hardMoneyAmount), null, OnMessage_OK,
					null, Popup.PopupType.YesNo, Popup.BannerMenuType.Princess, false);
				PlayerData.instance.AddHardMoney(hardMoneyAmount, PlayerData.HardMoneySource.Unspecified, "Post-tutorial initial currency", "CREDIT_NEW_PLAYER_CURRENCY");
				advance = true;
				break;
			}
			break;

		// End: restore regular play and report that the tutorial is finished.
		case State.End:
			switch (mSubState)
			{
			case 0:
				// now start up the regular game
				FloorManager.instance.GetCourtYardFloor.SetNextKnockerTimes(5f, 10f);
				ConstructionPrompt constructionPrompt = FloorManager.instance.GetConstructionPrompt();
				if (constructionPrompt != null)
				{
					constructionPrompt.SetBuildingFloorsEnabled(true);
				}

				// The banner is released here, and the visibility block below skips once
				// mPrefabSprite is null.
				mMessageText = null;
				if (mPrefabSprite != null)
				{
					mPrefabSprite.Delete();
					mPrefabSprite = null;
				}

				// Broadcasts FinishedInitialTutorial, then pans the camera out over 1 s.
				GameEventHandler.GameMessageBase msg = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.FinishedInitialTutorial);
				GameEventHandler.instance.HandleEvent(msg);

				mCameraScroll.TransitionToPoint(new Vector3(0.475f, kPrincessCamPos.y, 20f), Vector2.zero, 1f, true);
				return true;
			}
			break;
		}

		// Advancing moves to the next step in enum order and restarts at its substate 0.
		if (advance)
		{
			mState++;
			mSubState = 0;
		}

		// When the Jester is off screen, make invisible, but keep hit detection
		// Show the tutorial tap during this time
		if (mPrefabSprite != null && mState > State.JesterIntro && mState < State.PrincessIntro)
		{
			// The timer only counts down here, stopping at or just below zero.
			if (mHideTime > 0f)
			{
				mHideTime -= Time.deltaTime;
			}
			
			// Applies from FirstFloor through NamePrincess. The banner hides while the timer runs,
			// while a menu is open, or in NamePrincess, except that it always shows from substate
			// 3 on in RecruitDenizens and at substate 0 of SecondFloor. Example: SecondFloor
			// substate 0 with a menu open makes the last clause false, so the banner shows.
			if ((mHideTime > 0f || MenuManager.IsMenuActive() || mState == State.NamePrincess) &&
				(mState != State.RecruitDenizens || mSubState < 3) && (mState != State.SecondFloor || mSubState > 0))
			{
				mPrefabSprite.Visible = false;
			}
			else
			{
				mPrefabSprite.Visible = true;
			}
		}

        return false;
	}

	/// <summary>
	/// Callback for every tutorial popup; bumping the substate is what moves the steps parked on
	/// popup substates forward.
	/// </summary>
	public void OnMessage_OK(Popup popup)
	{
		mSubState++;
	}

    /// <summary>
    /// Only mState is written, under a key suffixed with floorIndex; the substate is never saved.
    /// </summary>
    public void Save(SaveData saveData, int floorIndex)
    {
        PlayerPrefs.SetInt("TutorialState" + floorIndex, (int)mState);
	}
    
    public void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
    {
        // GetInt returns 0 for a missing key, which is NameCastle. Loading restarts the step at
        // substate 0, so its setup stage runs again.
        mState = (State)PlayerPrefs.GetInt("TutorialState" + floorIndex);
        mSubState = 0;

        // The range covers SecondFloor through PrincessIntro.
        if (mState > State.RecruitDenizens && mState < State.End)
        {
            // stop new knockers so they don't break the tutorial instructions
            FloorManager.instance.GetCourtYardFloor.SetNextKnockerTimes(float.MaxValue, float.MaxValue);
        }
    }


	#region To Be Deprecated

	/// <summary>
	/// Reads the step from saveData instead of PlayerPrefs, with the same substate reset and
	/// knocker handling.
	/// </summary>
	public void Load(SaveData saveData)
	{
		mState = (State)saveData.ReadData_Int();
		mSubState = 0;
        if (mState > State.RecruitDenizens && mState < State.End)
        {
            // stop new knockers so they don't break the tutorial instructions
            FloorManager.instance.GetCourtYardFloor.SetNextKnockerTimes(float.MaxValue, float.MaxValue);
        }
	}

	#endregion
}
