/*
 * Moves this object's RectTransform from a start position to an end position over a set number of
 * unscaled seconds. It works in 3D through anchoredPosition3D or in 2D through anchoredPosition.
 * When the move ends, it runs an optional callback and destroys its own GameObject. SetLerp starts
 * a run; ResetLerp only changes the 3D fields and lets the running coroutine pick them up.
 */
using UnityEngine;
using System.Collections;
using System;

public class LerpHelper : MonoBehaviour {

	private Vector3 startPos;
	private Vector3 endPos;
	private Vector2 startPos2D;
	private Vector2 endPos2D;
	private float totalLerpTime;
	private float currentLerpTime;

	/// <summary>
	/// Invoked once when the move finishes, just before the GameObject is destroyed.
	/// </summary>
	private Action callback;
	private bool mode3D;

	public void SetLerp(Vector3 _startPos, Vector3 _endPos, float _lerpTime, Action _callback = null) {
		startPos = _startPos;
		endPos = _endPos;
		totalLerpTime = _lerpTime;
		currentLerpTime = 0;
		callback = _callback;
		mode3D = true;

		StartCoroutine (doLerp ());
	
	}

	public void SetLerp(Vector2 _startPos, Vector2 _endPos, float _lerpTime, Action _callback = null) {
		startPos2D = _startPos;
		endPos2D = _endPos;
		totalLerpTime = _lerpTime;
		currentLerpTime = 0;
		callback = _callback;
		mode3D = false;

		StartCoroutine (doLerp2D ());

	}

	public void ResetLerp(Vector3 _startPos, Vector3 _endPos, float _lerpTime = 0f, Action _callback = null) {
		startPos = _startPos;
		endPos = _endPos;
		callback = _callback;

		// A lerpTime of 0 keeps the remaining time. For example, total 2 and elapsed 0.5 give a
		// new total of 1.5, counted from zero at the new start.
		if (_lerpTime == 0f) {
			totalLerpTime -= currentLerpTime;
			currentLerpTime = 0;
		} else {
			
			currentLerpTime = 0;
			totalLerpTime = _lerpTime;

		}
	}

	private IEnumerator doLerp() {
		// With a total time of 0 or less, the loop is skipped and the callback and destroy happen
		// at once.
		while (currentLerpTime < totalLerpTime) {
			currentLerpTime += Time.unscaledDeltaTime;
			// The fraction can pass 1 on the last frame; Vector3.Lerp clamps it, so the object
			// ends exactly at endPos.
			transform.GetComponent<RectTransform>().anchoredPosition3D = Vector3.Lerp (startPos, endPos, currentLerpTime / totalLerpTime);
			yield return new WaitForEndOfFrame ();
		}

		if (callback != null) {
			callback ();
		}
	
		// Destroying the whole GameObject makes each helper single use.
		Destroy (gameObject);
	}

	private IEnumerator doLerp2D() {
		while (currentLerpTime < totalLerpTime) {
			currentLerpTime += Time.unscaledDeltaTime;
			// The Vector2 values are widened to Vector3 for Lerp, and the result is narrowed back,
			// which drops z.
			transform.GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp (startPos2D, endPos2D, currentLerpTime / totalLerpTime);
			yield return new WaitForEndOfFrame ();
		}

		if (callback != null) {
			callback ();
		}

		Destroy (gameObject);
	}


	private void OnEnable() {
	
	}

}
