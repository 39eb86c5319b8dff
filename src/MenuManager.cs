/*
 * Keeps a singleton stack of menus, a separate slide-in menu, and a queue of menus waiting to be
 * shown. Update runs the slide menu and the top of the stack each frame and removes menus once
 * they report closed. When the stack is empty, Update feeds in the next queued menu after a short
 * delay. Pushing a menu hides the one below it and disables user camera control, and popping a
 * menu re-enables that control and shows the next open menu. Init must run before Update or any
 * stack call, because it creates the collections and finds the camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuManager
{
	public const float kScaleThreshold = 0.99f;	// To fix jittering on camera scroll back
	
	private const int kMenuListSize = 8;
	private const float kQueueDelay = 0.01f;
	private const float kCameraAspectThreshold = 0.6666667f;
	
	private static MenuManager s_instance = null;
	
	private BaseMenu mSlideMenu;
	private Stack<BaseMenu> mMenuList;
	private Queue<BaseMenu> mQueue;
	private CameraScroll mCameraScroll;
	private float mQueueDelay = 0.0f;
	private float mMenuScale;
	private bool mUnloadAssets;
	
	public MenuManager ()
	{
	}

	public void Init()
	{
		mMenuList = new Stack<BaseMenu>(kMenuListSize);
		mQueue = new Queue<BaseMenu>(kMenuListSize);
		mCameraScroll = UIHelper.instance.mMainCamera.GetComponent<CameraScroll>();
		
		// Menus need to be scaled when in landscape
		mMenuScale = UIHelper.instance.mMainCamera.aspect / kCameraAspectThreshold;
		
		// For example, an aspect of 0.5 gives 0.5 / 0.6666667 = 0.75, which is used as the scale.
		// An aspect of 0.75 gives about 1.125, which is at or above the threshold and clamps to 1,
		// so menus are only ever scaled down.
		if (mMenuScale >= kScaleThreshold)
		{
			mMenuScale = 1.0f;
		}
	}
	
	/// <summary>
	/// Pops and deletes every stacked menu. The slide menu is not deleted here.
	/// </summary>
	public void Destroy()
	{
		if (s_instance != null)
		{
			mQueue.Clear();
			mQueue = null;
			
			while (mMenuList.Count > 0)
			{
				BaseMenu menu = mMenuList.Pop();
				menu.Delete();
			}
			mMenuList.Clear();
			mMenuList = null;
			
			s_instance = null;
		}
	}
	
	public void Update()
	{
		if (mSlideMenu != null)
		{
			mSlideMenu.Update();
			// The slide menu stays hidden while any stacked menu is open and shows again once the
			// stack empties.
			mSlideMenu.Visible = (mMenuList.Count == 0);
			if (mSlideMenu.IsMenuClosed)
			{
				RemoveSlideMenu();
			}
		}
		
		if (mMenuList.Count > 0)
		{
			BaseMenu menu = mMenuList.Peek();
			menu.Update();
			
			if (menu.IsMenuClosed)
			{
				RemoveMenu();	// Will also unload the menu
			}
		}
		else if (mQueue.Count > 0)
		{	
			// Accumulates frame time so that at least kQueueDelay seconds pass between the stack
			// emptying and the next queued menu appearing. RemoveMenu resets this timer.
			mQueueDelay += Time.deltaTime;
			if (mQueueDelay >= kQueueDelay)
			{
				mQueueDelay = 0.0f;
				AddMenu(mQueue.Dequeue());
			}
		}
	}

	
	public void AddSlideInMenu(BaseMenu menu)
	{
		RemoveSlideMenu();
		mSlideMenu = menu;
		mSlideMenu.Visible = true;
	}

	
	public void RemoveSpecificSlideMenu(Popup.BannerMenuType menuType)
	{
		Popup popup = mSlideMenu as Popup;
		if (popup != null && popup.mBannerMenuType == menuType &&
			!popup.IsPopupClosed() && !popup.IsPopupClosing())
		{
			popup.CloseMenu();
		}
	}
	
	public Popup CurrentSlideMenu()
	{
		return mSlideMenu as Popup;
	}
	
	public void RemoveSlideMenu()
	{
		if (mSlideMenu != null)
		{
			mSlideMenu.Delete();
			mSlideMenu = null;
		}
	}
	
	public bool SlideMenuActive()
	{
		return mSlideMenu != null;
	}
	
	/// <summary>
	/// Pushes directly and bypasses the queue. QueueMenu is the route that waits for the stack to
	/// empty.
	/// </summary>
	public void AddMenu(BaseMenu menu)
	{
		if (mMenuList.Count > 0)
		{
			mMenuList.Peek().Visible = false;
		}
		mCameraScroll.DisableUserCameraControl();
		mMenuList.Push(menu);
		
		// Generally speaking if it's the hub, or the taxes menu, we want to unload
		if (menu.mMenuPrefabType == UIHelper.MenuPrefab.Main || menu.mMenuPrefabType == UIHelper.MenuPrefab.Taxes)
		{
			mUnloadAssets = true;
		}
	}
	
	public void RemoveMenu()
	{
		// Pops each closing menu from the top, deleting it and re-enabling camera control once per
		// pop. It stops at the first menu that is still open and makes that menu visible again.
		while (mMenuList.Count > 0)
		{
			BaseMenu menu = mMenuList.Peek();
			if (menu.IsMenuClosing)
			{
				menu.Delete();
				mMenuList.Pop();
				mCameraScroll.EnableUserCameraControl();
			}
			else
			{
				menu.Visible = true;
				break;
			}
		}
		
		mQueueDelay = 0.0f;
		
		// Unloading waits until a main or taxes menu has been pushed and the stack has fully
		// emptied.
		if (mUnloadAssets && mMenuList.Count == 0)
		{
			mUnloadAssets = false;
			FloorManager.instance.ForceUnloadUnusedAssets();
		}
	}
	
	public void QueueMenu(BaseMenu menu)
	{
		// A menu is shown at once only when nothing is stacked or waiting. Otherwise it waits its
		// turn, so queued menus keep their order.
		if (mMenuList.Count == 0 && mQueue.Count == 0)
		{
			AddMenu(menu);
		}
		else
		{
			mQueue.Enqueue(menu);
		}
	}
	
	public void CloseAllMenus()
	{
		if (mMenuList.Count > 0)
		{
			// ToArray copies the stack top-first, so closing the menus cannot disturb the loop.
			// Update removes them later, once they report closed.
			BaseMenu[] menus = mMenuList.ToArray();
			
			foreach (BaseMenu menu in menus)
			{
				menu.CloseMenu();
			}
		}
	}
	
	public void CloseMenus(int numberToClose)
	{
		if (mMenuList.Count > 0)
		{
			// Closes the topmost menus, since index 0 of the array is the top. For example, with
			// three menus stacked and 5 requested, all three close.
			numberToClose = Mathf.Min(numberToClose, mMenuList.Count);
			BaseMenu[] menus = mMenuList.ToArray();
			
			for (int i = 0; i < numberToClose; ++i)
			{
				menus[i].CloseMenu();
			}
		}
	}
	
	public static BaseMenu GetCurrentMenu()
	{
		if (s_instance.mMenuList.Count > 0)
		{
			return s_instance.mMenuList.Peek();
		}
		return null;
	}
	
	public static bool IsMenuActive()
	{
		return s_instance.mMenuList.Count != 0;
	}
	
	public static bool IsMenuPopupActive()
	{
		if (s_instance.mMenuList.Count > 0 && s_instance.mMenuList.Peek().IsOverlayMenu)
			return true;
		
		return false;
	}
	
	public static UIHelper.MenuPrefab GetActiveMenuType()
	{
		if (s_instance.mMenuList.Count > 0)
		{
			return s_instance.mMenuList.Peek().mMenuPrefabType;
		}
		return UIHelper.MenuPrefab.Num;
	}
	
	public static bool SetTopMenu(UIHelper.MenuPrefab menuPrefab)
	{
		if (!IsMenuQueued(menuPrefab))
		{
			return false;
		}
		else
		{
			// Example with A, B and C stacked and C on top, searching for A: C and B move to the
			// temporary stack and A is popped. B and then C are pushed back, and AddMenu then puts
			// A above them and hides C.
			Stack<BaseMenu> tempStack = new Stack<BaseMenu>();
			BaseMenu tempMenu = s_instance.mMenuList.Pop();
			while (s_instance.mMenuList.Count > 0 && tempMenu != null && tempMenu.mMenuPrefabType != menuPrefab)
			{
				tempStack.Push(tempMenu);
				tempMenu = s_instance.mMenuList.Pop();
			}
			while (tempStack.Count > 0)
			{
				s_instance.mMenuList.Push(tempStack.Pop());
			}
			if (tempMenu != null)
			{
				tempMenu.Visible = true;
				s_instance.mCameraScroll.EnableUserCameraControl();
				s_instance.AddMenu(tempMenu);
				AudioManager.PlayUIEvent("Select");
			}
		}
		return false;
	}
	
	public static bool IsMenuQueued(UIHelper.MenuPrefab menuPrefab)
	{
		foreach (BaseMenu menu in s_instance.mMenuList)
		{
			if (menu.mMenuPrefabType == menuPrefab)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void SetCurrentMenuEnabled(bool isEnabled)
	{
		if (mMenuList.Count > 0)
		{
			mMenuList.Peek().Enable(isEnabled);
		}
		else if (isEnabled)
		{
			mCameraScroll.EnableUserCameraControl();
		}
		else
		{
			mCameraScroll.DisableUserCameraControl();
		}
	}
	
	public float MenuScale
	{
		get { return mMenuScale; }
	}
	
	public static MenuManager instance 
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new MenuManager();
			}
				
			return s_instance; 
		}
	}
}
