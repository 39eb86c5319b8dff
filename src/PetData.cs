/*
 * A scene component holding editor-filled tables of pet entries for dragons, unicorns and
 * flywackets, reached through a lazily cached instance. Lookups by type and index return null
 * outside an array's bounds. Random picks use each entry's weight, either across all entries or
 * only across the last few. Each entry's active hours, rest hours and modifier can be overridden
 * by dynamic values keyed by the entry name plus a type suffix, falling back to the serialized
 * fields.
 */
using UnityEngine;

public class PetData : MonoBehaviour 
{
	private static PetData s_instance = null;
	
	public PetEntry[] Dragons;
	public PetEntry[] Unicorns;
	public PetEntry[] Flywackets; //Quest Mode pets, but underscore seems wonky
	
	
	public static PetData instance
	{
		get 
    	{ 
        	// The scene is searched only while nothing is cached. A failed search logs and returns
        	// null, and the next access searches again.
        	if( s_instance == null )
			{
				s_instance = FindObjectOfType(typeof(PetData)) as PetData;
				if( s_instance == null )
				{
					Debug.Log( "Could not locate PetData object" );
				}
			}
			return s_instance; 
    	}
	}
	
	public PetEntry GetPetEntry( CitizenManager.PetType type, int index )
	{
		// Pet types without an array, and any index outside the array, give null.
		switch( type )
		{
			case CitizenManager.PetType.Dragon:
				if( index >= 0 && index < Dragons.Length )
				{
					return Dragons[index];
				}
				break;
			case CitizenManager.PetType.Unicorn:
				if( index >= 0 && index < Unicorns.Length )
				{
					return Unicorns[index];
				}
				break;
			case CitizenManager.PetType.Flywacket:
				if( index >= 0 && index < Flywackets.Length )
				{
					return Flywackets[index];
				}
				break;
		}
		return null;
	}
	
	public short GetRandomIndex( CitizenManager.PetType type )
	{
		PetEntry[] entries = null;
		switch( type )
		{
			case CitizenManager.PetType.Dragon:
				entries = Dragons;
				break;
			case CitizenManager.PetType.Unicorn:
				entries = Unicorns;
				break;
			case CitizenManager.PetType.Flywacket:
				entries = Flywackets;
				break;
		}
		
		// Unknown types or empty arrays log and fall back to index 0.
		if( entries == null || entries.Length == 0 )
		{
			Debug.Log( "PetData: GetRandomIndex - null or no pet entries for PetType " + type.ToString() );
			return 0;
		}
		
		int[] weights = new int[entries.Length];
		for( int i=0; i<weights.Length; ++i )
		{
			weights[i] = entries[i].mWeight;
		}
		
		// RandomUtils.WeightedChoice makes the pick, and its index maps straight to the entry.
		return (short)RandomUtils.WeightedChoice(ref weights);
	}
	
	public int GetRandomRareIndex( CitizenManager.PetType type )
	{
		PetEntry[] entries = null;
		// Rare pets are the last entries of each array: 4 for dragons, 3 for the other types.
		int raritySize = 3; // top 3 pets for dragons, unicorns and flys
		switch( type )
		{
			case CitizenManager.PetType.Dragon:
				entries = Dragons;
				raritySize = 4;  // top 4 pets for dragons
				break;
			case CitizenManager.PetType.Unicorn:
				entries = Unicorns;
				break;
			case CitizenManager.PetType.Flywacket:
				entries = Flywackets;
				break;
		}
		
		if( entries == null || entries.Length == 0 )
		{
			return -1;
		}
		
		int index = 0;
		// Example: with 10 dragons the slice starts at index 6 and weighs entries 6 to 9. With 4
		// or fewer entries, the whole array is used.
		if( entries.Length > raritySize )
		{
			index = entries.Length-raritySize;
		}
		int size = entries.Length - index;
		
		int[] weights = new int[size];
		for( int i=0; i<weights.Length; ++i )
		{
			weights[i] = entries[i + index].mWeight;
		}
		
		// The pick is made within the slice, so the slice start is added back.
		int result = RandomUtils.WeightedChoice(ref weights) + index;
		return result;
	}
	[System.Serializable]
	public class PetEntry //this class used to be a struct, but that caused problems with the weighted choice call, which forced this change
	{
		public string mName;
		public int mWeight;
		public float mColorHue;
		public float mColorSat;
		public float mColorValue;
		public float mActiveHours;
		public float mRestHours;
		
		public ProductModifier.Type mModifierType;
		public float mModifierValue; //ProductModifier.Value
		
		public float GetActiveHours( CitizenManager.PetType petType )
		{
			// All types read tables named for dragons and differ only in the key suffix. Types
			// other than unicorn and flywacket use the dragon suffix.
			string strKey = mName + "DragonKey";
			switch( petType )
			{
				case CitizenManager.PetType.Unicorn:
					strKey = mName + "UnicornKey";
					break;
				case CitizenManager.PetType.Flywacket:
					strKey = mName + "FlywacketKey";
					break;
			}
			DynamicFloatValue floatValue = DynamicValueGrabber.instance.GetDynamicFloatValue( strKey, "DragonsActiveHours" );
			if( floatValue != null )
			{
				return floatValue.GetCurrentValue();
			}
			
			// The serialized value is used when no dynamic value exists for the key.
			return mActiveHours;
		}
		
		public float GetRestHours( CitizenManager.PetType petType )
		{
			string strKey = mName + "DragonKey";
			switch( petType )
			{
				case CitizenManager.PetType.Unicorn:
					strKey = mName + "UnicornKey";
					break;
				case CitizenManager.PetType.Flywacket:
					strKey = mName + "FlywacketKey";
					break;
			}
			// Same key scheme as GetActiveHours, read from the rest-hours table.
			DynamicFloatValue floatValue = DynamicValueGrabber.instance.GetDynamicFloatValue( strKey, "DragonsRestHours" );
			if( floatValue != null )
			{
				return floatValue.GetCurrentValue();
			}
			
			return mRestHours;
		}
		
		public float GetModifierValue( CitizenManager.PetType petType )
		{
			string strKey = mName + "DragonKey";
			switch( petType )
			{
				case CitizenManager.PetType.Unicorn:
					strKey = mName + "UnicornKey";
					break;
				case CitizenManager.PetType.Flywacket:
					strKey = mName + "FlywacketKey";
					break;
			}
			// Same key scheme again, read from the modifier table, with mModifierValue as the
			// fallback.
			DynamicFloatValue floatValue = DynamicValueGrabber.instance.GetDynamicFloatValue( strKey, "DragonsModifierValues" );
			if( floatValue != null )
			{
				return floatValue.GetCurrentValue();
			}
			
			return mModifierValue;
		}
	};
}
