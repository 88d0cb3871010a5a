/*
 * Lets a UI object be dragged by adding the pointer's screen offset since the drag began to the
 * object's position from the start of the drag. Each drag event is logged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Vector2 startPosPointer;
    private Vector3 startPos;

    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("OnBeginDrag");

        startPosPointer = eventData.position;
        startPos = transform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Debug.Log("OnDrag");

        var offset = eventData.position - startPosPointer;
        // The offset is in screen pixels and is added to the world position directly, so the
        // object follows the pointer one-to-one only where those units match, as on a screen-space
        // overlay canvas.
        transform.position = startPos + new Vector3(offset.x, offset.y);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("OnEndDrag");
    }

}
