// Stand-in for Unity's Texture, Texture2D and TextureFormat (UnityEngine): a texture keeps its size,
// format and pixels; nothing is drawn. A placeholder (missing art) is 64x64.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33
	}

	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		internal Texture() { Engine.RegisterOther(this); }

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
	}

	public sealed class Texture2D : Texture
	{
		private TextureFormat mFormat;
		private Color[] mPixels;

		public Texture2D(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mFormat = TextureFormat.ARGB32;
			mPixels = new Color[Math.Max(0, width * height)];
		}

		private Texture2D() : this(64, 64) { }

		public TextureFormat format { get { return mFormat; } }

		public Color GetPixel(int x, int y)
		{
			if (mPixels.Length == 0)
				return new Color(0f, 0f, 0f, 0f);
			x = Mathf.Clamp(x, 0, mWidth - 1);
			y = Mathf.Clamp(y, 0, mHeight - 1);
			return mPixels[y * mWidth + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= mWidth || y >= mHeight)
				return;
			mPixels[y * mWidth + x] = color;
		}

		/// <summary>
		/// Unity uploads the set pixels to the graphics card here, but this stub does nothing,
		/// since nothing is drawn.
		/// </summary>
		public void Apply() { }
	}
}
