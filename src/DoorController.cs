/*
 * Caches the door's particle emitter, swaps the renderer's material for a localized one in
 * non-English languages, and starts with knock emission off.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
	protected ParticleEmitter mEmitter;
	
	// Use this for initialization
	void Awake ()
	{
		mEmitter = GetComponent<ParticleEmitter>();

		switch (GetDeviceLanguageSet.getLanguage ())
		{
			case GetDeviceLanguageSet.Language.English:break;
			default: 
				ParticleRenderer pr = (ParticleRenderer)GetComponent ("ParticleRenderer");
				pr.material = LocFont.Instance.doorKnockMaterial;
				break;
		}
		EmitKnock(false);
	}
	
	public void EmitKnock(bool on)
	{
		if (mEmitter)
		{
			mEmitter.emit = on;
		}
	}
}
