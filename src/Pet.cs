/*
 * Holds a pet citizen's type, its index into PetData's entries for that type, its state and the
 * time it was last activated. The PetData entry found by type and index supplies active hours,
 * rest hours and a modifier. These values drive CanBeActivated, UpdateSinceLastPlay and
 * GetPowerString. UpdateSinceLastPlay compares the hours since activation with the entry's active
 * hours and tells the controller to activate, sleep or wander the pet. Save and Load add the pet
 * fields to the Denizen data.
 */
using UnityEngine;
using System;

public class Pet : Denizen
{
	public enum PetState
	{
		Wandering,
		Active,
		Sleeping,
		Num
	}
	
	// Portrait states of the UI toggle button; Worker.ConfigureUIPortrait uses the numbers between them.
	protected enum kUIPortStates
	{
		Original = 0,
		Dragon = 7,
		Unicorn = 12,
		Percinous = 16,
		Flywacket0 = 17
	}
	
	protected CitizenManager.PetType mPetType = CitizenManager.PetType.None;
	protected short mPetIndex = -1;
	protected PetState mPetState = PetState.Num;
	protected DateTime mTimeActivated = DateTime.MinValue;
	protected int mModifierID;
	
	protected bool mJustLoaded;
	
	public Pet(CitizenController controller, CitizenManager.PetType petType, int petIndex) : base(controller)
	{
		mType = CitizenManager.CitizenType.Pet;
		mPetType = petType;
		// -1 requests a weight-based random entry from PetData; any other value is kept as given.
		if( petIndex == -1 )
		{
			mPetIndex = PetData.instance.GetRandomIndex( mPetType );
		}
		else
		{
			mPetIndex = (short)petIndex;
		}
	}
	
	public static void GetNameIDIndexes( CitizenManager.PetType type, out short fNameStart, out short fNameRange, out short lNameStart, out short lNameRange )
	{
		// These defaults apply only to pet types not listed below. Each range is end minus start,
		// and callers use it as an exclusive upper bound.
		fNameStart = (short)GameText.ID.PetFirstName_Start;
		fNameRange = (short)(GameText.ID.MOBIOauth_InvalidRefreshTokenErrorLabel - fNameStart);
		lNameStart = (short)GameText.ID.EarningsEncheanted;
		lNameRange = (short)(GameText.ID.OnboardingPetsDeclineResponse - lNameStart);
		
		switch( type )
		{
			case CitizenManager.PetType.Dragon:
				fNameStart = (short)GameText.ID.DragonNameE3GloomBringer;
				fNameRange = (short)(GameText.ID.DragonNameKingKingDynasty - fNameStart);
				// Dragons, unicorns and flywackets get no last names, with a start and range of 0.
				lNameStart = 0;
				lNameRange = 0;
				break;
			case CitizenManager.PetType.Unicorn:
				fNameStart = (short)GameText.ID.Unicorn0PersonalName_E3TidalForce;
				fNameRange = (short)(GameText.ID.Unicorn8PersonalName_Royalty - fNameStart);
				lNameStart = 0;
				lNameRange = 0;
				break;
			case CitizenManager.PetType.Flywacket:
				fNameStart = (short)GameText.ID.DragonPlaceholder;
				fNameRange = (short)(GameText.ID.UnicornPlaceholder - fNameStart);
				lNameStart = 0;
				lNameRange = 0;
				break;
		}
	}
	
	public override void InitCitizen(int textureIndex, float textureHue, float textureSat, float textureLum, int headIndex )
	{
		base.InitCitizen(textureIndex, textureHue, textureSat, textureLum, headIndex );
		
		short fNameStart, fNameRange, lNameStart, lNameRange;
		GetNameIDIndexes( mPetType, out fNameStart, out fNameRange, out lNameStart, out lNameRange );
		
		// Random.Range(0, 0) on ints returns 0, so a zero range yields the start itself, which for
		// these types is a last name index of 0.
		int firstNameIndex = UnityEngine.Random.Range( 0, fNameRange ) + fNameStart;
		int lastNameIndex = UnityEngine.Random.Range( 0, lNameRange ) + lNameStart;
		
		FirstNameIndex = (short)firstNameIndex;
		LastNameIndex = (short)lastNameIndex;
	}
	
	public override void ConfigureUIPortrait( UIStateToggleBtn btn )
	{
		int stateIndex = (int)kUIPortStates.Original;  //0
		bool doHueShift = false;
		switch (PetType)
		{
		case CitizenManager.PetType.Dragon:
			if (mPetIndex == 6) //Sir Percinous = last in the list
			{
				stateIndex = (int)kUIPortStates.Percinous;  //16
				doHueShift = true;
			}
			else
			{
				stateIndex = (int)kUIPortStates.Dragon;//7
			}
			break;
		case CitizenManager.PetType.Unicorn:
			stateIndex = (int)kUIPortStates.Unicorn;
			break;
		case CitizenManager.PetType.Flywacket:
			stateIndex = mPetIndex + (int)kUIPortStates.Flywacket0;//Flywacket types based on mPetIndex = indexes lastKey + 1 (17);  17 + 0, + 1, + 2, + 3
			doHueShift = true;
			break;
		}
		btn.SetState( stateIndex );
		
		// The base hue-shift shader is applied only while the flag is false, so the Percinous and
		// flywacket states keep their own material.
		if( doHueShift == false )
		{
			base.ConfigureUIPortrait( btn );
		}
	}
	
