/*
 * Keeps the list of objective status view models for the local player's active dynamic events in
 * step as events are activated and ended. Once the world is ready, it builds entries for events
 * that are already active and then subscribes to further changes. It unsubscribes when destroyed.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
public class WorldEventStatusUI : MonoBehaviour, ILateWorldReadyListener
{
    public List<WorldEventObjectiveStatusViewModelBase> objectiveStatuses =
        new List<WorldEventObjectiveStatusViewModelBase>();

    private List<WorldEventObjectiveStatusViewModelBase> tempObjectiveStatuses =
        new List<WorldEventObjectiveStatusViewModelBase>();

    private void EventEnded(WorldEventBase worldEventBase)
    {
        // Matches by event data, so every view model of any event that shares this data is
        // removed.
        objectiveStatuses.RemoveAll(vm => vm.worldEvent.data == worldEventBase.data);
    }

    private void EventActivated(WorldEventBase worldEventBase)
    {
        // Only dynamic events have objectives to show; other events are ignored.
        if (worldEventBase is DynamicWorldEvent dynamicWorldEvent)
        {
            // Removes older entries with the same data first, so reactivating an event does not
            // duplicate its status lines.
            EventEnded(worldEventBase);

            tempObjectiveStatuses.Clear();
            // Builds into a reused scratch list and then appends, so the entries already in
            // objectiveStatuses are kept.
            WorldEventObjectiveStatusViewModelBase.CreateViewModels(dynamicWorldEvent, ref tempObjectiveStatuses);

            foreach (var objectiveStatus in tempObjectiveStatuses)
            {
                objectiveStatuses.Add(objectiveStatus);
            }
            tempObjectiveStatuses.Clear();
        }
    }

    public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
    {
        // Existing active events are added before subscribing, because activations that happened
        // earlier are not raised again.
        foreach (var dynamicEvent in Player.localPlayer.worldEvents.GetActiveDynamicEvents())
        {
            EventActivated(dynamicEvent);
        }
        
        Player.localPlayer.worldEvents.eventActivated += EventActivated;
        Player.localPlayer.worldEvents.eventEnded += EventEnded;
    }

    private void OnDestroy()
    {
        if (Player.localPlayer.worldEvents != null)
        {
            Player.localPlayer.worldEvents.eventActivated -= EventActivated;
            Player.localPlayer.worldEvents.eventEnded -= EventEnded;
        }
    }
}
}
