using UnityEngine;
using UnityEngine.EventSystems;

public class CannonData : SerializableNoMonoBehaviour
{
    public BattleShip battleTarget; // ship that will be affected by cannon shot
    public BattleShip battleAttacker; // ship that attacked
    public bool isReinforcedAttack;
}

/// <summary>
/// Draggable cannon; drag events go to the board controller, and SnapTo glides it back at 15 units
/// per second.
/// </summary>
public class Cannon : MonoBehaviour
{
    [HideInInspector]
    public BoardController boardController; // reference to board controller

    // for snapping back when not dragged over shield
    [HideInInspector]
    public Vector3 originPosition; // position to which to snap back

    [HideInInspector]
    private bool draggable;

    [HideInInspector]
    public CannonData data = new CannonData();

    // cannon snap movement
    private Vector3 lerpStart;
    private Vector3 lerpDest;
    private float lerpStartTime;
    private float lerpSpeed;
    private bool snapping;

    /// <summary>
    /// Restarts from the current position, so calling it mid-snap smoothly redirects.
    /// </summary>
    public void SnapTo(Vector3 position)
    {
        lerpStart = transform.position;
        lerpDest = position;
        lerpStartTime = Time.unscaledTime;
        lerpSpeed = 15f;
        snapping = true;
    }

    /// <summary>
    /// Returns true when the destination is reached; a near-zero distance snaps at once to avoid
    /// dividing by zero.
    /// </summary>
    public bool UpdateSnap()
    {
        float distance = Vector3.Distance(lerpStart, lerpDest);
        if (distance <= 0.0001f)
        {
            transform.position = lerpDest;
            return true;
        }
        // At 15 units per second, a 3-unit snap finishes in 0.2 s.
        float distanceBought = (Time.unscaledTime - lerpStartTime) * lerpSpeed;
        float completion = distanceBought / distance;
        transform.position = Vector3.Lerp(lerpStart, lerpDest, completion);
        if(completion >= 1)
        {
            return true;
        }
        return false;
    }

    private void Update()
    {
        if(snapping)
            if(UpdateSnap())
                snapping = false;
    }

    /// <summary>
    /// Invoked when cannon is clicked.
    /// </summary>
    public void OnCannonClick(BaseEventData data)
    {
        Debug.Log("Cannon clicked");
    }

    /// <summary>
    /// Invoked when cannon's mouse down happens.
    /// </summary>
    public void OnCannonMouseDown(BaseEventData data)
    {
               
    }

    /// <summary>
    /// Invoked when cannon is dragged.
    /// </summary>
    public void OnCannonDrag(BaseEventData data)
    {

        // Non-draggable cannons ignore all drag events, so the board controller never sees them.
        if (!draggable)
            return;

        Debug.Log("Cannon dragged");
        // The cast assumes the event comes from a pointer, as EventTrigger drag events do.
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnCannonDrag(this, screenPos);
    }

    /// <summary>
    /// Invoked before an item is dragged.
    /// </summary>
    public void OnCannonBeginDrag(BaseEventData data)
    {
        if (!draggable)
            return;

        Debug.Log("Cannon mouse down");
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnCannonMouseDown(this, screenPos);
    }

    /// <summary>
    /// Invoked when cannon drag ends.
    /// </summary>
    public void OnCannonEndDrag(BaseEventData data)
    {
        if (!draggable)
            return;

        Debug.Log("Cannon end drag");
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnCannonReleased(this, screenPos);
    }

    /// <summary>
    /// Invoked when another item is placed on top of this cannon.
    /// </summary>
    public void OnCannonDrop(BaseEventData data)
    {
        Debug.Log("Cannon drop");
    }

    /// <summary>
    /// Setting this also moves the object to layer 10 (raycast-visible item) or layer 2 (Ignore
    /// Raycast), so shield highlights react only to draggable cannons.
    /// </summary>
    public bool Draggable
    {
        get
        {
            return draggable;
        }
        set
        {
            draggable = value;

            // change its layer
            if(value)
                gameObject.layer = 10; // Item layer (for shield highlights only to react on it)
            else
                gameObject.layer = 2; // Ignore Raycast layer
        }
    }

    private void OnDestroy()
    {
        Debug.Log("Destroy cannon");
    }
}
