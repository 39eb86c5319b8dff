/*
 * Holds one named sound event's clips and playback settings; lastClipPlayed starts at -1 and is
 * never serialized.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundThemeEvent  {
	public string name;
	public float minDistanceOverride;
	public float maxDistanceOverride;
	public bool useLogarithmicRolloff;
	public bool trackPositionAndLifetime;
	[NonSerialized]
	public int lastClipPlayed = -1;
	public AudioClip[] clips;
}
