/*
 * Keeps one live manager component and static name-keyed registries of themes and custom effects.
 * Awake gives a newer manager any global effects it lacks from the older one, then destroys the
 * older component. Instance creates a new GameObject with this component if none exists. The
 * registries are static, so they outlive individual managers and are cleared only when the current
 * instance is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Audio/Sound Theme Manager")]
public class SoundThemeManager : MonoBehaviour {
	
	public static SoundThemeManager instance = null;
	
	[NonSerialized]
	static Dictionary<string, SoundTheme> mThemes = new Dictionary<string, SoundTheme>();
	[NonSerialized]
	static Dictionary<string, SoundThemeCustomEffect> mCustomEffects = new Dictionary<string, SoundThemeCustomEffect>();
	
	public SoundThemeCustomEffect globalDefaultCustomEffect;
	public SoundThemeCustomEffect globalForcedOverrideCustomEffect;
	
	[HideInInspector]
	public float masterVolume = 1.0f;
	
	public void Awake () {
		if ( instance) {
			if (instance.globalDefaultCustomEffect != null && globalDefaultCustomEffect == null) {
				globalDefaultCustomEffect = instance.globalDefaultCustomEffect;
			}
			if (instance.globalForcedOverrideCustomEffect != null && globalForcedOverrideCustomEffect == null) {
				globalForcedOverrideCustomEffect = instance.globalForcedOverrideCustomEffect;
			}
			// The old component's OnDestroy runs after instance is reassigned, so it does not
			// clear the shared registries.
			Destroy(instance);
			instance = this;
		} else {
			instance = this;
		}
	}

	public void OnDestroy () {
		if (instance == this) {
			mThemes.Clear();
			mCustomEffects.Clear();
		}
	}
	
	public static SoundThemeManager Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject();
				instance = go.AddComponent<SoundThemeManager>();
				go.name = "Sound Theme Manager";
			}
			return instance;
		}
	}

	public static void RegisterTheme (SoundTheme theNewTheme) {
		// Names shorter than three characters are ignored, and a duplicate name replaces the
		// earlier theme.
		if (theNewTheme.name.Length < 3) {
			return;
		}
		mThemes[theNewTheme.name] = theNewTheme;
	}

	public static void UnRegisterTheme (SoundTheme soundTheme) {
		mThemes.Remove(soundTheme.name);
	}

	public static void RegisterCustomEffect (SoundThemeCustomEffect theNewEffect) {
		// The flag blocks registering the same object twice, but a different effect with an
		// existing name still replaces it.
		if (theNewEffect.name.Length < 3 || theNewEffect.alreadyRegistered) {
			return;
		}
		mCustomEffects[theNewEffect.name] = theNewEffect;
		theNewEffect.alreadyRegistered = true;
	}
	
	/// <summary>
	/// Returns null for unknown names.
	/// </summary>
	public static SoundTheme GetTheme (string theName) {
		SoundTheme result;
		if (mThemes.TryGetValue(theName, out result)) {
			return  result;
		}
		return null;
	}
	
	public static SoundThemeCustomEffect GetCustomEffect (string theName) {
		SoundThemeCustomEffect result;
		if (mCustomEffects.TryGetValue(theName, out result)) {
			return  result;
		}
		return null;
	}
	
}
