// Stand-in of an outside asset component (a mesh-shaping tool) for headless runs.
using UnityEngine;

/// <summary>
/// A tool that writes its shape into a mesh. RiverArrow hands it a new mesh each time its points
/// are set; the shape itself is not built headless. The base is a component, so a scene holds the
/// reference to it as a serialized field.
/// </summary>
public abstract class IRiverTool : MonoBehaviour
{
}

public class RiverTool : IRiverTool
{
    public Mesh mesh;
}
