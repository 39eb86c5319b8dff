/*
 * Builds a credits screen that fills a scroll list with localized lines, waits two seconds, then
 * scrolls the list slowly on its own. Touching the list pauses the scrolling until the finger is
 * released and the list stops moving.
 */
using UnityEngine;
using System;

public class CreditsMenu : BaseMenu
{
	private enum State
	{
		Scrolling,
		UserInput,
		UserInputDone
	};
	
	private float mInitialDelay = 2.0f;
	private UIScrollList mScrollList;
	/// <summary>
	/// Starts as Scrolling, the enum's first value, because the constructor never sets it.
	/// </summary>
	private State mState;
	
	public CreditsMenu() : base(UIHelper.MenuPrefab.Credits)
	{
		mScrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();
		mScrollList.SetInputDelegate(InputDelegate_OnInput);
		
		// The existing list item is the template that CreateItem clones. It is destroyed after the
		// loop so that only the clones remain.
		GameObject go = mPrefabSprite.mGob.GetComponentInChildren<UIListItemContainer>().gameObject;

		mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.SM_Credits));

		GameText.ID id = GameText.ID.Credits073;
		// Strings are taken from Credits073 downward, one per created item, and id only steps back
		// when the clone has a SpriteText.
		for (int i = ((int)id) - 3454 - 1; i > 0; --i)
		{
			UIListItemContainer container = (UIListItemContainer)mScrollList.CreateItem(go, 0);
			SpriteText text = container.GetComponentInChildren<SpriteText>();
			if (text != null)
			{
				text.Text = GameText.GetString(id);
				id--;
			}
		}
		
		UnityEngine.Object.Destroy(go);
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (mInitialDelay > 0)
		{
			mInitialDelay -= Time.deltaTime;
			return;
		}
		
		switch (mState)
		{
			case State.Scrolling:
				if (mScrollList.ScrollPosition < 1.0f)
				{
					// The step is applied per frame rather than per second, and it stops once the
					// position reaches 1, the end of the list.
					mScrollList.ScrollPosition += 0.0001f;
				}
				break;
				
			case State.UserInput:
				break;
				
			case State.UserInputDone:
				// After a release, automatic scrolling resumes only once the list's own momentum
				// scrolling has finished.
				if (mScrollList.IsScrolling == false)
				{
					mState = State.Scrolling;
				}
				break;
		}
	}
	
	private void InputDelegate_OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			mState = State.UserInput;
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			mState = State.UserInputDone;
		}
	}
}	