	public string GetPowerString( Color textColor )
	{
		PetData.PetEntry entry = PetData.instance.GetPetEntry( mPetType, mPetIndex );
		
		GameText.ID indexOffset = GameText.ID.DragonSpeciesName;
		switch( mPetType )
		{
			case CitizenManager.PetType.Dragon:
				indexOffset = GameText.ID.DragonSpeciesName;
				// Example: dragon index 3 uses DragonSpeciesName + 8. The " +50%" suffix is added
				// only when the modifier equals exactly 2.5.
				if(entry.GetModifierValue(mPetType) == 2.5f)
				{
					return GameText.BuildString( indexOffset + mPetIndex * 2 + 2, " +50%" );
				}
				else
				{
					return GameText.BuildString( indexOffset + mPetIndex * 2 + 2, System.String.Empty );
				}
			case CitizenManager.PetType.Unicorn:
				indexOffset = GameText.ID.UnicornSpeciesName;
				// A unicorn modifier of 0.25 is shown as 25.
				return GameText.BuildString( indexOffset + mPetIndex * 2 + 2, (int)(entry.GetModifierValue( mPetType )*100), textColor );
			case CitizenManager.PetType.Flywacket:
				indexOffset = GameText.ID.FlywacketSpeciesName;
				// Every flywacket index uses one fixed ID, with the modifier truncated to an int.
				return GameText.BuildString( indexOffset + 2, (int)entry.GetModifierValue( mPetType ), textColor );
		}
		
		// Any other pet type gets an empty string.
		return string.Empty;
	}
	
	public bool CanBeActivated()
	{
		PetData.PetEntry entry = PetData.instance.GetPetEntry( mPetType, mPetIndex );
		// Example: 4 active hours plus 20 rest hours means 24 hours must pass since activation.
		// With the initial MinValue, this is true at once.
		return (DateTime.Now.Subtract(mTimeActivated).TotalHours >= (entry.GetActiveHours(mPetType) + entry.GetRestHours(mPetType))); 
	}
	
	public override void UpdateSinceLastPlay( int seconds )
	{
		float hoursElapsed = (float)DateTime.Now.Subtract(mTimeActivated).TotalHours;
		
		PetData.PetEntry entry = PetData.instance.GetPetEntry( mPetType, mPetIndex );
		// While still inside the active window, a freshly loaded pet is reactivated on its
		// controller.
		if( hoursElapsed < entry.GetActiveHours(mPetType) )
		{
			if( mJustLoaded )
			{
				mCitizenController.ActivatePet( true );
			}
		}
		else
		{
			// Past the window, an Active pet is put to sleep, and a freshly loaded one also starts
			// wandering.
			if( mPetState == PetState.Active )
			{
				mCitizenController.SleepPet();
			}
			
			if( mJustLoaded )
			{
				mCitizenController.WanderPet( mJustLoaded );
			}
		}
		
		// Cleared here, so only the first update after Load can reactivate the pet or send it
		// wandering.
		mJustLoaded = false;
	}
	
	// ------------------------------------------
	// Load/Save
	// ------------------------------------------
	public override void Save( SaveData saveData, int citizenIndex )
	{
		base.Save( saveData, citizenIndex );

		PlayerPrefs.SetInt("CitizenPetTypeAtCitizenIndex_" + citizenIndex, (int)mPetType );
		PlayerPrefs.SetInt("CitizenPetIndexAtCitizenIndex_" + citizenIndex, mPetIndex );
		PlayerPrefs.SetInt("CitizenPetStateAtCitizenIndex_" + citizenIndex, (int)mPetState );
		
		// The 64-bit ToBinary value is split into its high 32 bits here and its low 32 bits below,
		// each cast to int.
		PlayerPrefs.SetInt("CitizenPetTimeActivated_1of2_AtCitizenIndex_" + citizenIndex, (int)(mTimeActivated.ToBinary() >> 32) );
		PlayerPrefs.SetInt("CitizenPetTimeActivated_2of2_AtCitizenIndex_" + citizenIndex, (int)(mTimeActivated.ToBinary() & 0xffffffff) );
	}
	

	public override void Load( CitizenSaveData citSaveData )
	{
		// Set before base.Load, because Denizen.Load looks up the name ranges through PetType,
		// which reads this field.
		mPetType = citSaveData.mPetType;
		base.Load( citSaveData );
		
		mPetIndex = citSaveData.mPetIndex;
		mPetState = citSaveData.mPetState;

		mTimeActivated = citSaveData.mPetTimeActivated;

		// Marks the next UpdateSinceLastPlay as the first one after loading.
		mJustLoaded = true;
	}
	
	public override CitizenManager.PetType PetType
	{
		get { return mPetType; }
	}
	
	public override Pet pet { get { return this; } }
	
	public int Index
	{
		get{ return mPetIndex; }
	}
	
	public PetState State
	{
		get{ return mPetState; }
		set{ mPetState = value; }
	}
	
	public int ModifierID
	{
		get{ return mModifierID; }
		set{ mModifierID = value; }
	}
	
	public DateTime TimeActivated
	{
		get{ return mTimeActivated; }
		set{ mTimeActivated = value; }
	}
}
