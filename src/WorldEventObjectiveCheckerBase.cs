/*
 * Base class for components that track progress on dynamic world events. RegisterDynamicEvent
 * accepts an event only when its data is in supportedEvents, records it, points the event back at
 * this checker, then lets the subclass build state in InitializeEventState. DeregisterDynamicEvent
 * reverses this and calls CleanupEventState. DyanmicWorldEventId turns an event into a value key
 * (actor, data, region) that subclasses use to index their per-event state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ProjectAutomata;

[LocalizedType]
[SavegameManagerObject]
public abstract class WorldEventObjectiveCheckerBase : MonoBehaviour
{
  [GameDataObjectProperty(typeof(DynamicWorldEventData), null)]
  public DynamicWorldEventData[] supportedEvents;

  [TextArea]
  public string statusString;

  /// <summary>
  /// Events currently registered here; subclasses walk this list to decide which events to
  /// complete.
  /// </summary>
  protected List<DynamicWorldEvent> _associatedEvents = new List<DynamicWorldEvent>();

  private StringBuilder _statusBuilder = new StringBuilder();

  public string GetFullStatusString(string statusDetails)
  {
    // The builder is shared between calls, so it is cleared first. Example: statusString "Reach
    // goal" with details "2/5" gives "Reach goal 2/5"; null or empty details give just "Reach
    // goal".
    _statusBuilder.Clear();
    _statusBuilder.Append(statusString);
    if (!string.IsNullOrEmpty(statusDetails))
    {
      _statusBuilder.Append(" ");
      _statusBuilder.Append(statusDetails);
    }
    return _statusBuilder.ToString();
  }

  public virtual bool SupportsEvent(DynamicWorldEvent dynamicEvent)
  {
    return supportedEvents.ArrayContains(dynamicEvent.data);
  }

  public virtual void RegisterDynamicEvent(DynamicWorldEvent dynamicEvent)
  {
    if (SupportsEvent(dynamicEvent))
    {
      _associatedEvents.Add(dynamicEvent);
      dynamicEvent.objectiveChecker = this;
      InitializeEventState(dynamicEvent);
    }
    else
      Debug.LogError($"Registering wrong dynamic event {dynamicEvent} ", this);
  }

  public virtual void DeregisterDynamicEvent(DynamicWorldEvent dynamicEvent)
  {
    // Even when the event was not in the list, its checker link is still cleared and cleanup still
    // runs.
    if (!_associatedEvents.Remove(dynamicEvent))
    {
      Debug.LogError($"Trying to deregister an event that is not associated {dynamicEvent}", this);
    }
    dynamicEvent.objectiveChecker = null;
    CleanupEventState(dynamicEvent);
  }

  public abstract void InitializeChecker(bool isLoadedFromSavegame);

  protected abstract void InitializeEventState(DynamicWorldEvent dynamicEvent);

  protected abstract void CleanupEventState(DynamicWorldEvent dynamicEvent);

  /// <summary>
  /// Two events with the same actor, data and region produce equal keys, so they share one state
  /// entry in a subclass dictionary.
  /// </summary>
  [SavegameSpecialSerialized]
  public struct DyanmicWorldEventId : IEquatable<DyanmicWorldEventId>
  {
    [SavegameSerialized]
    public IActor actor;

    [SavegameSerialized(isGameDataEntity = true)]
    public DynamicWorldEventData data;

    [SavegameSerialized]
    public Region region;

    public DyanmicWorldEventId(DynamicWorldEvent dynamicWorldEvent)
    {
      actor = dynamicWorldEvent.actor;
      data = dynamicWorldEvent.GetData<DynamicWorldEventData>();
      region = dynamicWorldEvent.region;
    }

    public bool Equals(DyanmicWorldEventId other)
    {
      return other.actor == actor && other.data == data && other.region == region;
    }

    /// <summary>
    /// Combines the three field hashes with a multiply-and-add pattern over the same fields Equals
    /// compares, so equal keys hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + actor.GetHashCode();
      hash = hash * 23 + data.GetHashCode();
      hash = hash * 23 + region.GetHashCode();
      return hash;
    }
  }
}
