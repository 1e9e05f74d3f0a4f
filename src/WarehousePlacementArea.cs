/*
 * Placement area bounded by a warehouse's range, with the warehouse building tile as its one
 * hotspot; Contains ignores the hotspot.
 */
namespace ProjectAutomata
{

    public class WarehousePlacementArea : PlacementArea
    {
        public Warehouse warehouse { get; }

        public WarehousePlacementArea(Warehouse warehouse)
        {
            this.warehouse = warehouse;
            hotspots.Add(this.warehouse.building.tile);
        }

        public override bool Contains(int tile, int hotspot)
        {
            return warehouse.IsWithinRange(tile);
        }
    }
}
