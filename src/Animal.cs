/*
 * Wanders an instantiated animal model around its spawn point on the NavMesh. Awake builds the
 * model and caches its components. Start records the spawn point and launches a looping coroutine
 * that ticks about twice a second. Each tick walks the animal to a random reachable destination,
 * then idles it for a random time, then repeats. While none of its renderers is visible, the
 * Animation component is switched off and the walk logic is skipped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class Animal : SerializableMonoBehaviour
{
	private enum State
	{
		None,
		Idle,
		Walking
	}
	public GameObject animalPrefab;
	public float radius = 4;
	public float idleMin = 5f;
	public float idleMax = 10f;

	private GameObject animal;
	private State currentState;
	private NavMeshAgent agent;
	private Animation anim;
	private Vector3 startPos;
	private Vector3 destination;
	private Renderer[] renderers;
	private float stateMachineTime = .5f;
	private float sampleRange = 10f;
	private bool isAnimalActive = true;

	public void Awake()
	{
		agent = GetComponent<NavMeshAgent>();
		// Renderers are gathered after the model is instantiated as a child, so the visibility
		// check includes the model's own renderers.
		animal = Instantiate(animalPrefab, transform);
		Vector3 position = animal.transform.localPosition;
		position.y += -1;
		animal.transform.localPosition = position;
		anim = animal.GetComponent<Animation>();
		renderers = GetComponentsInChildren<Renderer>();

		// Each animal gets a tick interval between 0.51 and 0.55 seconds, so instances drift apart
		// in when they run their logic.
		stateMachineTime += Random.Range(0.01f, 0.05f);
	}

	public void Start()
	{
		startPos = transform.position;
		StartCoroutine(StateMachine());
	}

	IEnumerator StateMachine()
	{
		while (true)
		{
			if (IsVisible())
			{
				if (!isAnimalActive)
				{
					anim.enabled = true;
					isAnimalActive = true;
				}
				if (agent.isOnNavMesh)
				{
					if (currentState == State.Walking)
					{
						if (agent.remainingDistance < 0.1f)
						{
							// Idle sets the state to Idle before its first yield, so later ticks
							// don't start it again while it waits.
							StartCoroutine(Idle());
						}
					}
					else if (currentState == State.None)
					{
						Walk();
					}
				}
				else
				{
					// An agent off the NavMesh is moved to the nearest NavMesh point within
					// radius; if none is found, a later tick tries again.
					NavMeshHit navmeshHit;
					if (NavMesh.SamplePosition(transform.position, out navmeshHit, radius, NavMesh.AllAreas))
					{
						agent.Warp(navmeshHit.position);
					}
				}
			}
			else
			{
				if (isAnimalActive)
				{
					anim.enabled = false;
					isAnimalActive = false;
				}
			}

			yield return new WaitForSeconds(stateMachineTime);
		}
	}

	IEnumerator Idle()
	{
		anim.Stop("Walk");
		anim.Play("Idle");
		currentState = State.Idle;
		yield return new WaitForSeconds(Random.Range(idleMin, idleMax));
		currentState = State.None;
	}

	public void Walk()
	{
		if (GetRandomDestination())
		{
			agent.SetDestination(destination);
			anim.Stop("Idle");
			anim.Play("Walk");
			currentState = State.Walking;
		}
		else
		{
			currentState = State.None;
		}
	}
	private bool GetRandomDestination()
	{
		// Picks a point in a square of side 2 times radius around the spawn point, then snaps it
		// to the NavMesh within radius. With radius 4 and spawn x 10, x falls between 6 and 14.
		Vector3 randomDirection = startPos + new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
		NavMeshHit hit;
		if (NavMesh.SamplePosition(randomDirection, out hit, radius, NavMesh.AllAreas))
		{
			destination = hit.position;
			return true;
		}
		return false;
	}

	private bool IsVisible()
	{
		foreach (Renderer renderer in renderers)
		{
			if (renderer.isVisible)
			{
				return true;
			}
		}
		return false;
	}
}
