/*
 * Plays the daily tribute award. A table shows the award per citizen for each of five bonus
 * levels, with the player's level highlighted. A state machine then counts citizens and coins up
 * and bounces the coin total, or at the top level bounces a gem counter once per gem, and then
 * launches up to three fireworks at random intervals. Update moves to the next enum value whenever
 * the current state's time runs out, and ChangeState redirects that step depending on the state
 * being left. Coins are granted when entering Bounce, and gems one per GemBounce, with any
 * remainder topped up at the end. Tapping skips ahead, and in the final state it closes the menu.
 */
using UnityEngine;
using System;

public class TaxesMenu : BaseMenu
{
	private const float kRollUpTime = 3.0f;
	private const float kCoinBounceTime = 0.2f;
	private const float kGemBounceTime = 0.3f;
	private const float kGemPauseTime = 0.2f;
	private const float kCoinBounceMulti = 0.5f;
	private const float kGemBounceMulti = 0.5f;
	private const float kMinFireworkDelay = 0.15f;
	private const float kMaxFireworkDelay = 0.65f;
	private const int kNumFireworks = 3;
	
	/// <summary>
	/// The order matters because Update advances by adding one, so RollUp leads to Bounce and
	/// GemBounce leads to GemPause.
	/// </summary>
	protected enum State
	{
		RollUp,
		Bounce,
		GemBounce,
		GemPause,
		None
	}
	
	private int mBonusLevel;
	private int mNumCitizens;
	private int mBonusAmount;	// Corresponds to amount of coins that will be rolled or bounced
	private int mGemsAwarded;	// Number of gems awarded during the gem bounce
	
	private int mFireworksCreated;
	private CitizenManager.Effect mFireworkEffect = CitizenManager.Effect.Num;
	private AudioSource mLoopSound;
	
	private Transform mBouncingTransform;
	private Vector3 mOriginalScale;
	
	private State mState;
	private float mStateTime;
	private float mStateTimer;
	
	public TaxesMenu(int bonusLevel) : base(UIHelper.MenuPrefab.Taxes)
	{
		mBonusLevel = bonusLevel;
		mNumCitizens = Hud.instance.GetResidentCount();
		mBonusAmount = PlayerData.instance.GetTaxAward(mNumCitizens, mBonusLevel);
		
		// Hilight the appropriate matrix icon
		UIStateToggleBtn[] stateToggleBtns = mPrefabSprite.mGob.GetComponentsInChildren<UIStateToggleBtn>();
		// Level icons above the bonus level get state 1, and those at or below it get state 0. For
		// example, bonus level 2 gives 0, 0, 0, 1, 1.
		int[] states = new int[5];
		
		for (int i = 0; i < 5; i++)
		{
			int state = (i > mBonusLevel ? 1 : 0);
			stateToggleBtns[i].SetState(state);
			states[i] = state;
			
			if (i == 4 && state == 1)
			{
				// Give me some more space for the diamonds;)
				Vector3 diamondPos = stateToggleBtns[i].transform.position;
				diamondPos.y = stateToggleBtns[i-1].transform.position.y;
				stateToggleBtns[i].transform.position = diamondPos;
			}	
		}
		
		for (int i = 0; i < 5; i++)
		{
			// Each row shows the award for a single citizen at that level.
			int amount = PlayerData.instance.GetTaxAward(1, i);
			mPrefabSprite.SetText("amount" + i.ToString(), amount.ToString());
			mPrefabSprite.SetText("text" + i.ToString(), GameText.GetString((GameText.ID.TributeBonus1 + i)));
		}

		for (int i = 0; i < 4; ++i)
		{
			// Toggles 5 to 8 each copy the state of level icon i + 1.
			int state = (states[i+1] == 1 ? 1 : 0);
			int sprite = i + 5;
			stateToggleBtns[sprite].SetState(state);
		}

		// Translate dungeon text.
		mPrefabSprite.SetText("ptitle", GameText.GetString(GameText.ID.TributeReceived));
		mPrefabSprite.SetText("bonus", GameText.GetString(GameText.ID.TributeDailyBonus));
		mPrefabSprite.SetText("Congrats", GameText.GetString(GameText.ID.TributeCongrats));
		mPrefabSprite.SetText("desc", GameText.GetString(GameText.ID.TributeDescription));
		mPrefabSprite.SetText("Citizens", GameText.GetString(GameText.ID.TributeCitizens));
		
		// OK Button
		mPrefabSprite.SetInputDelegate("Exit", InputDelegate_No);

		// At level 4 the award is paid out as gems, one per bounce, instead of coins.
		if (mBonusLevel == 4)
		{
			// Skip the coin stuff
			ChangeState(State.GemBounce);
		}
		else
		{
			ChangeState(State.RollUp);
		}
	}
	
