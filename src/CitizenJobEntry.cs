/*
 * Fills one reused scroll-list row with a citizen (a worker or a pet) or with a floor. In citizen
 * mode, UpdateEntry writes the name, dream job or breed, stats and portrait, stores the row, and
 * then calls UpdateJobText to fill the job or residence slot and the happiness toggle.
 * UpdateJobText does nothing until UpdateEntry has stored a row, so it can be called again later
 * to refresh only that part. In the floor modes, UpdateEntry shows the floor's name and type, or a
 * no-job text when there is no floor.
 */
using UnityEngine;
using System;
using System.Text;

public class CitizenJobEntry
{
	/// <summary>
	/// The values are cast to indices into the row's SpriteText array, so reordering them moves
	/// text into other slots.
	/// </summary>
	enum CitizenJobTextID
	{
		DreamJob,		// Unicorn Farmer
		Job,			// (House name)
		Name,			// Cindy
		Stats			// 100 100 100 100 100
	}
	
	/// <summary>
	/// Floor rows reuse slots 0 and 1 of the same array with these meanings instead.
	/// </summary>
	enum FloorJobTextID
	{
		Name,			// Babayega residence
		Type			// residence
	}
	
	public enum ToggleButton
	{
		Portrait = 0,
		Happiness
	}
	
	public enum Mode
	{
		CitizenJob = 0,
		FloorJob,
		FloorResidence
	}

	/// <summary>
	/// The denizen constructor leaves this at its default, and the floor constructor sets it.
	/// </summary>
	public Mode mMode = Mode.CitizenJob;

	public ScrollEntry mEntry = null;
	public Denizen mDenizen = null;
	public Floor mFloor = null;

	public CitizenJobEntry(Denizen denizen)
	{
		mDenizen = denizen;
	}
	
	public CitizenJobEntry(Floor floor, Mode mode)
	{
		mFloor = floor;
		mMode = mode;
	}
	
	// Update all entry data
	public void UpdateEntry(ScrollEntry entry, int debugIndex, int debugPage)
	{
		SpriteText[] txt = entry.mSpriteText;
		if(mMode == Mode.CitizenJob)
		{
			// Set up citizen for viewing
			mEntry = entry;
			
			txt[(int)CitizenJobTextID.Name].Text = mDenizen.Name;
			Utils.ScaleSpriteText(txt[(int)CitizenJobTextID.Name]);
			
			// Check if this is human or pet
			if(mDenizen.worker)
			{
				// Set up dream job
				txt[(int)CitizenJobTextID.DreamJob].Text = GameText.BuildString(GameText.ID.DreamJobName, mDenizen.worker.DreamJobName);
				
				// Stats
				StringBuilder sB = GameText.mStringBuilder;
				// The builder is shared through GameText, so it is cleared before use and copied
				// out by ToString before anything else can reuse it.
				sB.Length = 0;
				// Each of the five stats is prefixed with the color of the floor type at the same
				// index and followed by a space, so skill i is tinted like floor type i.
				for(int skill = 0; skill < 5; ++skill)
				{
					sB.Append(FloorData.instance.GetFloorTypeColor(skill));
					sB.Append(mDenizen.worker.mStats[skill].ToString());
					sB.Append(" ");
				}
				
				txt[(int)CitizenJobTextID.Stats].Text = sB.ToString();
			}
			else if(mDenizen.pet)
			{
				// Dragon is kept when PetType matches neither case below.
				GameText.ID petID = GameText.ID.DragonSpeciesName;
				// The breed name ID is offset from the species ID by Index * 2 + 1, so a pet with
				// Index 2 reads the ID five past the species name.
				switch(mDenizen.pet.PetType)
				{
				case CitizenManager.PetType.Unicorn:		petID = GameText.ID.UnicornSpeciesName;		break;
				case CitizenManager.PetType.Flywacket:		petID = GameText.ID.FlywacketSpeciesName;	break;
				}
				
				// Set up breed
				txt[(int)CitizenJobTextID.DreamJob].Text = GameText.GetString(GameText.ID.BreedText) + " " + 
					GameText.GetString((GameText.ID)( (int)petID + mDenizen.pet.Index * 2 + 1 ));
				
				// Set residence house
				txt[(int)CitizenJobTextID.Job].Color = mDenizen.CurrentFloor.FloorTextColor;
				txt[(int)CitizenJobTextID.Job].Text = mDenizen.CurrentFloor.GetFloorName;
			}
			
			// Set portrait
			mDenizen.ConfigureUIPortrait(mEntry.mToggleBtn[(int)ToggleButton.Portrait]);
			// This runs only after mEntry has been set above, and it rewrites the Job slot for
			// pets as well.
			UpdateJobText();
		}
		else
		{
			// Might not have floor here yet
			bool isResidence = (mMode == Mode.FloorJob || mMode == Mode.FloorResidence);
			
			if(isResidence)
			{
				if(mFloor == null)
				{
					txt[(int)FloorJobTextID.Name].Color = Color.white;
					txt[(int)FloorJobTextID.Name].Text = GameText.GetString(GameText.ID.NoJob);
					
					// Hide type
					txt[(int)FloorJobTextID.Type].Hide(true);
				}
				else
				{
					// Rows are reused, so a type slot hidden by an earlier entry with no floor
					// must be shown again.
					Color textColor = mFloor.FloorTextColor;
					txt[(int)FloorJobTextID.Name].Color = textColor;
					txt[(int)FloorJobTextID.Name].Text = mFloor.GetFloorName;
					
					// Show type
					txt[(int)FloorJobTextID.Type].Hide(false);
					txt[(int)FloorJobTextID.Type].Color = textColor;
					txt[(int)FloorJobTextID.Type].Text = mFloor.GetFloorTypeName;
				}
			}
		}
	}
	
