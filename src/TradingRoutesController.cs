/*
 * Runs the trading routes window. The player picks one of their routes, edits its waypoints,
 * convoys and skip/refill flags, then confirms or discards the edits. SelectRoute saves a copy of
 * the chosen route with CreateBackup. Edits change the selected route in place and call
 * MarkTradingRouteChanged, which sets the changed flag and refreshes the info texts, map filter
 * and route visualizer. ConfirmRoute takes a new backup, while DiscardRouteChanges swaps the
 * backup object in for the edited one. Closing with pending changes goes through a popup, and an
 * optional callback fires once the window has closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

///<summary>
///Class for controlling the trading routes window and processing
///submitted changes.
///</summary>
public class TradingRoutesController : WindowController
{
    #region Delegates

    public delegate void OnTradingRouteClosed();

    #endregion

    #region Serialized Fields

    [Header("Lists")]
    [SerializeField]
    private TradingRouteList tradingRouteList;

    [SerializeField]
    private TradeWaypointList tradeWaypointList;

    [SerializeField]
    private TradeConvoyList tradeConvoyList;

    [Header("Toggles")]
    [SerializeField]
    private Toggle townFireToggle;

    [SerializeField]
    private Toggle plagueToggle;

    [SerializeField]
    private Toggle bannsToggle;

    [SerializeField]
    private Toggle refillToggle;

    [SerializeField]
    private StyledButton confirmButton;

    [SerializeField]
    private StyledButton addConvoyButton;

    [SerializeField]
    private Text infoTextNoTradingRoutes;

    [SerializeField]
    private Text infoTextSelectOrCreateTradingRoute;

    [SerializeField]
    private Text infoTextNoTownsAssigned;

    [SerializeField]
    private Text infoTextNoConvoysAssigned;

    #endregion

    #region Private Fields

    /// <summary>
    /// Callback for the current close request. OnWindowClosed calls it and clears it, and whether
    /// it is set also changes how the visualizer is hidden.
    /// </summary>
    private OnTradingRouteClosed onTradingRouteClosed;

    private PlayerTrader playerTrader;

    private TradingRoute selectedTradingRoute;
    /// <summary>
    /// Snapshot of the selected route taken by CreateBackup at the last select, confirm or discard;
    /// null when no route is selected.
    /// </summary>
    private TradingRoute tradingRouteBackup;
    private bool _tradingRouteChanged;
    /// <summary>
    /// Reported through tradingRouteValid. CheckConfirmButton sets it to true each time
    /// tradingRouteChanged is assigned.
    /// </summary>
    private bool _tradingRouteValid;

    #endregion

    #region Public Methods

    public TradingRoute SelectedRoute
    {
        get { return selectedTradingRoute; }
    }

    public bool tradingRouteValid
    {
        get { return _tradingRouteValid; }
    }

    public bool tradingRouteChanged
    {
        // Assigning the flag re-runs CheckConfirmButton every time, so the confirm button follows
        // the flag without extra calls.
        private set
        {
            _tradingRouteChanged = value;
            CheckConfirmButton();
        }
        get { return _tradingRouteChanged; }
    }


    ///<summary>
    ///Selects a new route and updates the info displayed in the window.
    ///</summary>
    ///<param name="route">The route to select</param>
    public void SelectRoute(TradingRoute route)
    {
        // Rebuilds the set of towns the map filter keeps visible from the new route's waypoints. A
        // null route leaves the set empty, and the immediate refresh runs in both cases.
        GameController.instance.ui.mapFilter.ClearAlwaysVisibleTowns();
        if (route != null)
        {
            foreach (TradeWaypoint waypoint in route.Waypoints) {
                GameController.instance.ui.mapFilter.AddAlwaysVisibleTown(waypoint.Destination);
            }
        }
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(immediately: true);

        TradeRouteVisualizer.instance.MarkTradeRouteAsSelected(route);
        

        tradeConvoyList.CloseDropDown();
        tradeWaypointList.CloseDropDownAndActionWindow();

        selectedTradingRoute = route;

        // The backup is taken before any edit so that DiscardRouteChanges can later restore
        // exactly this state.
        if (route != null) {
            tradingRouteBackup = route.CreateBackup();
        } else {
            tradingRouteBackup = null;
        }
        
        tradeWaypointList.ClearList();
        tradeConvoyList.ClearList();

        // With no route, the lists stay empty and the toggles keep their old values;
        // UpdateInfoTexts then hides the editing controls.
        if(route == null)
        {
            tradingRouteChanged = false;
            UpdateInfoTexts();
            return;
        }

        foreach(TradeWaypoint waypoint in route.Waypoints)
        {
            tradeWaypointList.AddItem(waypoint);
        }

        tradeWaypointList.ScrollToTop();
        tradeWaypointList.UpdateItemMoveButtons();

        foreach(Convoy convoy in route.Convoys)
        {
            tradeConvoyList.AddItem(convoy);
        }

        tradeConvoyList.ScrollToTop();

        townFireToggle.isOn = route.skipWhenBurning;
        plagueToggle.isOn = route.skipWhenPlague;
        bannsToggle.isOn = route.skipBanns;
        refillToggle.isOn = route.refillProvisions;

        // Reset after the list and toggle updates, so a freshly selected route starts as unchanged
        // and the confirm button is hidden.
        tradingRouteChanged = false;
        UpdateInfoTexts();
    }

    ///<summary>
    ///Updates the player's selected route with the changes made to it.
    ///</summary>
    public void ConfirmRoute()
    {
        if(selectedTradingRoute != null)
        {
            // Confirming only refreshes the backup and clears the flag, because the edits were
            // already applied to the selected route in place.
            tradingRouteBackup = selectedTradingRoute.CreateBackup();
            tradingRouteChanged = false;

            //The trading routes are not set on the player when a new convoy is created,
            //so every convoy is checked for the trading route achievement here.
            foreach (Convoy c in GameController.instance.allConvoys) {
                c.CheckForTradingRouteAchievement();
            }

        }
    }


    ///<summary>
    ///Informs the window that the route has changed.
    ///</summary>
    public void MarkTradingRouteChanged()
    {
        // Called by each edit handler below. The visualizer and the map filter's visible towns are
        // rebuilt from the route's current waypoints.
        tradingRouteChanged = true;
        UpdateInfoTexts();
        TradeRouteVisualizer.instance.VisualizeTradeRoute(selectedTradingRoute);
        GameController.instance.ui.mapFilter.ClearAlwaysVisibleTowns();
        // Unlike in SelectRoute, the filter refresh is skipped when no route is selected.
        if(selectedTradingRoute != null) {
            foreach (TradeWaypoint waypoint in selectedTradingRoute.Waypoints) {
                GameController.instance.ui.mapFilter.AddAlwaysVisibleTown(waypoint.Destination);
            }
            GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(immediately: true);
        }
        
        
        
        tradeWaypointList.UpdateItemMoveButtons();
    }

    /// <summary>
    /// The search starts at index 1 because the first stop has no predecessor. For waypoints [A, B,
    /// C], moving B up gives [B, A, C], and B's list item moves up one sibling slot.
    /// </summary>
    public void OnWaypointMovedUp(TradeWaypointItem item)
    {
        //Make sure to skip the first stop.
        for(int i = 1; i < selectedTradingRoute.Waypoints.Count; i++) {
            if(selectedTradingRoute.Waypoints[i] == item.Waypoint) {
                selectedTradingRoute.Waypoints[i] = selectedTradingRoute.Waypoints[i-1];
                selectedTradingRoute.Waypoints[i-1] = item.Waypoint;

                item.gameObject.transform.SetSiblingIndex(item.gameObject.transform.GetSiblingIndex() - 1);
                break;
            }
        }

        MarkTradingRouteChanged();
    }

    public void OnWaypointMovedDown(TradeWaypointItem item)
    {
        // Stops one short of the end because the last stop cannot move down. Moving B down in [A,
        // B, C] gives [A, C, B].
        for (int i = 0; i < selectedTradingRoute.Waypoints.Count-1; i++) {
            if (selectedTradingRoute.Waypoints[i] == item.Waypoint) {
                selectedTradingRoute.Waypoints[i] = selectedTradingRoute.Waypoints[i + 1];
                selectedTradingRoute.Waypoints[i + 1] = item.Waypoint;


                item.gameObject.transform.SetSiblingIndex(item.gameObject.transform.GetSiblingIndex() + 1);
                break;
            }
        }

        MarkTradingRouteChanged();
    }

    ///<summary>
    ///Restores the selected route to its previous state.
    ///</summary>
    public void DiscardRouteChanges()
    {
        // Swaps the backup object in for the edited route in the player's list, in the convoys, in
        // the route list item and in the visualizer. It then takes a fresh backup, so the restored
        // route can be edited and discarded again.
        if (selectedTradingRoute != null) {
            for (int i = 0; i < playerTrader.TradingRoutes.Count; i++) {
                if (playerTrader.TradingRoutes[i] == selectedTradingRoute) {
                    playerTrader.TradingRoutes[i] = tradingRouteBackup;
                }
            }

            // Only convoys held by the backup are relinked; each one gets its route reference and
            // route waypoint restored.
            foreach (Convoy c in tradingRouteBackup.Convoys) {
                c.tradingRoute = tradingRouteBackup;
                c.RestoreTradeRouteWaypoint();
            }


            TradingRouteItem changedItem = tradingRouteList.ChangeRoute(selectedTradingRoute, tradingRouteBackup);
                
            TradeRouteVisualizer.instance.NotifyRouteChange(selectedTradingRoute, tradingRouteBackup);
            selectedTradingRoute = tradingRouteBackup;
            tradingRouteBackup = selectedTradingRoute.CreateBackup();

            tradingRouteChanged = false;
            TradeRouteVisualizer.instance.VisualizeTradeRoute(selectedTradingRoute);
        }
    }

    public void OnTownFireToggleChanged()
    {
        // The toggle handlers write straight to selectedTradingRoute, so they need a selected
        // route. UpdateInfoTexts hides the toggles when there is none.
        selectedTradingRoute.skipWhenBurning = townFireToggle.isOn;
        MarkTradingRouteChanged();
    }

    public void OnPlagueToggleChanged()
    {
        selectedTradingRoute.skipWhenPlague = plagueToggle.isOn;
        MarkTradingRouteChanged();
    }

    public void OnBannsToggleChanged()
    {
        selectedTradingRoute.skipBanns = bannsToggle.isOn;
        MarkTradingRouteChanged();
    }

    public void OnRefillToggleChanged()
    {
        selectedTradingRoute.refillProvisions = refillToggle.isOn;
        MarkTradingRouteChanged();
    }

    public void UpdateInfoTexts()
    {
        // All info texts are hidden first, then at most one of the first two cases applies. With a
        // route selected, the no-towns and no-convoys texts can both show.
        infoTextNoConvoysAssigned.gameObject.SetActive(false);
        infoTextNoTownsAssigned.gameObject.SetActive(false);
        infoTextNoTradingRoutes.gameObject.SetActive(false);
        infoTextSelectOrCreateTradingRoute.gameObject.SetActive(false);

        if (playerTrader.TradingRoutes.Count == 0) {
            infoTextNoTradingRoutes.gameObject.SetActive(true);
        } else if(selectedTradingRoute == null) {
            infoTextSelectOrCreateTradingRoute.gameObject.SetActive(true);
        } else {
            if(selectedTradingRoute.Waypoints.Count == 0) {
                infoTextNoTownsAssigned.gameObject.SetActive(true);
            }

            if(selectedTradingRoute.Convoys.Count == 0) {
                infoTextNoConvoysAssigned.gameObject.SetActive(true);
            }

            // Adding a convoy is blocked once every fleet convoy is counted in convoysInUse. For
            // example, 4 fleet convoys with 4 in use disables the button and swaps its tooltip.
            if(GameController.instance.playerFleet.Count == convoysInUse.Count) {
                addConvoyButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_all_convoys_have_trading_route");
                addConvoyButton.SetActive(false);
            } else {
                addConvoyButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_add_convoy_to_trading_route");
                addConvoyButton.SetActive(true);
            }
        }


        // The waypoint list, convoy list and toggles are visible only while a route is selected.
        ShowItemsDependingOnRoute(selectedTradingRoute != null);


    }

    ///<summary>
    ///Opens or closes the window, depending on its current status.
    ///When closing, the player will be asked whether to discard or save any changes made.
    ///</summary>
    public void ToggleWindowWithConfirmation()
    {
        // Closing goes through RequestClose so that pending changes bring up the save popup.
        if (IsOpen) {
            RequestClose();
        } else {
            ShowWindow();
        }
    }

    ///<summary>
    ///Requests closing of the trading route window without a callback.
    ///</summary>
    public void RequestClose()
    {
        RequestCloseWithCallback(null);
    }

    ///<summary>
    ///Requests closing of the trading route window, asks the player whether to save changes if they have been made.
    ///If necessary, calls the delegate when the window has been closed.
    ///</summary>
    ///<param name="callback">The delegate to call when the window is closed.</param>
    public void RequestCloseWithCallback(OnTradingRouteClosed callback)
    {
        // Stored before the popup, so whichever answer closes the window, OnWindowClosed still
        // runs the callback.
        onTradingRouteClosed = callback;

        // Without changes the window closes at once. With changes, a valid route offers save or
        // discard. An invalid route offers discard, or staying open with the callback dropped
        // through RemoveCloseCallback.
        if (tradingRouteChanged) {
            if (tradingRouteValid) {
                LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                dict.AddKeyForString(selectedTradingRoute.RouteName);
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(dict.Replace("id_message_save_changed_route"), SaveAndClose, DiscardAndClose);
            } else {
                LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                dict.AddKeyForString(selectedTradingRoute.RouteName);
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(dict.Replace("id_message_invalid_route"), DiscardAndClose, RemoveCloseCallback);
            }
        } else {
            CloseWindow();
        }
    }

    private void SaveAndClose()
    {
        ConfirmRoute();
        CloseWindow();
    }

    private void DiscardAndClose()
    {
        DiscardRouteChanges();
        CloseWindow();
    }

    private void RemoveCloseCallback()
    {
        // The window stays open here, so the stored callback is dropped to keep it from firing on
        // a later, unrelated close.
        onTradingRouteClosed = null;
    }
    #endregion

    #region Private Methods

    protected override void OnInit()
    {
        // playerTrader is cached here, and the other methods use it without a null check, so they
        // need OnInit to have run first.
        playerTrader = GameController.instance.ControlledPlayer;
        tradingRouteList.Init(this);
        tradeWaypointList.Init(this);
        tradeConvoyList.Init(this);
    }

    protected override void OnWindowOpened()
    {
        // Each opening starts from a clean state: the flag is reset and the lists are rebuilt from
        // the player's routes.
        tradingRouteChanged = false;
        
        ClearLists();
        LoadPlayerRoutes();
        tradingRouteList.OnItemClick(null);
        TradeRouteVisualizer.instance.ShowVisualizedTradeRoutes(true, true);

        // Status bar buttons, the mission button and other overlays are disabled while this window
        // is open; OnWindowClosed turns them back on.
        bool visible = false;
        StatusBar.instance.familyTreeButton.SetActive(visible);
        StatusBar.instance.showHanseTownsButton.SetActive(visible);
        StatusBar.instance.showConvoyListButton.SetActive(visible);
        StatusBar.instance.showFamilyMemberButton.SetActive(visible);
        StatusBar.instance.showHanseCouncil.SetActive(visible);
        StatusBar.instance.missionButton.gameObject.GetComponent<StyledButton>().SetActive(visible);
        StatusBar.instance.showPoliticsButton.SetActive(visible);
        GameController.instance.ui.dropDownList.HideDropDown();
        MissionManager.instance.missionButton.CloseMissionWindow();
        MessageSystem.instance.detailBox.HideDetailMessageBox();


    }

    protected override void OnUpdate()
    {

    }

    protected override void OnWindowClosed()
    {

        tradeConvoyList.CloseDropDown();
        tradeWaypointList.CloseDropDownAndActionWindow();
        // The second argument is true only when no close callback is pending.
        TradeRouteVisualizer.instance.ShowVisualizedTradeRoutes(false, onTradingRouteClosed == null);

        bool visible = true;
        StatusBar.instance.familyTreeButton.SetActive(visible);
        StatusBar.instance.showHanseTownsButton.SetActive(visible);
        StatusBar.instance.showConvoyListButton.SetActive(visible);
        StatusBar.instance.showFamilyMemberButton.SetActive(visible);
        StatusBar.instance.showHanseCouncil.SetActive(visible);
        StatusBar.instance.missionButton.gameObject.GetComponent<StyledButton>().SetActive(visible);
        // OnMissionAdded redraws the mission badge after the button is re-enabled.
        StatusBar.instance.missionButton.gameObject.GetComponent<MissionButton>().OnMissionAdded();
        StatusBar.instance.showPoliticsButton.SetActive(visible);


        if (onTradingRouteClosed != null) {
            onTradingRouteClosed();
            // Cleared after the call so the callback fires at most once per close request.
            onTradingRouteClosed = null;
        }
    }

    private void LoadPlayerRoutes()
    {
        // Rebuilt on each load from all player routes, skipping null entries. A convoy listed in
        // two routes would be added twice.
        convoysInUse.Clear();
        foreach(TradingRoute route in playerTrader.TradingRoutes)
        {
            tradingRouteList.AddItem(route);
            foreach(Convoy convoy in route.Convoys)
            {
                if(convoy != null)
                {
                    convoysInUse.Add(convoy);
                }
            }
            
        }
        
        
        VisualizeAllPlayerRoutes();
    }

    private void ClearLists()
    {
        tradingRouteList.ClearList();
        tradeWaypointList.ClearList();
        tradeConvoyList.ClearList();
    }

    /// <summary>
    /// Public, and read by UpdateInfoTexts to decide whether any fleet convoy is still free for a
    /// route.
    /// </summary>
    public List<Convoy> convoysInUse = new List<Convoy>();

    private void ShowItemsDependingOnRoute(bool show)
    {
        tradeWaypointList.gameObject.SetActive(show);
        tradeConvoyList.gameObject.SetActive(show);
        townFireToggle.gameObject.SetActive(show);
        plagueToggle.gameObject.SetActive(show);
        bannsToggle.gameObject.SetActive(show);
        refillToggle.gameObject.SetActive(show);
    }

    private void CheckConfirmButton()
    {
        _tradingRouteValid = true;

        if (!_tradingRouteChanged)
        {
            confirmButton.SetActive(false);
        }
        else
        {
            confirmButton.SetActive(true);
        }
    }

    private void VisualizeAllPlayerRoutes()
    {
        // Each player route is drawn, not only the selected one.
        foreach(TradingRoute route in playerTrader.TradingRoutes)
        {
            TradeRouteVisualizer.instance.VisualizeTradeRoute(route);
        }
    }

    #endregion
}
