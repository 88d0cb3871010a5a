/*
 * Moves a board ship along a list of waypoints at a constant speed and shows its name. The white
 * flag is hidden on wake. InitMove stores the path, sets the speed and plays a slide sound. After
 * that, UpdateMove must be called once per frame until it returns true. Each waypoint is taken
 * from the front of the list as the ship reaches the one before it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardShip : MonoBehaviour
{
    public GameObject statusPosition; // top right corner for chat bubble
    public Text shipNameText;
    
    public BattleShip associatedBattleShip;

    [Header("Captain Point Positions")]
    public Transform cannonPosition; // cannon spawn position
    public Transform shieldPosition; // shield drop location

    public GameObject whiteFlag;

    public GameObject[] particleEmitterAttack;
    public GameObject[] particleEmitterImpact;

    private Vector3 moveStart;
    private List<Vector3> movePath;
    private Vector3 currentDest;
    private float moveStartTime;
    private float moveSpeed;
    private bool selectNextTarget;

    public void Awake()
    {
        whiteFlag.SetActive(false);
    }

    public void UpdateShipName()
    {
        shipNameText.text = associatedBattleShip.RealShip.mName;
    }

    public void InitMove(List<Vector3> path)
    {
        // The list is kept by reference, and UpdateMove removes entries from it, so the caller's
        // list ends up empty.
        movePath = path;
        selectNextTarget = true;
        moveSpeed = 1.0f;
        SoundManager.instance.PlaySound("battle_slide", GetComponent<AudioSource>());
    }

    /// <summary>
    /// Returns true only when a new leg is requested and no waypoints remain, which is one call
    /// after the last leg finishes.
    /// </summary>
    public bool UpdateMove()
    {
        if(selectNextTarget)
        {
            if(movePath.Count == 0)
            {
                return true;
            }
            // Each leg starts from the current position, so it begins where the previous leg
            // stopped.
            moveStart = transform.position;
            currentDest = movePath[0];
            movePath.RemoveAt(0);
            moveStartTime = Time.unscaledTime;
            selectNextTarget = false;
        }

        float distance = Vector3.Distance(moveStart, currentDest);

        // A zero-length leg (for example, a duplicate waypoint) is treated as done, and the next
        // call moves on.
        if(distance <= 0.001f)
        {
            selectNextTarget = true;
        }
        else
        {
            // At speed 1 over a leg of length 2, completion reaches 0.5 after one unscaled second
            // and 1 after two seconds.
            float distBought = (Time.unscaledTime - moveStartTime) * moveSpeed;
            float completion = distBought / distance;
            transform.position = Vector3.Lerp(moveStart, currentDest, completion);
            
            if(completion >= 1)
            {
                selectNextTarget = true;
            }
        }

        return false;

    }
}
