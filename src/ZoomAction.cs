using UnityEngine;

/// <summary>
/// One queued mouse-wheel zoom step of the CameraController. startZoom and targetZoom are zoom
/// levels from 0 to 99.
/// </summary>
public class ZoomAction
{
    public Vector3 mousePosition;
    public float mouseWheelDelta;
    public float startZoom;
    public float targetZoom;
    public bool ignoreOpposingZoom;
    public float speedMultiplier;
}
