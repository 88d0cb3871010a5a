/*
 * Turns wheelImage about z at -45 degrees per second, optionally ignoring time scale.
 */
using UnityEngine;

public class rotatingLoadingImage : MonoBehaviour {
	

	public RectTransform wheelImage;
	public bool useUnscaledTime;
	
	public void Update () {
		wheelImage.Rotate(0,0,-45f * (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime));
	}
	
}