	// Update Job text
	public void UpdateJobText()
	{
		// mEntry is set only in citizen mode, so floor entries and entries that were never
		// displayed skip this.
		if(mEntry != null)
		{
			if(mDenizen.worker)
			{
				// Normal job
				ProductFloor floor = mDenizen.WorkFloor as ProductFloor;
				// A work floor that is not a ProductFloor, or no work floor at all, shows the
				// no-job text in white.
				if(floor)
				{
					mEntry.mSpriteText[(int)CitizenJobTextID.Job].Color = floor.FloorTextColor;
					mEntry.mSpriteText[(int)CitizenJobTextID.Job].Text = floor.GetFloorName;
				}
				else
				{
					mEntry.mSpriteText[(int)CitizenJobTextID.Job].Color = Color.white;
					mEntry.mSpriteText[(int)CitizenJobTextID.Job].Text = GameText.GetString(GameText.ID.NoJob);
				}
				
				// Toggle state for happy rate
				mEntry.mToggleBtn[(int)ToggleButton.Happiness].SetState((int)mDenizen.worker.GetHappyRating());
			}
			else if(mDenizen.pet)
			{
				// Pet sleep/activation time
				float elapsedTime = (float)DateTime.Now.Subtract(mDenizen.pet.TimeActivated).TotalHours;
				
				// The toggle state comes from the hours since activation: up to 24 gives 0, up to
				// 48 gives 1, and more gives 2, so 30 hours gives 1.
				if(elapsedTime <= 24.0f)
				{
					mEntry.mToggleBtn[(int)ToggleButton.Happiness].SetState(0);
				}
				else if(elapsedTime <= 48.0f)
				{
					mEntry.mToggleBtn[(int)ToggleButton.Happiness].SetState(1);
				}
				else
				{
					mEntry.mToggleBtn[(int)ToggleButton.Happiness].SetState(2);
				}
				
				// Set residence house
				mEntry.mSpriteText[(int)CitizenJobTextID.Job].Color = mDenizen.CurrentFloor.FloorTextColor;
				mEntry.mSpriteText[(int)CitizenJobTextID.Job].Text = mDenizen.CurrentFloor.GetFloorName;
				
				// Update Ready/Unready text
				PetData.PetEntry petEntry = PetData.instance.GetPetEntry(mDenizen.pet.PetType, mDenizen.pet.Index);
				// The pet is Ready once the elapsed hours exceed its active hours plus its rest
				// hours; with 8 + 16, a pet at 25 hours is Ready.
				if(elapsedTime > petEntry.GetActiveHours(mDenizen.pet.PetType) + petEntry.GetRestHours(mDenizen.pet.PetType))
				{
					mEntry.mSpriteText[(int)CitizenJobTextID.Stats].Text = GameText.GetString(GameText.ID.ReadyText);
				}
				else
				{
					mEntry.mSpriteText[(int)CitizenJobTextID.Stats].Text = GameText.GetString(GameText.ID.UnreadyText);
				}
			}
		}
	}
}
