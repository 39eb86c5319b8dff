/*
 * Shows a two-button chooser for viewing achievements or friends through one of two social
 * services, and titles it by mode. Each button carries its service index as data. A tap checks
 * whether that service is available; if not, it shows a yes/no popup whose callback opens the
 * first service's dashboard, or an OK notice for the other service. When the service is available,
 * achievements or a friend comparison menu open, in most paths after checking internet
 * reachability.
 */
using UnityEngine;
using System;

public class OpenFeintGameCenterMenu : BaseMenu
{
	public enum Mode
	{
		Achievements,
		Friends,
		None
	}
	
	public enum Type
	{
		OpenFeint,
		GameCenter,
		Num
	}
	
	private Mode mMode = Mode.None;
	
	public OpenFeintGameCenterMenu(Mode mode) : base(UIHelper.MenuPrefab.Achievement)
	{
		mMode = mode;
		
		// The title id is 575 for achievements and the next id for friends.
		int achievement = 575;
		if ( mode == Mode.Friends )
		{
			++achievement;
		}
		mPrefabSprite.SetText("title", GameText.GetString((GameText.ID)achievement));
		
		mPrefabSprite.SetText ("GameCenterText",GameText.GetString(GameText.ID.GameCenter));
		mPrefabSprite.SetText ("OpenFeintText",GameText.GetString(GameText.ID.OpenFeint));
		for ( int i = 0; i < (int)Type.Num; ++i )
		{
			UIButton button = mPrefabSprite.ButtonEntry( i == (int)Type.OpenFeint ? "OpenFeint" : "GameCenter");
			if ( button )
			{
				// The loop index becomes the button's data, so the button order must match the
				// Type enum. The tap handler casts the index back to a Type.
				button.Data = (object)i;
				button.SetInputDelegate ( InputDelegate_MenuButton );
			}
		}
		// Only display game center if the language is not JP or Open Feint is disabled
		if ( GetDeviceLanguageSet.getLanguage() != GetDeviceLanguageSet.Language.Japanese
			|| !Main.instance.OpenFeintEnabled )
		{
			mPrefabSprite.SetButtonVisible("OpenFeint",false);
			mPrefabSprite.SetTextVisible("OpenFeintText",false);
			
			// Position the game center button in center
			UIButton gameCenter = mPrefabSprite.ButtonEntry("GameCenter");
			Transform t = gameCenter.transform;
			Vector3 tPos = t.localPosition;
			tPos.x = 0.0f;
			t.localPosition = tPos;
		}
	}
	
	private void InputDelegate_MenuButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			Type type = (Type)(int)ptr.targetObj.Data;
			if ( !CheckAvailability(type) )
			{
				// The message id is OpenFeint_Login offset by the type, so the two messages must
				// sit next to each other in Type order.
				int id = (int)GameText.ID.OpenFeint_Login+(int)type;
				if ( type == Type.OpenFeint )
				{
					Popup popup = Popup.CreateYesNo( GameText.GetString((GameText.ID)id), OnPopupConfigure, null, false );
					// Stores the type on the popup so that OnPopupConfigure can read it back.
					popup.mPopupParameter = (int)type;
				}
				else
				{
					Popup.CreateOK(GameText.GetString((GameText.ID)id),null,false);
				}
			}
			else
			{
				if ( mMode == Mode.Achievements )
				{
					if ( type == Type.OpenFeint )
					{
						GrOpenFeint.instance.showAchievements();
					}
					else
					{
						if ( Application.internetReachability == NetworkReachability.NotReachable )
						{
							Popup.CreateOK( GameText.GetString(GameText.ID.NoInternetConnection), null, false);
						}
						else
						{
							ApplicationUtilities.instance.GameCenterShowAchievements();
						}
					}
				}
				else if ( mMode == Mode.Friends )
				{
					if ( Application.internetReachability == NetworkReachability.NotReachable )
					{
						Popup.CreateOK( GameText.GetString(GameText.ID.NoInternetConnection), null, false);
					}
					else
					{
						// The service type is cast straight to the neighborhood type, which relies
						// on the two enums sharing their numbering.
						new FriendDungeonCompareMenu((DungeonNeighborhood.Type)type);
					}
				}
			}
		}			
	}
	
	private bool CheckAvailability( Type type )
	{
		if ( type == Type.OpenFeint )
		{
			return OpenFeint.hasUserApprovedFeint;
		}
		return GameCenterBinding.isGameCenterAvailable();
	}
	
	private void PromptLogin( Type type )
	{
		if ( type == Type.OpenFeint )
		{
			GrOpenFeint.instance.showDash();
		}
	}
	
	private void OnPopupConfigure( Popup popup )
	{
		Type type = (Type)(int)popup.mPopupParameter;
		// Prompt login.
		PromptLogin(type);
	}
}
