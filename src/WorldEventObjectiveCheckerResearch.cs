/*
 * Counts tech-tree unlocks that match each research event's objective target, and completes the
 * event when the count equals the target amount. InitializeChecker hooks the local player's tech
 * tree. Each unlock increments every matching entry, then all associated events are checked. State
 * per event key is kept in a dictionary and saved and restored through parallel lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class WorldEventObjectiveCheckerResearch : WorldEventObjectiveCheckerBase
{
  [SavegameSpecialSerialized]
  public class ResearchData
  {
    [SavegameSerialized]
    public int researchedUnlocks;

    [SavegameSerialized(isGameDataEntity = true)]
    public ResearchDynamicEventObjective objective;
  }

  [SavegameSerialized]
  private List<DyanmicWorldEventId> _serializedIds;
  [SavegameSerialized]
  private List<ResearchData> _serializedData;
  private Dictionary<DyanmicWorldEventId, ResearchData> _reseachData = new Dictionary<DyanmicWorldEventId, ResearchData>();

  public override void InitializeChecker(bool isLoadedFromSavegame)
  {
    Player.localPlayer.techTree.onUnlocked += Unlocked;
  }

  protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
  {
    _reseachData.Remove(new DyanmicWorldEventId(dynamicEvent));
  }

  protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
  {
    DyanmicWorldEventId key = new DyanmicWorldEventId(dynamicEvent);
    // A restored entry keeps its saved count instead of resetting to zero.
    if (!_reseachData.ContainsKey(key))
    {
      _reseachData.Add(key, new ResearchData
      {
        objective = dynamicEvent.GetObjective<ResearchDynamicEventObjective>(),
        researchedUnlocks = 0
      });
    }
  }

  /// <summary>
  /// Returns 0 for an event with no entry.
  /// </summary>
  public int GetResearchCount(DynamicWorldEvent dynEvent)
  {
    if (_reseachData.TryGetValue(new DyanmicWorldEventId(dynEvent), out var data))
    {
      return data.researchedUnlocks;
    }
    return 0;
  }

  private void Unlocked(TechTreeUnlock unlock)
  {
    foreach (var entry in _reseachData)
    {
      // Only the objective's filter is applied; the key's actor and region are not compared here.
      if (entry.Value.objective.target.FilterUnlock(unlock))
      {
        entry.Value.researchedUnlocks++;
      }
    }
    foreach (DynamicWorldEvent dynamicEvent in _associatedEvents)
    {
      ResearchData data = _reseachData[new DyanmicWorldEventId(dynamicEvent)];
      // Equality test: with amount 3 the event completes on the third matching unlock, and a
      // fourth makes the count 4, which no longer matches.
      if (data.researchedUnlocks == data.objective.target.amount)
      {
        dynamicEvent.SetCompleted();
      }
    }
  }

  public virtual void OnSavegameSerialize()
  {
    _serializedIds = _reseachData.Keys.ToList();
    _serializedData = _reseachData.Values.ToList();
  }

  public virtual void AfterSavegameLoad()
  {
    if (_serializedData != null && _serializedIds != null)
    {
      _reseachData.Clear();
      // As in the other checkers, only as many pairs as the shorter list holds are restored.
      int count = Mathf.Min(_serializedIds.Count, _serializedData.Count);
      for (int i = 0; i < count; i++)
      {
        _reseachData.Add(_serializedIds[i], _serializedData[i]);
      }
    }
  }
}
