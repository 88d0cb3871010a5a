/*
 * Loops the ship ambient sound on this object's AudioSource; after the one-off docking sound, the
 * SoundFinished callback restarts the loop.
 */
using UnityEngine;

public class ShipAmbient : MonoBehaviour
{
    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        SoundManager.instance.PlaySound("ambient_ship", audioSource, true);
    }

    public void PlayDockingSound()
    {
        SoundManager.instance.PlaySound("ambient_ship_docking", audioSource, false,SoundFinished);
    }

    public void SoundFinished()
    {
        SoundManager.instance.PlaySound("ambient_ship", audioSource, true);
    }
}
