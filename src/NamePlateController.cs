/*
 * Each frame, places this UI element over its town's position on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePlateController : MonoBehaviour
{
	public Town town;
    private RectTransform rect;
    public Canvas canvas;

    // Use this for initialization
    void Start () {
        rect = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
        // World position becomes screen pixels, is shifted by the UI root's anchored position,
        // then divided by the canvas scale: screen x 800 at scale 2 gives 400 canvas units.
        Vector2 pos = CameraManager.CurrentCamera.WorldToScreenPoint(town.transform.position);
        pos -= GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;
        pos /= canvas.scaleFactor;
        rect.anchoredPosition = pos;
    }
}
