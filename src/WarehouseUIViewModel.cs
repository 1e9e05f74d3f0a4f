/*
 * Backs the warehouse panel: it lists predicted recurring transports between the warehouse and its
 * clients for one operation type, push or pull, and offers bulk enable and disable plus the
 * auto-warehouse pull mode. Each read of dispatches runs UpdateDispatches, which reuses existing
 * rows by position, takes extra rows from a pool and recycles any surplus. dispatchCount and
 * enabledDispatchCount are only set there, so they reflect the most recent read of dispatches.
 * Client lists and transport lists are borrowed from ListPool and returned once used.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata;

[LocalizedType]
public class WarehouseUIViewModel : BuildingPanelModuleViewModel
{
    private LazyComponentRef<Warehouse> _warehouse;

    const int VIEW_MODEL_POOL_CAPACITY = 100;

    [FormerlySerializedAs("_dispatchType")]
    public Warehouse.Operation dispatchType;

    [System.Serializable, LocalizedType]
    public class AWHPullModeOption
    {
        public string name;

        public string tooltip;

        [FormerlySerializedAs("state")]
        public Warehouse.AwhPullMode mode;
    }

    public AWHPullModeOption[] awhPullModeOptions;

    private readonly List<WarehouseDispatchViewModel> _dispatches = new();
    private readonly Pool<WarehouseDispatchViewModel> _viewModelPool = new(VIEW_MODEL_POOL_CAPACITY);

    public Warehouse warehouse => !building ? null : _warehouse.Get(building);
    public List<WarehouseDispatchViewModel> dispatches => UpdateDispatches();
    public int dispatchCount { get; private set; }
    public int enabledDispatchCount { get; private set; }
    public bool hasDispatches => dispatchCount > 0;

    /// <summary>
    /// The pull mode enum is cast to an int and used as an index into awhPullModeOptions, so the
    /// array order must match the enum values; without a warehouse it falls back to EQUALLY.
    /// </summary>
    public int awhPullMode => (int) (warehouse?.awhPullMode ?? Warehouse.AwhPullMode.EQUALLY);
    public string awhPullModeName => awhPullModeOptions[awhPullMode].name;
    public string awhPullModeTooltip => awhPullModeOptions[awhPullMode].tooltip;

    public List<WarehouseDispatchViewModel> UpdateDispatches()
    {
        // With no building, or a building the user has disabled, every row goes back to the pool
        // and both counts drop to zero.
        if (!building || !building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
        {
            foreach (var model in _dispatches)
                _viewModelPool.Recycle(model);

            _dispatches.Clear();
            dispatchCount = 0;
            enabledDispatchCount = 0;
            return _dispatches;
        }

        var clients = warehouse.GetClients(dispatchType);
        // For push, only clients whose assigned warehouse is this one are kept; pull keeps every
        // client.
        for (int index = clients.Count - 1; index >= 0; index--)
        {
            if (!IsTargetingWarehouse(clients[index]))
                clients.RemoveAt(index);
        }

        dispatchCount = 0;
        enabledDispatchCount = 0;
        foreach (var client in clients)
        {
            // Push clients with auto-warehouse push turned off produce no rows.
            if (dispatchType == Warehouse.Operation.PUSH && !client.autoWarehousePush)
                continue;

            // Distance is the tile count of the road path when one exists, otherwise the straight
            // tile distance rounded to an int.
            var distance = client.transport.TryGetPath(warehouse.logistics, ConnectivityNetworks.Road, out var path)
                ? path.Count
                : Mathf.RoundToInt((float) Tile.Distance(client.building.transform.position, building.transform.position));

            var dispatches = ListPool<PredictedRecurringTransport>.Get();
            if (dispatchType == Warehouse.Operation.PUSH)
                (client as IWarehousePushPredictor)?.GetPredictedPush(dispatches);
            else
                (client as IWarehousePullPredictor)?.GetPredictedPull(dispatches);

            foreach (var dispatch in dispatches)
            {
                // With 3 existing rows and 5 predicted dispatches, rows 0 to 2 are reused and two
                // rows come from the pool, each appended when the count passes the list length.
                var model = dispatchCount >= _dispatches.Count
                    ? _viewModelPool.Get()
                    : _dispatches[dispatchCount];

                model.SetTarget(client.building);
                model.warehouse = warehouse;
                model.dispatchType = dispatchType;
                model.product = dispatch.definition;
                model.estimatedAmount = dispatch.amount;
                model.estimatedDays = Mathf.RoundToInt(dispatch.daysInterval);
                model.destination = dispatchType == Warehouse.Operation.PUSH ? building : client.building;
                model.distance = distance;
                // A client at distance 0 shows no cost.
                model.dispatchCost = distance > 0 ? client.GetPredictedVehicleDispatchCost(ConnectivityNetworks.Road, warehouse.logistics) : 0;

                dispatchCount += 1;
                // Counted per row, so a client with auto-warehouse push on and two predicted
                // products adds 2.
                if (client.autoWarehousePush)
                    enabledDispatchCount += 1;

                if (dispatchCount > _dispatches.Count)
                    _dispatches.Add(model);
            }

            ListPool<PredictedRecurringTransport>.Return(dispatches);
        }

        ListPool<IWarehouseClient>.Return(clients);

        // Clear hanging dispatches from _dispatches and pool
        for (int index = _dispatches.Count-1; index >= dispatchCount; index--)
        {
            _viewModelPool.Recycle(_dispatches[index]);
            _dispatches.RemoveAt(index);
        }

        return _dispatches;
    }

    public void EnableAll()
    {
        UpdateAll(true);
    }

    public void DisableAll()
    {
        UpdateAll(false);

        // Only disabling sends a ToggleDispatchEvent, carrying true.
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new Events.ToggleDispatchEvent(true));
    }

    bool IsTargetingWarehouse(IWarehouseClient client)
    {
        if (dispatchType == Warehouse.Operation.PULL)
            return true;

        return client.warehouse == this.warehouse;
    }

    void UpdateAll(bool enabled)
    {
        // Uses the same client filter and predictors as UpdateDispatches but does not skip push
        // clients with auto-warehouse push off, setting the operation for each predicted product.
        var clients = warehouse.GetClients(dispatchType);
        foreach (var client in clients)
        {
            if (!IsTargetingWarehouse(client))
                continue;

            var predictedTransports = ListPool<PredictedRecurringTransport>.Get();
            if (dispatchType == Warehouse.Operation.PUSH)
                (client as IWarehousePushPredictor)?.GetPredictedPush(predictedTransports);
            else
                (client as IWarehousePullPredictor)?.GetPredictedPull(predictedTransports);

            foreach (var transport in predictedTransports)
                warehouse.UpdateOperation(client.building, transport.definition, dispatchType, enabled);

            ListPool<PredictedRecurringTransport>.Return(predictedTransports);
        }

        ListPool<IWarehouseClient>.Return(clients);
    }

    public void OnAwhPullModeSelect(Warehouse.AwhPullMode mode)
    {
        warehouse?.SetAwhPullMode(mode);
    }
}
