using UnityEngine;

[System.Serializable]
public class SpriteAtlasManager
{
	[System.Serializable]
	public class SpriteAtlas
	{
	    public Material mMaterial;
		public Vector2 mSizePerUV = Vector2.zero;
		
		/// <summary>
		/// The arguments are not used. Material and size come from the serialized fields and Init.
		/// </summary>
		public SpriteAtlas( Texture2D atlasTexture, int numEntries )
		{
		}
		
		/// <summary>
		/// Both axes divide by screen height, so sprites keep the texture's aspect. Example: a 1024
		/// x 512 texture on a 640 x 960 screen gives adjustedResolution 1.0 and mSizePerUV (1.067,
		/// 0.533).
		/// </summary>
		public void Init()
		{
			float adjustedResolution = Screen.width / 640.0f;
			mSizePerUV.x = ( (float)mMaterial.mainTexture.width / (float)Screen.height ) * adjustedResolution;
		    mSizePerUV.y = ( (float)mMaterial.mainTexture.height / (float)Screen.height ) * adjustedResolution;
		}
	}
	
	public const int kOrthoLayer = 9;
	
	public enum Atlas
	{
		Main,
		Num,
	}
	
	PackedSprite mPackedSprite;
	
    public SpriteAtlas[] mSpriteAtlasList = new SpriteAtlas[1];
	
	static SpriteAtlasManager s_instance = null;
	
	/// <summary>
	/// This must run before any static method below, because they all go through s_instance.
	/// </summary>
	public void Init()
	{
		s_instance = this;
		int c = mSpriteAtlasList.Length;
		for( int i = 0; i < c; i++ )
		{
			mSpriteAtlasList[ i ].Init();
		}
		// Frame UVs always come from the first animation of this prefab, whichever atlas is
		// passed. The atlas only picks the material and the size scale.
		mPackedSprite = UIHelper.instance[ UIHelper.SpritePrefab.AllFloorProducts ].GetComponent<PackedSprite>();
	}
	
	public static SimpleSprite CreateSimpleSprite( Vector3 pos, Atlas atlas , int index )
	{
		SimpleSprite s = SimpleSprite.Create( "test", pos, Quaternion.identity );
		s.gameObject.layer = kOrthoLayer;
        s.RenderCamera = UIHelper.instance.mOrthoCamera;
		s.autoResize = true;
		SpriteAtlas spriteAtlas = s_instance.mSpriteAtlasList[ (int)atlas ];
		s.SetMaterial( spriteAtlas.mMaterial );		// Must set this first to allow CommitUV() to work.
		// index must fall within that animation's frame list.
		Rect uv = s_instance.mPackedSprite.textureAnimations[0].spriteFrames[index].uvs; // Grab the respective UV coordinates
		s.SetUVs( uv );								// Set the UV coordinate	
		
		// A frame's UV fraction times mSizePerUV gives its world size, so sprites keep their texel
		// size on every screen.
		float widthAdjust  = uv.width  * spriteAtlas.mSizePerUV.x;
		float heightAdjust = uv.height * spriteAtlas.mSizePerUV.y;
		s.SetSize( widthAdjust, heightAdjust );		// Adjust the width and height depending on the Texture Atlas
		
		return s;
	}
	
	public static void SetSpriteFrame( SimpleSprite sprite, Atlas atlas, int index )
	{
		SpriteAtlas spriteAtlas = s_instance.mSpriteAtlasList[ (int)atlas ];
		sprite.SetMaterial( spriteAtlas.mMaterial );		// Must set this first to allow CommitUV() to work.
		Rect uv = s_instance.mPackedSprite.textureAnimations[0].spriteFrames[index].uvs; // Grab the respective UV coordinates
		sprite.SetUVs( uv );								// Set the UV coordinate
		sprite.SetSize( uv.width * spriteAtlas.mSizePerUV.x, uv.height * spriteAtlas.mSizePerUV.y );		// Adjust the width and height depending on the Texture Atlas
	}
	
	public static Rect GetSpriteFrame( Atlas atlas, int index )
	{
		return s_instance.mPackedSprite.textureAnimations[0].spriteFrames[index].uvs;
	}
	
	public SpriteAtlas GetSpriteAtlas( Texture2D atlasTexture, int numEntries )
	{
		return mSpriteAtlasList[ 0 ];	// Main is the only one we support at this point
	}
	
	private SpriteAtlas GetSpriteAtlas( string atlasName )
	{
		return mSpriteAtlasList[ 0 ];	// Main is the only one we support at this point
	}
}
