/*
 * Scrolls a RectTransform upward from start until its y reaches end, restarting from start
 * whenever the component is enabled.
 */
using UnityEngine;
using System.Collections;

public class Credits : MonoBehaviour {

	public RectTransform content;
	public float start;
	public float end;
	public float speed;

	private void OnEnable() {
		// Stops a scroll still running from an earlier enable before the position is reset.
		StopAllCoroutines ();
		content.anchoredPosition = new Vector2 (0, start);
		StartCoroutine (PlayCredits ());
	}

	public IEnumerator PlayCredits() {
		while (content.anchoredPosition.y < end) {
			content.anchoredPosition += new Vector2 (0, speed * Time.unscaledDeltaTime);
			yield return new WaitForEndOfFrame ();
		}
	}

}
