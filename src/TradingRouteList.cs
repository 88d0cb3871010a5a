/*
 * Manages the list of the player's trading routes: it creates, selects and deletes rows while
 * keeping the player trader's route list and the TradingRoutesController in step. Switching away
 * from a route with unsaved changes first shows a popup. The clicked row waits in confirmItem
 * until the save or discard callback selects it. Deleting also asks for confirmation, then stops
 * every convoy on the route and removes its map line. The scroll position is applied two Update
 * calls after adds and deletes so the layout can settle first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TradingRouteList : MonoBehaviour
{
	[Header("Prefabs")]
	[SerializeField]
	GameObject itemPrefab;

	[Header("Containers")]
	[SerializeField]
	Transform itemContainer;
	[SerializeField]
	ScrollRect scrollRect;

	PlayerTrader playerTrader;

	TradingRoutesController tradingRoutesController;
	TradingRouteItem selectedItem;
	TradingRouteItem confirmItem;

	int numUpdatesTillScroll;
	float scrollToValue;

	List<TradingRouteItem> itemList = new List<TradingRouteItem>();

	/// <summary>
	/// Init must run before any other call, since the trader and controller it stores are used
	/// throughout.
	/// </summary>
	public void Init(TradingRoutesController controller)
    {
		playerTrader = (PlayerTrader)GameController.instance.ControlledPlayer;
		tradingRoutesController = controller;
	}

	public TradingRouteItem AddItem(TradingRoute route)
	{
		GameObject itemObj = Instantiate(itemPrefab, itemContainer);
		TradingRouteItem item = itemObj.GetComponent<TradingRouteItem>();

		item.Route = route;
		item.OnSelectItem = OnItemClick;
		item.OnDeleteItem = OnDeleteItem;
		route.UIItem = item;

		itemList.Add(item);

		return item;
	}

	public TradingRouteItem ChangeRoute(TradingRoute from, TradingRoute to)
    {
		foreach(TradingRouteItem item in itemList)
        {
			// A reference comparison finds the row holding the exact old route object, and null is
			// returned when no row does.
			if (object.ReferenceEquals(item.Route, from))
            {
				item.Route = to;
				return item;
			}
			
		}

		return null;
	}

	public void OnAddItemClick()
	{
		TradingRoute newRoute = new TradingRoute();
		// The counter is raised before naming, so each new name uses the updated count, and
		// deletions never lower it.
		playerTrader.numTradingRoutesCreated++;
		newRoute.RouteName = GenerateRouteName();
		playerTrader.TradingRoutes.Add(newRoute);
		OnItemClick(AddItem(newRoute));

		numUpdatesTillScroll = 2; // wait for UI to refresh scroll (might take one extra frame) then scroll
		// A target of zero scrolls to the bottom of the vertical list, where the new row was
		// added.
		scrollToValue = 0f;
	}

	public void ClearList()
	{
		foreach(TradingRouteItem item in itemList)
		{
			item.Route = null;
			Destroy(item.gameObject);
		}
		itemList.Clear();
	}

	public void OnItemClick(TradingRouteItem item)
	{
		// A null item always passes, so clearing the selection also goes through the
		// unsaved-change check.
		if (item != selectedItem || item == null)
		{
			if (tradingRoutesController.tradingRouteChanged)
            {
				confirmItem = item;

				//Display informational Popup
				if (tradingRoutesController.tradingRouteValid)
				{
					LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
					// The current route's name fills the message placeholder.
					helper.AddKeyForString(selectedItem.Route.RouteName, 0);
					((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(
					helper.Replace("id_message_save_changed_route"), SaveItemAndSelectNew, DiscardItemAndSelectNew);
				}
				else
                {
					// An invalid route can only be discarded, because this popup offers no save
					// callback.
					LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
					helper.AddKeyForString(selectedItem.Route.RouteName, 0);
					((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(
					helper.Replace("id_message_invalid_route"), DiscardItemAndSelectNew, null);
				}
			}
            else
			{
				SelectItem(item);
			}
		}

	}

	void SaveItemAndSelectNew()
    {
		tradingRoutesController.ConfirmRoute();
		SelectItem(confirmItem);
		confirmItem = null;
	}

	void DiscardItemAndSelectNew()
    {
		tradingRoutesController.DiscardRouteChanges();
		SelectItem(confirmItem);
		confirmItem = null;
	}
	
	void SelectItem(TradingRouteItem item)
    {
		// Every row is deselected before the chosen one is marked, so at most one row shows as
		// selected.
		if (item != selectedItem || item == null)
		{
			selectedItem = item;

			foreach (TradingRouteItem i in itemList)
			{
				i.SetSelected(false);
			}

			if (item != null)
			{
				tradingRoutesController.SelectRoute(item.Route);
				item.SetSelected(true);
			}
			else
			{
				tradingRoutesController.SelectRoute(null);
			}
		}
	}

	void OnDeleteItem(TradingRouteItem item)
    {
		// The row waits in confirmItem until the popup's confirm callback deletes it.
		confirmItem = item;
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForString(item.Route.RouteName, 0);
		((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(
		helper.Replace("id_message_confirm_delete_route"), DeleteConfirmItem, null);
	}

	void DeleteConfirmItem()
    {
		DeleteItem(confirmItem);
		confirmItem = null;
	}
	
	void DeleteItem(TradingRouteItem item)
	{
		// The current scroll position is stored here and applied again after the row is gone.
		scrollToValue = scrollRect.verticalNormalizedPosition;

		numUpdatesTillScroll = 2; // wait for UI to refresh scroll (might take one extra frame) then scroll

		playerTrader.TradingRoutes.Remove(item.Route);

		int itemIndex = 0;
		for (int i=0; i<itemList.Count; i++)
        {
			if (itemList[i] == item)
			{
				itemIndex = i;
				break;
			}
		}

		itemList.Remove(item);
        // When the deleted row was selected, the row now at its old index is selected, or the last
        // row if it was at the end; deleting index 2 of 3 selects the new index 1.
        if (selectedItem == item || tradingRoutesController.SelectedRoute == item.Route)
        {
			if (itemList.Count != 0)
			{
				SelectItem(itemList[Mathf.Min(itemList.Count - 1, itemIndex)]);
			}
            else
            {
				SelectItem(null);
            }
		}

		//When deleting a route, the convoys following it need to stop
		foreach(Convoy convoy in item.Route.Convoys)
        {
			// Each convoy is released from the controller and, unless it is mutinying, told to
			// stop at its current position.
			tradingRoutesController.convoysInUse.Remove(convoy);
			convoy.followTradingRoute = false;
			convoy.tradingRoute = null;
			if(!convoy.isMutinying)
            {
				convoy.DockingTarget = null;
				convoy.Destination = convoy.transform.position;
			}
		}

		TradeRouteVisualizer.instance.DeleteTradeRoute(item.Route);
		Destroy(item.gameObject);
    }

	string GenerateRouteName()
	{
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForValue(playerTrader.numTradingRoutesCreated, 0);
		string newName = helper.Replace("id_ui_trading_route_name");
		return newName;
	}

	void Update()
    {
        if (numUpdatesTillScroll > 0)
        {
			numUpdatesTillScroll--;
            if (numUpdatesTillScroll == 0) //scroll after update twice after adding item (once for refresh, another for in case the first refresh was cut off by LateUpdate)
            {
				scrollRect.verticalNormalizedPosition = scrollToValue;
			}
		}
	}

	
}
