// Stand-in of an outside asset component (a mesh-shaping tool) for headless runs.
using UnityEngine;

/// <summary>
/// A tool that writes its shape into a mesh. RiverArrow hands it a new mesh each time its points
/// are set; the shape itself is not built headless.
/// </summary>
public interface IRiverTool
{
}

public class RiverTool : MonoBehaviour, IRiverTool
{
    public Mesh mesh;
}
