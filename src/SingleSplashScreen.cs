/*
 * Image splash that fades in over fadeTime, holds for showTime and fades out, all on unscaled time
 * so pausing or slowing the game does not affect it, then calls the finish callback; a key press
 * can cut it short when enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SingleSplashScreen : SingleSplashScreenBase
{
	public delegate void OnFadedIn();

	[SerializeField]
	private Image image;

	[SerializeField]
	private bool cancelOnKeyPress;

	[SerializeField]
	private float fadeTime;

	[SerializeField]
	private float showTime;

	private Coroutine coroutine;

	private OnFinished finish;

	public OnFadedIn onFadedIn;

	public override void Show(OnFinished onFinished)
	{
		StopAllCoroutines();
		Color color = image.color;
		color.a = 0f;
		image.color = color;
		base.gameObject.SetActive(true);
		finish = onFinished;
		coroutine = StartCoroutine(ShowAndHide());
	}

	private void Update()
	{
		if (cancelOnKeyPress && Input.anyKeyDown)
		{
			StopCoroutine(coroutine);
			Finish();
		}
	}

	private IEnumerator ShowAndHide()
	{
		Color col = image.color;
		col.a = 0f;
		image.color = col;
		float fadeStart = Time.unscaledTime;
		float fadeEnd = Time.unscaledTime + fadeTime;
		while (Time.unscaledTime < fadeEnd)
		{
			// Alpha is elapsed time over fadeTime: with fadeTime 2, after 0.5 seconds it is 0.25;
			// with fadeTime 0 the loop is skipped.
			col.a = (Time.unscaledTime - fadeStart) / (fadeEnd - fadeStart);
			image.color = col;
			yield return null;
		}
		col.a = 1f;
		image.color = col;
		if (onFadedIn != null)
		{
			onFadedIn();
			// Cleared so the Finish call does not fire it a second time.
			onFadedIn = null;
		}
		yield return new WaitForSecondsRealtime(showTime);
		fadeStart = Time.unscaledTime;
		fadeEnd = Time.unscaledTime + fadeTime;
		while (Time.unscaledTime < fadeEnd)
		{
			col.a = 1f - (Time.unscaledTime - fadeStart) / (fadeEnd - fadeStart);
			image.color = col;
			yield return null;
		}
		Finish();
	}

	private void Finish()
	{
		Color color = image.color;
		color.a = 0f;
		image.color = color;
		base.gameObject.SetActive(false);
		// Still set here if the splash ended before the fade-in completed, so listeners are told
		// once either way.
		if (onFadedIn != null)
		{
			onFadedIn();
		}
		if (finish != null)
		{
			finish();
		}
	}
}
