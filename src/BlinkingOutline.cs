/*
 * Pulses the alpha of an Outline's effect color back and forth between minAlpha and maxAlpha.
 * Start clamps the starting alpha and picks a direction. Each Update then moves the alpha by
 * deltaPerSecond times the frame time and reverses at either bound. The direction is kept in
 * increases, which both methods share.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkingOutline : MonoBehaviour
{
	public float maxAlpha = 1;
	public float minAlpha;
	public float deltaPerSecond = 1;
	public bool useUnscaledTime = true;
	public Outline outline;

	private bool increases;

	private void Start()
    {
		Color currentColor = outline.effectColor;

		if (currentColor.a >= maxAlpha)
        {
			increases = false;
			currentColor.a = maxAlpha;
        }
		else if (currentColor.a <= minAlpha)
        {
			currentColor.a = minAlpha;
			increases = true;
        }
        else
        {
			// A starting alpha between the bounds heads toward the nearer bound: with min 0 and
			// max 1, an alpha of 0.3 starts falling and an alpha of 0.8 starts rising.
			if (Mathf.Abs(currentColor.a - minAlpha) > Mathf.Abs(currentColor.a - maxAlpha))
            {
				increases = true;
			}
			else
			{
				increases = false;
			}
        }
		outline.effectColor = currentColor;
	}

	private void Update()
    {
		Color currentColor = outline.effectColor;
		// With useUnscaledTime set, the blink keeps running while Time.timeScale is 0.
		float delta = (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * deltaPerSecond;
		if (!increases)
        {
			delta = -delta;
		}

		currentColor.a += delta;

		// An overshoot is clamped back onto the bound and the direction flips, so the alpha never
		// leaves the range.
		if (currentColor.a >= maxAlpha)
        {
			currentColor.a = maxAlpha;
			increases = false;
		}
		else if (currentColor.a <= minAlpha)
        {
			currentColor.a = minAlpha;
			increases = true;
        }

		outline.effectColor = currentColor;
	}
}
