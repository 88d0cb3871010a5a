/*
 * Sets the radius of the selection SphereCollider to a serialized value for each zoom state. Every
 * instance adds itself to a static list in Start, and UpdateColliders applies one zoom state to
 * every listed instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoomSelectable : Selectable
{
    // sizes of the circles for the collider
    [SerializeField]
    private float selectionRadiusTotal2D;
    [SerializeField]
    private float selectionRadiusSection2D;
    [SerializeField]
    private float selectionRadiusNormal3D;
    [SerializeField]
    private float selectionRadiusClose3D;
    [SerializeField]
    private SphereCollider sphereCollider;

    // an indicator used when hovering the town
    [SerializeField]
    private GameObject selectionHighlight;

    /// <summary>
    /// Shared by all instances. Entries are added in Start and are not removed in this class, and
    /// UpdateColliders skips the ones that compare equal to null.
    /// </summary>
    private static System.Collections.Generic.List<ZoomSelectable> selectables = new System.Collections.Generic.List<ZoomSelectable>();

    private void Start()
    {
        selectables.Add(this);

        // This replaces any collider assigned in the inspector with the one on this object. If
        // there is none, the field becomes null and radius updates are skipped.
        sphereCollider = GetComponent<SphereCollider>();

        // The hover indicator starts hidden.
        if (selectionHighlight != null)
            selectionHighlight.SetActive(false);
    }

    /// <summary>
    /// Set the selection radius of the town while retaining ratio
    /// </summary>
    public void UpdateColliderRadius(ZoomState zoomState)
    {
        if (sphereCollider == null)
            return;

        // Any other state leaves the radius unchanged.
        switch (zoomState)
        {
            case ZoomState.Total2DMap:
                sphereCollider.radius = selectionRadiusTotal2D;
                break;
            case ZoomState.Section2DMap:
                sphereCollider.radius = selectionRadiusSection2D;
                break;
            case ZoomState.Normal3DMap:
                sphereCollider.radius = selectionRadiusNormal3D;
                break;
            case ZoomState.Close3DMap:
                sphereCollider.radius = selectionRadiusClose3D;
                break;
        }
    }

    /// <summary>
    /// An instance whose Start has not yet run is not in the list, so it misses state changes
    /// applied before then. Destroyed objects compare equal to null through Unity's overloaded ==,
    /// which the null check relies on.
    /// </summary>
    public static void UpdateColliders(ZoomState zoomState)
    {
        foreach (ZoomSelectable selectable in selectables)
        {
            if (selectable == null)
                continue;
            selectable.UpdateColliderRadius(zoomState);
        }
    }
}
