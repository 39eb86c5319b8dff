/*
 * Runs the settings screen: music and sound volume sliders with mute buttons, a notifications
 * toggle, and entries for legal info, credits and a game reset. Each button stores its ButtonType
 * in Data, and one tap handler switches on it. Slider index 0 is music and index 1 is sound, which
 * matches the Music and Sound enum values, so UpdateVolume can index both arrays with the same
 * type. Volumes are recorded when the menu opens, and on close only changes that cross zero are
 * reported as on/off game events.
 */
using System;
using UnityEngine;

public class SettingsMenu : BaseMenu
{
	public SettingsMenu() : base(UIHelper.MenuPrefab.Settings)
	{
		for (SettingsMenu.ButtonType buttonType = SettingsMenu.ButtonType.Music; buttonType < SettingsMenu.ButtonType.Num; buttonType++)
		{
			// Buttons are found by the enum member's name, so the prefab needs one button per
			// ButtonType named exactly like it.
			this.mButtons[(int)buttonType] = this.mPrefabSprite.ButtonEntry(buttonType.ToString());
			this.mButtons[(int)buttonType].Data = (int)buttonType;
			this.mButtons[(int)buttonType].SetInputDelegate(new EZInputDelegate(this.InputDelegate_MenuButton));
		}
		// These starting volumes are compared against the final volumes in CloseMenu.
		this.mStartingMusicVolume = AudioManager.instance.MusicVolume;
		this.mStartingSFXVolume = AudioManager.instance.SFXVolume;
		this.mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.MM_Settings));
		this.mPrefabSprite.SetText("MusicText", GameText.GetString(GameText.ID.SM_MusicVolume));
		this.mPrefabSprite.SetText("SoundText", GameText.GetString(GameText.ID.SM_SoundVolume));
		this.mPrefabSprite.SetText("NotificationsText", GameText.GetString(GameText.ID.SM_Notifications));
		this.mPrefabSprite.SetText("LegalText", GameText.GetString(GameText.ID.SM_About));
		this.mPrefabSprite.SetText("CreditsText", GameText.GetString(GameText.ID.SM_Credits));
		this.mButtons[(int)SettingsMenu.ButtonType.ResetButton].Text = GameText.GetString(GameText.ID.SM_ResetGame);
		Utils.ScaleSpriteText(this.mButtons[(int)SettingsMenu.ButtonType.ResetButton].spriteText);
		this.mButtons[(int)SettingsMenu.ButtonType.ICloudButton].Text = GameText.GetString(GameText.ID.SM_ICloud);
		this.UpdateNotifications(PlayerData.instance.AllowNotifications);
		this.mSlider = this.mPrefabSprite.mGob.GetComponentsInChildren<UISlider>();
		// Slider setup runs only when exactly two sliders exist, because the code maps index 0 to
		// music and index 1 to sound.
		if (this.mSlider.Length == 2)
		{
			this.mSlider[0].Start();
			this.UpdateVolume(SettingsMenu.ButtonType.Music, AudioManager.instance.MusicVolume, true);
			this.mSlider[0].SetValueChangedDelegate(new EZValueChangedDelegate(this.InputDelegate_Slider));
			this.mSlider[1].Start();
			this.UpdateVolume(SettingsMenu.ButtonType.Sound, AudioManager.instance.SFXVolume, true);
			this.mSlider[1].SetValueChangedDelegate(new EZValueChangedDelegate(this.InputDelegate_Slider));
			this.mSlider[1].SetInputDelegate(new EZInputDelegate(this.InputDelegate_SFXButton));
		}
		// The cloud button is removed and the reset button is recentred on the menu's x to fill
		// the space.
		UnityEngine.Object.Destroy(this.mButtons[(int)SettingsMenu.ButtonType.ICloudButton].gameObject);
		UIButton resetButton = this.mButtons[(int)SettingsMenu.ButtonType.ResetButton];
		Vector3 position = resetButton.transform.position;
		position.x = this.mPrefabSprite.mGob.transform.position.x;
		resetButton.transform.position = position;
	}

	/// <summary>
	/// Music and SFX are checked separately, so one close can raise up to two events. For example,
	/// music going from 0.5 to 0 raises TurnedMusicOff, while 0.5 to 0.3 raises nothing.
	/// </summary>
	public override void CloseMenu()
	{
		base.CloseMenu();
		GameEventHandler.GameMessageBase msgData = null;
		if (this.mStartingMusicVolume > 0f && AudioManager.instance.MusicVolume <= 0f)
		{
			msgData = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.TurnedMusicOff);
			GameEventHandler.instance.HandleEvent(msgData);
		}
		else if (this.mStartingMusicVolume <= 0f && AudioManager.instance.MusicVolume > 0f)
		{
			msgData = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.TurnedMusicOn);
			GameEventHandler.instance.HandleEvent(msgData);
		}
		if (this.mStartingSFXVolume > 0f && AudioManager.instance.SFXVolume <= 0f)
		{
			msgData = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.TurnedSFXOff);
			GameEventHandler.instance.HandleEvent(msgData);
		}
		else if (this.mStartingSFXVolume <= 0f && AudioManager.instance.SFXVolume > 0f)
		{
			msgData = new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.TurnedSFXOn);
			GameEventHandler.instance.HandleEvent(msgData);
		}
	}

	/// <summary>
	/// Shows the mute look (state 3) at zero volume and the normal look (state 0) otherwise.
	/// Callers pass updateSliderValue false when the slider itself produced the value, so the
	/// slider is not written back to.
	/// </summary>
	private void UpdateVolume(SettingsMenu.ButtonType type, float volume, bool updateSliderValue)
	{
		bool audible = volume > 0f;
		if (!audible)
		{
			this.mButtons[(int)type].SetState(3);
		}
		else
		{
			this.mButtons[(int)type].SetState(0);
		}
		if (updateSliderValue && this.mSlider[(int)type])
		{
			this.mSlider[(int)type].Value = volume;
		}
	}

	private void UpdateNotifications(bool allowNotifications)
	{
		GameText.ID id = (!allowNotifications) ? GameText.ID.SM_None : GameText.ID.SM_All;
		this.mButtons[(int)SettingsMenu.ButtonType.Notifications].Text = GameText.GetString(id);
	}

	private void InputDelegate_Slider(IUIObject obj)
	{
		// Num acts as a "no matching slider" marker, so an unknown sender changes nothing.
		SettingsMenu.ButtonType type = SettingsMenu.ButtonType.Num;
		float volume = 0f;
		if (obj == this.mSlider[0])
		{
			type = SettingsMenu.ButtonType.Music;
			volume = this.mSlider[0].Value;
			AudioManager.instance.MusicVolume = volume;
		}
		else if (obj == this.mSlider[1])
		{
			type = SettingsMenu.ButtonType.Sound;
			volume = this.mSlider[1].Value;
			AudioManager.instance.SFXVolume = volume;
			// Sound changes are also passed to the courtyard floor so its ambient audio follows
			// the new SFX volume.
			FloorManager.instance.GetCourtYardFloor.OnSFXVolumeChange(volume);
		}
		if (type != SettingsMenu.ButtonType.Num)
		{
			this.UpdateVolume(type, volume, false);
		}
	}

	private void InputDelegate_SFXButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			AudioManager.PlayUIEvent("Select");
		}
	}

	private void InputDelegate_MenuButton(ref POINTER_INFO ptr)
	{
		// Data holds the ButtonType index set in the constructor.
		SettingsMenu.ButtonType buttonType = (SettingsMenu.ButtonType)((int)ptr.targetObj.Data);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (buttonType)
			{
			case SettingsMenu.ButtonType.Notifications:
			{
				bool allowNotifications = PlayerData.instance.AllowNotifications;
				allowNotifications = !allowNotifications;
				// Turning notifications off also clears those already shown and those scheduled,
				// not just future ones.
				if (allowNotifications)
				{
					ANotificationManager.ToggleEnabled(true);
				}
				else
				{
					ANotificationManager.ToggleEnabled(false);
					ANotificationManager.ClearActiveNotifications();
					ANotificationManager.ClearScheduledNotifications();
				}
				PlayerData.instance.AllowNotifications = allowNotifications;
				this.UpdateNotifications(allowNotifications);
				break;
			}
			case SettingsMenu.ButtonType.Legal:
				new LegalMenu();
				break;
			case SettingsMenu.ButtonType.Credits:
				new CreditsMenu();
				break;
			case SettingsMenu.ButtonType.ResetButton:
				Popup.CreateYesNo(GameText.GetString(GameText.ID.ResetGame), new Popup.PopupDelegate(this.OnPopupYes_ResetGame), null, false);
				break;
			default:
				// A tap on Music or Sound toggles mute: any volume above zero becomes 0, and zero
				// becomes full volume 1. For example, 0.4 goes to 0, and 0 goes to 1.
				if (buttonType == SettingsMenu.ButtonType.Music || buttonType == SettingsMenu.ButtonType.Sound)
				{
					if (this.mSlider[(int)buttonType].Value > 0f)
					{
						this.mSlider[(int)buttonType].Value = 0f;
					}
					else
					{
						this.mSlider[(int)buttonType].Value = 1f;
					}
					this.UpdateVolume(buttonType, this.mSlider[(int)buttonType].Value, false);
					// The event is rewritten so the button keeps the state that UpdateVolume just
					// set instead of the default tap state.
					ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
				}
				break;
			}
			AudioManager.PlayUIEvent("Select");
		}
		else if (buttonType == SettingsMenu.ButtonType.Music || buttonType == SettingsMenu.ButtonType.Sound)
		{
			// Presses and releases on the volume buttons are swallowed as well, so they cannot
			// override the mute state shown.
			ptr.evt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;
		}
	}

	private void OnPopupYes_ResetGame(Popup popup)
	{
		PlayerData.ResetGame();
		MenuManager.instance.CloseAllMenus();
	}

	/// <summary>
	/// Sized to hold one entry per ButtonType before Num.
	/// </summary>
	private UIButton[] mButtons = new UIButton[7];

	private UISlider[] mSlider;

	private float mStartingMusicVolume;

	private float mStartingSFXVolume;

	private enum ButtonType
	{
		Music,
		Sound,
		Notifications,
		Legal,
		ResetButton,
		ICloudButton,
		Credits,
		Num
	}
}
