// Stand-in of an outside asset component (a curve component from an engine add-on) for headless runs.
using UnityEngine;

/// <summary>
/// A path through world space, walked by a normalised position. The game only asks for the length
/// and for points along it, so this stand-in is a straight segment from startPoint to endPoint,
/// which the host sets.
/// </summary>
public class BezierCurve : MonoBehaviour
{
    public Vector3 startPoint;
    public Vector3 endPoint;

    /// <summary>World-space length of the whole path.</summary>
    public float length
    {
        get { return (endPoint - startPoint).magnitude; }
    }

    /// <summary>
    /// World-space point at t (0 = start, 1 = end). Values outside 0..1 continue along the line,
    /// so a look-ahead a little past the end still gives a direction.
    /// </summary>
    public Vector3 GetPointAt(float t)
    {
        return startPoint + (endPoint - startPoint) * t;
    }
}
