/*
 * View model for a building panel module that lets the player either fill manual destination slots
 * or switch the building to automatic warehouse dispatch. The mode comes from the AUTO_WH bit in
 * the building's logistics options and is only available when both a warehouse client and a push
 * predictor resolve on the building. Picking a destination is a modal state:
 * BeginDestinationSelection opens the popup, hides other windows, restricts building panel opening
 * and registers an escape handler. After a short delay Update highlights candidate buildings and
 * shows the target line and map overlay. A click or popup choice ends in SelectDestination, and
 * CancelDestinationSelection undoes every one of these steps.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ProjectAutomata.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public class DestinationsPanelViewModel : BuildingPanelModuleViewModel
  {
    public BuildingOverviewUI destinationSelectionUi;
    [FormerlySerializedAs("_warehouseSelectionUI")]
    public BuildingOverviewUI warehouseSelectionUI;
    [GameDataObjectProperty(typeof(BuildingSelectionCategoryGroup))]
    public BuildingSelectionCategoryGroup warehousesGroup;
    /// <summary>
    /// Three view models are created in Awake and reused on every read of autoWhDispatches,
    /// addressed by the prediction's position in the list.
    /// </summary>
    private readonly List<WarehouseDispatchViewModel> _autoWhDispatches = new List<WarehouseDispatchViewModel>();
    /// <summary>
    /// Rebuilt on every read of autoWhDispatches. autoWhDispatchCount reports its size from the
    /// most recent read.
    /// </summary>
    private readonly List<WarehouseDispatchViewModel> _visibleAutoWhDispatches = new List<WarehouseDispatchViewModel>();
    private LazyComponentRef<IWarehouseClient> _client;
    private LazyComponentRef<IWarehousePushPredictor> _pushPredictor;
    private LazyComponentRef<ManualDestinationManager> _destinationsManager;
    /// <summary>
    /// Candidate destinations taken from the destination popup's groups. The same list is given to
    /// the target line and overlay so they can snap to these buildings.
    /// </summary>
    private List<Building> _buildingsToSnapTo = new List<Building>();
    /// <summary>
    /// Set while either destination or warehouse selection is open. Click input and
    /// CancelDestinationSelection both do nothing unless it is true.
    /// </summary>
    private bool _isInDestinationSelectionMode;
    /// <summary>
    /// Seconds left before highlights and visualization appear, counted down in
    /// HandleClickToSelect. BeginDestinationSelection sets it to 0.31 and cancelling zeroes it.
    /// </summary>
    private float _showVisualizationDelay;
    /// <summary>
    /// Seconds left before AllowBuildingPanelOpeningEvent is dispatched; it is set by a cancel that
    /// uses a positive delay.
    /// </summary>
    private float _allowBuildingPanelOpenDelay;

    private ILogisticsUser logistics => building?.logistics;

    public IWarehouseClient client => (!building ? null : _client.Get(building));
    public IWarehousePushPredictor pushPredictor => (!building ? null : _pushPredictor.Get(building));
    public ManualDestinationManager destinationsManager => !building ? null : _destinationsManager.Get(building);
    public bool canUseAutoWarehouseMode => client != null && pushPredictor != null;
    /// <summary>
    /// If logistics is null while auto mode is usable, the lifted null comparison is false, so the
    /// panel reports auto mode.
    /// </summary>
    public bool isManualModeActive => !canUseAutoWarehouseMode || (logistics?.options & LogisticsUserOptions.AUTO_WH) == LogisticsUserOptions.NONE;
    public bool isAutoWarehouseModeActive => !isManualModeActive;
    public bool canUseAutoPushTargetMode => canUseAutoWarehouseMode && client.warehousesInRange.count > 0;
    /// <summary>
    /// Auto push targeting means warehouses are in range and the client has no manual target.
    /// </summary>
    public bool isAutoPushTargetModeActive => canUseAutoPushTargetMode && !client.manualTarget;
    public bool noWarehousesWarningVisible => isAutoWarehouseModeActive && client.warehousesInRange.count == 0;

    public List<WarehouseDispatchViewModel> autoWhDispatches
    {
      get
      {
        // The list is cleared first, so callers always get the same instance holding only the
        // current predictions, or nothing when auto mode is off or no warehouse is in range.
        _visibleAutoWhDispatches.Clear();
        if (!isAutoWarehouseModeActive || client.warehousesInRange.count == 0)
        {
          return _visibleAutoWhDispatches;
        }

        // The predictions list comes from ListPool and is returned once the loop finishes, so it
        // must not be kept.
        var predictions = pushPredictor.GetPredictedPush(null);
        for (var i = 0; i < predictions.Count; i++)
        {
          var prediction = predictions[i];
          var vm = _autoWhDispatches[i];
          vm.SetTarget(client.building);
          vm.warehouse = client.warehouse;
          vm.product = prediction.definition;
          vm.estimatedAmount = prediction.amount;
          vm.estimatedDays = Mathf.RoundToInt(prediction.daysInterval);
          vm.destination = prediction.warehouse.building;
          // With a road path, distance is its tile count and cost is the predicted dispatch cost.
          // Without one, distance falls back to the rounded straight tile distance and cost is 0.
          if (client.transport.TryGetPath(prediction.warehouse.logistics, ConnectivityNetworks.Road, out var path))
          {
            vm.distance = path.Count;
            vm.dispatchCost = client.GetPredictedVehicleDispatchCost(ConnectivityNetworks.Road, prediction.warehouse.logistics);
          }
          else
          {
            vm.distance = Mathf.RoundToInt((float)Tile.Distance(client.building.transform.position, prediction.warehouse.transform.position));
            vm.dispatchCost = 0f;
          }
          _visibleAutoWhDispatches.Add(vm);
        }
        ListPool<PredictedRecurringTransport>.Return(predictions);
        return _visibleAutoWhDispatches;
      }
    }

    public int autoWhDispatchCount => _visibleAutoWhDispatches.Count;

    /// <summary>
    /// Counts only slots that have both a valid destination and a product. Unlike slots, this
    /// dereferences destinationsManager directly.
    /// </summary>
    public int validJobCount
    {
      get
      {
        var count = 0;
        var slots = destinationsManager.slots;
        foreach (var t in slots)
        {
          if (t.hasValidDestinationAndProduct)
          {
            count++;
          }
        }

        return count;
      }
    }

    public bool infiniteSlots => destinationsManager?.infiniteSlots == true;

    public int jobCount => destinationsManager.slotCount;

    public ManualDestinationSlot selectedSlot { get; private set; }
    public bool destinationSelectionPopupVisible { get; private set;  }
    public bool warehouseSelectionPopupVisible { get; private set;  }
    public bool anyPopupVisible => destinationSelectionPopupVisible || warehouseSelectionPopupVisible;
    public bool hasCycles => client?.canPull == true;
    public int awhCycles => !canUseAutoWarehouseMode ? 0 : client.cycles;
    /// <summary>
    /// Reports infinite cycles when auto mode is unavailable, which pairs with awhCycles returning
    /// 0 in that case.
    /// </summary>
    public bool awhInfiniteCycles => !canUseAutoWarehouseMode || client.infiniteCycles;
    public List<ManualDestinationSlot> slots => destinationsManager?.slots;

    /// <summary>
    /// While a tutorial is active, destinations can only be picked from the popup and not by
    /// clicking buildings.
    /// </summary>
    private bool canClickBuildingToSelectDestination => !ManagerBehaviour<TutorialManager>.instance.isTutorialActive;

    public void ToggleAutoWarehouseMode()
    {
      if (logistics == null)
      {
        return;
      }

      if (isManualModeActive)
      {
        logistics.options |= LogisticsUserOptions.AUTO_WH;
      }
      else
      {
        logistics.options &= ~LogisticsUserOptions.AUTO_WH;
      }
    }

    /// <summary>
    /// When auto targeting is active, this pins the client to its closest warehouse; otherwise it
    /// clears the chosen warehouse.
    /// </summary>
    public void ToggleAutoPushTargetMode()
    {
      if (client == null)
      {
        return;
      }

      if (isAutoPushTargetModeActive)
      {
        client.warehouse = client.closestWarehouse;
      }
      else
      {
        client.warehouse = null;
      }
    }

    private void Awake()
    {
     _autoWhDispatches.Add(new WarehouseDispatchViewModel());
     _autoWhDispatches.Add(new WarehouseDispatchViewModel());
     _autoWhDispatches.Add(new WarehouseDispatchViewModel());

      var groups = new List<BuildingSelectionCategoryGroup>();
      GameData.instance.GetAssets(groups);
      // Only groups flagged for manual destinations feed the destination popup.
      groups.RemoveAll(group => !group.isManualDestinationGroup);
      destinationSelectionUi.SetModels(groups);
      warehouseSelectionUI.SetModels(new List<BuildingSelectionCategoryGroup> { warehousesGroup });
      // Limits the warehouse popup to warehouses in the client's range. client is read each time
      // the filter runs, not when it is registered.
      warehouseSelectionUI.customFilters.Add(building =>
      {
        var warehouse = building.GetComponent<Warehouse>();
        return warehouse && client.warehousesInRange.Contains(warehouse);
      });
    }

    private void Update()
    {
      if (canClickBuildingToSelectDestination)
      {
        HandleClickToSelect();
      }
    }

    private void HandleClickToSelect()
    {
      // Both countdowns use unscaled time, so they keep running while game time is paused or
      // slowed.
      if (_allowBuildingPanelOpenDelay > 0f)
      {
        _allowBuildingPanelOpenDelay -= Time.unscaledDeltaTime;
        if (_allowBuildingPanelOpenDelay <= 0f)
        {
          ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
        }
      }

      if (_showVisualizationDelay > 0f)
      {
        _showVisualizationDelay -= Time.unscaledDeltaTime;
        if (_showVisualizationDelay <= 0f)
        {
          RefreshBuildingsToSnapTo();
          ToggleHighlightBuildingsToSnapTo(true);
          ShowVisualization();
        }
      }

      UpdateDestinationSelectionInput();
    }

    private void UpdateDestinationSelectionInput()
    {
      if (!_isInDestinationSelectionMode)
      {
        return;
      }

      // The click only counts when the target line is snapped to a building; SelectDestination
      // then checks it against the popup filter.
      if (Input.GetMouseButtonDown(0) && BuildingToTargetLine.instance && BuildingToTargetLine.instance.buildingCurrentlySnappedTo)
      {
        SelectDestination(BuildingToTargetLine.instance.buildingCurrentlySnappedTo);
      }
    }

    private void RefreshBuildingsToSnapTo()
    {
      _buildingsToSnapTo.Clear();
      // Groups are refreshed before they are read so the candidates match the current world state.
      destinationSelectionUi.UpdateAllGroups();
      foreach (var group in destinationSelectionUi.groups)
      {
        foreach (var viewModel in group.buildings)
        {
          _buildingsToSnapTo.Add(viewModel.building);
        }
      }
    }

    private void ToggleHighlightBuildingsToSnapTo(bool value)
    {
      foreach (var building in _buildingsToSnapTo)
      {
        if (building == null || building.outline == null)
        {
          continue;
        }

        // Candidates are emphasized with strength 2. Turning the highlight off restores the
        // default colour and strength 1.
        if (value)
        {
          building.outline.SetObjectHighlightStrength(2);
        }
        else
        {
          building.outline.SetObjectHighlightColorToDefault();
          building.outline.SetObjectHighlightStrength(1);
        }

        building.outline.ToggleHighlight(value, false);
      }
    }

    [UsedImplicitly]
    public void CancelSelection()
    {
      CancelDestinationSelection();
    }

    /// <summary>
    /// With the default 0.1 s delay, panel opening is re-allowed by HandleClickToSelect a moment
    /// later; a value of 0 or less dispatches the event at once. Calling it when no selection is
    /// open does nothing.
    /// </summary>
    public void CancelDestinationSelection(float allowBuildingPanelOpeningDelay = 0.1f)
    {
      if (!_isInDestinationSelectionMode)
      {
        return;
      }

      if (building.outline)
      {
        building.outline.SetObjectHighlightStrength(1);
        building.outline.SetObjectHighlightColorToDefault();
        // Puts back the normal highlight on the panel's own building, replacing the snapped colour
        // set in BeginDestinationSelection.
        building.outline.ToggleHighlight(true, true);
      }

      _showVisualizationDelay = 0f;
      ToggleHighlightBuildingsToSnapTo(false);
      _buildingsToSnapTo.Clear();
      selectedSlot = null;
      destinationSelectionPopupVisible = false;
      warehouseSelectionPopupVisible = false;
      HideVisualization();
      if (allowBuildingPanelOpeningDelay <= 0f)
      {
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
      }
      else
      {
        _allowBuildingPanelOpenDelay = allowBuildingPanelOpeningDelay;
      }
      // Counterpart of the HideAllWindowsExceptThisEvent sent when selection begins.
      ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ShowAllHiddenWindowsEvent());

      _isInDestinationSelectionMode = false;
      ManagerBehaviour<EscapeControl>.instance.UnRegisterHandler(EscapeCancelDestinationSelection);
    }

    public void BeginDestinationSelection(ManualDestinationSlot slot)
    {
      // Clears any earlier selection with no delay, so its state and escape handler are gone
      // before new ones are set.
      CancelDestinationSelection(0f);
      selectedSlot = slot;
      destinationSelectionPopupVisible = true;
      // During a tutorial, windows stay visible, panel opening is not restricted and no escape
      // handler is registered; only the popup and highlights are shown.
      if (canClickBuildingToSelectDestination)
      {
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new HideAllWindowsExceptThisEvent(windowController));
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(RestrictBuildingPanelOpeningEvent));
        ManagerBehaviour<EscapeControl>.instance.RegisterHandler(EscapeCancelDestinationSelection, int.MaxValue);
        if (ChooseDestinationMapOverlay.instance)
        {
          ChooseDestinationMapOverlay.instance.Show(building, null);
        }
      }

      if (building.outline)
      {
        building.outline.SetObjectHighlightStrength(2);
        building.outline.SetObjectHighlightColor(BuildingToTargetLine.instance.snappedColor);
        building.outline.ToggleHighlight(true, false);
      }
      // RefreshBuildingsToSnapTo and ShowVisualization run only when this countdown reaches zero
      // in HandleClickToSelect.
      _showVisualizationDelay = 0.31f;
      _isInDestinationSelectionMode = true;
    }

    private void ShowVisualization()
    {
      if (BuildingToTargetLine.instance)
      {
        BuildingToTargetLine.instance.ShowBetweenBuildingAndMouse(building, _buildingsToSnapTo);
      }
      if (ChooseDestinationMapOverlay.instance)
      {
        ChooseDestinationMapOverlay.instance.Show(building, _buildingsToSnapTo);
      }
    }

    private void HideVisualization()
    {
      if (BuildingToTargetLine.instance)
      {
        BuildingToTargetLine.instance.Hide();
      }
      if (ChooseDestinationMapOverlay.instance)
      {
        ChooseDestinationMapOverlay.instance.Hide();
      }
    }

    /// <summary>
    /// Warehouse selection reuses the selection flag so that CancelDestinationSelection can close
    /// it. It does not hide windows or register an escape handler.
    /// </summary>
    public void BeginWarehouseSelection()
    {
      CancelDestinationSelection();
      _isInDestinationSelectionMode = true;
      warehouseSelectionPopupVisible = true;
    }

    /// <summary>
    /// A building rejected by the popup filter is ignored and selection stays open.
    /// </summary>
    public void SelectDestination(Building destination)
    {
      if (!ValidateDestination(destination))
      {
        return;
      }

      selectedSlot.destination = destination.logistics;
      CancelDestinationSelection();
    }

    public void SelectSource(ManualDestinationSource source)
    {
      selectedSlot.source = source;
    }

    private bool ValidateDestination(Building building)
    {
      return destinationSelectionUi.FilterBuilding(building);
    }

    public void SelectWarehouse(Building building)
    {
      // A building without a Warehouse component clears the client's warehouse, because
      // GetComponent returns null.
      client.warehouse = building.GetComponent<Warehouse>();
      CancelDestinationSelection();
    }

    public void IncrementAwhCycles()
    {
      client.cycles++;
    }

    public void DecrementAwhCycles()
    {
      client.cycles--;
    }

    private bool EscapeCancelDestinationSelection()
    {
      // Cancels with no delay and returns true.
      CancelDestinationSelection(0f);
      return true;
    }

    private void OnDestroy()
    {
      // Releases hidden windows and the panel-opening restriction if selection was open. The
      // separate unregister runs even when no selection was active, guarded in case EscapeControl
      // is already gone.
      CancelDestinationSelection(0f);
      if (ManagerBehaviour<EscapeControl>.instance)
      {
        ManagerBehaviour<EscapeControl>.instance.UnRegisterHandler(EscapeCancelDestinationSelection);
      }
    }
  }
}
