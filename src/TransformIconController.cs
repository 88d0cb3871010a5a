using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//Handles icons with moving transform positions ( road hazards, bosses, downed convoys )
public class TransformIconController : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region MemberVariables
    //Icon to set data to
    public Image icon;

    //Transform which needs to be followed
    private Transform transformToFollow;

    // element's rectTransform
    private RectTransform rect;

    // Visible Canvas
    private Canvas canvas;

    //Eventtrigger connected to this icon
    private EventTrigger trigger;

	public FactionCrestAndFamilyIcon crest;
    #endregion

    public void SetData(Transform _transformToFollow, Sprite _sprite, EventTrigger _trigger, Convoy _convoy)
    {
        //set icon transform and sprite
        transformToFollow = _transformToFollow;
        icon.sprite = _sprite;

        //initialize variables
        rect = GetComponent<RectTransform>();
        canvas = GameController.instance.ui.GetComponent<Canvas>();

        //initialize crest based on given convoy
        crest.InitForConvoy(_convoy);

        //set eventTrigger
        trigger = _trigger;
    }

    void Update()
    {
        if (transformToFollow != null)
        {
            if (Camera.main != null)
            {
                //get anchored position of the transform objecte
                Vector2 anchoredPos = Camera.main.WorldToScreenPoint(transformToFollow.position);

                //translate it to our UI canvas's anchors
                anchoredPos -= GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;

                //divide it by the scalefactor of our UI canvas to take scaling into account
                anchoredPos /= canvas.scaleFactor;

                //finally set our own anchored position to it
                rect.anchoredPosition = anchoredPos;
            }
        }
        else //if the transform object to follow is no longer there, destroy the UI element
        {
            // The icon lives only as long as its target; once the followed object is destroyed,
            // the icon removes itself.
            Destroy(gameObject);
        }
    }

    #region IEventsystemHandlers
    public void OnPointerClick(PointerEventData data)
    {
        //deligate to eventtrigger on click
        trigger.OnPointerClick(data);
    }

    public void OnPointerEnter(PointerEventData data)
    {
        //deligate to eventtrigger noItem Enter
        trigger.OnPointerEnter(data);
    }

    public void OnPointerExit(PointerEventData data)
    {
        trigger.OnPointerExit(data);
    }
    #endregion
}
