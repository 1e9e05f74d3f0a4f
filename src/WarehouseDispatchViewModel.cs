/*
 * Dispatch row for a warehouse client that adds an on/off toggle and a dispatch cost to the base
 * row. Its enabled state is the warehouse's own answer to whether it accepts this building,
 * product and operation, ignoring transport priority.
 */
namespace ProjectAutomata;

public class WarehouseDispatchViewModel : DispatchViewModel
{
    private LazyComponentRef<IWarehouseClient> _client;

    public Warehouse warehouse { get; set; }
    public override bool canBeToggled => true;
    public override bool hasCost => dispatchCost > 0;

    public Warehouse.Operation dispatchType { get; set; }

    /// <summary>
    /// The client component is cached per target; SetTarget clears the cache so a reused row never
    /// returns the previous building's client.
    /// </summary>
    public IWarehouseClient client => targetBuilding ? _client.Get(targetBuilding) : null;
    public float dispatchCost { get; set; }
    public string dispatchCostString => Currency.ToString(this.dispatchCost);
    public int warehouseCount => client?.warehousesInRange.count ?? 0;

    public bool enabled =>
        targetBuilding && // Target building exists
        warehouse && // Warehouse exists & is still bound
        warehouse.Accepts(targetBuilding, product, dispatchType, Warehouse.AutoWhOperationValidation.IGNORE_TRANSPORT_PRIORITY);

    public override void SetTarget(Building targetBuilding)
    {
        base.SetTarget(targetBuilding);

        _client.Clear();
    }

    public void ToggleDispatch()
    {
        if (!warehouse)
            return;

        // Need to save before forcing a false update
        var enabled = warehouse.Accepts(targetBuilding, product, dispatchType, Warehouse.AutoWhOperationValidation.IGNORE_TRANSPORT_PRIORITY);

        // The event is sent before the operation changes, which is then set to the opposite of the
        // state read above.
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new Events.ToggleDispatchEvent(false));
        warehouse.UpdateOperation(targetBuilding, product, dispatchType, !enabled);
    }
}
