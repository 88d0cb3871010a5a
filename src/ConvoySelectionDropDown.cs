/*
 * Lists the player's convoys that are not yet on any trading route, so one can be added to the
 * selected route. Init stores the convoy list and routes controller, then builds the rows.
 * Clicking a row hands the convoy to TradeConvoyList.AddNewItem and rebuilds the list, so the
 * chosen convoy drops out because it is now in convoysInUse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConvoySelectionDropDown : DropDownPanel
{
    [SerializeField]
    private Text allConvoysHaveTradingRouteText;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject itemPrefab;

    [Header("Containers")]
    [SerializeField]
    private Transform itemContainer;

    private TradeConvoyList convoyListController;
    private List<ConvoyDropDownItem> itemList = new List<ConvoyDropDownItem>();
    private TradingRoutesController tradingRoutesController;

    public void Init(TradeConvoyList controller, TradingRoutesController tradingRoutesController)
    {
        this.tradingRoutesController = tradingRoutesController;
        convoyListController = controller;
        UpdateVisibleItemList();
    }

    /// <summary>
    /// Rebuilds from scratch on every call: old rows are destroyed, the fleet is copied and sorted
    /// by name, and convoys already in use are skipped. Init must have run first, because
    /// tradingRoutesController is read here.
    /// </summary>
    public void UpdateVisibleItemList()
    {
        foreach (ConvoyDropDownItem item in itemList)
        {
            Destroy(item.gameObject);
        }

        itemList.Clear();

        List<Convoy> sortedFleet = new List<Convoy>();

        foreach (Convoy convoy in GameController.instance.playerFleet)
        {
            sortedFleet.Add(convoy);
        }

        sortedFleet.Sort((Convoy x, Convoy y) => { return x.name.CompareTo(y.name); });

        foreach (Convoy convoy in sortedFleet)
        {
            if (tradingRoutesController.convoysInUse.Contains(convoy))
            {
                continue;
            }
            GameObject obj = Instantiate(itemPrefab, itemContainer);
            ConvoyDropDownItem item = obj.GetComponent<ConvoyDropDownItem>();
            item.Convoy = convoy;
            item.OnSelectItem = OnItemClick;
            itemList.Add(item);
        }

        // The notice shows whenever no row was created, which also covers an empty fleet.
        allConvoysHaveTradingRouteText.gameObject.SetActive(itemList.Count == 0);
    }

    private void OnItemClick(Convoy convoy)
    {
        convoyListController.AddNewItem(convoy);
        UpdateVisibleItemList();
    }
}
