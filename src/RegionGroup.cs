/*
 * Holds the tiles of one land area and the regions placed in it. The constructor copies the tiles
 * into a HashSet, so duplicates collapse and lookups are fast. FindClosestRegion does a linear
 * scan by squared distance and returns null while the group has no regions.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
	public class RegionGroup {
		private readonly ICollection<int> _tiles;
		private readonly ICollection<WGRegionData> _regions = new List<WGRegionData>();
	
		public RegionGroup(IEnumerable<int> tiles) {
			_tiles = new HashSet<int>(tiles);
		}
	
		public ICollection<int> tiles { get { return _tiles; } }
		public ICollection<WGRegionData> regions { get { return _regions; } }
	
		public WGRegionData FindClosestRegion(Int2 p) {
			WGRegionData closestRegion = null;
			float closestRegionDist = float.PositiveInfinity;
			foreach (WGRegionData region in _regions) {
				float dist = DistanceMetrics.EuclideanSquared(p, region.center);
				if (dist < closestRegionDist) {
					closestRegionDist = dist;
					closestRegion = region;
				}
			}
			return closestRegion;
		}
	}
}
