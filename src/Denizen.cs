/*
 * Extends Citizen with a work floor, a birthday, and first and last names held as GameText ID
 * values. Save writes each name index to PlayerPrefs as an offset from the start of the name range
 * for the citizen's worker or pet type. Load adds that start back, so both calls must see the same
 * type for names to round-trip. A last name index of 0 means no last name, both in Name and in the
 * French and German branch of the setter.
 */
using UnityEngine;
using System;

public class Denizen : Citizen
{
	protected Floor mWorkFloor;
	protected short mFirstNameIndex;
	protected short mLastNameIndex;
	protected short mBirthMonth;
	protected short mBirthDay;
	
	// Hack! This was baked into the game 1.0 save files, so we need it to continue to offset old names correctly.
	short kNameStartEnumValueOnePointZero = 832;		//whats in the save
	
	public Denizen(CitizenController controller) : base(controller)
	{
		GenerateBirthday();
	}

	public override void Kill()
	{
		// After the base cleanup, the citizen leaves its work floor and the reference is dropped,
		// so a second Kill skips this part.
		base.Kill();

		if( mWorkFloor )
		{
			mWorkFloor.RemoveCitizen(this);
			mWorkFloor = null;
		}
	}
	
	protected virtual void GenerateBirthday()
	{
		// The birthday is the local date on which the object is created; Load overwrites it.
		mBirthMonth = (short)DateTime.Now.Month;
		mBirthDay = (short)DateTime.Now.Day;

	}
	
	public override Denizen denizen { get { return this; } }
	
	public Floor WorkFloor
	{
		get{ return mWorkFloor; }
		set{ mWorkFloor = value; }
	}
	
	public short FirstNameIndex
	{
		get{ return mFirstNameIndex; }
		set{ mFirstNameIndex = value; }
	}
	
	public short LastNameIndex
	{
		get{ return mLastNameIndex; }
		set{ 
			
			//for german and french no last names are used
			if( (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.French) ||
					(GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.German) )
			{
				// 0 is the no-last-name value that Name checks for.
				mLastNameIndex = 0;
			}
			else
			{
				mLastNameIndex = value; 
			}
		}
	}
	
	public override string Name
	{
		get{
			if( mLastNameIndex == 0 )
			{
				return GameText.GetString((GameText.ID)(int)mFirstNameIndex);
			}
			return GameText.GetString((GameText.ID)(int)mFirstNameIndex) + " " + GameText.GetString((GameText.ID)(int)mLastNameIndex);
		}
	}
	
	public string FirstName { get{ return GameText.GetString((GameText.ID)(int)mFirstNameIndex); } }
	public int BirthMonth { get{ return mBirthMonth; } }
	public int BirthDay { get{ return mBirthDay; } }
	
	public virtual void ConfigureUIPortrait( UIStateToggleBtn btn )
	{
		Renderer render = btn.renderer;
		if(render != null)
		{
			Material mat = render.material;
			if(mat != null)
			{
				// The portrait's material gets the masked hue-shift shader, fed with this
				// citizen's texture hue, saturation and value.
				mat.shader = UIHelper.instance.mUnlitMaskedHueShiftAlpha;
				mat.SetFloat("_HueShift", TextureHue);
				mat.SetFloat("_Sat", TextureSat);
				mat.SetFloat("_Val", TextureVal);
			}
		}
	}
	
	public void GetNameIDIndexes( out short fNameStart, out short fNameRange, out short lNameStart, out short lNameRange )
	{
		// Types other than worker and pet keep all four values at 0, so their names are saved and
		// loaded as raw IDs.
		fNameStart = 0;
		fNameRange = 0;
		lNameStart = 0;
		lNameRange = 0;
		
		switch( mType )
		{
		case CitizenManager.CitizenType.Worker:
			Worker.GetNameIDIndexes( WorkerType, out fNameStart, out fNameRange, out lNameStart, out lNameRange );
			break;
		case CitizenManager.CitizenType.Pet:
			Pet.GetNameIDIndexes( PetType, out fNameStart, out fNameRange, out lNameStart, out lNameRange );
			break;
		}
	}
	
	// ------------------------------------------
	// Load/Save
	// ------------------------------------------
	public override void Save( SaveData saveData, int citizenIndex )
	{
		base.Save( saveData, citizenIndex );
		
		// A citizen without a work floor saves floor number 0.
		int floor = ( mWorkFloor != null ) ? mWorkFloor.GetFloorNumber : 0;
		PlayerPrefs.SetInt("CitizenWorkFloorNumberAtCitizenIndex_" + citizenIndex, floor );

		short fNameStart, fNameRange, lNameStart, lNameRange;
		GetNameIDIndexes( out fNameStart, out fNameRange, out lNameStart, out lNameRange );
		// Example: a first name ID 5 above its range start is stored as 5.
		PlayerPrefs.SetInt("CitizenFirstNameAtCitizenIndex_" + citizenIndex, mFirstNameIndex - fNameStart );
		PlayerPrefs.SetInt("CitizenLastNameAtCitizenIndex_" + citizenIndex, mLastNameIndex - lNameStart );
		
		PlayerPrefs.SetInt("CitizenBirthMonthAtCitizenIndex_" + citizenIndex, mBirthMonth );
		PlayerPrefs.SetInt("CitizenBirthDayAtCitizenIndex_" + citizenIndex, mBirthDay );
	}
	
	public override void Load( CitizenSaveData citSaveData )
	{
		base.Load( citSaveData );
		
		short fNameStart, fNameRange, lNameStart, lNameRange;
		GetNameIDIndexes( out fNameStart, out fNameRange, out lNameStart, out lNameRange );

		// A stored offset inside the type's range is added back to the range start. Anything at or
		// above the range is shifted by the alternate base below instead.
		if( citSaveData.mFirstNameIndex < fNameRange ) //new names'
		{
			mFirstNameIndex = (short)(citSaveData.mFirstNameIndex + fNameStart);
		}
		else
		{
			short newWorkerNameStart = (short)(GameText.ID.DragonNameE3GloomBringer - 1 - kNameStartEnumValueOnePointZero);//this is the range where we added the new worker names.
			mFirstNameIndex = (short)(citSaveData.mFirstNameIndex + newWorkerNameStart);
		}
		
		//if lang is german or french we always want 0
		if( (citSaveData.mLastNameIndex < lNameRange) ||
				(citSaveData.mLastNameIndex == 0 && lNameRange == 0) )
		{
			// A stored 0 also passes when the type has no last-name range, as for dragons,
			// unicorns and flywackets, giving 0 + 0 = 0.
			mLastNameIndex = (short)(citSaveData.mLastNameIndex + lNameStart);
		}
		else
		{
			short newWorkerNameStart = (short)(GameText.ID.DragonNameE3GloomBringer - 1 - kNameStartEnumValueOnePointZero);//this is the range where we added the new worker names.
			mLastNameIndex = (short)(citSaveData.mLastNameIndex + newWorkerNameStart);
		}
		
		mBirthMonth = citSaveData.mBirthMonth;
		mBirthDay = citSaveData.mBirthDay;
	}
}
