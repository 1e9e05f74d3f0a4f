/*
 * Completes building-efficiency events once every building of a chosen prefab owned by the event's
 * actor has met the objective's efficiency target. For each event key, InitializeEventState picks
 * a prefab and seeds remainingBuildings with the actor's existing buildings of that prefab.
 * Efficiency callbacks, attached to the local player's buildings in InitializeChecker and
 * BuildingAdded, remove buildings that meet the target and re-add ones that fall short. After any
 * removal, each associated event with an empty list is completed. Save and load flatten the
 * dictionary into parallel lists and rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class WorldEventObjectiveCheckerBuildingEfficiency : WorldEventObjectiveCheckerBase
{
  [SavegameSpecialSerialized]
  public class EfficiencyData
  {
    [SavegameSerialized(isGameDataEntity = true)]
    public Building selectedPrefab;

    [SavegameSerialized]
    public List<Building> remainingBuildings;

    [SavegameSerialized(isGameDataEntity = true)]
    public BuildingEfficiencyDynamicEventObjective objective;
  }

  /// <summary>
  /// Filled only when saving; entry i of the ids pairs with entry i of _serializedData.
  /// </summary>
  [SavegameSerialized]
  private List<DyanmicWorldEventId> _serializedIds = new List<DyanmicWorldEventId>();
  [SavegameSerialized]
  private List<EfficiencyData> _serializedData = new List<EfficiencyData>();

  /// <summary>
  /// Prefabs selected by any event, used to ignore unrelated building changes quickly; rebuilt
  /// whenever dictionary entries are added or removed.
  /// </summary>
  private readonly HashSet<Building> _trackedPrefabs = new HashSet<Building>();

  private readonly Dictionary<DyanmicWorldEventId, EfficiencyData> _efficiencyData = new Dictionary<DyanmicWorldEventId, EfficiencyData>();

  /// <summary>
  /// Only the local player's buildings are subscribed, so efficiency changes on other owners'
  /// buildings never reach this checker.
  /// </summary>
  public override void InitializeChecker(bool isLoadedFromSavegame)
  {
    Player.localPlayer.buildings.onBuildingAdded += BuildingAdded;
    Player.localPlayer.buildings.onBuildingRemoved += BuildingRemoved;
    foreach (Building building in Player.localPlayer.buildings)
    {
      BuildingEfficiency efficiency = building.GetComponent<BuildingEfficiency>();
      if (efficiency)
      {
        efficiency.onEfficiencyChanged += OnEfficiencyChanged;
      }
    }
  }

  protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
  {
    _efficiencyData.Remove(new DyanmicWorldEventId(dynamicEvent));
    UpdateTrackedPrefabs();
  }

  protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
  {
    DyanmicWorldEventId key = new DyanmicWorldEventId(dynamicEvent);
    // An existing entry, for example one restored by AfterSavegameLoad, is kept, so a loaded event
    // keeps its prefab and progress.
    if (!_efficiencyData.ContainsKey(key))
    {
      BuildingEfficiencyDynamicEventObjective objective = dynamicEvent.GetObjective<BuildingEfficiencyDynamicEventObjective>();
      // Starts from all possible prefabs and drops those the actor has none of. Example: possible
      // {A, B, C}, actor owns only B, so B is chosen; if the actor owns none, the pick is made
      // from all three.
      List<Building> targetCandidates = new List<Building>(objective.possiblePrefabs);
      foreach (Building possiblePrefab in objective.possiblePrefabs)
      {
        if (!dynamicEvent.actor.buildings.Contains(possiblePrefab))
        {
          targetCandidates.Remove(possiblePrefab);
        }
      }
      EfficiencyData data = new EfficiencyData
      {
        selectedPrefab = ((targetCandidates.Count > 0) ? targetCandidates.RandomItem(true) : objective.possiblePrefabs.RandomItem(true)),
        objective = objective
      };
      // Every existing building of the prefab starts as remaining, even one already at target,
      // until an efficiency change removes it.
      data.remainingBuildings = new List<Building>(dynamicEvent.actor.buildings.Filter(data.selectedPrefab));
      _efficiencyData.Add(key, data);
    }
    UpdateTrackedPrefabs();
  }

  private void OnEfficiencyChanged(BuildingEfficiency efficiency, float oldEfficiency, float newEfficiency)
  {
    if (!_trackedPrefabs.Contains(efficiency.building.prefab))
    {
      return;
    }
    bool anyRemoved = false;
    foreach (var entry in _efficiencyData)
    {
      if (entry.Value.selectedPrefab == efficiency.building.prefab)
      {
        // The objective judges the target from the component and the previous efficiency value.
        bool targetFullfilled = entry.Value.objective.TargetFullfilled(efficiency, oldEfficiency);
        int index = entry.Value.remainingBuildings.IndexOf(efficiency.building);
        if (targetFullfilled && index >= 0)
        {
          anyRemoved = true;
          entry.Value.remainingBuildings.RemoveAt(index);
        }
        else if (!targetFullfilled && index < 0 && entry.Key.actor == efficiency.building.buildingOwner)
        {
          entry.Value.remainingBuildings.Add(efficiency.building);
        }
      }
    }
    // Completion is checked only after a removal, because additions can only make lists longer.
    if (!anyRemoved)
    {
      return;
    }
    foreach (DynamicWorldEvent dynamicEvent in _associatedEvents)
    {
      // Each associated event has an entry because registration calls InitializeEventState, so
      // this lookup expects that pairing to hold.
      EfficiencyData data = _efficiencyData[new DyanmicWorldEventId(dynamicEvent)];
      if (data.remainingBuildings.Count == 0)
      {
        dynamicEvent.SetCompleted();
      }
    }
  }

  public int RemainingBuildingsCount(DynamicWorldEvent dynamicEvent)
  {
    // The event must be registered here, otherwise the dictionary indexer throws.
    return _efficiencyData[new DyanmicWorldEventId(dynamicEvent)].remainingBuildings.Count;
  }

  public Building SelectedPrefab(DynamicWorldEvent dynamicEvent)
  {
    return _efficiencyData[new DyanmicWorldEventId(dynamicEvent)]?.selectedPrefab;
  }

  /// <summary>
  /// A new building of a tracked prefab joins the list of each event whose actor owns it. The
  /// efficiency hook is attached for every building, so prefabs selected later can still be
  /// followed.
  /// </summary>
  private void BuildingAdded(Building building)
  {
    if (_trackedPrefabs.Contains(building.prefab))
    {
      foreach (var entry in _efficiencyData)
      {
        DyanmicWorldEventId key = entry.Key;
        EfficiencyData data = entry.Value;
        if (key.actor == building.buildingOwner && data.selectedPrefab == building.prefab)
        {
          data.remainingBuildings.Add(building);
        }
      }
    }
    BuildingEfficiency efficiency = building.GetComponent<BuildingEfficiency>();
    if ((bool)efficiency)
    {
      efficiency.onEfficiencyChanged += OnEfficiencyChanged;
    }
  }

  private void BuildingRemoved(Building building)
  {
    // The building leaves every list with its prefab, whatever the event's actor.
    if (_trackedPrefabs.Contains(building.prefab))
    {
      foreach (var entry in _efficiencyData)
      {
        EfficiencyData data = entry.Value;
        if (data.selectedPrefab == building.prefab)
        {
          data.remainingBuildings.Remove(building);
        }
      }
    }
    BuildingEfficiency efficiency = building.GetComponent<BuildingEfficiency>();
    if ((bool)efficiency)
    {
      efficiency.onEfficiencyChanged -= OnEfficiencyChanged;
    }
  }

  private void UpdateTrackedPrefabs()
  {
    _trackedPrefabs.Clear();
    // Several events choosing the same prefab collapse into one set entry.
    _trackedPrefabs.UnionWith(_efficiencyData.Select((KeyValuePair<DyanmicWorldEventId, EfficiencyData> kvp) => kvp.Value.selectedPrefab));
  }

  public virtual void OnSavegameSerialize()
  {
    // A dictionary that is not changed in between enumerates Keys and Values in matching order,
    // which keeps the two lists paired by index.
    _serializedIds = _efficiencyData.Keys.ToList();
    _serializedData = _efficiencyData.Values.ToList();
  }

  public virtual void AfterSavegameLoad()
  {
    if (_serializedData != null && _serializedIds != null)
    {
      _efficiencyData.Clear();
      // If the lists differ in length, the extra entries are dropped instead of read out of range.
      int count = Mathf.Min(_serializedIds.Count, _serializedData.Count);
      for (int i = 0; i < count; i++)
      {
        _efficiencyData.Add(_serializedIds[i], _serializedData[i]);
      }
    }
  }
}
