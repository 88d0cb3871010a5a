/*
 * Drives the convoy side panel. SetConvoy fills five ship slots with the flagship first, along
 * with the name field, commander portrait, and the supply, route, split and merge controls for the
 * chosen convoy. The ConvoyMenuShip slots report clicks back by index. Split and merge are modes
 * held in flags: each toggle flips its flag, and the Update*Buttons methods compare the flag with
 * a saved old value, so button layouts are rebuilt only on a change or when forced. A merge
 * happens when SetConvoy is called in merge mode with another nearby convoy owned by the
 * controlled player, and a split moves the ships marked in splitSelected into a new sibling
 * convoy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window controller refreshed through SetConvoy, UpdateConvoy, UpdateCommander and
/// RefreshSupplyVisuals. Its lifecycle hooks only cache the RectTransform and tidy up on close.
/// </summary>
public class ConvoyMenu : WindowController
{
  public InputField inputField;
  public FactionCrestAndFamilyIcon factionCrestAndFamilyIconCaptain;

  private Convoy currentConvoy;

  /// <summary>
  /// Slot views for indices 0 to 4, where slot 0 shows the flagship. SetConvoy and ApplySplit index
  /// up to 4, so this needs at least five entries.
  /// </summary>
  public ConvoyMenuShip[] convoyMenuShips;
  public float convoyDistance;
  public Sprite shipStayIcon;
  public Sprite shipLeaveIcon;
  public Text startText;
  public Text destinationText;
  public Text locationText;
  /// <summary>
  /// The Old copies remember the last mode the button updates applied, so repeated refreshes skip
  /// rebuilding the layout unless forced.
  /// </summary>
  private bool splitModeEnabled;
  private bool splitModeEnabledOld;
  /// <summary>
  /// One flag per slot, true when that slot's ship is marked to leave in a split. It is reallocated
  /// as all false whenever an owned convoy is set.
  /// </summary>
  private bool[] splitSelected;
  public GameObject applySplitButton;
  public GameObject splitButton;
  public Color shipSlitColor;

  /// <summary>
  /// Panel parts hidden while split mode is on and for convoys the player does not own.
  /// </summary>
  public GameObject[] objectsToHide;

  /// <summary>
  /// Backing field for mergeModeEnabled. Writes should go through the property so the merge-range
  /// visual follows the mode.
  /// </summary>
  private bool _mergeModeEnabled;
  private bool mergeModeEnabledOld;
  public GameObject applyMergeButton;
  public GameObject mergeButton;

  public StyledButton startRouteButton;
  public StyledButton pauseRouteButton;

  public RawImage commanderImage;
  public Text commanderName;

  public Text suppliesValue;
  public Text suppliesSufficient;
  public Text suppliesConsumption;
  public Text additionalDays;
  public RawImage captainSupplyBuffImage;
  public BuffTooltip supplyBuffTooltip;

  /// <summary>
  /// Collapse flips this and moves the panel between two anchored heights.
  /// </summary>
  private bool collapsed;
  private RectTransform rectTransform;
  public GameObject collapseUpButton;
  public GameObject collapseDownButton;

  /// <summary>
  /// Setting the mode also shows or hides the current convoy's merge-range visual. The Unity bool
  /// test skips that step when no convoy is set or it has been destroyed.
  /// </summary>
  private bool mergeModeEnabled
  {
    get
    {
      return this._mergeModeEnabled;
    }
    set
    {
      this._mergeModeEnabled = value;
      if (!(bool) ((UnityEngine.Object) this.currentConvoy))
        return;
      this.currentConvoy.visualMergeRange.SetActive(this._mergeModeEnabled);
    }
  }

  /// <summary>
  /// Re-applies the current convoy to the panel. Clearing the field first means SetConvoy cannot
  /// take its merge branch, which needs a current convoy, so it simply redraws.
  /// </summary>
  public void UpdateConvoy()
  {
    Convoy currentConvoy = this.currentConvoy;
    this.currentConvoy = (Convoy) null;
    if (!(bool) ((UnityEngine.Object) currentConvoy))
      return;
    this.SetConvoy(currentConvoy);
  }

  public void SetConvoy(Convoy convoy)
  {
    // Merge branch, taken only in merge mode when the given convoy is a different live convoy
    // owned by the controlled player, neither side is mutinying, and the two are within
    // maxMergeDistance. For example, with a limit of 10, convoys 8 apart merge, while convoys 12
    // apart just switch the panel to the clicked convoy.
    if ((bool) ((UnityEngine.Object) convoy) && (bool) ((UnityEngine.Object) this.currentConvoy) && (this.mergeModeEnabled && (UnityEngine.Object) this.currentConvoy != (UnityEngine.Object) convoy) && (!convoy.isMutinying && !this.currentConvoy.isMutinying && (UnityEngine.Object) convoy.owner == (UnityEngine.Object) GameController.instance.ControlledPlayer) && (double) (this.currentConvoy.transform.position - convoy.transform.position).magnitude <= (double) GameController.instance.generalConfig.maxMergeDistance)
    {
      this.MergeConvoy(convoy);
      // Passing the current convoy itself fails the differs-from test, so this call always takes
      // the redraw branch, even when MergeConvoy refused the merge.
      this.SetConvoy(this.currentConvoy);
    }
    else
    {
      // Showing a convoy leaves both modes off. With the Old flags also false, the next button
      // update sees no change unless forced, which RefreshSupplyVisuals(true) at the end provides.
      this.mergeModeEnabled = false;
      this.splitModeEnabled = false;
      this.mergeModeEnabledOld = false;
      this.splitModeEnabledOld = false;
      this.currentConvoy = convoy;
      if ((UnityEngine.Object) convoy.owner == (UnityEngine.Object) GameController.instance.ControlledPlayer)
      {
        // Removing the handler before adding it keeps it subscribed once when the same convoy is
        // set again.
        if ((UnityEngine.Object) this.currentConvoy != (UnityEngine.Object) null)
          this.currentConvoy.updatedStartTarget -= new Action(this.RefreshStartDestinationText);
        this.splitSelected = new bool[5];
        this.currentConvoy.updatedStartTarget += new Action(this.RefreshStartDestinationText);
        this.RefreshStartDestinationText();
      }
      // Owners see and can edit the convoy's object name, while others see the flagship's name
      // read-only.
      if ((UnityEngine.Object) this.currentConvoy.owner == (UnityEngine.Object) GameController.instance.ControlledPlayer)
      {
        this.inputField.text = ((UnityEngine.Object) this.currentConvoy).name;
        this.inputField.enabled = true;
      }
      else
      {
        this.inputField.text = this.currentConvoy.FlagShip.mName;
        this.inputField.enabled = false;
      }
      // Slot 0 holds the flagship, and the loop fills the following slots in shipList order,
      // skipping the flagship. For list B, A (flagship), C, the slots become A, B, C, empty,
      // empty.
      this.convoyMenuShips[0].SetShip(this.currentConvoy.FlagShip);
      int index = 1;
      using (List<Ship>.Enumerator enumerator = this.currentConvoy.shipList.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          Ship current = enumerator.Current;
          if ((UnityEngine.Object) current != (UnityEngine.Object) this.currentConvoy.FlagShip)
          {
            this.convoyMenuShips[index].SetShip(current);
            ++index;
          }
        }
      }
      for (int emptyIndex = index; emptyIndex < 5; ++emptyIndex)
        this.convoyMenuShips[emptyIndex].SetShip((Ship) null);
      // Clears leave markers, and only owners can click the slots.
      foreach (ConvoyMenuShip convoyMenuShip in this.convoyMenuShips)
      {
        convoyMenuShip.leaveOverlay.color = Color.clear;
        if ((UnityEngine.Object) this.currentConvoy.owner == (UnityEngine.Object) GameController.instance.ControlledPlayer)
          convoyMenuShip.enabled = true;
        else
          convoyMenuShip.enabled = false;
      }
      this.SetCommanderData(this.currentConvoy.FlagShip);
      // Forced, so the split and merge layouts are rebuilt for the convoy just set.
      this.RefreshSupplyVisuals(true);
    }
  }

  /// <summary>
  /// Redraws the commander and supply texts without forcing a split or merge layout rebuild. It
  /// does nothing when no convoy is shown.
  /// </summary>
  public void UpdateCommander()
  {
    if (!(bool) ((UnityEngine.Object) this.currentConvoy))
      return;
    this.SetCommanderData(this.currentConvoy.FlagShip);
    this.RefreshSupplyVisuals(false);
  }

  /// <summary>
  /// Updates supply texts first, then split, merge and route controls. The force flag is passed to
  /// both layout updates.
  /// </summary>
  public void RefreshSupplyVisuals(bool forceSplitButtonUpdate = false)
  {
    if (!(bool) ((UnityEngine.Object) this.currentConvoy))
      return;
    this.UpdateSupplyText();
    this.UpdateSplitButtons(forceSplitButtonUpdate);
    this.UpdateMergeButtons(forceSplitButtonUpdate);
    this.UpdateRouteButtons();
  }

  /// <summary>
  /// Non-owners get no route buttons. For owners, the start button's state shows whether a route
  /// exists, one of start or pause is shown according to followTradingRoute, and mutiny disables
  /// both with the no-provisions tooltip.
  /// </summary>
  private void UpdateRouteButtons()
  {
    if ((UnityEngine.Object) this.currentConvoy.owner != (UnityEngine.Object) GameController.instance.ControlledPlayer)
    {
      this.startRouteButton.gameObject.SetActive(false);
      this.pauseRouteButton.gameObject.SetActive(false);
    }
    else
    {
      if (this.currentConvoy.tradingRoute == null)
      {
        this.startRouteButton.SetActive(false);
        this.startRouteButton.GetComponent<TooltipTrigger>().tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_no_trade_route");
        this.pauseRouteButton.GetComponent<TooltipTrigger>().tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_no_trade_route");
      }
      else
      {
        this.startRouteButton.SetActive(true);
        // Slot 0 of the helper carries the route name into both tooltip texts.
        LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
        dictionaryHelper.AddKeyForString(this.currentConvoy.tradingRoute.RouteName, 0);
        this.startRouteButton.GetComponent<TooltipTrigger>().tooltipText = dictionaryHelper.Replace("id_tooltip_start_trade_route");
        this.pauseRouteButton.GetComponent<TooltipTrigger>().tooltipText = dictionaryHelper.Replace("id_tooltip_pause_trade_route");
      }
      if (this.currentConvoy.followTradingRoute)
      {
        this.startRouteButton.gameObject.SetActive(false);
        this.pauseRouteButton.gameObject.SetActive(true);
      }
      else
      {
        this.startRouteButton.gameObject.SetActive(true);
        this.pauseRouteButton.gameObject.SetActive(false);
      }
      if (this.currentConvoy.isMutinying)
      {
        this.startRouteButton.enabled = false;
        this.pauseRouteButton.enabled = false;
        this.startRouteButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_noprovisions");
        this.pauseRouteButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_noprovisions");
      }
      else
      {
        this.startRouteButton.enabled = true;
        this.pauseRouteButton.enabled = true;
      }
    }
  }

  /// <summary>
  /// Writes supply stock, days of supply, the captain's effect and monthly consumption. Convoys the
  /// player does not own get not-available placeholders.
  /// </summary>
  private void UpdateSupplyText()
  {
    if ((UnityEngine.Object) this.currentConvoy.owner == (UnityEngine.Object) GameController.instance.ControlledPlayer)
    {
      // Stock is shown as the total rounded to one decimal over capacity, so 12.46 of 40 shows
      // 12.5/40.
      this.suppliesValue.text = Math.Round((double) this.currentConvoy.SuppliesTotal, 1).ToString() + "/" + (object) this.currentConvoy.TotalSupplySpace;
      LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
      dictionaryHelper.AddKeyForString(this.currentConvoy.NumDaysSupplySufficient.ToString(), 0);
      this.suppliesSufficient.text = dictionaryHelper.Replace("id_ui_provisionslast");
      float consumptionMultiplierFor = GameController.instance.GetSupplyConsumptionMultiplierFor(this.currentConvoy.FlagShip.Captain);
      Color color1 = UIStyleConfig.instance.defaultTextColor;
      this.suppliesSufficient.color = color1;
      this.additionalDays.enabled = true;
      this.captainSupplyBuffImage.enabled = true;
      // The captain's effect in days is the difference between days with and without the captain
      // buff. For 14 against 10, the text gets 4 with " + " and the Inventive tooltip; for 8
      // against 10, it gets 2 with " - " and Simple.
      int bonusDays = this.currentConvoy.NumDaysSupplySufficient - this.currentConvoy.NumDaysSupplySufficientWithoutCaptainBuff;
      LocalizationDictionaryHelper dictionaryHelper2 = new LocalizationDictionaryHelper();
      dictionaryHelper2.AddKeyForValue(Mathf.Abs(bonusDays), 0);
      if (bonusDays > 0)
      {
        dictionaryHelper2.AddKeyForString(" + ", 0);
        this.supplyBuffTooltip.SetTrait(Trait.Inventive, this.currentConvoy.FlagShip.Captain);
      }
      else
      {
        dictionaryHelper2.AddKeyForString(" - ", 0);
        this.supplyBuffTooltip.SetTrait(Trait.Simple, this.currentConvoy.FlagShip.Captain);
      }
      this.additionalDays.text = dictionaryHelper2.Replace("id_ui_supply_buff");
      // The captain's consumption multiplier picks the colour: below 1 is positive, above 1 is
      // negative, and exactly 1 hides the bonus text and portrait.
      if ((double) consumptionMultiplierFor < 1.0)
        color1 = UIStyleConfig.instance.positiveAlertColor;
      else if ((double) consumptionMultiplierFor > 1.0)
      {
        color1 = UIStyleConfig.instance.negativeAlertColor;
      }
      else
      {
        this.additionalDays.enabled = false;
        this.captainSupplyBuffImage.enabled = false;
      }
      this.additionalDays.color = color1;
      Color color2 = UIStyleConfig.instance.defaultTextColor;
      // The stock tooltip is enabled only at zero supplies, and then only the stock text turns to
      // the alert colour. Below 10 percent of capacity, as with 3 of 40, both the stock and days
      // texts use it.
      this.suppliesValue.GetComponent<TooltipTrigger>().enabled = false;
      if ((double) this.currentConvoy.SuppliesTotal == 0.0)
      {
        color2 = UIStyleConfig.instance.negativeAlertColor;
        this.suppliesValue.GetComponent<TooltipTrigger>().enabled = true;
      }
      else if ((double) this.currentConvoy.SuppliesTotal / (double) this.currentConvoy.TotalSupplySpace < 0.100000001490116)
      {
        color2 = UIStyleConfig.instance.negativeAlertColor;
        this.suppliesSufficient.color = color2;
      }
      this.suppliesValue.color = color2;
      LocalizationDictionaryHelper dictionaryHelper3 = new LocalizationDictionaryHelper();
      // Daily consumption times 30, rounded to two decimals, so 0.25 per day shows 7.5.
      double monthlyConsumption = (double) (this.currentConvoy.TotalSupplyConsumptionPerDay * 30f);
      dictionaryHelper3.AddKeyForString(Math.Round(monthlyConsumption, 2).ToString(), 0);
      this.suppliesConsumption.text = dictionaryHelper3.Replace("id_ui_provisionsconsumption");
      // Keeps an open ship window in step with the new supply values.
      if ((UnityEngine.Object) ShipMenu.instance != (UnityEngine.Object) null)
        ShipMenu.instance.UpdateWindow();
    }
    else
    {
      // For convoys not owned by the player, every supply field shows the localized not-available
      // text in the default colour.
      this.suppliesValue.text = LocalizationManager.instance.GetLocalizedValue("id_ui_not_available");
      LocalizationDictionaryHelper dictionaryHelper1 = new LocalizationDictionaryHelper();
      dictionaryHelper1.AddKeyForString(LocalizationManager.instance.GetLocalizedValue("id_ui_not_available"), 0);
      this.suppliesSufficient.text = dictionaryHelper1.Replace("id_ui_provisionslast");
      Color color = UIStyleConfig.instance.defaultTextColor;
      this.suppliesSufficient.color = color;
      this.additionalDays.enabled = true;
      this.captainSupplyBuffImage.enabled = true;
      this.additionalDays.text = string.Empty;
      this.additionalDays.color = color;
      Color defaultTextColor = UIStyleConfig.instance.defaultTextColor;
      this.suppliesValue.color = defaultTextColor;
      LocalizationDictionaryHelper dictionaryHelper2 = new LocalizationDictionaryHelper();
      dictionaryHelper2.AddKeyForString(LocalizationManager.instance.GetLocalizedValue("id_ui_not_available"), 0);
      this.suppliesConsumption.text = dictionaryHelper2.Replace("id_ui_provisionsconsumption");
      if (!((UnityEngine.Object) ShipMenu.instance != (UnityEngine.Object) null))
        return;
      ShipMenu.instance.UpdateWindow();
    }
  }

  /// <summary>
  /// Fills start, destination and location text, and is also the handler for the convoy's
  /// updatedStartTarget event. It returns early when the current scenario blocks undocking or no
  /// convoy is set.
  /// </summary>
  private void RefreshStartDestinationText()
  {
    if ((UnityEngine.Object) ScenarioManager.instance != (UnityEngine.Object) null && (UnityEngine.Object) ScenarioManager.instance.currentScenario != (UnityEngine.Object) null && ScenarioManager.instance.currentScenario.BlocShipUndock() || (UnityEngine.Object) this.currentConvoy == (UnityEngine.Object) null)
      return;
    this.startText.text = this.currentConvoy.StartPosName;
    this.destinationText.text = this.currentConvoy.DestinationPosName;
    // Location reads as the town when docked, open sea when stopped, and from-start-to-destination
    // while moving.
    if (this.currentConvoy.docked)
    {
      LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
      dictionaryHelper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(((UnityEngine.Object) this.currentConvoy.DockingTarget).name), 0);
      this.locationText.text = dictionaryHelper.Replace("id_in_town");
    }
    else if (!this.currentConvoy.IsMoving())
    {
      this.locationText.text = LocalizationManager.instance.GetLocalizedValue("id_on_open_sea");
      // Stopping at sea also rewrites the convoy's StartPosName, so a later move reports open sea
      // as its start. startText above was already filled from the earlier value.
      this.currentConvoy.StartPosName = LocalizationManager.instance.GetLocalizedValue("id_ui_open_sea");
    }
    else
    {
      LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
      dictionaryHelper.AddKeyForString(this.currentConvoy.StartPosName, 0);
      dictionaryHelper.AddKeyForString(this.currentConvoy.DestinationPosName, 1);
      this.locationText.text = dictionaryHelper.Replace("id_from_to");
    }
  }

  /// <summary>
  /// Copies the input field text into the convoy's object name.
  /// </summary>
  public void SetConvoyName()
  {
    ((UnityEngine.Object) this.currentConvoy).name = this.inputField.text;
  }

  /// <summary>
  /// Toggles the route on the convoy, then swaps start and pause visibility to match without a full
  /// redraw.
  /// </summary>
  public void ToggleTradingRoute()
  {
    this.currentConvoy.ToggleTradingRoute();
    if (this.currentConvoy.followTradingRoute)
    {
      this.pauseRouteButton.gameObject.SetActive(true);
      this.startRouteButton.gameObject.SetActive(false);
    }
    else
    {
      this.pauseRouteButton.gameObject.SetActive(false);
      this.startRouteButton.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Flips split mode, and the layout is rebuilt only if the effective mode changed.
  /// </summary>
  public void ToggleSplitMode()
  {
    this.splitModeEnabled = !this.splitModeEnabled;
    this.UpdateSplitButtons(false);
  }

  private void UpdateSplitButtons(bool force)
  {
    if ((UnityEngine.Object) this.currentConvoy.owner != (UnityEngine.Object) GameController.instance.ControlledPlayer)
    {
      this.splitButton.gameObject.SetActive(false);
      this.mergeButton.gameObject.SetActive(false);
      this.applySplitButton.gameObject.SetActive(false);
      foreach (GameObject gameObject in this.objectsToHide)
        gameObject.SetActive(false);
    }
    else
    {
      // Mutiny forces split mode off before the change test.
      this.splitModeEnabled = this.splitModeEnabled && !this.currentConvoy.isMutinying;
      if (this.splitModeEnabledOld == this.splitModeEnabled && !force)
        return;
      this.splitModeEnabledOld = this.splitModeEnabled;
      // Entering split mode swaps in the apply button, tints the slots, and shows every leave
      // overlay with the stay icon.
      if (this.splitModeEnabled)
      {
        this.splitButton.SetActive(false);
        this.mergeButton.SetActive(false);
        this.applySplitButton.SetActive(true);
        foreach (ConvoyMenuShip convoyMenuShip in this.convoyMenuShips)
        {
          convoyMenuShip.shipIcon.color = this.shipSlitColor;
          convoyMenuShip.leaveOverlay.color = UIStyleConfig.instance.defaultTextColor;
          convoyMenuShip.SetMarked(false);
        }
        foreach (GameObject gameObject in this.objectsToHide)
          gameObject.SetActive(false);
      }
      else if (!this.mergeModeEnabled)
      {
        // Leaving split mode while merge mode is off restores the normal buttons, slot colours and
        // hidden parts. With merge mode on, its layout is left as it is.
        this.mergeButton.SetActive(true);
        this.splitButton.SetActive(true);
        this.applySplitButton.SetActive(false);
        foreach (ConvoyMenuShip convoyMenuShip in this.convoyMenuShips)
        {
          convoyMenuShip.shipIcon.color = Color.white;
          convoyMenuShip.leaveOverlay.color = Color.clear;
        }
        foreach (GameObject gameObject in this.objectsToHide)
          gameObject.SetActive(true);
      }
      // Every pass that gets this far reapplies the mutiny state to both buttons.
      this.UpdateSplitAndMergeButtonActive();
    }
  }

  /// <summary>
  /// Swaps the ship at id with the next one in shipList, then resets the flagship and redraws the
  /// whole convoy. The slot id is used directly as the list index, and id + 1 must be inside
  /// shipList.
  /// </summary>
  public void SwitchShips(int id)
  {
    Ship ship = this.currentConvoy.shipList[id];
    this.currentConvoy.shipList[id] = this.currentConvoy.shipList[id + 1];
    this.currentConvoy.shipList[id + 1] = ship;
    this.convoyMenuShips[id].SetShip(this.currentConvoy.shipList[id]);
    this.convoyMenuShips[id + 1].SetShip(this.currentConvoy.shipList[id + 1]);
    this.currentConvoy.ResetFlagship();
    this.SetConvoy(this.currentConvoy);
  }

  /// <summary>
  /// In split mode, a click toggles the slot's leave mark. Otherwise it opens the ship window for
  /// shipList[id].
  /// </summary>
  public void SelectShip(int id)
  {
    if (this.splitModeEnabled)
    {
      this.splitSelected[id] = !this.splitSelected[id];
      this.convoyMenuShips[id].SetMarked(this.splitSelected[id]);
    }
    else
    {
      ShipMenu.instance.ShowWindow(false);
      ShipMenu.instance.SelectShip(this.currentConvoy.shipList[id], false);
    }
  }

  /// <summary>
  /// A split goes ahead only if at least one ship is marked and at least one stays. Marking 2 of 4
  /// ships creates a sibling convoy with those 2.
  /// </summary>
  public void ApplySplit()
  {
    List<Ship> shipList = new List<Ship>();
    for (int index = 0; index < 5; ++index)
    {
      if (this.splitSelected[index])
        shipList.Add(this.convoyMenuShips[index].currentShip);
    }
    if (shipList.Count > 0 && shipList.Count < this.currentConvoy.GetShipList().Count)
    {
      // The sibling convoy is spawned from the current one and initialised before any ship moves
      // into it.
      Convoy childConvoy = GameController.instance.SpawnSiblingConvoy(this.currentConvoy);
      childConvoy.Init();
      foreach (Ship ship in shipList)
      {
        if (this.currentConvoy.shipList.Contains(ship))
        {
          this.currentConvoy.RemoveShip(ship);
          childConvoy.AddShip(ship, false);
        }
        else
          Debug.Log((object) "Tried to split a convoy with ships it doesn't have");
      }
    }
    // Leaves split mode and redraws, whether or not a split happened.
    this.ToggleSplitMode();
    this.SetConvoy(this.currentConvoy);
  }

  public void ZoomToConvoy()
  {
    CameraController.instance.FollowObject(this.currentConvoy.transform);
  }

  /// <summary>
  /// Flips merge mode through the property, which also toggles the merge-range visual.
  /// </summary>
  public void ToggleMergeMode()
  {
    this.mergeModeEnabled = !this.mergeModeEnabled;
    this.UpdateMergeButtons(false);
  }

  private void UpdateMergeButtons(bool force)
  {
    if ((UnityEngine.Object) this.currentConvoy.owner != (UnityEngine.Object) GameController.instance.ControlledPlayer)
    {
      this.splitButton.gameObject.SetActive(false);
      this.mergeButton.gameObject.SetActive(false);
      this.applySplitButton.gameObject.SetActive(false);
    }
    else
    {
      // Mutiny forces merge mode off, and an unchanged mode is skipped unless forced.
      this.mergeModeEnabled = this.mergeModeEnabled && !this.currentConvoy.isMutinying;
      if (this.mergeModeEnabledOld == this.mergeModeEnabled && !force)
        return;
      this.mergeModeEnabledOld = this.mergeModeEnabled;
      // Entering merge mode swaps in the apply-merge button. Leaving it restores split and merge
      // only when split mode is off.
      if (this.mergeModeEnabled)
      {
        this.splitButton.SetActive(false);
        this.mergeButton.SetActive(false);
        this.applyMergeButton.SetActive(true);
      }
      else if (!this.splitModeEnabled)
      {
        this.splitButton.SetActive(true);
        this.mergeButton.SetActive(true);
        this.applyMergeButton.SetActive(false);
      }
      this.UpdateSplitAndMergeButtonActive();
    }
  }

  /// <summary>
  /// Enables split and merge only when the convoy is not mutinying, and sets the matching tooltip
  /// key.
  /// </summary>
  private void UpdateSplitAndMergeButtonActive()
  {
    this.splitButton.GetComponent<StyledButton>().SetActiveIgnoreIfSameState(!this.currentConvoy.isMutinying);
    this.mergeButton.GetComponent<StyledButton>().SetActiveIgnoreIfSameState(!this.currentConvoy.isMutinying);
    if (this.currentConvoy.isMutinying)
    {
      this.splitButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_noprovisions");
      this.mergeButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_noprovisions");
    }
    else
    {
      this.splitButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_split_convoy");
      this.mergeButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_merge_convoy");
    }
  }

  /// <summary>
  /// Does nothing if the result would exceed five ships, for example 3 plus 3. Otherwise it recalls
  /// the absorbed convoy's captain, distributes its supplies, moves its ships over, destroys its
  /// GameObject and turns merge mode off.
  /// </summary>
  private void MergeConvoy(Convoy convoy)
  {
    if (this.currentConvoy.shipList.Count + convoy.shipList.Count > 5)
      return;
    convoy.FlagShip.Captain.RecallFromJob(false);
    this.currentConvoy.Select(null);
    convoy.DistributeSupplies();
    foreach (Ship ship in convoy.shipList)
    {
      if (!this.currentConvoy.shipList.Contains(ship))
        this.currentConvoy.AddShip(ship, false);
      else
        Debug.LogError((object) "Tried to add a ship that already is in the convoy");
    }
    // The ships have all been added by now, so destroying the emptied convoy cannot cut the loop
    // short.
    UnityEngine.Object.Destroy((UnityEngine.Object) convoy.gameObject);
    this.ToggleMergeMode();
    this.SetConvoy(this.currentConvoy);
    // Redraws again through UpdateConvoy, which clears the field so the redraw branch is taken.
    this.UpdateConvoy();
  }

  /// <summary>
  /// Shows the captain's name, portrait (also used as the supply-buff image) and crest and family
  /// icon.
  /// </summary>
  private void SetCommanderData(Ship ship)
  {
    this.commanderName.text = ship.Captain.name;
    Texture portraitForIndividual = GameController.GetPortraitForIndividual(ship.Captain);
    this.commanderImage.texture = portraitForIndividual;
    this.captainSupplyBuffImage.texture = portraitForIndividual;
    this.factionCrestAndFamilyIconCaptain.InitForPerson(ship.Captain);
  }

  /// <summary>
  /// Deselects the game's currently selected convoy, which is not necessarily currentConvoy.
  /// </summary>
  public void DeselectConvoy()
  {
    GameController.instance.currentlySelectedConvoy.gameObject.GetComponent<Selectable>().Deselect(null);
  }

  public void ShowCaptainInfos()
  {
    SoundManager.instance.PlaySound("UI_click_button", false);
    GameController.instance.ui.individualView.Init(this.currentConvoy.FlagShip.Captain, false, false, false);
  }

  /// <summary>
  /// The expanded panel sits at y -40 and the collapsed one at y -275, with the arrow buttons
  /// swapped.
  /// </summary>
  public void Collapse()
  {
    if (this.collapsed)
    {
      this.collapsed = false;
      this.collapseDownButton.SetActive(true);
      this.collapseUpButton.SetActive(false);
      this.rectTransform.anchoredPosition = (Vector2) new Vector3(0.0f, -40f, 0.0f);
    }
    else
    {
      this.collapsed = true;
      this.collapseDownButton.SetActive(false);
      this.collapseUpButton.SetActive(true);
      this.rectTransform.anchoredPosition = (Vector2) new Vector3(0.0f, -275f, 0.0f);
    }
  }

  /// <summary>
  /// Caches the RectTransform that Collapse moves.
  /// </summary>
  protected override void OnInit()
  {
    this.rectTransform = this.GetComponent<RectTransform>();
  }

  protected override void OnWindowOpened()
  {
  }

  protected override void OnUpdate()
  {
  }

  /// <summary>
  /// On close, hides the merge-range visual and closes the ship window if one exists.
  /// </summary>
  protected override void OnWindowClosed()
  {
    if ((UnityEngine.Object) this.currentConvoy != (UnityEngine.Object) null)
      this.currentConvoy.visualMergeRange.SetActive(false);
    if (!((UnityEngine.Object) ShipMenu.instance != (UnityEngine.Object) null))
      return;
    ShipMenu.instance.CloseWindow();
  }
}
