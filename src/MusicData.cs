/*
 * Serializable music setup holding parallel clips, a restart flag and a location, plus a playback
 * position (clip index and time) hidden from the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class MusicData  {

	public ParallelClip[] clips;
	public bool autoRestart = false;
	public GameLocation location = GameLocation.Fields;
	[HideInInspector] public int clipId = 0;
	[HideInInspector] public float time = 0;
}
