/*
 * Routes dynamic world events to the objective checker components found on one transform. At world
 * ready it gathers those checkers and maps each event data they support to its checker; at late
 * world ready it initialises each of them, so the first step must already have run. Register and
 * deregister calls then look up the checker by the event's data and forward to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class WolrdEventObjectiveManager : ManagerBehaviour<WolrdEventObjectiveManager>, IWorldReadyListener, ILateWorldReadyListener
    {
        public Transform _objectiveCheckers;

        private List<WorldEventObjectiveCheckerBase> _checkers = new List<WorldEventObjectiveCheckerBase>();
        private Dictionary<DynamicWorldEventData, WorldEventObjectiveCheckerBase> _checkerMap = new Dictionary<DynamicWorldEventData, WorldEventObjectiveCheckerBase>();

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Fills the reused list with every checker component on the assigned transform.
            _objectiveCheckers.GetComponents<WorldEventObjectiveCheckerBase>(_checkers);
            
            foreach (var checker in _checkers)
            {
                if (checker == null)
                {
                    Debug.LogError("Checker is null");
                    continue;
                }

                foreach (var eventData in checker.supportedEvents)
                {
                    if (eventData == null)
                    {
                        Debug.LogError($"Checker data is null in {checker}");
                        continue;
                    }
                    // Dictionary.Add throws when a data is already mapped, so each event data may
                    // be claimed by one checker only.
                    _checkerMap.Add(eventData, checker);
                }
            }
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            foreach (var checker in _checkers)
            {
                checker.InitializeChecker(isLoadedFromSavegame);
            }
        }

        public void RegisterDynamicEvent(DynamicWorldEvent dynamicEvent)
        {
            // When no checker is found an error is logged and the call does nothing.
            GetChecker(dynamicEvent)?.RegisterDynamicEvent(dynamicEvent);
        }

        public void DeregisterDynamicEvent(DynamicWorldEvent dynamicEvent)
        {
            GetChecker(dynamicEvent)?.DeregisterDynamicEvent(dynamicEvent);
        }

        WorldEventObjectiveCheckerBase GetChecker(DynamicWorldEvent dynamicEvent)
        {
            WorldEventObjectiveCheckerBase checker;
            if (!_checkerMap.TryGetValue(dynamicEvent.GetData<DynamicWorldEventData>(), out checker))
            {
                Debug.LogError($"Could not find event checker associated with event {dynamicEvent.data}");
            }

            return checker;
        }
    }
}
