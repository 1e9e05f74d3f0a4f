/*
 * Creates dynamic world events, either on request or by random pick for the current month. A
 * requested event is refused when catalysts are missing, unless forced. Otherwise it gets the
 * given region or a random one, is initialized with the data's day count, is handed to the agent,
 * and its creation params are returned to the pool. Random picks retry up to ten times. They skip
 * data without catalysts, events the agent already has, and events ValidateDynamicWorldEvent
 * rejects. That check compares each objective kind against the actor's contracts, buildings and
 * active dynamic events.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class DynamicWorldEventsTrigger : WorldEventsTrigger<DynamicWorldEventData, DynamicWorldEvent> {
        public override void TriggerEvent(DynamicWorldEventData data, IWorldEventAgent agent) {
            TriggerEvent(data, agent, null);
        }

        public override void TriggerEvent(DynamicWorldEventData data, IWorldEventAgent agent, WorldEventCreationParams creationParams) {
            
            // A pooled instance is fetched when none is passed, so the recycle at the end handles
            // both cases alike.
            if (creationParams == null) {
                creationParams = WorldEventCreationParams.GetFromPool();
            }
            
            // forceEvent is the only way past a missing catalyst.
            if (!creationParams.forceEvent && !WorldEventCatalystsChecker.PlayerHaveAllNeededCatalysts(data))
            {
                Debug.LogWarningFormat("Cant trigger event {0}: don't have one of the catalysts ", data.eventName);
                return;
            }
            
            var worldEvent = new DynamicWorldEvent();

            var region = creationParams.region;

            if (region == null) {
                region = WorldEventCreator.GetRandomRegion();
            }

            Debug.Log("Initializing dynamic event: " + data.eventName);
            
            worldEvent.Initialize(data, data.durationInDays, region, agent.actor);
            agent.ActivateEvent(worldEvent);
            
            // The params go back to the pool after activation, so the caller must not use them
            // after this call returns.
            WorldEventCreationParams.RecycleInPool(creationParams);
        }

        protected override DynamicWorldEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent) {
            if (agent.canAcceptEvents) {
                // Post-decrement gives exactly ten passes (10 > 0 down to 1 > 0). Each continue
                // uses one pass, and exhausting them returns null.
                int maxTries = 10;

                while (maxTries-- > 0) {
                    var monthEvents = _eventDataByMonth[gameDate.Month];
                    // An empty month list returns null at once instead of spending retries.
                    if (monthEvents.Count == 0) {
                        Debug.LogWarningFormat("No dynamic events defined for month {0}.", gameDate.Month);
                        return null;
                    }
                    DynamicWorldEventData eventData = null;
                    var worldEvent = new DynamicWorldEvent();
                    try {
                        // The int overload of Random.Range excludes its upper bound, so the index
                        // stays within the list.
                        eventData = monthEvents[Random.Range(0, monthEvents.Count)];

                        if (!WorldEventCatalystsChecker.PlayerHaveAllNeededCatalysts(eventData))
                        {
                            continue;
                        }
                        // Each pass builds a fresh event with its own random region, so a pass can
                        // fail on region-dependent checks and the next one can succeed.
                        worldEvent.Initialize(eventData, eventData.durationInDays, WorldEventCreator.GetRandomRegion(), agent.actor);

                        // The agent decides whether it already holds this event; DynamicWorldEvent
                        // equality goes by data asset.
                        if (agent.HasEvent(worldEvent)) continue;
                        
                        if (!ValidateDynamicWorldEvent(worldEvent)) continue;
                        
                    } catch (System.Exception e) {
                        // An exception abandons the whole pick and returns null instead of trying
                        // again.
                        Debug.LogErrorFormat("Exception while creating event '{0}': {1}.", eventData.eventName, e);
                        return null;
                    }
                    

                    return worldEvent;
                }
                
                return null;
            }

            return null;
        }

        /// <summary>
        /// Settlement delivery objectives are rejected when any product target's filter accepts the
        /// product of an active contract. They are also rejected when it overlaps a target of
        /// another active settlement delivery event in the same region. Building efficiency
        /// objectives pass only when the actor owns at least one building matching a
        /// possiblePrefabs entry, so an empty array fails. Research objectives need a tech tree and
        /// no other active research event. Every other objective type is accepted.
        /// </summary>
        private bool ValidateDynamicWorldEvent(DynamicWorldEvent worldEvent)
        {
            if (worldEvent.dynamicEventData.objective is SettlementDeliveryDynamicEventObjective)
            {
                var settlementObjective = (SettlementDeliveryDynamicEventObjective)worldEvent.dynamicEventData.objective;
                foreach (var productTarget in settlementObjective.productTargets)
                {
                    foreach (var contract in worldEvent.actor.contracts.activeContracts)
                    {
                        if (productTarget.productFilter.FilterProduct(contract.product))
                        {
                            return false;    
                        }
                    }

                    foreach (var activeWorldEvent in worldEvent.actor.worldEvents.GetActiveDynamicEvents())
                    {
                        // Regions are compared with ==, so only a delivery event in that same
                        // region counts as a conflict.
                        if (activeWorldEvent.dynamicEventData.objective is SettlementDeliveryDynamicEventObjective && activeWorldEvent.region == worldEvent.region)
                        {
                            var targetObjective = activeWorldEvent.dynamicEventData.objective as SettlementDeliveryDynamicEventObjective;
                            foreach (var target in targetObjective.productTargets)
                            {
                                if (productTarget.productFilter.Overlaps(target.productFilter))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

            } else if (worldEvent.dynamicEventData.objective is BuildingEfficiencyDynamicEventObjective)
            {
                var efficiencyObjective = (worldEvent.dynamicEventData.objective as BuildingEfficiencyDynamicEventObjective);

                foreach (var prefab in efficiencyObjective.possiblePrefabs)
                {
                    if (worldEvent.actor.buildings.Filter(prefab).Count > 0)
                    {
                        return true;
                    }
                }

                return false;
            } else if (worldEvent.dynamicEventData.objective is ResearchDynamicEventObjective)
            {
                var researchObjective = (worldEvent.dynamicEventData.objective as ResearchDynamicEventObjective);

                // The Unity object's bool conversion treats a missing tech tree as false, which
                // rejects research objectives in that world.
                if (!ManagerBehaviour<GameParametersManager>.instance.world.techTree) return false;
                
                foreach (var activeWorldEvent in worldEvent.actor.worldEvents.GetActiveDynamicEvents())
                {
                    if (activeWorldEvent.dynamicEventData.objective is ResearchDynamicEventObjective)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
    }
}
