/*
 * Plays a flock's sound now and then: BirdSoundController calls UpdateSound each frame while the
 * flock is active, which counts the delay down and, once it reaches zero, plays soundKey on this
 * object's AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdFlockAmbient : MonoBehaviour
{
    [SerializeField] private string soundKey;
    private AudioSource audioSource;
    private float delay;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        // The first call waits 1 to 5 seconds. Later calls wait 2 to 5 seconds.
        delay = Random.Range(1f, 5f);
    }

    public void UpdateSound()
    {
        // The sound plays on the call after the delay drops to zero or below, not on the frame it
        // crosses.
        if (delay <= 0)
        {
            SoundManager.instance.PlaySound(soundKey, audioSource);
            delay = Random.Range(2f, 5f);
        }
        else
        {
            delay -= Time.deltaTime;
        }
    }
}
