/*
 * Placement area bounded by a module owner's range, with the owner's building tile as its single
 * hotspot; Contains ignores the hotspot.
 */
namespace ProjectAutomata
{
    public class ModuleOwnerPlacementArea : PlacementArea
    {
        public ModuleOwner moduleOwner { get; }

        public ModuleOwnerPlacementArea(ModuleOwner moduleOwner)
        {
            this.moduleOwner = moduleOwner;

            hotspots.Add(this.moduleOwner.building.tile);
        }

        public override bool Contains(int tile, int hotspot)
        {
            return moduleOwner.IsWithinRange(tile);
        }
    }
}
