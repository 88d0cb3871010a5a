/*
 * Offers every town as a drop-down row, sorted by localized name. Picking a town appends a new
 * waypoint for it through TradeWaypointList.AddNewItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownSelectionDropDown : DropDownPanel
{
    [Header("Prefabs")]
    [SerializeField]
    private GameObject itemPrefab;

    [Header("Containers")]
    [SerializeField]
    private Transform itemContainer;

    private TradeWaypointList waypointListController;
    private List<TownDropDownItem> itemList = new List<TownDropDownItem>();

    public void Init(TradeWaypointList waypointList)
    {
        waypointListController = waypointList;

        // Rows are rebuilt only when the number of children under allTowns differs from the row
        // count. Otherwise the old rows stay and only the target list changes. Example: with 12
        // towns, the first call builds 12 rows and later calls build none.
        if (TownManager.instance.allTowns.childCount != itemList.Count)
        {
            foreach (TownDropDownItem item in itemList)
            {
                Destroy(item.gameObject);
            }

            itemList.Clear();

            List<Town> sortedTowns = new List<Town>();

            foreach (Transform t in TownManager.instance.allTowns)
            {
                sortedTowns.Add(t.GetComponent<Town>());
            }

            sortedTowns.Sort((Town x, Town y) => { return LocalizationManager.instance.GetLocalizedValue(x.name).CompareTo(LocalizationManager.instance.GetLocalizedValue(y.name)); });

            foreach (Town town in sortedTowns)
            {
                GameObject obj = Instantiate(itemPrefab, itemContainer);
                TownDropDownItem item = obj.GetComponent<TownDropDownItem>();
                item.Town = town;
                item.OnSelectItem = OnItemClick;
                itemList.Add(item);
            }
        }
    }

    private void OnItemClick(Town town)
    {
        // There is no duplicate check, so picking the same town twice adds two waypoints.
        TradeWaypoint waypoint = new TradeWaypoint();
        waypoint.Destination = town;
        waypointListController.AddNewItem(waypoint);
    }
}
