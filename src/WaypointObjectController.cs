using UnityEngine;

/// <summary>
/// Has no behaviour.
/// </summary>
public class WaypointObjectController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
