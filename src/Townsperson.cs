/*
 * Makes a townsperson wander on the NavMesh. Init warps the agent just above the start point,
 * picks a random gender, instantiates a matching graphic as a child and starts a coroutine loop.
 * Each tick the loop does work only while a renderer is visible. It re-enables the animator and
 * advances None → walking to a position from peopleController → idle for a random time → None.
 * While the person is off-screen, the animator is disabled. An agent off the NavMesh is warped to
 * the nearest sampled point within radius.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class Townsperson : SerializableMonoBehaviour
{
    private NavMeshAgent agent;
    private State currentState;
    public TownspeopleController peopleController;
    public float radius = 4;
    public float idleMin = 5.0f;
    public float idleMax = 10.0f;
    private Vector3 startPos;
    private Vector3 destination;
    private GameObject graphicObject;
    private Animator anim;
    private Renderer[] renderers;
    private bool male;
    /// <summary>
    /// The base tick is 0.5 s; Init adds 0.01–0.05 s so many townspeople don't all tick on the same
    /// frame.
    /// </summary>
    private float stateMachineTime = 0.5f;
    /// <summary>
    /// Tracks whether the animator is enabled, so it is toggled only when visibility changes.
    /// </summary>
    private bool isAnimalActive = true;
    public void Init(Vector3 _startPos)
    {
        startPos = _startPos;
        agent = GetComponent<NavMeshAgent>();
        male = Random.value > 0.5f;
        graphicObject = Instantiate(GameController.instance.GetRandomTownspeoplePrefab(male), transform) as GameObject;
        graphicObject.transform.localPosition = new Vector3(0, -1, 0);
        anim = graphicObject.GetComponent<Animator>();
        // Collected after the graphic is instantiated, so the visibility check includes the
        // prefab's renderers.
        renderers = GetComponentsInChildren<Renderer>();
        agent.Warp(startPos + new Vector3(0, 0.1f, 0));
        stateMachineTime += Random.Range(0.01f, 0.05f);
        StartCoroutine(StateMachine());
    }
    /// <summary>
    /// Starts another loop without stopping any running one; calling this while a loop is active
    /// leaves two loops running.
    /// </summary>
    public void RestartStateMachine()
    {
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
                    switch (currentState)
                    {
                        case State.None:
                            Walk();
                            break;
                        case State.Idle:
                            break;
                        case State.Walking:
                            // StartCoroutine runs Idle up to its first yield right away, so the
                            // state is already Idle on the next tick and Idle is not started
                            // twice.
                            if (agent.remainingDistance < 0.1f)
                            {
                                StartCoroutine(Idle());
                            }
                            break;
                    }
                }
                else
                {
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(transform.position, out hit, radius, 4))
                    {
                        agent.Warp(hit.position);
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
        // While idle, the Talking animation plays instead of Walk.
        anim.SetBool("Walk", false);
		anim.SetBool ("Talking", true);
        currentState = State.Idle;
        // Waits a random time between idleMin and idleMax, 5–10 s by default. It then returns to
        // None, so the next visible tick picks a new walk.
        yield return new WaitForSeconds(Random.Range(idleMin, idleMax));

        currentState = State.None;
    }
    public void Walk()
    {
        GetRandomDestination();

        agent.SetDestination(destination);
		anim.SetBool ("Talking", false);
        anim.SetBool("Walk", true);
        currentState = State.Walking;
    }
    void GetRandomDestination()
    {
        destination = peopleController.GetNewPosition();
    }
    bool IsVisible()
    {
        foreach (Renderer rend in renderers)
        {
            if (rend.isVisible)
                return true;
        }
        return false;
    }
  
    enum State
    {
        None,
        Idle,
        Walking,
    }
}
