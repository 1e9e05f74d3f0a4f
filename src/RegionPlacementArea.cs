/*
 * Placement area covering one region. Its hotspot is the given center tile, or the region's center
 * when the argument is negative; Contains ignores the hotspot.
 */
namespace ProjectAutomata
{

    public class RegionPlacementArea : PlacementArea
    {
        public Region region { get; }

        public int center { get; }

        public RegionPlacementArea(Region region, int center = -1)
        {
            this.region = region;
            hotspots.Add(center < 0 ? this.region.center : center);
        }

        public override bool Contains(int tile, int hotspot)
        {
            return region.ContainsTile(tile);
        }
    }
}
