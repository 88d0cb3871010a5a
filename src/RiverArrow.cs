/*
 * Places the three control points of an arched arrow between two positions and gives the tool a
 * new mesh on each call. tool must be a RiverTool for the mesh hand-off.
 */
using UnityEngine;

public class RiverArrow : MonoBehaviour {
	public IRiverTool tool;
	public Transform point1;
	public Transform point2;
	public Transform point3;
	private MeshFilter filter;

	public BattleShip attackerShip;
	public BattleShip defenderShip;

	public void SetPoints(Vector3 start, Vector3 end) {
		if (filter == null) {
			filter = GetComponent<MeshFilter>(); 
		}
		
		filter.mesh = new Mesh();
		(tool as RiverTool).mesh = filter.mesh;
		point1.position = start;
		point3.position = end;
		Vector3 midPoint = (end - start);
		midPoint = midPoint / 2;
		point2.position = start + midPoint;
		// The height above start is 2.5 times half the span. From (0,0,0) to (8,0,0), the middle
		// point sits at y 10.
		point2.position = new Vector3(point2.position.x, point1.position.y + (midPoint.magnitude * 2.5f), point2.position.z);
	}

	public void SetPoints(Vector3 start, Vector3 end, float height) {
		if (filter == null) {
			filter = GetComponent<MeshFilter>(); 
		}
		
		filter.mesh = new Mesh();
		(tool as RiverTool).mesh = filter.mesh;
		// This overload reverses the ends, so point1 is end, and it raises the middle by a fixed
		// height above end.
		point1.position = end;
		point3.position = start;
		Vector3 midPoint = (start - end);
		midPoint = midPoint / 2;
		point2.position = end + midPoint;
		point2.position = new Vector3(point2.position.x, point1.position.y + height, point2.position.z);
	}
}
