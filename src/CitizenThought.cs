/*
 * Shows a tappable thought bubble above a citizen and turns one tap into a reward and a short text
 * popup. InitThought parents the bubble to the citizen's controller, registers it there and starts
 * a coroutine that keeps its rotation fixed. OnPlayerSelected pays out at most once, either a gem
 * or a soft-currency tip, then builds the popup, animates it out of the bubble and starts a timed
 * kill. The state goes from Idle to Active on the tap, and the Pause property can only move it
 * between Idle and Paused. Each removal path ends in KillThought, which destroys the popup and
 * this object and clears the controller's reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CitizenThought : MonoBehaviour
{
	public enum ThoughtState
	{
		Idle,
		Active,
		Paused,
		Num
	}
	
	const float kKillTimeDelay = 10.0f;
	const float kThoughtPopupExpandTime = 0.2f;
	const float kEarningsYBaseOffset = 1.5f;
	const float kEarningsZBaseOffset = 0.2f;
	const float kEarningsLifeTime = 1.5f;
	const float kThoughtPopupYOffset = 4.5f;
	const float kThoughtPopupXPosition = 0.5f;
	const float kThoughtPopupZPosition = 8.5f;
	
	ThoughtState mState = ThoughtState.Idle;
	Transform mThoughtPopupTran = null;
	UIButton mThoughtPopup = null;
	PackedSprite mThoughtBubble = null;
	Collider mCollider = null;
	Citizen mCitizen = null;
	
	readonly Vector3 kPromptOffsetNormal = new Vector3(0, 1.5f, 0);
	readonly Vector3 kPromptOffsetTall = new Vector3(0, 2.0f, 0);
	readonly Vector3 kPopupOffset = new Vector3(0, 0, -0.5f);
	/// <summary>
	/// With x, z and w at 0 and y at 1, this is a half turn about the vertical axis.
	/// </summary>
	readonly Quaternion kThoughtBubbleRotation = new Quaternion(0.0f, 1.0f, 0.0f, 0.0f);

	public void InitThought( Citizen citizen )
	{
		mCitizen = citizen;
		
		// Only ogre workers and dragon pets get the higher offset, 2.0 instead of 1.5 above the
		// controller.
		bool tallCharacter = false;
		if(mCitizen)
		{
			switch(mCitizen.WorkerType)
			{
				case CitizenManager.WorkerType.Ogre:
					tallCharacter = true;
					break;
			}
			
			switch(mCitizen.PetType)
			{
				case CitizenManager.PetType.Dragon:
					tallCharacter = true;
					break;
			}
		}
		
		Transform tran = transform;
		tran.parent = citizen.Controller.transform;
		if(tallCharacter)
		{
			tran.localPosition = kPromptOffsetTall;
		}
		else
		{
			tran.localPosition = kPromptOffsetNormal;
		}
		// KillThought later clears this same reference on the controller.
		citizen.Controller.Thought = this;
		mThoughtBubble = GetComponent<PackedSprite>();
		mCollider = collider;
		StartCoroutine( OrientTowardCamera() );
	}
	
	public void OnPlayerSelected()
	{
		// Catch the ending state of a finished tip
		if(mState != ThoughtState.Idle)
		{
			// Taps on an Active or Paused thought are ignored.
			return;
		}
		
		// Add the money
		if(mCollider)
		{
			// The collider is destroyed before paying, so this payout can happen at most once per
			// thought.
			Destroy( mCollider );
			mCollider = null;

			// While the tutorial flag is unset, the first tapped thought always gives a gem. After
			// that, Random.Range(1, 101) yields 1 to 100 and must be strictly below the
			// percentage, so the default of 5 lets only 1 to 4 through.
			if( !PlayerData.instance[PlayerData.TutorialFlag.GivenThoughtGem]
					|| Random.Range( 1, 101 ) < GetPercentChanceThoughtGem() )
			{
				PlayerData.instance[PlayerData.TutorialFlag.GivenThoughtGem] = true;
				PlayerData.instance.AddHardMoney( 1, PlayerData.HardMoneySource.Tip, "Random loot from thoughts", "CREDIT_IN_GAME_AWARD" );
				// The dialog names the citizen: the princess by the stored PrincessName inside the
				// Princess string, the jester by a fixed string, and everyone else by their own
				// Name.
				switch(mCitizen.Type)
				{
				case CitizenManager.CitizenType.Princess:
					Popup.CharacterDialog( GameText.BuildString( GameText.ID.TippedThoughtBubble, GameText.BuildString( GameText.ID.Princess, PlayerData.instance.PrincessName ) ),
											null, Popup.CharacterDialogID.Gem );
					break;
				case CitizenManager.CitizenType.Jester:
					Popup.CharacterDialog( GameText.BuildString( GameText.ID.TippedThoughtBubble, GameText.GetString( GameText.ID.Jester ) ),
											null, Popup.CharacterDialogID.Gem );
					break;
				default:
					Popup.CharacterDialog( GameText.BuildString( GameText.ID.TippedThoughtBubble, mCitizen.Name ),
											null, Popup.CharacterDialogID.Gem );
					break;
				}
			}
			else
			{
				// Coins appear at the controller's position, because InitThought parented this
				// object there.
				AwardTip( transform.parent.position );
			}
		}
		
		// Cache the thought popup and bubble
		GameObject go = Instantiate( UIHelper.instance.mSpritePrebs[(int)UIHelper.SpritePrefab.ThoughtPopup] ) as GameObject;
		
		if(go)
		{
			mThoughtPopupTran = go.transform;
			
			// A menu scale is applied uniformly on all axes, and only when it is below 0.99;
			// otherwise the prefab keeps its own scale.
			if(MenuManager.instance.MenuScale < 0.99f)
			{
				mThoughtPopupTran.localScale = new Vector3( MenuManager.instance.MenuScale, MenuManager.instance.MenuScale, MenuManager.instance.MenuScale );
			}
			
			mThoughtPopup = go.GetComponentInChildren<UIButton>();
			
			if(mThoughtPopup)
			{
				mThoughtPopup.SetInputDelegate( InputDelegate_PopupSelected );
				mThoughtPopup.Text = GameText.GetString(GetTextID());
				Floor floor = mCitizen.CurrentFloor;
				FloorStatusSprites fss = floor.GetFloorStatusSprites;
				// If the floor's status display has at least two text sprites, the popup is pinned
				// to the second one. Otherwise a coroutine keeps it over the character for the
				// same 10 seconds the thought lives.
				if( fss != null && fss.mSpriteText.Length >= 2 && fss.mSpriteText[1] != null )
				{
					mThoughtPopupTran.parent = fss.mSpriteText[1].transform;
					mThoughtPopupTran.localPosition = kPopupOffset;
				}
				else
				{
					StartCoroutine( KeepPopupOverChar( mCitizen.Controller.transform, kKillTimeDelay ) );
				}
				
				StartCoroutine( ExpandThoughtPopup( kThoughtPopupExpandTime ) );
			}
		}
		
		// Set our state, start the thought die timer
		mState = ThoughtState.Active;
		// The float argument selects the delayed kill coroutine, not the immediate bool overload.
		StartCoroutine( KillThought( kKillTimeDelay ) );
	}
	
	public static void AwardTip( Vector3 moneyPos )
	{
		// tip can't be less than 1
		int tip = FloorManager.instance.GetCourtYardFloor.CalculateDeliveryTip( FloorManager.instance.GetFloorCount() ) / GetThoughtTipDiviser();
		if( tip <= 0 )
		{
			tip = 1;
		}
		
		PlayerData.instance.AddSoftMoney( tip );

		moneyPos.z += kEarningsZBaseOffset; // so the text is in front of the citizen billboards 
		Instantiate( CitizenManager.instance.mEffectPrefabs[(int)CitizenManager.Effect.Coins], moneyPos, Quaternion.identity );
		AudioManager.PlayUIEvent( "GainSoftCurrency" );
		// After both offsets, the text sits 1.5 higher than the coins and 0.4 in front of the
		// given position.
		moneyPos.y += kEarningsYBaseOffset;
		moneyPos.z += kEarningsZBaseOffset;
		EarningsFadeOut.Create( moneyPos, kEarningsLifeTime, tip.ToString());
	}
	
	GameText.ID GetTextID()
	{
		// Random.Range on ints excludes its upper bound, so each _End ID is never picked; only IDs
		// from _Start up to just below it are used.
		switch(mCitizen.Type)
		{
		case CitizenManager.CitizenType.Pet:
			switch(mCitizen.PetType)
			{
			case CitizenManager.PetType.Dragon:
				return (GameText.ID)Random.Range( (int)GameText.ID.DragonThoughtBubble_Start, (int)GameText.ID.DragonThoughtBubble_End );
			case CitizenManager.PetType.Unicorn:
				return (GameText.ID)Random.Range( (int)GameText.ID.UnicornThoughtBubble_Start, (int)GameText.ID.UnicornThoughtBubble_End );
			}
			// Pets other than dragons and unicorns drop out of the switch into the mortal range at
			// the end.
			break;
		case CitizenManager.CitizenType.Worker:
			switch(mCitizen.WorkerType)
			{
			case CitizenManager.WorkerType.Fairy:
				return (GameText.ID)Random.Range( (int)GameText.ID.FairyThoughtBubble_Start, (int)GameText.ID.FairyThoughtBubble_End );
			case CitizenManager.WorkerType.Ogre:
				return (GameText.ID)Random.Range( (int)GameText.ID.OgreThoughtBubble_Start, (int)GameText.ID.OgreThoughtBubble_End );
			default:
				return (GameText.ID)Random.Range( (int)GameText.ID.MortalThoughtBubble_Start, (int)GameText.ID.MortalThoughtBubble_End );
			}
		case CitizenManager.CitizenType.Princess:
			return (GameText.ID)Random.Range( (int)GameText.ID.PrincessThoughtBubble_Start, (int)GameText.ID.PrincessThoughtBubble_End );
		case CitizenManager.CitizenType.Jester:
			return (GameText.ID)Random.Range( (int)GameText.ID.JesterThoughtBubble_Start, (int)GameText.ID.JesterThoughtBubble_End );
		}
		
		return (GameText.ID)Random.Range( (int)GameText.ID.MortalThoughtBubble_Start, (int)GameText.ID.MortalThoughtBubble_End );
	}
	
	protected void InputDelegate_PopupSelected( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			// Passing false also removes the thought from CitizenManager.
			KillThought( false );
		}
	}

	public void KillThought( bool skipRemove = false )
	{
		// destroy popup
		if(mThoughtPopup != null)
		{
			Destroy( mThoughtPopup.gameObject );
			mThoughtPopup = null;
		}
		// The controller's reference is cleared before destruction so it does not point at a
		// destroyed thought.
		mCitizen.Controller.Thought = null;
		// remove thought from manager
		if( skipRemove == false)
		{
			// Passing true skips only this removal; the popup and this object are still destroyed.
			CitizenManager.instance.RemoveThought(this);
		}
		
		// destory thought
		Destroy( gameObject );
	}
	
	public IEnumerator KillThought( float timeDelay )
	{
		// Unity stops a MonoBehaviour's coroutines when its object is destroyed, so a thought
		// already killed by a tap never reaches the call below.
		yield return new WaitForSeconds(timeDelay);
		
		KillThought();
	}
	
	IEnumerator ExpandThoughtPopup( float time )
	{
		if(mThoughtBubble)
		{
			// The bubble stays hidden after the animation, and the popup takes its place.
			mThoughtBubble.Hide(true);
			
			float scaleTime = time;
			Transform tran = mThoughtPopup.transform;
			Vector3 pos = mThoughtBubble.transform.position;
			Vector3 posOffset = UIHelper.instance.mMainCamera.WorldToScreenPoint(pos);
			// normalize to the 0.0-1.0 range
			posOffset.x = Utils.ScreenXToOrthoCamX(posOffset.x);
			posOffset.y = posOffset.y / Screen.height;
			posOffset.z = kThoughtPopupZPosition;
			// posOffset becomes the vector from the popup's position to the bubble's point in the
			// same screen-normalized space.
			posOffset -= mThoughtPopupTran.position;
			while(scaleTime > 0)
			{
				// percent falls from 1 toward 0. At 1 the popup sits 0.8 of the way toward the
				// bubble. At 0.1 it has passed its resting place by 0.1 of the offset. At 0 it is
				// back at the origin.
				float percent = scaleTime / time;

				//go from thought bubble to just left or right of the normal position
				tran.localPosition = posOffset * (Mathf.Abs(percent-0.1f)-0.1f);

				// Scale traced the same way: 0.2 at percent 1, a peak of 1.1 at 0.1, and 1.0 at 0.
				tran.localScale = Vector3.one * ( 1.1f - Mathf.Abs(-percent + 0.1f) );
				yield return new WaitForFixedUpdate();
				scaleTime -= Time.deltaTime;
			}
			// clean up
			tran.localScale = Vector3.one;
			// The loop ends on elapsed time, not on reaching percent 0, so the final values are
			// set exactly here.
			tran.localPosition = Vector3.zero;
		}
	}
	
	IEnumerator OrientTowardCamera()
	{
		Transform tran = transform;
		// A destroyed Transform compares false, which ends the loop.
		while(tran)
		{
			yield return new WaitForFixedUpdate();
			
			if(tran.rotation != kThoughtBubbleRotation)
			{
				// The rotation is reapplied every fixed step, so any rotation inherited from the
				// parent is overwritten.
				tran.rotation = kThoughtBubbleRotation;
			}
		}
	}
	
	IEnumerator KeepPopupOverChar( Transform tran, float time )
	{
		Vector3 pos;
		while(time > 0)
		{
			pos = tran.position;
			// The point 4.5 units above the character is projected to the screen. Only its height
			// is kept, and x is pinned to 0.5.
			pos.y += kThoughtPopupYOffset;
			pos = UIHelper.instance.mMainCamera.WorldToScreenPoint(pos);
			// normalize to the 0.0-1.0 range
			pos.x = kThoughtPopupXPosition;
			pos.y = pos.y / Screen.height;
			pos.z = kThoughtPopupZPosition;
			mThoughtPopupTran.position = pos;
			
			yield return new WaitForEndOfFrame();
			// The loop runs for the given time, here the 10-second kill delay.
			time -= Time.deltaTime;
		}
	}
	
	// gets the chance the player gets a gem from a thought popup from the dynamic value database
	public static int GetPercentChanceThoughtGem()
	{
		// The stored percentage is used as is; only a missing entry falls back to 5.
		DynamicIntInfo intInfo = DynamicValueGrabber.instance.GetDynamicIntInfo( "PercentChanceThoughtGem", "IntValues" );
		// handle a missing value
		if( intInfo != null)
			return intInfo.mValue;
		else
			return 5; // Default the chance to 5%
	}
	
	// this value is used to reduce the tip value when a thought bubble is tipped
	static int GetThoughtTipDiviser()
	{
		// A missing dynamic value leaves this default of 5.
		int tipDiviser = 5;
		DynamicIntInfo intInfo = DynamicValueGrabber.instance.GetDynamicIntInfo( "ThoughtTipDiviser", "IntValues" );
		if( intInfo != null)
		{
			tipDiviser = intInfo.mValue;
		}
		
		// make sure the diviser is not 0!
		if(tipDiviser == 0)
			tipDiviser = 1;
		return tipDiviser;
	}

	
	public Citizen citizen {get{return mCitizen;}}
	public bool Active {get{return mState == ThoughtState.Active;}}
	public bool Pause
	{
		get
		{
			return mState == ThoughtState.Paused;
		}
		set
		{
			// Only Idle can be paused and only Paused can be resumed. An Active thought ignores
			// both directions.
			if(value && mState == ThoughtState.Idle)
			{
				// Pause the thought
				mState = ThoughtState.Paused;

				if(mThoughtBubble != null)
				{
					mThoughtBubble.Hide(true);
				}

				if(mCollider)
				{
					// The collider is disabled rather than destroyed, so unpausing can restore
					// tapping.
					mCollider.enabled = false;
				}
			}
			else if(!value && mState == ThoughtState.Paused)
			{
				// Unpause the thought
				mState = ThoughtState.Idle;
				if (mThoughtBubble != null)
				{
					mThoughtBubble.Hide(false);
				}

				if(mCollider)
				{
					mCollider.enabled = true;
				}
			}
		}
	}
	
	// have to override bool to false for NULL checks to work
	public static implicit operator bool(CitizenThought thought)
	{
		// This != is UnityEngine.Object's, so a destroyed thought also converts to false.
		return (thought != null);
	}
}