	protected void ChangeState(State newState)
	{
		// Redirects based on the state being left. Leaving Bounce always finishes. Leaving
		// GemBounce finishes once every gem has been given. Leaving GemPause loops back to
		// GemBounce while gems remain and otherwise keeps None.
		switch (mState)
		{
		case State.Bounce:
			newState = State.None;
			break;
		case State.GemBounce:
			if (mGemsAwarded >= mBonusAmount)
			{
				newState = State.None;
			}
			break;
		case State.GemPause:
			if (mGemsAwarded < mBonusAmount)
			{
				newState = State.GemBounce;
			}
			break;
		}

		switch (newState)
		{
		case State.RollUp:
			mLoopSound = AudioManager.PlayThemeEvent("SFXTheme_Princess", "BonusMoney_Countup_LP", true);
			mPrefabSprite.SetText("numCitizens", GameText.BuildString(GameText.ID.TributeNumCitizens, 0));
			mPrefabSprite.SetText("numCoins", "0");
			mPrefabSprite.SetTextVisible("Congrats", false);
			mStateTime = kRollUpTime;
			break;
		case State.Bounce:
			KillLoopSound();
			AudioManager.PlayUIEvent("GainSoftCurrency");
			// Coins are granted exactly here, whether the roll-up ended on its own or was skipped.
			PlayerData.instance.AddSoftMoney(mBonusAmount);
			mPrefabSprite.SetText("numCitizens", GameText.BuildString(GameText.ID.TributeNumCitizens, mNumCitizens));
			SpriteText text = mPrefabSprite.SpriteTextEntry("numCoins");
			if (text != null)
			{
				text.Text = mBonusAmount.ToString();
				mBouncingTransform = text.transform;
				mOriginalScale = mBouncingTransform.localScale;
			}
			mStateTime = kCoinBounceTime;
			break;
		case State.GemBounce:
			// Example with an award of 3: gem 1, pause, gem 2, pause, gem 3, and then leaving
			// GemBounce goes straight to None.
			mGemsAwarded++;
			
			// This will increase next frame, so again next time if there's more
			PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Tax, "Daily Bonus", "CREDIT_IN_GAME_AWARD");
			
			// Hide the stuff representing coins now
			mPrefabSprite.SetTextVisible("Citizens", false);
			mPrefabSprite.SetTextVisible("numCitizens", false);
			mPrefabSprite.SetTextVisible("numCoins", false);
			mPrefabSprite.SetPackedSpriteVisible("Coin", false);
			
			mPrefabSprite.SetText("bottomamount", mGemsAwarded.ToString());
			
			UIButton button = mPrefabSprite.ButtonEntry("bottomgem");
			if (button != null)
			{
				mBouncingTransform = button.transform;
				mOriginalScale = mBouncingTransform.localScale;
			}
			
			mStateTime = kGemBounceTime;
			break;
		case State.GemPause:
			mBouncingTransform.localScale = mOriginalScale;
			mStateTime = kGemPauseTime;
			break;
		case State.None:
			switch (mState)
			{
			case State.Bounce:
				mFireworkEffect = CitizenManager.Effect.FireworksCoins;
				break;
			case State.GemBounce:
				mFireworkEffect = CitizenManager.Effect.FireworksGems;
				
				// This is hackish, but just in case the gem bounce isn't animating up to the correct level
				mPrefabSprite.SetText("bottomamount", mBonusAmount.ToString());
				// A tap during the gem states jumps straight to None, so the gems not yet bounced
				// are granted here in one call.
				if (mGemsAwarded < mBonusAmount)
				{
					PlayerData.instance.AddHardMoney(mBonusAmount - mGemsAwarded, PlayerData.HardMoneySource.Tax, "Daily Bonus", "CREDIT_IN_GAME_AWARD");
				}
				break;
			}
			
			if (mBouncingTransform)
			{
				mBouncingTransform.localScale = mOriginalScale;
			}
			
			CFlurry.LogCustomEvent("TributeCollected", mNumCitizens.ToString(), mBonusLevel + 1, FloorManager.instance.GetFloorDepth());
			
			// The tiny time makes the first firework fire on the next Update.
			mStateTime = 0.001f;	// For now
			break;
		}

