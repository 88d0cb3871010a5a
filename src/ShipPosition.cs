/*
 * Moves a board slot's transform down to sink it, or up to raise it. Animated moves interpolate in
 * Update using unscaled time. An immediate sink drops the slot at once. The animated moves are
 * refused while a move runs or once isSunk is set. Every animated move sets isSunk, and nothing
 * clears it, so each instance performs at most one animated move.
 */
using UnityEngine;

public class ShipPosition : MonoBehaviour
{
    public int BoardPosition; // To know where a boardship is on the game board

    private Transform cube; // object to position

    private Vector3 lerpStart;
    private Vector3 lerpEnd;
    private float lerpSpeed;
    private float lerpStartTime;
    private bool isLerping;
    private bool isSunk;

    public Vector3 Position
    {
        get
        {
            // The height is fixed at 0.3, so callers get a point at board level no matter how far
            // the slot has sunk.
            return new Vector3(transform.position.x, 0.3f, transform.position.z);
        }
    }

    void Start()
    {
        cube = this.transform;
    }

    public void Sink(bool immediately, BoardShip boardShip)
    {
        // The status marker is detached but keeps its world position, so it does not sink with the
        // ship.
        boardShip.statusPosition.transform.SetParent(null, true);
        if (immediately)
        {
            // The immediate drop skips both guards and leaves isSunk unset.
            Vector3 pos = cube.position;
            pos.y -= 0.1f;
            cube.position = pos;
        }
        else if (!isLerping && !isSunk)
        {
            lerpStart = cube.position;
            lerpEnd = cube.position;
            lerpEnd.y -= 0.1f;
            lerpStartTime = Time.unscaledTime;
            // A drop of 0.1 at speed 0.1 takes one second.
            lerpSpeed = 0.1f;

            isLerping = true;
            isSunk = true;
        }
        else
        {
            Debug.Log("Error, ship is sunk multiple times");
        }
    }
    public void SinkPartially()
    {
        if(!isLerping && !isSunk)
        {
            lerpStart = cube.position;
            lerpEnd = cube.position;
            lerpEnd.y -= 0.03f;
            lerpStartTime = Time.unscaledTime;
            // A drop of 0.03 at speed 3 takes 0.01 seconds, which is about one frame.
            lerpSpeed = 3f;

            isLerping = true;
            isSunk = true;
        }
        else
        {
            Debug.Log("Error, ship is sunk multiple times");
        }
    }
    public void Rise()
    {
        if (!isLerping && !isSunk)
        {
            lerpStart = cube.position;
            lerpEnd = cube.position;
            lerpEnd.y += 0.05f;
            lerpStartTime = Time.unscaledTime;
            // A rise of 0.05 at speed 3 takes about 0.017 seconds.
            lerpSpeed = 3f;

            isLerping = true;
            isSunk = true;
        }
        else
        {
            Debug.Log("Error, ship is sunk multiple times");
        }
    }

    void Update()
    {
        if (isLerping)
        {
            float distanceBought = (Time.unscaledTime - lerpStartTime) * lerpSpeed;
            float completion = distanceBought / Vector3.Distance(lerpStart, lerpEnd);
            cube.position = Vector3.Lerp(lerpStart, lerpEnd, completion);

            if (completion >= 1)
            {
                isLerping = false;
                // Snapping to the end point removes any overshoot left by the final frame.
                cube.position = lerpEnd;
            }
        }
    }
}
