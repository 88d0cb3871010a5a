/*
 * Shows a short message over the game, keeps it fully visible for one second, then fades it out
 * over one second and hides it. Calls made while it is showing are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class NoQuicksaveOverlay : MonoBehaviour
{
	public Image bgImage;
	public Image wheelImage;

	public Text text;

	bool isActive = false;

	public void Display(string text) {

		if (isActive) return;

		gameObject.SetActive(true);
		isActive = true;
		this.text.text = text;
		StartCoroutine(ShowMessage());
	}
	
	IEnumerator ShowMessage() {
		yield return new WaitForSecondsRealtime(1);
		// Unscaled time lets the fade run even at time scale zero. Alpha falls linearly (0.5 half
		// a second in) and is reset to 1 after hiding.
		float currentTime = Time.unscaledTime;
		float endTime = currentTime + 1;

		Color col;
		while (Time.unscaledTime < endTime) {
			float alpha = 1 - (Time.unscaledTime - currentTime) / (endTime - currentTime);
			col = bgImage.color;
			col.a = (alpha);
			bgImage.color = col;

			col = wheelImage.color;
			col.a = (alpha);
			wheelImage.color = col;

			col = text.color;
			col.a = (alpha);
			text.color = col;
			yield return null;
		}
		gameObject.SetActive(false);
		isActive = false;
		col = bgImage.color;
		col.a = 1;
		bgImage.color = col;

		col = wheelImage.color;
		col.a = 1;
		wheelImage.color = col;

		col = text.color;
		col.a = 1;
		text.color = col;
	}
}
