/*
 * Tracks how much of each product target in a settlement-delivery objective has been delivered or
 * reserved, kept per deliverer and settlement. Events are marked complete once every target is
 * met. Each tracked entry is registered with its settlement's SettlementDeliveryEventTarget, and
 * that target's storage put, reserve and release events feed back into the counters.
 * InitializeChecker subscribes to the targets and, after a load, registers the saved entries
 * again. InitializeEventState and CleanupEventState add and remove entries as events start and
 * end. Entries are saved with the game, so their counters survive a reload.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
public class WorldEventObjectiveCheckerSettlementDelivery : WorldEventObjectiveCheckerBase
{
    [SavegameSerialized]
    private List<EventDeliveryData> _deliveryData = new List<EventDeliveryData>();

    public override void InitializeChecker(bool isLoadedFromSavegame)
    {
        // Subscribes on every settlement that has a target, not only on those with active events,
        // so entries added later need no extra wiring.
        foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
        {
            var target = settlement.region.regionalBuilding?.GetComponent<SettlementDeliveryEventTarget>();
            
            if (target)
            {
                target.onStoragePut += OnTargetStoragePut;
                target.onStorageReserved += OnTargetStorageReserved;
                target.onStorageReservationReleased += OnTargetStorageReservationReleased;
            }
            else
            {
                Debug.LogError($"Failed to aquire delivery target for settlement {settlement}", this);
            }
        }

        // Saved entries are already in the list, so they only need to be registered with their
        // targets again.
        if (isLoadedFromSavegame)
        {
            foreach (var data in _deliveryData)
            {
                AddDeliveryData(data);
            }
        }
    }

    protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
    {
        // An entry that already matches this event's actor, settlement and data, such as one
        // restored from a save, is kept as it is.
        foreach (var deliveryData in _deliveryData)
        {
            if (deliveryData.IsEventAssociated(dynamicEvent))
            {
                return;
            }
        }

        var deliveryEventData = new EventDeliveryData
        {
            deliverer = dynamicEvent.actor,
            settlemenet = dynamicEvent.region.settlement,
            data = dynamicEvent.GetData<DynamicWorldEventData>()
        };
        // The deliveries and reservations arrays run parallel to the objective's productTargets,
        // index for index.
        deliveryEventData.deliveries = new int[deliveryEventData.objective.productTargets.Length];
        deliveryEventData.reservations = new int[deliveryEventData.objective.productTargets.Length];
        AddDeliveryData(deliveryEventData);

        _deliveryData.Add(deliveryEventData);
    }

    private void AddDeliveryData(EventDeliveryData data)
    {
        var target = data.settlemenet.region.regionalBuilding.GetComponent<SettlementDeliveryEventTarget>();
        
        if (target)
        {
            target.AddDeliveryData(data);
        }
    }

    protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
    {
        // Only the first matching entry is unregistered and removed.
        bool cleaned = false;
        for (int i = 0; i < _deliveryData.Count; i++)
        {
            var eventData = _deliveryData[i];
            if (eventData.IsEventAssociated(dynamicEvent))
            {
                var target = eventData.settlemenet.region.regionalBuilding.GetComponent<SettlementDeliveryEventTarget>();
                if (target)
                {
                    target.RemoveDeliveryData(eventData);
                }
                _deliveryData.RemoveAt(i);
                cleaned = true;
                break;
            }
        }

        var objective = dynamicEvent.GetObjective<SettlementDeliveryDynamicEventObjective>();

        // For each product definition accepted by any of the objective's targets, logistics
        // origins for the event's actor are cleared once. This happens even when no entry was
        // found.
        foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
        {
            foreach (var target in objective.productTargets)
            {
                if (target.productFilter.FilterProduct(productDefinition))
                {
                    CustomDeliveryHelper.ClearOrigins(dynamicEvent.region.regionalBuilding.logistics, productDefinition, dynamicEvent.actor);
                    break;
                }
            }
        }

        if (!cleaned)
        {
            Debug.LogError(string.Format("Failed to cleanup up dynamic event state for {0}", dynamicEvent), this);
        }
    }

    public int GetDeliveries(DynamicWorldEvent dynamicWorldEvent, ObjectiveProductTarget productTarget)
    {
        // Looks up the entry without a product filter, then finds the target's index with == to
        // read its delivery count. Returns 0 if either the entry or the target is missing.
        var data = GetDeliveryData(dynamicWorldEvent.actor, dynamicWorldEvent.region.settlement);
        if (data != null)
        {
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                if (data.objective.productTargets[i] == productTarget)
                {
                    return data.deliveries[i];
                }
            }
        }
        return 0;
    }

    public int NeededProductAmount(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition, bool ignoreReservations = false)
    {
        if (definition == null)
        {
            return 0;
        }

        // Adds up the remaining amount over every target whose filter accepts the product. For a
        // target of 10 with 4 delivered and 3 reserved, the result is 3, or 6 when reservations
        // are ignored.
        var data = GetDeliveryData(dynamicWorldEvent.actor, dynamicWorldEvent.region.settlement, definition);
        if (data != null)
        {
            int amount = 0;
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                if (data.objective.productTargets[i].productFilter.FilterProduct(definition))
                {
                    amount += data.objective.productTargets[i].amount - data.deliveries[i];
                    if (!ignoreReservations)
                    {
                        amount -= data.reservations[i];
                    }
                }
            }
            return amount;
        }

        return 0;
    }

    private void OnTargetStorageReserved(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
    {
        var data = GetDeliveryData(actor, settlement, definition);
        if (data != null)
        {
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                var target = data.objective.productTargets[i];
                // Reserves against the first matching target that has room for the whole amount.
                // With a target of 10, 4 delivered and 3 reserved, the room is 3. A reservation of
                // 5 skips that target, and if no other target fits, it is not recorded at all.
                if (target.productFilter.FilterProduct(definition) && target.amount - (data.reservations[i] + data.deliveries[i]) >= amount)
                {
                    data.reservations[i] += amount;
                    break;
                }
            }
        }
    }

    private void OnTargetStoragePut(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
    {
        var data = GetDeliveryData(actor, settlement, definition);
        if (data != null)
        {
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                var target = data.objective.productTargets[i];
                // Only delivered amounts limit the room here. Reservations are not reduced by a
                // delivery; they come down only through the release handler.
                if (target.productFilter.FilterProduct(definition) && target.amount - data.deliveries[i] >= amount)
                {
                    data.deliveries[i] += amount;
                    break;
                }
            }
            CheckIfComplete(data);
        }
    }

    private void OnTargetStorageReservationReleased(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
    {
        var data = GetDeliveryData(actor, settlement, definition);
        if (data != null)
        {
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                var target = data.objective.productTargets[i];
                // Releases the amount from the first matching target that holds at least that many
                // reserved units.
                if (target.productFilter.FilterProduct(definition) && data.reservations[i] >= amount)
                {
                    data.reservations[i] -= amount;
                    break;
                }
            }
            // A release can clear the last outstanding reservation, so completion is checked here
            // as well.
            CheckIfComplete(data);
        }
    }

    private void CheckIfComplete(EventDeliveryData data)
    {
        if (data != null)
        {
            for (int i = 0; i < data.objective.productTargets.Length; i++)
            {
                // Every target must be fully delivered and have nothing left reserved before any
                // event is completed.
                if (data.deliveries[i] < data.objective.productTargets[i].amount || data.reservations[i] > 0)
                {
                    return;
                }
            }

            // Completes each associated event whose actor, settlement and data match this entry.
            foreach (var dynamicEvent in _associatedEvents)
            {
                if (data.IsEventAssociated(dynamicEvent))
                {
                    dynamicEvent.SetCompleted();
                }
            }
        }
    }

    private EventDeliveryData GetDeliveryData(IActor deliverer, SettlementBase settlement, ProductDefinition definition = null)
    {
        for (int i = 0; i < _deliveryData.Count; i++)
        {
            var data = _deliveryData[i];
            // Deliverer and settlement are compared by reference. When a product is given, the
            // first entry for that pair with any target accepting the product is returned.
            if (object.ReferenceEquals(data.deliverer, deliverer) && object.ReferenceEquals(data.settlemenet, settlement))
            {
                if (definition == null || data.IsProductAssociated(definition))
                {
                    return data;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Saved progress of one deliverer toward one settlement-delivery objective.
    /// </summary>
    [SavegameSpecialSerialized]
    public class EventDeliveryData
    {
        [SavegameSerialized]
        public IActor deliverer;
        [SavegameSerialized]
        public SettlementBase settlemenet;
        [SavegameSerialized]
        public int[] deliveries;
        [SavegameSerialized]
        public int[] reservations;
        [SavegameSerialized(isGameDataEntity = true)]
        public DynamicWorldEventData data;

        /// <summary>
        /// The cast requires the data's objective to be a settlement-delivery objective.
        /// </summary>
        public SettlementDeliveryDynamicEventObjective objective => (SettlementDeliveryDynamicEventObjective)data.objective;

        public bool IsProductAssociated(ProductDefinition definition)
        {
            foreach (var target in objective.productTargets)
            {
                if (target.productFilter.FilterProduct(definition))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All three must be the very same instances as the event's actor, settlement and data.
        /// </summary>
        public bool IsEventAssociated(WorldEventBase dynamicEvent)
        {
            return object.ReferenceEquals(deliverer, dynamicEvent.actor) && object.ReferenceEquals(settlemenet, dynamicEvent.region.settlement) && object.ReferenceEquals(data, dynamicEvent.data);
        }
    }
}
}
