/*
 * Shakes the attached transform by rotating it randomly around its starting rotation, with the
 * shake fading out over time. ShakeCamera adds to shared strength and duration totals, and starts
 * the coroutine only when none is running, so overlapping calls lengthen and strengthen one shake.
 * When the coroutine ends, or StopShaking is called, the rotation is restored and the totals are
 * cleared.
 */
using UnityEngine;
using System.Collections;

public class CameraShaker : MonoBehaviour {

    private float currentShakeStrength;
    private float currentShakeDuration;
    private float initialShakeDuration;
    private float initialShakeStrength;

    public bool useUnscaledTime;

    bool isShaking;
    private Quaternion initialRotation;
    private Coroutine shakeRoutine;

    public bool IsShaking
    {
        get { return isShaking; }
    }


    public void ShakeCamera(float shakeStrength, float shakeDuration)
    {
        currentShakeStrength += shakeStrength;
        currentShakeDuration += shakeDuration;

        initialShakeDuration += shakeDuration;
        initialShakeStrength += shakeStrength;

        if (!isShaking)
            shakeRoutine = StartCoroutine(Shake());
    }

    public void StopShaking()
    {
        // The loop ends at once, and the starting rotation is restored and the totals cleared.
        if (isShaking)
        {
            StopCoroutine(shakeRoutine);
            ResetValues();
        }
        isShaking = false;
    }


    IEnumerator Shake()
    {
        isShaking = true;
        // The rotation is captured once per shake, so it snaps back to this value when the shake
        // ends.
        initialRotation = transform.localRotation;

        while (isShaking)
        {
            Vector3 rotationShake = Random.insideUnitSphere;
            rotationShake.z = 0;
            rotationShake.Normalize();

            rotationShake *= currentShakeStrength;

            // Strength fades with the share of duration left. With strength 10 over 2 seconds,
            // after 1 second the ratio is 0.5 and strength becomes 5. Each frame applies the
            // strength computed on the frame before.
            var shakeToDo = currentShakeDuration / initialShakeDuration;

            currentShakeStrength = shakeToDo * initialShakeStrength;

            currentShakeDuration -= (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);

            transform.localRotation = initialRotation * Quaternion.Euler(rotationShake);


            if (currentShakeDuration <= 0.01f)
                isShaking = false;
            yield return null;
        }

        ResetValues();
    }

    void ResetValues()
    {
        transform.localRotation = initialRotation;
        currentShakeStrength = 0;
        currentShakeDuration = 0;
        initialShakeDuration = 0;
        initialShakeStrength = 0;
    }

}
