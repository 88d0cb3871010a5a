/// <summary>
/// Zoom animation state of the CameraController. None is the value before Start, so that setting
/// In there counts as a change.
/// </summary>
public enum LerpZoomState
{
    None = 0,
    In,
    ZoomingIn,
    ZoomingOut,
    Scrolling
}
