/*
 * Every waitInterval seconds, a coin flip either stops emitting, which lets live particles fade
 * out, or plays the particle system.
 */
using UnityEngine;

public class RandomSmoke : MonoBehaviour
{
	public float waitInterval = 10f;

	private ParticleSystem particleSystem;
	private float waitTime;
	// Use this for initialization
	void Start ()
	{
		particleSystem = GetComponent<ParticleSystem>();
		waitTime = waitInterval;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (waitTime > 0)
		{
			waitTime -= Time.deltaTime;
			return;
		}
		waitTime = waitInterval;
		// The int overload excludes 2, so this yields 0 or 1 with equal odds.
		int random = UnityEngine.Random.Range(0, 2);
		if (random == 0)
		{
			particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
		else
		{
			particleSystem.Play();
		}
	}
}
