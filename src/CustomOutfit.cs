/*
 * Recolors a copy of mainTexture into a new texture bound as the material's _MainTex. Pixels where
 * a mask has alpha above 0 get a color built from that mask's hue, saturation and luminance, with
 * brightness taken from the main texture's red channel. Update rebuilds the whole texture when any
 * mask's settings differ from the last run.
 */
using UnityEngine;

public class CustomOutfit : MonoBehaviour
{
	private Texture2D finalTexture;
	public Texture2D mainTexture;
	public Texture2D[] maskTexture = new Texture2D[2];
	public float[] hue = new float[2];
	public float[] saturation = new float[2];
	public float[] luminance = new float[2];
	private float[] lastHue = new float[2];
	private float[] lastSat = new float[2];
	private float[] lastLuminance = new float[2];
	
	public Material material;
	
	void Start()
	{
		finalTexture = new Texture2D(mainTexture.width, mainTexture.height);
		material.SetTexture("_MainTex", finalTexture);
		GenerateTexture();
	}
	
	void GenerateTexture()
	{
		// The copy comes first so that pixels outside every mask keep their original color.
		for (int x = 0; x < mainTexture.width; x++)
		{
			for (int y = 0; y < mainTexture.height; y++)
			{
				finalTexture.SetPixel(x, y, mainTexture.GetPixel(x, y));
			}
		}
		for (int x = 0; x < mainTexture.width; x++)
		{
			for (int y = 0; y < mainTexture.height; y++)
			{
				// Where masks overlap, the later mask's color overwrites the earlier one.
				for (int i = 0; i < maskTexture.Length; i++)
				{
					if (maskTexture[i].GetPixel(x, y).a > 0)
					{
						{
							float lum = mainTexture.GetPixel(x, y).r * luminance[i];
							// Hue in degrees sets the direction of a two-part chroma vector and
							// saturation sets its length. For example, hue 0 puts all chroma in
							// sat_u, so red = lum and blue = lum + 2.03 * saturation.
							float angle = hue[i]*Mathf.Deg2Rad;
							float sat_u = Mathf.Cos(angle) * saturation[i];
							float sat_v = Mathf.Sin(angle) * saturation[i];
							
							float red = (lum + 1.1398374f * sat_v);
							float green = (lum - 0.3946517f * sat_u - 0.5805986f * sat_v );
							float blue = (lum + 2.032111f * sat_u);
			
							finalTexture.SetPixel(x, y, new Color(red, green, blue));
						}
					}
				}
			}
		}
		// Apply uploads the pixel changes so the material shows them.
		finalTexture.Apply();
	}
	
	void Update()
	{
		for (int i = 0; i < maskTexture.Length; i++)
		{
			if (hue[i] != lastHue[i] ||
				saturation[i] != lastSat[i] ||
				luminance[i] != lastLuminance[i])
			{
				// All last values are copied and the loop breaks, since one rebuild covers every
				// mask.
				for (int j = 0; j < maskTexture.Length; j++)
				{
					lastHue[j] = hue[j];
					lastSat[j] = saturation[j];
					lastLuminance[j] = luminance[j];
				}
				GenerateTexture();
				break;
			}
		}
	}
}
