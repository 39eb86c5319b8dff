// Stand-in for the localisation assets holder LocFont: the materials for languages other than English, set
// on the object in the scene (doorKnockMaterial: the door-knock particles). Instance is the scene's LocFont,
// or a new one holding none when the scene has none.
using UnityEngine;

public class LocFont : MonoBehaviour
{
	public Material doorKnockMaterial;

	private static LocFont s_instance;

	public static LocFont Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType(typeof(LocFont)) as LocFont;
				if (s_instance == null)
				{
					s_instance = new GameObject("LocFont").AddComponent<LocFont>();
				}
			}
			return s_instance;
		}
	}
}