		mStateTimer = 0.0f;
		mState = newState;
	}

	public override void Update()
	{
		base.Update();
		
		mStateTimer += Time.deltaTime;
		
		// The state changes before percent is computed, so percent uses the new state's timer,
		// which has been reset to 0.
		if (mStateTimer >= mStateTime && mState != State.None)
		{
			ChangeState((State)((int)mState + 1));
		}
		
		float percent = mStateTimer / mStateTime;
		switch (mState)
		{
		case State.RollUp:

			// For example, 40 citizens halfway through the 3-second roll-up shows 20.
			int num = (int)(mNumCitizens * percent);
			mPrefabSprite.SetText("numCitizens", GameText.BuildString(GameText.ID.TributeNumCitizens, num));
			
			num = (int)(mBonusAmount * percent);
			mPrefabSprite.SetText("numCoins", num.ToString());
			
			// Gem stuff should be hidden by default to begin with - didn't feel like changing the prefab
			mPrefabSprite.SetButtonVisible("bottomgem", false);
			mPrefabSprite.SetTextVisible("bottomamount", false);
			break;
		case State.Bounce:
			float scale = 1.0f + Mathf.Sin(percent * Mathf.PI) * kCoinBounceMulti;
			mBouncingTransform.localScale = mOriginalScale * scale;
			break;
		case State.GemBounce:
			scale = 1.0f + Mathf.Sin(percent * Mathf.PI) * kGemBounceMulti;
			mBouncingTransform.localScale = mOriginalScale * scale;
			break;
		case State.None:
			// After each firework the timer restarts with a random wait of 0.15 to 0.65 seconds.
			// CreateFirework does nothing after three fireworks or when no effect was chosen.
			if (percent >= 1.0f)
			{
				CreateFirework();	// Lest we miss one due to unstable framerate
				mStateTime = UnityEngine.Random.Range(kMinFireworkDelay, kMaxFireworkDelay);
				mStateTimer = 0.0f;
			}	
			break;
		}
	}

	private void CreateFirework()
	{
		if (mFireworksCreated < kNumFireworks && mFireworkEffect != CitizenManager.Effect.Num)
		{
			// Spawn points are found by child name, numbered by how many fireworks have been
			// created. The count still rises when a point is missing.
			Transform fwpTransform = mPrefabSprite.mGob.transform.Find("Fireworks" + mFireworksCreated.ToString());
			if (fwpTransform)
			{
				AudioManager.PlayThemeEvent("SFXTheme_Princess", "Fireworks", false);					
				UnityEngine.Object.Instantiate(CitizenManager.instance.mEffectPrefabs[(int)mFireworkEffect], fwpTransform.position, fwpTransform.rotation);
			}
			mFireworksCreated++;
		}
	}
	
	private void KillLoopSound()
	{
		if (mLoopSound)
		{
			mLoopSound.Stop();
			mLoopSound = null;
		}
	}
	
	public override void CloseMenu()
	{
		KillLoopSound();
		ApplicationUtilities.instance.StartPlayhavenRequest("game_launch");
		base.CloseMenu();
	}
	
	private void InputDelegate_No(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (mState)
			{
			case State.None:
				CloseMenu();
				break;
			case State.GemPause:
			case State.GemBounce:
				// Setting mState first makes ChangeState treat this as leaving GemBounce, so the
				// final branch tops up the remaining gems and picks the gem fireworks.
				mState = State.GemBounce;
				ChangeState(State.None);
				break;
			default:
				// From RollUp a tap jumps to Bounce, which grants the coins at once. From Bounce
				// it leads to None.
				ChangeState((State)((int)mState + 1));
				break;
			}
		}
	}
}
