// BaseMenu.cs

using UnityEngine;

/// <summary>
/// Each menu pushes itself onto the manager when built with a prefab; it closes by flagging
/// mExitMenu, then waits a frame before IsMenuClosed turns true.
/// </summary>
public class BaseMenu
{
	private const int kMainMenuPrefabCount = 23;
	
	public UIHelper.MenuPrefab mMenuPrefabType;
	
	protected PrefabSprite mPrefabSprite;
	protected bool mExitMenu;
	protected int mCloseCountdown = 1;	// If we don't wait a frame, the invisble meshes don't get moved!
	
	public BaseMenu()
	{
		mMenuPrefabType = UIHelper.MenuPrefab.Num;	// Just a dummy flag
	}
	
	public BaseMenu(UIHelper.MenuPrefab menuPrefab)
	{
		mMenuPrefabType = menuPrefab;
		MenuManager.instance.AddMenu(this);
		InitPrefab(menuPrefab);
	}
	
	protected void InitPrefab(UIHelper.MenuPrefab menuPrefab)
	{
		mMenuPrefabType = menuPrefab;
		
		// NOT GenerateResourcePath(), for now
		string path = "Menus/" + menuPrefab.ToString();
		// Menus that have Menu in the name are probably main menus.
		// HACK for now.
		if ( (int)menuPrefab < kMainMenuPrefabCount )
		{
			path += "Menu";
		}
		
		GameObject resource = Resources.Load(path, typeof(GameObject)) as GameObject;
		mPrefabSprite = new PrefabSprite(resource, false);
		
		
		// This is hacky - there's potential for different exit buttons by default in the
		// prefabs to cause problems elsewhere - think about return probabilities.
		// Slideshows get special treatment
		if ((int)menuPrefab < (int)UIHelper.MenuPrefab.EventNotification)
		{
			mPrefabSprite.SetInputDelegate("Exit", InputDelegate_ExitButton);
		}
		
		resource = null;
		path = null;
	}
	
	public virtual void Update()
	{
		// Counts down only after CloseMenu, so IsMenuClosed becomes true one Update later.
		if (mExitMenu && mCloseCountdown > 0)
		{
			mCloseCountdown--;
		}
	}
	
	public virtual void Delete()
	{
		if (mPrefabSprite != null)
		{
			mPrefabSprite.Delete();
			mPrefabSprite = null;
		}
	}
	
	public virtual void OnMenuRestore()
	{
				
	}
	
	public virtual void OnMenuHide()
	{
		
	}
	
	/// <summary>
	/// Hides the menu now; the manager deletes it later.
	/// </summary>
	public virtual void CloseMenu()
	{	
		mExitMenu = true;
		Visible = false;
	}
	
	public bool IsMenuClosed
	{
		get { return mCloseCountdown == 0; }
	}
	
	public bool IsMenuClosing
	{
		get { return mExitMenu; }
	}
	
	public bool IsOverlayMenu
	{
		get { return (int)mMenuPrefabType >= (int)UIHelper.MenuPrefab.EventNotification; }
	}

	private void InputDelegate_ExitButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AudioManager.PlayUIEvent("Back");
			CloseMenu();
		}
	}

	public bool Visible
	{
		get 
		{
			if (mPrefabSprite != null)
			{
				return mPrefabSprite.Visible;
			}
			return false;
		}
		set
		{ 
			// The hide and restore hooks run only while a prefab exists, and before its visibility
			// flips.
			if (mPrefabSprite != null)
			{
				if (!value)
				{
					OnMenuHide();
				}
				else
				{
					OnMenuRestore();
				}
				mPrefabSprite.Visible = value;
			}
		}
	}
	
	public void Enable(bool enabled)
	{
		if (mPrefabSprite != null)
		{
			mPrefabSprite.Enable(enabled);
		}
	}
	
	public PrefabSprite PrefabSprite
	{
		get { return mPrefabSprite; }
	}
}
