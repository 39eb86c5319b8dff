/*
 * Shows a notification popup built from an EventNotification, whose fields supply the title, body
 * text, button label, check button visibility and portrait frame. The RateApp action replaces the
 * body with a personalized message scaled by device language. The three hatchery actions hide the
 * general button when the matching special floor does not exist. The general and Yes buttons share
 * one handler that acts on mButtonAction, either opening another menu or selecting a hatchery
 * floor and scrolling the camera to it; No just closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventNotificationMenu: BaseMenu
{
	
	private EventNotification mEventNotification;
	private const float kRateMeTextSize = 0.03f;
	
	public EventNotificationMenu(EventNotification eventNotification) 
	: base(UIHelper.MenuPrefab.EventNotification)
	{
		mEventNotification = eventNotification;
		
		mPrefabSprite.SetText("TitleText", GameText.GetString(mEventNotification.mEventTitleID));
		if (mEventNotification.mButtonAction == EventNotification.ButtonActions.RateApp)
		{
			SpriteText RateMeText = mPrefabSprite.SpriteTextEntry("Text");
			// The message embeds the player's princess and castle names, so it is set directly on
			// the SpriteText rather than through SetText with a text ID.
			RateMeText.Text = GameText.BuildString(GameText.ID.RateMeLikeOurGame, PlayerData.instance.PrincessName, PlayerData.instance.CastleName);
			// Longer translations get a smaller glyph size: German becomes 0.03 × 0.7 = 0.021,
			// Spanish and Portuguese 0.03 × 0.85 = 0.0255, and every other language keeps 0.03.
			float rateMeSize = kRateMeTextSize;
			switch (GetDeviceLanguageSet.getLanguage())
			{
			case GetDeviceLanguageSet.Language.GERMAN:
				rateMeSize *= 0.7f;
				break;
			case GetDeviceLanguageSet.Language.SPANISH:
				rateMeSize *= 0.85f;
				break;
			case GetDeviceLanguageSet.Language.PORTUGESE:
				rateMeSize *= 0.85f;
				break;
			}
			RateMeText.SetCharacterSize(rateMeSize);
		}
		else
		{		
			mPrefabSprite.SetText("Text", GameText.GetString(mEventNotification.mEventTextID));
		}

		string lButtonText = GameText.GetString(mEventNotification.mButtonTextID);	
		mPrefabSprite.SetText("ButtonText", lButtonText);

		UIButton GeneralButton = mPrefabSprite.ButtonEntry("GeneralButton");
		// default the hide state to whether or not there is a general button and 
		bool hideGeneralButton = (GeneralButton && lButtonText.Length <= 0);
		
		// The hatchery cases can only turn hiding on, never off, so an empty label keeps the
		// button hidden even when the floor exists.
		switch (mEventNotification.mButtonAction)
		{
		case EventNotification.ButtonActions.ShowAnyHatcheryMenu_v1_1_0up:
			if (FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery) == null
				&& FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.UnicornHatchery) == null)
			{
				hideGeneralButton = true;
			}
			break;
		case EventNotification.ButtonActions.ShowDragonHatcheryMenu_v1_1_0up:
			if (FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery) == null)
			{
				hideGeneralButton = true;
			}
			break;
		case EventNotification.ButtonActions.ShowUnicornRanchMenu_v1_1_0up:
			if (FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.UnicornHatchery) == null)
			{
				hideGeneralButton = true;
			}
			break;
		}
		
		if (hideGeneralButton)
		{
			GeneralButton.Hide(true);
		}
		
		UIButton YesButton = mPrefabSprite.ButtonEntry("Yes");
		// Yes stays visible only when the notification asks for a check button; its taps run the
		// same handler as the general button.
		if (YesButton && !mEventNotification.mShowCheckButton)
		{
			YesButton.Hide(true);
		}
		
		string portraitName = "Portrait";
		UIStateToggleBtn portrait = mPrefabSprite.ToggleButtonEntry(portraitName);
		
		// The toggle's state index is taken straight from the notification's sprite frame.
		if (portrait != null)
		{
			portrait.SetState(mEventNotification.mSpriteFrame);
		}

		// GeneralButton and Yes share InputDelegate_Yes, so both trigger whatever mButtonAction
		// names.
		mPrefabSprite.SetInputDelegate("GeneralButton", new EZInputDelegate(InputDelegate_Yes));
		mPrefabSprite.SetInputDelegate("Yes", new EZInputDelegate(InputDelegate_Yes));
		mPrefabSprite.SetInputDelegate("No", new EZInputDelegate(InputDelegate_No));		
	}
	
	private void InputDelegate_Yes(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Accept");
			// Each listed action closes this menu first; an action with no case here only plays
			// the sound and leaves the menu open.
			switch(mEventNotification.mButtonAction)
			{
			case EventNotification.ButtonActions.ShowBankMenu:
				CloseMenu();
				new BankMenu();
				break;
			case EventNotification.ButtonActions.ShowElevatorMenu:
				CloseMenu();
				new ElevatorMenu();
				break;
			case EventNotification.ButtonActions.ShowGemMenu:
				CloseMenu();
				new StoreMenu();
				break;
			case EventNotification.ButtonActions.RateApp:
				CloseMenu();
				break;

			case EventNotification.ButtonActions.ShowAnyHatcheryMenu_v1_1_0up:
				{
					CloseMenu();
					
					List<SpecialFloor> floors = new List<SpecialFloor>();
					
					SpecialFloor floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery);
					if (floor != null)
					{
						floors.Add(floor);
					}
					
					floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.UnicornHatchery);
					if (floor != null)
					{
						floors.Add(floor);
					}
					
					// When both hatcheries exist, one is picked at random; the int overload of
					// Random.Range excludes its upper bound, so the index is 0 or 1.
					if (floors.Count > 0)
					{
						floor = floors[UnityEngine.Random.Range(0, floors.Count)];
						floor.OnPlayerSelected();
						// Camera height grows more negative with floor number: floor 3 targets 3 ×
						// -kFloorYOffset + kHalfFloorYOffset, which is offset by half a floor.
						float toHeight = floor.GetFloorNumber * -FloorManager.kFloorYOffset + FloorManager.kHalfFloorYOffset;	
						UIHelper.instance.GetCameraScroll.GoToHeight(toHeight, 0);
					}
				}
				break;
				
			case EventNotification.ButtonActions.ShowDragonHatcheryMenu_v1_1_0up:
				{
					CloseMenu();
					
					SpecialFloor floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.DragonHatchery);
					if (floor != null)
					{
						floor.OnPlayerSelected();
						float toHeight = floor.GetFloorNumber * -FloorManager.kFloorYOffset + FloorManager.kHalfFloorYOffset;	
						UIHelper.instance.GetCameraScroll.GoToHeight(toHeight, 0);
					}
				}
				break;
				
			case EventNotification.ButtonActions.ShowUnicornRanchMenu_v1_1_0up:
				{
					CloseMenu();

					SpecialFloor floor = FloorManager.instance.GetSpecialFloor(SpecialFloor.SpecialFloorType.UnicornHatchery);
					if (floor != null)
					{
						floor.OnPlayerSelected();
						float toHeight = floor.GetFloorNumber * -FloorManager.kFloorYOffset + FloorManager.kHalfFloorYOffset;	
						UIHelper.instance.GetCameraScroll.GoToHeight(toHeight, 0);
					}
				}
				break;
			}
		}
	}
	
	private void InputDelegate_No(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Dismisses without running any button action.
			AudioManager.PlayUIEvent("Back");
			CloseMenu();
		}
	}
}
