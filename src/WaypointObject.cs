/*
 * Moves a Rigidbody along a list of Transforms each frame, forward or backward, turning toward the
 * current point. When within reachDist of a point, it advances to the next one, and it stops after
 * reaching the end node. StartPath is ignored while a path is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaypointObject : MonoBehaviour
{
    public float speed = 5;
    public float reachDist = 1;
    public List<Transform> currentPah;
    public bool pathActive;
    public int currentPoint;
    private bool backward;
    private int endNode;
    Rigidbody rigid;

    void Start()
    {
        rigid = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (pathActive) MoveAlongPath();
    }

    public void StartPath(List<Transform> path, bool backward = false)
    {
        if (!pathActive)
        {

            currentPah = path;
            this.backward = backward;
            if (backward)
            {
                // The path must be non-empty: with an empty list currentPoint becomes -1 or 0 and
                // the next MoveAlongPath indexes out of range.
                currentPoint = path.Count - 1;
                endNode = 0;
            }
            else
            {
                currentPoint = 0;
                endNode = path.Count - 1;
            }

            pathActive = true;
        }
    }

    void MoveAlongPath()
    {
        // Distance is measured before this frame's move, so arrival is judged on last frame's
        // position.
        float dist = Vector3.Distance(currentPah[currentPoint].position, transform.position);
        Quaternion targetRotation = Quaternion.LookRotation(currentPah[currentPoint].position - transform.position, Vector3.up);
        var tempSpeed = speed * Time.deltaTime;

        // Each frame moves at most speed × deltaTime, for example 5 × 1/60 ≈ 0.083 units at 60
        // fps. Rotation eases toward the point with Slerp using the same factor.
        rigid.MovePosition(Vector3.MoveTowards(transform.position, currentPah[currentPoint].position, Time.deltaTime * speed));
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * speed);

        if (dist <= reachDist)
        {
            if (currentPoint != endNode)
            {
                if (backward)
                    currentPoint--;
                else
                    currentPoint++;
            }
            else
            {
                // Clearing the flag stops Update from moving the object and lets StartPath accept
                // a new path.
                pathActive = false;
            }
        }
    }
}
