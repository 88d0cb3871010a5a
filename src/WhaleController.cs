using UnityEngine;
using UnityEngine.AI;

public class WhaleController : MonoBehaviour {

	public Transform[] waypoints;

	private NavMeshAgent agent;

	// Use this for initialization
	void Awake () {
		agent = GetComponent<NavMeshAgent>();
	}
	
	// Update is called once per frame
	void Update () {

		// Picks a new random waypoint only when the agent has arrived and is either pathless or
		// stopped.
		if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance) {
			if (!agent.hasPath || agent.velocity.sqrMagnitude == 0f) {

				// waypoints must not be empty.
				agent.destination = waypoints[Random.Range(0,waypoints.Length)].position;


			}
		}
	}


}
