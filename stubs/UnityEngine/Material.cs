// Stand-in for Unity's Material and Shader (UnityEngine): a material holds the shader, colours,
// textures and values set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Shader mShader;
		private readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

		private Material()
		{
			Engine.RegisterOther(this);
		}

		public Material(Material source) : this()
		{
			mShader = source.mShader;
			name = source.name;
			foreach (KeyValuePair<string, Color> p in source.mColors)
				mColors[p.Key] = p.Value;
			foreach (KeyValuePair<string, float> p in source.mFloats)
				mFloats[p.Key] = p.Value;
			foreach (KeyValuePair<string, Texture> p in source.mTextures)
				mTextures[p.Key] = p.Value;
		}

		public Shader shader { get { return mShader; } set { mShader = value; } }

		public Color color
		{
			get { Color c; return mColors.TryGetValue("_Color", out c) ? c : Color.white; }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { Texture t; return mTextures.TryGetValue("_MainTex", out t) ? t : null; }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color color) { mColors[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { mFloats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { mTextures[propertyName] = texture; }
	}

	public sealed class Shader : Object
	{
		private Shader() { Engine.RegisterOther(this); }
	}
}
