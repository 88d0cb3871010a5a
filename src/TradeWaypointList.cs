/*
 * Shows the waypoints of the selected trading route as TradeWaypointItem rows and keeps the route
 * data in step when waypoints are added or deleted. Towns are chosen through the
 * TownSelectionDropDown, which calls AddNewItem. New rows are not placed in the container right
 * away. Update moves them in after two frames and applies the delayed scroll after four, using
 * per-frame countdowns.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TradeWaypointList : MonoBehaviour
{
    [Header("Prefabs")]
    [SerializeField]
    private GameObject itemPrefab;

    [Header("Containers")]
    [SerializeField]
    private Transform itemContainer;

    [Header("Town Selection")]
    [SerializeField]
    private TownSelectionDropDown townDropDown;

    [Header("TradeAction Window")]
    [SerializeField]
    private TradeActionWindow tradeActionWindow;

    [SerializeField]
    private ScrollRect scrollRect;

    private TradingRoutesController tradingRoutesController;
    private int itemCountdown;
    private int numUpdatesTillScroll;
    private float scrollToValue;

    private List<TradeWaypointItem> itemList = new List<TradeWaypointItem>();
    private List<TradeWaypointItem> pendingItems = new List<TradeWaypointItem>();

    public void Init(TradingRoutesController controller)
    {
        tradingRoutesController = controller;
        tradeActionWindow.Init();
    }

    /// <summary>
    /// Requires a selected route. The waypoint is added to the route data before its row is built,
    /// then the route is redrawn and the new destination is highlighted.
    /// </summary>
    public void AddNewItem(TradeWaypoint waypoint)
    {
        tradingRoutesController.SelectedRoute.Waypoints.Add(waypoint);
        tradingRoutesController.MarkTradingRouteChanged();
        AddItem(waypoint);
        TradeRouteVisualizer.instance.VisualizeTradeRoute(tradingRoutesController.SelectedRoute);
        TradeRouteVisualizer.instance.HighlightTown(waypoint.Destination);
    }

    public void ScrollToTop()
    {
        numUpdatesTillScroll = 0;
        scrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Order matters: the action window, the add-action button and the controller are set before
    /// existing actions are added, because AddAction uses all three. The row is created without a
    /// parent and waits in pendingItems. Each AddItem resets the countdown, so rows added together
    /// are placed in one batch, in the order they were added.
    /// </summary>
    public void AddItem(TradeWaypoint waypoint)
    {
        GameObject obj = Instantiate(itemPrefab);
        TradeWaypointItem item = obj.GetComponent<TradeWaypointItem>();
        item.Waypoint = waypoint;
        item.OnDeleteItem = OnDeleteItem;
        item.TradeActionWindow = tradeActionWindow;
        item.SpawnAddActionItem();
        item.tradingRoutesController = tradingRoutesController;
        waypoint.UIItem = item;
        foreach (TradeAction action in waypoint.TradeActions)
        {
            item.AddAction(action);
        }
        itemList.Add(item);
        pendingItems.Add(item);
        itemCountdown = 2;
        numUpdatesTillScroll = 4;
        scrollToValue = 0;
    }

    /// <summary>
    /// Call after the waypoint order changes, so each row's Move up and Move down buttons match its
    /// new position.
    /// </summary>
    public void UpdateItemMoveButtons()
    {
        foreach(TradeWaypointItem item in itemList)
        {
            item.UpdateMoveButtons();
        }
    }

    public void OnAddItemClick()
    {
        if (tradingRoutesController.SelectedRoute == null)
        {
            return;
        }

        townDropDown.Init(this);
        townDropDown.OpenPanel();
    }

    public void CloseDropDownAndActionWindow()
    {
        townDropDown.ClosePanelImmediately();
        tradeActionWindow.CloseWindow();
    }

    /// <summary>
    /// pendingItems is also cleared here.
    /// </summary>
    public void ClearList()
    {
        foreach (TradeWaypointItem item in itemList)
        {
            item.Waypoint = null;
            Destroy(item.gameObject);
        }

        itemList.Clear();
        pendingItems.Clear();
    }

    private void OnDeleteItem(TradeWaypointItem item)
    {
        // Keeps the scroll position across the deletion by restoring it two updates later.
        scrollToValue = scrollRect.verticalNormalizedPosition;
        numUpdatesTillScroll = 2;
        TradingRoute route = tradingRoutesController.SelectedRoute;        
        route.Waypoints.Remove(item.Waypoint);
        itemList.Remove(item);
        Destroy(item.gameObject);
        tradingRoutesController.MarkTradingRouteChanged();
    }

    private void Update()
    {
        if(numUpdatesTillScroll > 0)
        {
            numUpdatesTillScroll--;
            if(numUpdatesTillScroll == 0)
            {
                scrollRect.verticalNormalizedPosition = scrollToValue;
            }
        }

        if (itemCountdown > 0)
        {
            itemCountdown--;
            if (itemCountdown == 0)
            {
                // SetParent with worldPositionStays false keeps each row's local layout values,
                // and SetAsLastSibling puts it after the rows already there.
                foreach(TradeWaypointItem item in pendingItems)
                {
                    item.GetComponent<RectTransform>().SetParent(itemContainer, false);
                    item.GetComponent<RectTransform>().SetAsLastSibling();
                }
                pendingItems.Clear();
            }       
        }
    }
}
