/*
 * Spins its object each physics step, around either its local up axis or the world axes, scaled by
 * fixedDeltaTime.
 */
using UnityEngine;

public class RotateGameObject : MonoBehaviour {
	public float rot_speed_x;
	public float rot_speed_y;
	public float rot_speed_z;
	
	public bool local;
	// Use this for initialization
	void Start () {
	
	}
	
	void FixedUpdate () {
		if(local){
			// The local branch uses only rot_speed_x, as degrees per second around the object's up
			// vector; the y and z speeds apply only in the other branch.
			transform.RotateAroundLocal(transform.up, Time.fixedDeltaTime * rot_speed_x);
		}else{
			transform.Rotate(Time.fixedDeltaTime * new Vector3(rot_speed_x, rot_speed_y, rot_speed_z));
		}
	}
}
