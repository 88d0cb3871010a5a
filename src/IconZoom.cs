/*
 * Scales a UI element to one of four serialized sizes, chosen by the camera zoom state. If the
 * game is ready at Start, it registers with the camera controller and applies the current state at
 * once. The old state is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconZoom : ZoomObject 
{
    // size of the children icons
    [SerializeField]
    Vector2 sizeClose3D;
    [SerializeField]
    Vector2 sizeNormal3D;
    [SerializeField]
    Vector2 sizeSection2D;
    [SerializeField]
    Vector2 sizeTotal2D;

    // quick access to rect
    RectTransform rect;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    void Start()
    {
        // auto-add current zoom object
        if(GameController.instance.GameIsReady)
        {
            CameraController.instance.AddZoomObject(this);
            SetZoomState(ZoomState.Total2DMap, CameraController.instance.zoomState);
        }
    }
       
    /// <summary>
    /// Set the zoom state and resize the buttons accordingly
    /// </summary>
    public override void SetZoomState(ZoomState oldState, ZoomState newState)
    {
        // newSize starts at zero, so a state outside the four cases gives a scale of (0, 0, 1).
        Vector3 newSize = new Vector3();
        switch(newState)
        {
            case ZoomState.Close3DMap:
                newSize = sizeClose3D;
                break;
            case ZoomState.Normal3DMap:
                newSize = sizeNormal3D;
                break;
            case ZoomState.Section2DMap:
                newSize = sizeSection2D;
                break;
            case ZoomState.Total2DMap:
                newSize = sizeTotal2D;
                break;
        }
        // Converting a Vector2 size to a Vector3 sets z to 0, so z is forced to 1 to keep depth
        // scale. For example, sizeNormal3D (0.5, 0.5) becomes a scale of (0.5, 0.5, 1).
        newSize.z = 1;
        transform.localScale = newSize;
    }
}
