/*
 * Video splash that plays one player per language, shows the video image only after playback is
 * running, and ends on the last frame or, when enabled, on a key press.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class SingleSplashScreenVideo : SingleSplashScreenBase
{
	[SerializeField]
	private VideoPlayer[] player;

	[SerializeField]
	private bool cancelOnKeyPress;

	[SerializeField]
	private RawImage videoImage;

	private OnFinished finish;

	private int playerIndex;

	private int numFramesVideoTextureInvisible = 5;

	private void Start()
	{
		videoImage.gameObject.SetActive(false);
	}

	public override void Show(OnFinished onFinished)
	{
		// Language 3 selects player[2]; an index outside the array falls back to the last player,
		// and with no players the splash finishes at once.
		playerIndex = LocalizationManager.instance.CurrentLanguage - 1;
		finish = onFinished;
		if (playerIndex >= player.Length || playerIndex < 0)
		{
			playerIndex = player.Length - 1;
			UnityEngine.Debug.LogWarning((object)("Missing Trailer for  LocalizationManager.instance.CurrentLanguage = " + LocalizationManager.instance.CurrentLanguage));
			if (playerIndex < 0)
			{
				Finish();
				return;
			}
		}
		base.gameObject.SetActive(true);
		player[playerIndex].Play();
		videoImage.gameObject.SetActive(false);
		numFramesVideoTextureInvisible = 5;
	}

	private void Update()
	{
		VideoPlayer videoPlayer = player[playerIndex];
		// The image stays hidden until five Update calls have seen the player playing.
		if (videoPlayer.isPlaying && numFramesVideoTextureInvisible > 0)
		{
			numFramesVideoTextureInvisible--;
			if (numFramesVideoTextureInvisible == 0)
			{
				videoImage.gameObject.SetActive(true);
			}
		}
		if (cancelOnKeyPress && Input.anyKeyDown)
		{
			videoPlayer.Stop();
			Finish();
		}
		else if (videoPlayer.frame >= Convert.ToInt64(videoPlayer.frameCount))
		{
			Finish();
		}
	}

	private void Finish()
	{
		videoImage.gameObject.SetActive(false);
		base.gameObject.SetActive(false);
		if (finish != null)
		{
			finish();
		}
	}
}
