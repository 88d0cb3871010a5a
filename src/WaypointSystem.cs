/*
 * Collects this object's child transforms as a path and hands it to the follower at Start, in the
 * chosen direction. In the editor it draws each point as a green sphere and links consecutive
 * points with red lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaypointSystem : MonoBehaviour
{
    List<Transform> waypoints = new List<Transform>();
    public float speed = 5;
    public float reachDist = 1;
    public bool disableInGame;

    //-----toLookWay props---------//
    public bool backward;

    //------toLookObject----------//
    public WaypointObject follower;


    // Use this for initialization
    void Start()
    {
        // GetComponentsInChildren lists this object's own transform first, then descendants
        // depth-first, grandchildren included.
        List<Transform> allowed = new List<Transform>(transform.GetComponentsInChildren<Transform>());
        // The own transform is removed only when there are more than two entries, so with a single
        // child the path starts at this object's own position.
        if (allowed.Count > 2)
        {
            allowed.RemoveAt(0);

        }
        if (follower != null) follower.StartPath(allowed, backward);
    }

    void OnDrawGizmos()
    {
        if (transform.childCount > 0)
        {
            List<Transform> allowed = new List<Transform>(transform.GetComponentsInChildren<Transform>());
            // The gizmo always drops the first entry, which can differ from the path handed to the
            // follower when there is only one child.
            allowed.RemoveAt(0);

            Gizmos.color = Color.green;
            foreach (Transform my in allowed)
            {
                Gizmos.DrawSphere(my.position, 0.3f);
            }

            Gizmos.color = Color.red;
            for (int i = 0; i < allowed.Count - 1; i++)
            {
                Gizmos.DrawLine(allowed[i].position, allowed[i + 1].position);
            }
        }
    }
}
