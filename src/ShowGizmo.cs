/*
 * Draws a yellow sphere of radius size at this object in the editor.
 */
using UnityEngine;

public class ShowGizmo : MonoBehaviour
{
	public float size = 1;

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, size);
	}
}
