/*
 * Counts products made by the local player's recipe-using buildings toward product-generation
 * events, and completes an event when all its product targets are met. Each event key maps to
 * GenerationData, which holds one counter per entry of the objective's productTargets, in the same
 * index order. ProductProduced filters by a cached product set, matches events by owner and by the
 * building's settlement region, adds amounts up to each target, then re-checks all associated
 * events. Save and load go through parallel lists as in the other checkers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class WorldEventObjectiveCheckerProductGeneration : WorldEventObjectiveCheckerBase
{
  [SavegameSpecialSerialized]
  public class GenerationData
  {
    [SavegameSerialized]
    public int[] generatedProduct;

    [SavegameSerialized(isGameDataEntity = true)]
    public ProductGenerationDynamicEventObjective objective;
  }

  [SavegameSerialized]
  private List<DyanmicWorldEventId> _serializedIds;
  [SavegameSerialized]
  private List<GenerationData> _serializedData;

  /// <summary>
  /// Every product definition that at least one event's objective accepts; rebuilt by scanning all
  /// product assets in game data.
  /// </summary>
  private HashSet<ProductDefinition> _trackedProduts = new HashSet<ProductDefinition>();

  private Dictionary<DyanmicWorldEventId, GenerationData> _generationData = new Dictionary<DyanmicWorldEventId, GenerationData>();

  public override void InitializeChecker(bool isLoadedFromSavegame)
  {
    Player.localPlayer.buildings.onBuildingAdded += BuildingAdded;
    Player.localPlayer.buildings.onBuildingRemoved += BuildingRemoved;
    foreach (RecipeUser recipeUser in Player.localPlayer.buildings.recipeUsers)
    {
      recipeUser.onProductProduced += ProductProduced;
    }
    UpdateTrackedProducts();
  }

  protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
  {
    _generationData.Remove(new DyanmicWorldEventId(dynamicEvent));
    UpdateTrackedProducts();
  }

  protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
  {
    DyanmicWorldEventId key = new DyanmicWorldEventId(dynamicEvent);
    // Restored entries are kept so saved counters survive loading.
    if (!_generationData.ContainsKey(key))
    {
      _generationData.Add(key, new GenerationData
      {
        objective = dynamicEvent.GetObjective<ProductGenerationDynamicEventObjective>(),
        generatedProduct = new int[dynamicEvent.GetObjective<ProductGenerationDynamicEventObjective>().productTargets.Length]
      });
    }
    UpdateTrackedProducts();
  }

  private void UpdateTrackedProducts()
  {
    _trackedProduts.Clear();
    foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
    {
      foreach (var item in _generationData)
      {
        // Stops at the first accepting event, since one match is enough to track the product.
        if (item.Value.objective.FilterProduct(productDefinition, out var _))
        {
          _trackedProduts.Add(productDefinition);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Returns 0 when the event has no entry or the target is not part of its objective.
  /// </summary>
  public int GetGeneratedProduct(DynamicWorldEvent dynEvent, ObjectiveProductTarget target)
  {
    if (_generationData.TryGetValue(new DyanmicWorldEventId(dynEvent), out var value))
    {
      int index = Array.IndexOf(value.objective.productTargets, target);
      if (index >= 0)
      {
        return value.generatedProduct[index];
      }
    }
    return 0;
  }

  private void ProductProduced(Building building, ProductDefinition product, int amount)
  {
    if (!_trackedProduts.Contains(product))
    {
      return;
    }
    bool anyChanged = false;
    Region region = building.settlement.region;
    foreach (var item in _generationData)
    {
      GenerationData value = item.Value;
      // FilterProduct also reports which target the product counts toward; that target's position
      // picks the counter.
      if ((item.Key.actor == building.buildingOwner) && (item.Key.region == region) && value.objective.FilterProduct(product, out ObjectiveProductTarget eventProduct))
      {
        int index = Array.IndexOf(value.objective.productTargets, eventProduct);
        // Counters are capped at the target. Example: target 10, counter 8, 5 produced gives
        // min(13, 10) = 10.
        value.generatedProduct[index] = Mathf.Min(value.generatedProduct[index] + amount, eventProduct.amount);
        anyChanged = true;
      }
    }
    if (anyChanged)
    {
      CheckEvents();
    }
  }

  private void CheckEvents()
  {
    foreach (DynamicWorldEvent item in _associatedEvents)
    {
      GenerationData data = _generationData[new DyanmicWorldEventId(item)];
      bool allTargetsReached = true;
      // Counters line up with productTargets by index. Example: targets [5, 3], counters [5, 2]:
      // the second falls short, so the event is not completed.
      for (int i = 0; i < data.generatedProduct.Length; i++)
      {
        if (data.generatedProduct[i] < data.objective.productTargets[i].amount)
        {
          allTargetsReached = false;
          break;
        }
      }
      if (allTargetsReached)
      {
        item.SetCompleted();
      }
    }
  }

  /// <summary>
  /// Detaches the production hook that BuildingAdded or InitializeChecker attached.
  /// </summary>
  private void BuildingRemoved(Building building)
  {
    if ((bool)building.recipeUser)
    {
      building.recipeUser.onProductProduced -= ProductProduced;
    }
  }

  private void BuildingAdded(Building building)
  {
    if ((bool)building.recipeUser)
    {
      building.recipeUser.onProductProduced += ProductProduced;
    }
  }

  public virtual void OnSavegameSerialize()
  {
    _serializedIds = _generationData.Keys.ToList();
    _serializedData = _generationData.Values.ToList();
  }

  public virtual void AfterSavegameLoad()
  {
    if (_serializedData != null && _serializedIds != null)
    {
      _generationData.Clear();
      // Surplus entries in the longer list are dropped.
      int count = Mathf.Min(_serializedIds.Count, _serializedData.Count);
      for (int i = 0; i < count; i++)
      {
        _generationData.Add(_serializedIds[i], _serializedData[i]);
      }
    }
  }
}
