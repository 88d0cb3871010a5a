/*
 * Pulses an object's uniform scale from 1 to targetScale over the first half of duration and back
 * to 1 over the second half, then runs the callback. It uses unscaled time, so it also runs while
 * the time scale is 0. A call made while a pulse runs is ignored, callback included.
 */
using System.Collections;
using UnityEngine;

public class StandingAnimation : MonoBehaviour {
    private float startTime;
    private float currentTime;
    private float endTime;
    private float halfTime;
    private float targetScale;
    private bool isRunning = false;
    private System.Action callback;

    public void Animate(float targetScale, float duration, System.Action callback)
    {
        if (!isRunning)
        {
            currentTime = Time.unscaledTime;
            startTime = currentTime;
            endTime = currentTime + duration;
            halfTime = currentTime + (duration / 2);
            this.targetScale = targetScale;
            isRunning = true;
            this.callback = callback;
            StartCoroutine(doLerp());
        }
    }

    private IEnumerator doLerp()
    {
        while (currentTime < halfTime)
        {
            currentTime += Time.unscaledDeltaTime;
            // With targetScale 1.2 and duration 1, a quarter second in gives 1.1. Lerp clamps, so
            // the last frame of each half lands exactly on its end value.
            float currentScale = Mathf.Lerp(1.0f, this.targetScale, (currentTime - startTime) / (halfTime - startTime));
            transform.localScale = new Vector3(currentScale, currentScale, currentScale);
            yield return new WaitForEndOfFrame();
        }

        while (currentTime < endTime)
        {
            currentTime += Time.unscaledDeltaTime;
            float currentScale = Mathf.Lerp(this.targetScale, 1.0f, (currentTime - halfTime) / (endTime - halfTime));
            transform.localScale = new Vector3(currentScale, currentScale, currentScale);
            yield return new WaitForEndOfFrame();
        }

        if (callback != null)
        {
            callback();
        }
        isRunning = false;
    }

}
