using UnityEngine;

/// <summary>
/// Abstract class used for entities that have distinct behavior during drawer zooming.
/// </summary>
public abstract class ZoomObject : MonoBehaviour
{
    /// <summary>
    /// Function called whenever the drawer zoom state changes. 
    /// </summary>
    /// <param name="oldState">The ZoomState being exited from.</param>
    /// <param name="newState">The ZoomState being switched to.</param>
    public abstract void SetZoomState(ZoomState oldState, ZoomState newState);
}
