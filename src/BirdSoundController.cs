/*
 * Each frame, every listed flock whose object is active in the hierarchy updates its sound;
 * inactive flocks are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdSoundController : MonoBehaviour
{
    [SerializeField] private List<BirdFlockAmbient> birdSounds = new List<BirdFlockAmbient>();

    private void Update()
    {
        foreach (var bird in birdSounds)
        {
            if (bird.gameObject.activeInHierarchy)
            {
                bird.UpdateSound() ;
            }
        }
    }
}
