/*
 * One row of a route's convoy list. It shows the convoy's name and reports clicks and delete
 * presses to the owning list, passing itself so the list can reach both the row and its convoy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TradeConvoyItem : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    private Text convoyNameText;
    public delegate void OnClick(TradeConvoyItem item);
    public OnClick OnSelectItem;

    public delegate void OnDeleteClick(TradeConvoyItem item);
    public OnDeleteClick OnDeleteItem;

    private Convoy convoy;

    public Convoy Convoy
    {
        get { return convoy; }
        set
        {
            if (value != null)
            {
                convoyNameText.text = value.name;
            }
            convoy = value;
        }
    }

    /// <summary>
    /// Takes BaseEventData so it can be wired as an EventTrigger callback.
    /// </summary>
    public void OnItemClick(BaseEventData data)
    {
        if (OnSelectItem != null)
        {
            OnSelectItem(this);
        }
    }

    public void OnDeleteButtonClick()
    {
        if (OnDeleteItem != null)
        {
            OnDeleteItem(this);
        }
    }
}
