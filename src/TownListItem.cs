/*
 * Represents one waypoint of a trading route as a row showing the town name and a strip of trade
 * action items, followed by an add-action placeholder. Assigning Waypoint sets the town and its
 * label, and Init spawns the first placeholder. AddAction replaces the placeholder, records the
 * action on the waypoint, and spawns a new placeholder so it sits last in the container.
 * Right-clicking an action removes it from both the row and the waypoint.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class TownListItem : MonoBehaviour
{
    [SerializeField]
    Text townNameText;
    [SerializeField]
    GameObject addActionPrefab;
    [SerializeField]
    GameObject tradeActionPrefab;
    [SerializeField]
    Transform tradeActionsContainer;

    public delegate void OnDeleteClick(TownListItem listItem);
    public OnDeleteClick OnDelete;

    public delegate void OnAddActionClick(TownListItem listItem, bool buy);
    public OnAddActionClick OnAddAction;

    TradeWaypoint waypoint;
    Town town;
    AddActionItem addActionItem;

    List<TradeActionItem> actionItems = new List<TradeActionItem>();

    /// <summary>
    /// The setter reads value.Destination, so a null waypoint cannot be assigned.
    /// </summary>
    public TradeWaypoint Waypoint
    {
        get { return waypoint; }

        set {
            waypoint = value;
            town = waypoint.Destination;
            townNameText.text = LocalizationManager.instance.GetLocalizedValue(town.townID);       
        }
    }

    public void Init()
    {
        SpawnAddActionItem();
    }

    public void AddAction(TradeAction action)
    {
        // Destroying the placeholder and spawning it again after the new action moves it to the
        // end of the container.
        Destroy(addActionItem.gameObject);

        GameObject actionObj = Instantiate(tradeActionPrefab, tradeActionsContainer);
        TradeActionItem item = actionObj.GetComponent<TradeActionItem>();
        item.SetData(action);
        item.OnItemLeftClick += new TradeActionItem.ItemClick(OnEditActionItem);
        item.OnItemRightClick += new TradeActionItem.ItemClick(OnDeleteActionItem);
        waypoint.TradeActions.Add(action);
        actionItems.Add(item);
        SpawnAddActionItem();
    }

    public void OnEditActionItem(TradeActionItem item)
    {
    }

    public void OnDeleteActionItem(TradeActionItem item)
    {
        actionItems.Remove(item);
        waypoint.TradeActions.Remove(item.action);

        Destroy(item.gameObject);
    }

    public void OnDeleteItem()
    {
        if (OnDelete != null)
        {
            OnDelete(this);
        }
    }

    /// <summary>
    /// The buy and sell entry points both raise OnAddAction and differ only in the flag they pass.
    /// </summary>
    public void OnAddBuyAction(BaseEventData data)
    {
        if (OnAddAction != null)
        {
            OnAddAction(this, true);
        }
    }

    public void OnAddSellAction(BaseEventData data)
    {
        if (OnAddAction != null)
        {
            OnAddAction(this, false);
        }
    }

    private void SpawnAddActionItem()
    {
        GameObject actionObj = Instantiate(addActionPrefab, tradeActionsContainer);
        addActionItem = actionObj.GetComponent<AddActionItem>();
    }
}
