/*
 * Shows the convoys on the selected trading route. When convoys are added or removed, it keeps the
 * route, each convoy and the controller's convoysInUse set in step. Convoys are added through the
 * ConvoySelectionDropDown, which calls back into AddNewItem. Scroll changes are delayed by
 * counting Update calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TradeConvoyList : MonoBehaviour
{
    [Header("Prefabs")]
    [SerializeField]
    private GameObject tradeConvoyItemPrefab;

    [Header("Containers")]
    [SerializeField]
    private Transform itemContainer;

    [Header("Convoy Selection")]
    [SerializeField]
    private ConvoySelectionDropDown convoyDropDown;

    [SerializeField]
    private ScrollRect scrollRect;

    private TradingRoutesController tradingRoutesController;
    private int numUpdatesTillScroll;
    private float scrollToValue;

    private List<TradeConvoyItem> itemList = new List<TradeConvoyItem>();

    public void Init(TradingRoutesController controller)
    {
        tradingRoutesController = controller;
    }

    public void CloseDropDown()
    {
        convoyDropDown.ClosePanelImmediately();
    }

    public void OnAddItemClick()
    {
        if (tradingRoutesController.SelectedRoute == null)
        {
            return;
        }

        convoyDropDown.Init(this, tradingRoutesController);
        convoyDropDown.OpenPanel();
    }

    /// <summary>
    /// Requires a selected route. Adds the row, records the convoy as in use and on the route
    /// without duplicates, points the convoy at the route and marks the route as changed.
    /// </summary>
    public void AddNewItem(Convoy convoy)
    {
        AddItem(convoy);
        if (!tradingRoutesController.convoysInUse.Contains(convoy))
        {
            tradingRoutesController.convoysInUse.Add(convoy);
        }
        if(!tradingRoutesController.SelectedRoute.Convoys.Contains(convoy))
        {
            tradingRoutesController.SelectedRoute.Convoys.Add(convoy);
        }
        convoy.SetTradingRoute(tradingRoutesController.SelectedRoute);
        tradingRoutesController.MarkTradingRouteChanged();
    }

    /// <summary>
    /// Changes the UI only: it builds the row without touching route data and schedules a scroll to
    /// the bottom (0) two updates later.
    /// </summary>
    public void AddItem(Convoy convoy)
    {
        GameObject obj = Instantiate(tradeConvoyItemPrefab, itemContainer);
        TradeConvoyItem item = obj.GetComponent<TradeConvoyItem>();
        item.Convoy = convoy;
        item.OnSelectItem = OnItemClick;
        item.OnDeleteItem = OnDeleteItem;
        itemList.Add(item);
        scrollToValue = 0;
        numUpdatesTillScroll = 2;
    }

    public void ScrollToTop()
    {
        // Cancels any pending delayed scroll so it cannot override the jump to the top.
        numUpdatesTillScroll = 0;
        scrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Removes rows only; the route and convoysInUse data are left as they are.
    /// </summary>
    public void ClearList()
    {
        foreach (TradeConvoyItem item in itemList)
        {
            item.Convoy = null;
            Destroy(item.gameObject);
        }

        itemList.Clear();
    }

    private void OnItemClick(TradeConvoyItem item)
    {
    }

    private void OnDeleteItem(TradeConvoyItem item)
    {
        // Saves the current scroll position and restores it two updates later. The data changes
        // then undo those made by AddNewItem, and the drop-down is rebuilt so the convoy can be
        // chosen again.
        scrollToValue = scrollRect.verticalNormalizedPosition;
        numUpdatesTillScroll = 2;
        item.Convoy.SetTradingRoute(null);
        tradingRoutesController.convoysInUse.Remove(item.Convoy);
        tradingRoutesController.SelectedRoute.Convoys.Remove(item.Convoy);
        Destroy(item.gameObject);
        itemList.Remove(item);
        convoyDropDown.UpdateVisibleItemList();
        tradingRoutesController.MarkTradingRouteChanged();
    }

    private void Update()
    {
        if (numUpdatesTillScroll > 0)
        {
            numUpdatesTillScroll--;
            if (numUpdatesTillScroll == 0)
            {
                scrollRect.verticalNormalizedPosition = scrollToValue;
            }
        }
    }
}
