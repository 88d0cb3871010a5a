/// <summary>
/// How ScreenShotHelper takes a screenshot. Savegame thumbnails use RenderToTex_Synch.
/// </summary>
public enum CaptureMethod
{
    StandardScreenCapture,
    AppCapture_Synch,
    ReadPixels_Asynch,
    ReadPixels_Synch,
    RenderToTex_Asynch,
    RenderToTex_Synch
}
