/*
 * Plays town ambience through this object's AudioSource by passing SoundManager one of three clip
 * keys, each with its own public method.
 */
using UnityEngine;

public class TownAmbience : MonoBehaviour {

    private TownSimulation associatedTown;
    private AudioSource audioSource;

	// Use this for initialization
	private void Awake () {
        associatedTown = GetComponent<TownSimulation>();
        // Every Play method hands SoundManager this AudioSource, which is looked up once in Awake
        // from the same GameObject.
        audioSource = GetComponent<AudioSource>();
	}

    public void PlayDefaultSound()
    {
        SoundManager.instance.PlaySound("ambient_town_default", audioSource, true, null);
    }

    public void PlayFireSound()
    {
        SoundManager.instance.PlaySound("ambient_town_fire", audioSource, true, null);
    }

    public void PlayPlaqueSound()
    {
        SoundManager.instance.PlaySound("ambient_town_plaque", audioSource, true, null);
    }

}
