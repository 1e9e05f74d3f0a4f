/*
 * Places a planning-office building for every region that has no settlement, and names it after
 * the region. The work is queued as a main-thread action, and generation reports success without
 * waiting for it.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class WGRegionCenters : WGBehaviour {
        [GameDataObjectProperty(typeof(Building))]
        public Building _regionCenterPrefab;

        [SerializeField]
        private string _nameFormat = "{0} Planning Office";

        protected override WGResult DoGenerate ()
        {
            EnqueueMainThreadAction (() => {
                foreach (var region in ManagerBehaviour<RegionManager>.instance.regions)
                {
                    if (region.hasSettlement)
                    {
                        continue;
                    }
                    BuildRegionCenter (region);
                }
            });
            return WGResult.Success ();
        }

        void BuildRegionCenter(Region region)
        {
            int x, y;
            Tile.GetCoordinates(region.center, out x, out y);
            // The facing is one of the four values 0 to 3, drawn from the world's deterministic
            // random source.
            Direction direction = (Direction)World.instance.deterministicRandom.Next (0, 4);
            BuildingTopology topology = _regionCenterPrefab.topology;
            int anchor = topology.GetAnyConnectionTile (region.center, direction, "Road");
            int anchorX, anchorY;
            Tile.GetCoordinates(anchor, out anchorX, out anchorY);
            int deltaX = x - anchorX;
            int deltaY = y - anchorY;
            // The placement is shifted by the offset from the road anchor to the centre. Example:
            // centre (10,10) and anchor (10,12) give a delta of (0,-2) and a placement at (10,8).
            Building b = Building.Create(_regionCenterPrefab, x+deltaX, y+deltaY, direction, State.instance, null);
            b.buildingName = string.Format (_nameFormat, region.regionName);
            region.regionalBuilding = b;
        }
    }
}
