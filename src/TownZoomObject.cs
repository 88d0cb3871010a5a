/*
 * Switches a town between one shared 2D object and per-hex close zoom as the camera zoom changes.
 * Start registers with the camera controller without applying the current state, and the hex zooms
 * come from the TownHexes that Awake fetches.
 */
using UnityEngine;

public class TownZoomObject : ZoomObject
{
    public GameObject totalZoom;

    public TownHexes townHexes;

    public void Awake()
    {
        townHexes = GetComponent<TownHexes>();
    }

    private void Start()
    {
        CameraController.instance.AddZoomObject(this);
    }

    public override void SetZoomState(ZoomState oldState, ZoomState newState)
    {
        // Both 2D states share totalZoom and both 3D states share the hex zooms. For example,
        // Section2DMap to Total2DMap hides totalZoom and then shows it again.
        if (oldState == ZoomState.Total2DMap || oldState == ZoomState.Section2DMap)
            totalZoom.SetActive(false);
        else
        {
            foreach (HexZoom hexZoom in townHexes.instantiatedHexdata.Values)
            {
                hexZoom.SetZoom(false);
            }
        }

        if (newState == ZoomState.Total2DMap || newState == ZoomState.Section2DMap)
            totalZoom.SetActive(true);
        else
        {
            foreach (HexZoom hexZoom in townHexes.instantiatedHexdata.Values)
            {
                hexZoom.SetZoom(true);
            }
        }
    }
}
