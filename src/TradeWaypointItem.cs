/*
 * One row of a trading route's waypoint list. It shows the destination town's localized name, one
 * row per trade action and a trailing add-action button. Adding and editing both use the shared
 * TradeActionWindow: its OnAddAction callback is set to OnAddAction for new actions and to
 * OnEditAction for edits. The owning list must set TradeActionWindow and tradingRoutesController
 * and call SpawnAddActionItem before AddAction is used. Move and delete requests are passed up
 * rather than handled here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TradeWaypointItem : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    private Text townNameText;
    [SerializeField]
    private StyledButton deleteButton;
    
    [Header("Prefabs")]
    [SerializeField]
    private GameObject tradeActionPrefab;
    [SerializeField]
    private GameObject addTradeActionPrefab;

    [Header("Containers")]
    [SerializeField]
    private Transform tradeActionsContainer;

    [SerializeField]
    private StyledButton buttonMoveUp;
    [SerializeField]
    private StyledButton buttonMoveDown;

    public delegate void OnDeleteClick(TradeWaypointItem item);
    public OnDeleteClick OnDeleteItem;

    public TradingRoutesController tradingRoutesController;

    private TradeWaypoint waypoint;
    private GameObject addActionItem;
    private List<TradeActionItem> actionItemList = new List<TradeActionItem>();
    private TradeActionWindow tradeActionWindow;

    public TradeWaypoint Waypoint
    {
        get { return waypoint; }
        set
        {
            if (value != null)
            {
                townNameText.text = LocalizationManager.instance.GetLocalizedValue(value.Destination.name);
            }
            waypoint = value;
        }
    }

    public TradeActionWindow TradeActionWindow
    {
        set { tradeActionWindow = value; }
    }

    public void OnDeleteButtonClick()
    {
        if (OnDeleteItem != null)
        {
            OnDeleteItem(this);
        }
    }

    /// <summary>
    /// Destroys the add-action button and spawns a new one after the new action row, which keeps
    /// the button last in the container. The action stores its row in uiItem so later edits can
    /// refresh it. A left click on the row edits the action and a right click deletes it.
    /// </summary>
    public void AddAction(TradeAction action)
    {
        Destroy(addActionItem.gameObject);
        GameObject actionObj = Instantiate(tradeActionPrefab, tradeActionsContainer);
        TradeActionItem actionItem = actionObj.GetComponent<TradeActionItem>();
        actionItem.SetData(action);
        actionItem.OnItemLeftClick = EditTradeAction;
        actionItem.OnItemRightClick = DeleteTradeAction;
        action.uiItem = actionItem;
        actionItemList.Add(actionItem);
        SpawnAddActionItem();
        tradeActionWindow.CloseWindow();
        tradingRoutesController.MarkTradingRouteChanged();
    }

    public void OnPointerClick()
    {
        TradeRouteVisualizer.instance.HighlightTown(Waypoint.Destination);
    }

    public void SpawnAddActionItem()
    {
        addActionItem = Instantiate(addTradeActionPrefab, tradeActionsContainer);
        AddActionItem container = addActionItem.GetComponent<AddActionItem>();
        container.OnAddAction = OnAddTradeAction;
    }

    public void OnMoveUpClicked()
    {
        tradingRoutesController.OnWaypointMovedUp(this);
    }

    public void OnMoveDownClicked()
    {
        tradingRoutesController.OnWaypointMovedDown(this);
    }

    /// <summary>
    /// Both buttons start enabled. The first waypoint hides Move up and the last hides Move down,
    /// compared by reference, so a single waypoint hides both.
    /// </summary>
    public void UpdateMoveButtons()
    {
        buttonMoveDown.SetActive(true);
        buttonMoveUp.SetActive(true);

		if (tradingRoutesController.SelectedRoute.Waypoints.Count > 0)
		{
			if (waypoint == tradingRoutesController.SelectedRoute.Waypoints[0])
			{
				buttonMoveUp.SetActive(false);
			}
			if (waypoint == tradingRoutesController.SelectedRoute.Waypoints[tradingRoutesController.SelectedRoute.Waypoints.Count - 1])
			{
				buttonMoveDown.SetActive(false);
			}
		}
    }

    private void OnAddTradeAction(TradeAction.ActionType type)
    {
        tradeActionWindow.Town = waypoint.Destination;
        tradeActionWindow.ActionType = type;
        tradeActionWindow.OnAddAction = OnAddAction;
        tradeActionWindow.ShowWindow();
        TradeRouteVisualizer.instance.HighlightTown(waypoint.Destination);
    }

    /// <summary>
    /// Records the action on the waypoint before its row is built.
    /// </summary>
    private void OnAddAction(TradeAction action)
    {
        waypoint.TradeActions.Add(action);
        AddAction(action);
    }

    private void OnEditAction(TradeAction action)
    {
        // Refreshes the row linked through action.uiItem and closes the window. The waypoint's
        // TradeActions list is not changed.
        action.uiItem.SetData(action);
        tradeActionWindow.CloseWindow();
        tradingRoutesController.MarkTradingRouteChanged();
    }

    private void EditTradeAction(TradeActionItem item)
    {
        tradeActionWindow.Town = waypoint.Destination;
        tradeActionWindow.OnAddAction = OnEditAction;
        tradeActionWindow.ShowWindow();
        // SetData runs after ShowWindow, so the window is filled with the existing action once it
        // is shown.
        tradeActionWindow.SetData(item.action);
        TradeRouteVisualizer.instance.HighlightTown(waypoint.Destination);
    }

    /// <summary>
    /// Removes both the row and the matching action from the waypoint's data.
    /// </summary>
    private void DeleteTradeAction(TradeActionItem item)
    {
        Destroy(item.gameObject);
        actionItemList.Remove(item);
        waypoint.TradeActions.Remove(item.action);
        tradingRoutesController.MarkTradingRouteChanged();
    }
}
