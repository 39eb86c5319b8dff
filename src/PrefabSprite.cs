/*
 * Wraps one UI GameObject, either instantiated from a prefab or used as given. It caches the
 * object's child SpriteText, UIButton, PackedSprite and UIStateToggleBtn components so callers can
 * find them by GameObject name. Callers can then set text, visibility, input handlers and enabled
 * state without searching the hierarchy again. The cached arrays are filled once in the
 * constructor, so children added later aren't found. Delete destroys the object and clears the
 * caches. Visible slides the whole object off screen and back instead of deactivating it.
 */
using UnityEngine;
using System;

public class PrefabSprite
{
	public PrefabSprite( UnityEngine.GameObject prefab, bool skipInstantiate = false )
	{
		// With a null prefab nothing is created, mGob and the arrays stay null, and IsValid
		// reports false.
		if( prefab != null ){
			if ( !skipInstantiate ) {
				mGob = UnityEngine.Object.Instantiate( prefab ) as GameObject;
			}
			else{
				mGob = prefab;
			}
			
			mSpriteText = mGob.GetComponentsInChildren<SpriteText>();
			mButtons = mGob.GetComponentsInChildren<UIButton>();	
			mPackedSprites = mGob.GetComponentsInChildren<PackedSprite>();
			mToggleButtons = mGob.GetComponentsInChildren<UIStateToggleBtn>();
			
			// Scale is applied only when the menu scale is below 0.99, so values from 0.99 up
			// leave the prefab's own scale alone.
			if ( MenuManager.instance.MenuScale < 0.99f ) {
				mGob.transform.localScale = new Vector3( MenuManager.instance.MenuScale, MenuManager.instance.MenuScale, MenuManager.instance.MenuScale );
			}
		}
	}
	
	public void Delete()
	{
		if( mGob ){
			mSpriteText = null;
			mButtons = null;
			mPackedSprites = null;
			mToggleButtons = null;
			
			// DestroyImmediate removes the object in the same frame; because mGob is set to null
			// afterwards, a second Delete does nothing.
			UnityEngine.Object.DestroyImmediate( mGob );
			mGob = null;
		}
	}
	public void HideWithParticle( PackedSprite packedSprite, bool hide ){
		packedSprite.Hide( hide );
		// Only the first ParticleEmitter under the sprite is toggled; it stops emitting while the
		// sprite is hidden and resumes when shown.
		ParticleEmitter particleController = packedSprite.GetComponentInChildren<ParticleEmitter>();
		if( particleController ){
			particleController.emit = !hide;
		}
	}
	public void SetInputDelegate( string buttonName, EZInputDelegate del )
	{
		UIButton btn = ButtonEntry( buttonName );
		if ( btn != null )
		{
			btn.SetInputDelegate( del );
		}
	}
	
	public SpriteText SpriteTextEntry( string name )
	{
		// Returns the first cached entry whose GameObject name matches, or null; destroyed entries
		// compare equal to null in Unity and are skipped.
		for ( int i = 0; i < mSpriteText.Length; ++i )
		{
			if ( mSpriteText[i] != null && mSpriteText[i].name == name )
			{
				return mSpriteText[i];
			}
		}
		
		return null;
	}
	
	public SpriteText SpriteTextEntry( int index )
	{
		// Only the upper bound is checked; an index at or past the end, such as the value
		// GetTextEntryIndex returns for a missing name, yields null.
		if ( index < mSpriteText.Length )
			return mSpriteText[index];
		
		return null;
	}
	
	public void SetText( string spriteTextName, string text )
	{
		SpriteText sprText = SpriteTextEntry( spriteTextName );
		if ( sprText != null )
		{
			// Assigning only when the text differs skips redundant updates; the entry is unhidden
			// either way.
			if ( sprText.Text != text )
			{	
				sprText.Text = text;
			}
			
			sprText.Hide( false );
		}
	}
	/// <summary>
	/// Unlike the two-argument overload, this one always reassigns the text, together with the
	/// colour.
	/// </summary>
	public void SetText( string spriteTextName, string text, Color color )
	{
		SpriteText sprText = SpriteTextEntry( spriteTextName );
		if ( sprText != null )
		{
			sprText.color = color;
			sprText.Text = text;
			
			sprText.Hide( false );
		}
	}
	
	/// <summary>
	/// The index overload changes text only and leaves visibility as it is.
	/// </summary>
	public void SetText( int spriteTextIndex, string text )
	{
		if ( spriteTextIndex < mSpriteText.Length )
		{
			if ( mSpriteText[spriteTextIndex].Text != text )
			{	
				mSpriteText[spriteTextIndex].Text = text;
			}
		}
	}

	public void SetTextVisible( string spriteTextName, bool visible )
	{
		SpriteText sprText = SpriteTextEntry( spriteTextName );
		if ( sprText != null )
		{
			sprText.Hide( !visible );
		}
	}
	
	public void SetTextVisible( int spriteTextIndex, bool visible )
	{
		if ( spriteTextIndex < mSpriteText.Length )
		{
			mSpriteText[spriteTextIndex].Hide( !visible );
		}
	}
	
