using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Draggable shield with the same snap and drag handling as Cannon, reporting to the board
/// controller.
/// </summary>
public class Shield : MonoBehaviour
{
    public BattleShip protectedShip;

    [HideInInspector]
    public BoardController boardController; // reference to board controller

    // for snapping back when not dragged over shield
    [HideInInspector]
    public Vector3 originPosition; // position to which to snap back

    [HideInInspector]
    private bool draggable;
    
    // shield snap movement
    private Vector3 lerpStart;
    private Vector3 lerpDest;
    private float lerpStartTime;
    private float lerpSpeed;
    private bool snapping;

    /// <summary>
    /// Restarts from the current position at 15 units per second.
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
    /// Returns true when done; a near-zero distance snaps at once to avoid dividing by zero.
    /// </summary>
    public bool UpdateSnap()
    {
        float distance = Vector3.Distance(lerpStart, lerpDest);
        if (distance <= 0.0001f)
        {
            transform.position = lerpDest;
            return true;
        }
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
    /// Invoked when shield is clicked.
    /// </summary>
    public void OnShield(BaseEventData data)
    {
        Debug.Log("Shield clicked");
    }

    /// <summary>
    /// Invoked when shield's mouse down happens.
    /// </summary>
    public void OnShieldMouseDown(BaseEventData data)
    {
    }

    /// <summary>
    /// Invoked when shield is dragged.
    /// </summary>
    public void OnShieldDrag(BaseEventData data)
    {
        if (!draggable)
            return;

        Debug.Log("Shield dragged");
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnShieldDrag(this, screenPos);
    }

    /// <summary>
    /// Invoked before an item is dragged.
    /// </summary>
    public void OnShieldBeginDrag(BaseEventData data)
    {
        // Non-draggable shields ignore drag events.
        if (!draggable)
            return;

        Debug.Log("Shield mouse down");
        // The cast assumes a pointer-driven event.
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnShieldMouseDown(this, screenPos);
    }

    /// <summary>
    /// Invoked when shield drag ends.
    /// </summary>
    public void OnShieldEndDrag(BaseEventData data)
    {
        Debug.Log("Shield end drag");
        if (!draggable)
            return;

        Debug.Log("Shield end drag");
        PointerEventData pointerData = (PointerEventData)data;
        Vector2 screenPos = pointerData.position;

        boardController.OnShieldReleased(this, screenPos);
    }

    /// <summary>
    /// Invoked when another item is placed on top of this shield.
    /// </summary>
    public void OnShieldDrop(BaseEventData data)
    {
        Debug.Log("Shield drop");
    }

    /// <summary>
    /// Layer 10 makes it a raycast target while draggable; layer 2 hides it from raycasts.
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
            if (value)
                gameObject.layer = 10; // Item layer (for shield highlights only to react on it)
            else
                gameObject.layer = 2; // Ignore Raycast layer
        }
    }
}
