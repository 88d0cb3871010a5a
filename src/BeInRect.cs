/*
 * Each frame, this casts rays from the camera's bottom-left, top-left and top-right screen corners
 * onto the y = 0 plane and moves one marker to each hit point, so the markers outline the visible
 * ground. Start must run before Update because it fetches the camera and builds the plane.
 */
using UnityEngine;
public class BeInRect : MonoBehaviour {
    public Transform cubeLeftUp;
    public Transform cubeDownLeft;
    public Transform cubeRightUp;
    public Plane groundPlane;

    private Camera cam;
    private float AspectRatio;
    private float FOV = 60.0f;

    // Use this for initialization
	void Start () {
        AspectRatio = GetComponent<Camera>().aspect;
        // A normal of (0, 1, 0) through the origin gives the horizontal y = 0 ground plane.
        groundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
        cam = this.GetComponent<Camera>();
    }
	
	// Update is called once per frame
	void Update () {
        Ray raycast = cam.ScreenPointToRay(new Vector3(0, 0, 0));
        float rayDistance;
        groundPlane.Raycast(raycast, out rayDistance);
        cubeDownLeft.position = raycast.GetPoint(rayDistance);
        // Pixel coordinates run from 0 to size minus one, so pixelHeight - 1 is the top row.
        raycast = cam.ScreenPointToRay(new Vector3(0, cam.pixelHeight - 1, 0));
        groundPlane.Raycast(raycast, out rayDistance);
        cubeLeftUp.position = raycast.GetPoint(rayDistance);
        raycast = cam.ScreenPointToRay(new Vector3(cam.pixelWidth - 1, cam.pixelHeight - 1, 0));
        groundPlane.Raycast(raycast, out rayDistance);
        cubeRightUp.position = raycast.GetPoint(rayDistance);
    }
}
