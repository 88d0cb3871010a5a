/*
 * Walks a Bezier curve once at Start in steps of stepSize length units and places an empty
 * waypoint object every waypointDistance units, dropped onto whatever lies below it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HorseCartRoute : MonoBehaviour
{
	[Header("Path")]
	[SerializeField]
	private BezierCurve bezierPath;
	[SerializeField]
	private Transform waypointsContainer;
	[Header("Carts")]
    [SerializeField]
    private HorseCart[] carts;

    private float stepSize = 2f;
    private float waypointDistance = 4f;
	private float currentStep;
    private List<Transform> waypoints = new List<Transform>();

    void Start ()
    {
		CalculateWaypoints ();
    }

	void CalculateWaypoints()
	{
		float pathLength = bezierPath.length;
		float currentPos = 0;
		float nextPos = 0;
		float lastAngle = 0;
		// Starting at waypointDistance makes the first step place a waypoint at the curve's start.
		// With steps of 2 and a distance of 4, waypoints fall at lengths 0, 4, 8 and so on.
		float totalDistance = waypointDistance;
		while (currentPos < 1)
		{
			currentStep += stepSize;
			totalDistance += stepSize;

			// Progress is the walked length over total length; the loop ends once it reaches 1, so
			// the last sample can lie past the curve's end.
			nextPos = currentStep / pathLength;
			Vector3 p1 = bezierPath.GetPointAt(currentPos);
			Vector3 p2 = bezierPath.GetPointAt(nextPos);
			Vector2 pAtFlat1 = new Vector2(p1.x, p1.z);
			Vector2 pAtFlat2 = new Vector2(p2.x, p2.z);
			currentPos = nextPos;

            if (totalDistance >= waypointDistance)
			{
				PlaceWaypoint(p1);
				totalDistance = 0f;
			}
			else
			{
				float angle = Vector2.Angle(pAtFlat1, pAtFlat2);
				float angleDif = Mathf.Abs(lastAngle - angle);
			}
        }
	}

	void PlaceWaypoint(Vector3 position)
	{
		Transform waypoint = Instantiate(new GameObject(), waypointsContainer).transform;

		//raycast down
		Ray ray = new Ray(position, Vector3.down);
		RaycastHit hit;
		// When the ray hits nothing within 10 units, hit keeps its default value and the
		// waypoint's height becomes 0.
		Physics.Raycast(ray, out hit, 10);
		position.y = hit.point.y;

		waypoint.position = position;
	}
}
