/*
 * Runs the same credits scroll as a window: each time the window opens, content is reset to start
 * and a fresh coroutine moves it up until its y reaches end.
 */
using UnityEngine;
using System.Collections;


public class CreditsWindowController : WindowController {

	[SerializeField]
	private RectTransform content;
	[SerializeField]
	private float start;
	[SerializeField]
	private float end;
	[SerializeField]
	private float speed;

	public IEnumerator PlayCredits() {
		// If start is already at or above end, the loop never runs and nothing moves.
		while (content.anchoredPosition.y < end) {
			// Unscaled delta time keeps the scroll moving even while Time.timeScale is 0.
			content.anchoredPosition += new Vector2 (0, speed * Time.unscaledDeltaTime);
			yield return new WaitForEndOfFrame ();
		}
	}

	protected override void OnInit ()
	{
		
	}

	protected override void OnWindowOpened () {
		StopAllCoroutines ();
		content.anchoredPosition = new Vector2 (0, start);
		StartCoroutine (PlayCredits ());
	}
		
	protected override void OnUpdate () {
		
	}

	protected override void OnWindowClosed ()
	{
		
	}
}
