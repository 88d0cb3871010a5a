/*
 * Passes click, pointer-enter and pointer-exit event data unchanged to the assigned Selectable, so
 * event triggers on this object drive its handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TownTotal : MonoBehaviour
{
    public Selectable selectable;

    public void OnClick(BaseEventData data)
    {
        selectable.OnClick(data);
    }

    public void OnPointerEnter(BaseEventData data)
    {
        selectable.OnPointerEnter(data);
    }

    public void OnPointerExit(BaseEventData data)
    {
        selectable.OnPointerExit(data);
    }
}