	public int GetTextEntryIndex( string name )
	{
		for ( int i = 0; i < mSpriteText.Length; ++i )
		{
			if ( mSpriteText[i].name == name )
				return i;
		}
		
		// A missing name returns Length, an index that the int overloads of SetText,
		// SetTextVisible and SpriteTextEntry treat as out of range and ignore.
		return mSpriteText.Length;
	}
	
	public void SetButtonVisible( string name, bool visible )
	{
		UIButton btn = ButtonEntry( name );
		if ( btn != null )
		{
			SetButtonVisible( btn, visible );
		}
	}
	
	public void SetButtonVisible( UIButton btn, bool visible )
	{
		btn.Hide( !visible );
		
		// the sprite text may not be parented to the button
		if ( btn.spriteText != null )
		{
			btn.spriteText.Hide( !visible );
		}
	}
	
	public UIButton ButtonEntry( string name )
	{
		for ( int i = 0; i < mButtons.Length; ++i )
		{
			if ( mButtons[i] != null && mButtons[i].name == name )
			{
				return mButtons[i];
			}
		}
		
		return null;
	}
	
	public void SetButtonAndChildrenVisible( UIButton btn, bool isVisible )
	{
		if ( btn )
		{
			bool hide = !isVisible;
	
			// GetComponentsInChildren also returns components on the button's own GameObject, so
			// the button itself is hidden along with its active children.
			AutoSpriteBase[] isb = btn.GetComponentsInChildren<AutoSpriteBase>();
			for ( int i = 0; i < isb.Length; ++i )
			{
				isb[i].Hide( hide );
			}
			
			SpriteText[] sprText = btn.GetComponentsInChildren<SpriteText>();
			for ( int i = 0; i < sprText.Length; ++i )
			{
				sprText[i].Hide( hide );
			}
		}
	}
	
	public void SetXLocalPosition( GameObject gob, float xPos )
	{
		if( gob != null ){
			Vector3 pos = gob.transform.localPosition;
			pos.x = xPos;
			gob.transform.localPosition = pos;
		}
	}
	
	public UIStateToggleBtn ToggleButtonEntry( string name )
	{
		for ( int i = 0; i < mToggleButtons.Length; ++i )
		{
			if ( mToggleButtons[i] != null && mToggleButtons[i].name == name )
			{
				return mToggleButtons[i];
			}
		}
		
		return null;
	}
	
	public void SetPackedSpriteVisible( string name, bool isVisible )
	{
		PackedSprite ps = PackedSpriteEntry( ref name );
		if ( ps )
		{
			ps.Hide( !isVisible );
		}
	}
	
	public PackedSprite PackedSpriteEntry( ref string name )
	{
		for ( int i = 0; i < mPackedSprites.Length; ++i )
		{
			if ( mPackedSprites[i] != null && mPackedSprites[i].name == name )
			{
				return mPackedSprites[i];
			}
		}
		
		return null;
	}
	
	public void DisableButtonCollider( string name )
	{
		UIButton btn = ButtonEntry( name );
		if ( btn != null )
		{
			DisableButtonCollider( btn );
		}
	}
	
	public void DisableButtonCollider( UIButton btn )
	{
		BoxCollider bc = btn.GetComponent<BoxCollider>();
		if ( bc != null )
		{
			// Shrinking the collider to zero size stops it from receiving touches while leaving
			// the component and button enabled.
			bc.size = Vector3.zero;
		}
	}
	
	public bool Visible
	{
		get { return mIsVisible; }
		set
		{
			// Acts only on a change, and mIsVisible starts true, so the first change is always a
			// hide; that hide records mOrigXPos before a later show restores it.
			if ( mGob && mIsVisible != value )
			{
				mIsVisible = value;
				
				// slide on/off the screen
				Vector3 currPos = mGob.transform.position;
				
				if ( mIsVisible )
				{
					currPos.x = mOrigXPos;	
				}
				else
				{
					mOrigXPos = currPos.x;
					// Only world x moves, to 2.5, the position this code uses as off screen; y and
					// z are kept.
					currPos.x = 2.5f;	// hardcoded offscreen
				}
				
				mGob.transform.position = currPos;
			}
		}
	}
	
	public void Enable( bool enabled )
	{
		if ( mButtons != null && mIsEnabled != enabled )
		{
			mIsEnabled = enabled;
			
			int entries = mButtons.Length;
			for ( int i = 0; i < entries; ++i )
			{
				// Buttons being disabled are reset to state 0 before their input is turned off.
				if ( !enabled )
				{
					mButtons[i].SetState( 0 );
				}
				mButtons[i].controlIsEnabled = enabled;
			}
		}
	}
	
	public bool IsValid
	{
		// Toggle buttons and packed sprites are not part of this check.
		get { if ( mGob != null && mSpriteText != null && mButtons != null ) return true; return false; }
	}
	
	public void SetPosition( Vector3 pos ){
		if( mGob ){
        	mGob.transform.position = pos;
		}
	}
	
		
	/// <summary>
	/// These fields are public so callers can reach the object and caches directly; every lookup
	/// method iterates these arrays.
	/// </summary>
	public GameObject	mGob;
	public SpriteText[]	mSpriteText;
	public UIButton[]	mButtons;
	public PackedSprite[] mPackedSprites;
	public UIStateToggleBtn[] mToggleButtons;
	
	float mOrigXPos = 0.0f;
	
	bool mIsVisible = true;
	bool mIsEnabled = true;
}
