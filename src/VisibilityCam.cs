/*
 * Makes this camera render into its own 1920x1080 texture with a 16-bit depth buffer instead of
 * the screen.
 */
using UnityEngine;

public class VisibilityCam : MonoBehaviour {
	private Camera cam;
	
	// Use this for initialization
	void Start () {
		cam = GetComponent<Camera>();
		RenderTexture renderTexture = new RenderTexture(1920, 1080, 16);
		renderTexture.Create();
		cam.targetTexture = renderTexture;
	}
}
