using System;
using UnityEngine;

/// <summary>
/// An effect for themed sounds, registered with the SoundThemeManager under its object's name when it
/// wakes; the manager marks it so each effect object registers once.
/// </summary>
[AddComponentMenu("Audio/Sound Theme Custom Effect")]
public class SoundThemeCustomEffect : MonoBehaviour
{
	[NonSerialized]
	public bool alreadyRegistered = false;

	void Awake()
	{
		SoundThemeManager.RegisterCustomEffect(this);
	}
}
