/*
 * Plays layered background music per game location: each MusicData holds parallel clips that start
 * together on matching audio sources, with one layer at full volume. SwitchToLocation restarts the
 * layers for a new location, and FadeToSource cross-fades between layers over unscaled time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


[Serializable]
public class ParallelClip
{
	public AudioClip[] randomClips;
	/// <summary>
	/// Index into randomClips of this layer's chosen clip, reused when a location is re-entered
	/// without autoRestart.
	/// </summary>
	[HideInInspector] public int clipId;
}

public class BackgroundMusic : MonoBehaviour
{
	public AudioSource[] sources;
	public MusicData[] music;
	private MusicData currentData;

	public static BackgroundMusic instance;

	private void Awake() 
	{
		instance = this;
	}

	public void FadeToSource(int source, float fadeDuration)
	{
		if (currentData == null)
		{
			return;
		}

		if (currentData.clipId == source)
		{
			return;
		}

		StopAllCoroutines();

		// Starts part way when the outgoing source is already partly faded. Example: duration 2
		// and current volume 0.5 give an offset of 1, so startTime is one second ago and the new
		// source begins at 0.5.
		float startTimeOffset = sources[currentData.clipId].volume * fadeDuration;
		float startTime = Time.unscaledTime - (fadeDuration - startTimeOffset);
		float endTime = startTime + fadeDuration;

		StartCoroutine(CrossFade(source, startTime, endTime));
	}

	private IEnumerator CrossFade(int to, float startTime, float endTime)
	{
		int from = currentData.clipId;
		// The target becomes current at once, so a fade requested mid-way starts from this source.
		currentData.clipId = to;

		while (endTime > Time.unscaledTime)
		{
			float volumeTo = (Time.unscaledTime - startTime) / (endTime - startTime);
			sources[from].volume = 1 - volumeTo;
			sources[to].volume = volumeTo;

			yield return null;
		}

		sources[from].volume = 0;
		sources[to].volume = 1;
	}

	public void SwitchToLocation(GameLocation location)
	{
		if(currentData != null && currentData.location == location)
		{
			return;
		}

		StopAllCoroutines();

		if(currentData != null)
		{
			// Saves the first source's position so a later return without autoRestart resumes from
			// there.
			currentData.time = sources[0].time;
		}

		foreach(MusicData data in music)
		{
			if(data.location == location)
			{
				currentData = data;
			}
		}

		if(currentData != null)
		{
			for(int i = 0; i < sources.Length; i++)
			{
				sources[i].Stop();
			}

			if(currentData.autoRestart)
			{
				for(int i = 0; i < currentData.clips.Length; i++)
				{
					currentData.clips[i].clipId = UnityEngine.Random.Range(0, currentData.clips[i].randomClips.Length);
					sources[i].clip = currentData.clips[i].randomClips[currentData.clips[i].clipId];
				}
			}
			else
			{
                for(int i = 0; i < currentData.clips.Length; i++)
                {
                    sources[i].clip = currentData.clips[i].randomClips[currentData.clips[i].clipId];
					sources[i].time = currentData.time;
                }
            }

			for(int i = 0; i < currentData.clips.Length; i++)
			{
				sources[i].Play();
                sources[i].volume = 0;
            }
		
			sources[currentData.clipId].volume = 1;
		}
	}	
}
