/*
 * Keeps active at most the child object assigned to the current zoom state and hides the others.
 * Start deactivates every assigned variant, then, if the game is ready, registers with the camera
 * controller and switches from Total2DMap to the current state. SetZoomState hides the old state's
 * object and shows the new one. OnDestroy unregisters from the controller.
 */
using UnityEngine;

public class SimpleZoomObject : ZoomObject
{
    public bool doNotZoom = false;

    public GameObject total2D;
    public GameObject section2D;
    public GameObject normal3D;
    public GameObject close3D;

    private Color originalColorTotal2D;
    private Color originalColorSection2D;
    private Color originalColorNormal3D;
    private Color originalColorClose3D;

    [SerializeField]
    private Color highlightedColorTotal2D;

    [SerializeField]
    private Color highlightedColorSection2D;

    [SerializeField]
    private Color highlightedColorNormal3D;

    [SerializeField]
    private Color highlightedColorClose3D;

    private Renderer rendererTotal2D;
    private Renderer rendererSection2D;
    private Renderer rendererNormal3D;
    private Renderer rendererClose3D;

    void Start()
    {
        // automatically set all the inactive
        if (total2D != null)
            total2D.SetActive(false);
        if (section2D != null)
            section2D.SetActive(false);
        if (normal3D != null)
            normal3D.SetActive(false);
        if (close3D != null)
            close3D.SetActive(false);

        // auto-add current zoom object
        if (GameController.instance.GameIsReady)
        {
            CameraController.instance.AddZoomObject(this);
            // With Total2DMap as the old state, total2D is hidden again, though it is already
            // inactive, and then the current state's object is shown.
            SetZoomState(ZoomState.Total2DMap, CameraController.instance.zoomState);
        }
    }

    public GameObject GetZoomObject(ZoomState zoomState)
    {
        switch(zoomState)
        {
            case ZoomState.Total2DMap:
                return total2D;
            case ZoomState.Section2DMap:
                return section2D;
            case ZoomState.Normal3DMap:
                return normal3D;
            case ZoomState.Close3DMap:
                return close3D;
            default:
                // Unknown states map to null, which SetZoomState treats as nothing to toggle.
                return null;
        }
    }

    public override void SetZoomState(ZoomState oldState, ZoomState newState)
    {
        // With doNotZoom set, no variant is toggled, including the call from Start, so the objects
        // keep whatever active state they already have.
        if (doNotZoom)
            return;

        GameObject oldZoomObject = GetZoomObject(oldState);
        GameObject newZoomObject = GetZoomObject(newState);

        // The old object is hidden before the new one is shown, so when both states map to the
        // same object it ends up active.
        if (oldZoomObject != null)
            oldZoomObject.SetActive(false);

        if (newZoomObject != null)
            newZoomObject.SetActive(true);
    }

    private void OnDestroy()
    {
        CameraController.instance.RemoveZoomObject(this);
    }
}
