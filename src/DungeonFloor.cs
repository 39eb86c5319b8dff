/*
 * Tracks VIPs trapped on a dungeon floor, all held as the floor's citizens. TrapVIP adds one to
 * this floor and to the global citizen list, and ReleaseVIP removes one by index. CanAddCitizen
 * caps both trapping and VIP use at a capacity that is raised after loading from the upgrade
 * level.
 */
using System.Collections.Generic;
using UnityEngine;

// Note: Dungeon floors guests are ALL VIPs.

public class DungeonFloor : SpecialFloor
{
	public const int kMaxTrappedVIPs = 3; 	// Max upgrade level = 2.

	/// <summary>
	/// Capacity checked by CanAddCitizen. It stays 1 until a load maps upgrade level 1 to 2 or
	/// level 2 to 3, so it never exceeds kMaxTrappedVIPs or the containers sized in InitFloor.
	/// </summary>
	private int mMaxVIPCount = 1;			// Expandable.

	public override void InitFloor( FloorType floorType, int floorNumber, FloorData.FloorDetails details )
	{
		base.InitFloor( floorType, floorNumber, details );

		// Both containers are sized for the top upgrade, so raising capacity needs no
		// reallocation. The tutorial flag is set before the popup, so the intro shows only for the
		// first dungeon initialised.
		mCitizens = new List<Citizen>( kMaxTrappedVIPs );
		mWanderLanes = new Citizen[ kMaxTrappedVIPs ];

		// Add a popup to introduce to new dungeon.
		if( !PlayerData.instance[ PlayerData.TutorialFlag.BuiltLuxurySuite ] )
		{
			PlayerData.instance[ PlayerData.TutorialFlag.BuiltLuxurySuite ] = true;
			Popup.CreateOK( GameText.GetString( GameText.ID.LuxurySuiteBuiltPopup ) );
		}
	}

	public override void OnPlayerSelected()
	{
	}



	// -----------------------------------------------
	// Trapped VIP finding.
	// -----------------------------------------------
	public override bool CanAddCitizen()
	{
		return ( mCitizens.Count < mMaxVIPCount );
	}

	public int NumberOfTrappedVIPs()
	{
		return mCitizens.Count;
	}

	public CitizenController GetTrappedVIPController( int index )
	{
		if( index < mCitizens.Count )
		{
			return mCitizens[ index ].Controller;
		}

		return null;
	}

	public VIP.VIPAbility TrappedVIPAbility( int index )
	{
		if( ( index < mCitizens.Count ) && ( mCitizens[ index ].vip != null ) )
		{
			return mCitizens[ index ].vip.Ability;
		}

		return VIP.VIPAbility.None;
	}

	/// <summary>
	/// Does nothing when the floor is full; otherwise the citizen joins this floor and the
	/// manager's global list.
	/// </summary>
	public void TrapVIP( CitizenController controller )
	{
		if( CanAddCitizen() )
		{
			Citizen vipCit = controller.Citizen;
			AddCitizen( vipCit, CitizenAddedMethod.TrappedVIP );
			CitizenManager.instance.GetCitizenList().Add( vipCit );
		}
	}

	public void ReleaseVIP( int index )
	{
		if( index < mCitizens.Count )
		{
			Citizen vipCit = mCitizens[ index ];

			RemoveCitizen( vipCit );
		}
	}
	
	// Champion callback.
	public override bool CanUseVIP( VIP.VIPAbility ability )
	{
		// Dungeons may only be used while a trap is still free.
		if( !CanAddCitizen() )
		{
			return false;
		}

		// A full dungeon rejects every ability; otherwise any ability except None is accepted, and
		// None defers to the base rule.
		if( ability != VIP.VIPAbility.None )
		{
			return true;
		}

		return base.CanUseVIP( ability );
	}


	public override void LoadFromPlayerPrefs( SaveData saveData, int floorIndex )
	{
		base.LoadFromPlayerPrefs( saveData, floorIndex );

		// Upgrade levels other than 1 or 2 leave the current capacity unchanged.
		if( mUpgradeLevel == 1 )
		{
			mMaxVIPCount = 2;
		}
		else if( mUpgradeLevel == 2 )
		{
			mMaxVIPCount = 3;
		}
	}

	public override void Load( SaveData saveData )
	{
		base.Load( saveData );

		if( mUpgradeLevel == 1 )
		{
			mMaxVIPCount = 2;
		}
		else if( mUpgradeLevel == 2 )
		{
			mMaxVIPCount = 3;
		}
	}
}
