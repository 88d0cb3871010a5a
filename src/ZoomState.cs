/// <summary>
/// Camera zoom band, from farthest to closest. Total2DMap is the default.
/// </summary>
public enum ZoomState
{
    Total2DMap = 0,
    Section2DMap = 1,
    Normal3DMap = 2,
    Close3DMap = 3
}
