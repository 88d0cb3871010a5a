/*
 * Whenever the pointer enters this element, asks HintManager to trigger the configured hint at the
 * configured window position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SingleHintTrigger : MonoBehaviour, IPointerEnterHandler
{
    public HintManager.HintTrigger hintTrigger;
    public HintWindow.HintWindowPosition windowPos;

    public void OnPointerEnter(PointerEventData data)
    {
        HintManager.instance.TriggerHint(hintTrigger, windowPos);
    }
}
