/*
 * Placement area around the sites in a region that yield one product, for a module owner supplied
 * from a warehouse. Each matching site's center becomes a hotspot, sorted nearest first to the
 * warehouse. A tile is inside when it lies in the region and within a squared radius of the
 * hotspot being tried.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourcePlacementArea : PlacementArea
    {
        public Region region             { get; }
        public Warehouse warehouse       { get; }
        public ModuleOwner moduleOwner   { get; }
        public ProductDefinition resource { get; }

        private int _radiusSq;

        public ResourcePlacementArea(Region region, Warehouse warehouse, ModuleOwner moduleOwner, ProductDefinition resource)
        {
            this.region      = region;
            this.warehouse   = warehouse;
            this.resource    = resource;
            this.moduleOwner = moduleOwner;

            int maxRadius = int.MinValue;
            foreach (ResourceSite resourceSite in this.region.resourceSites)
            {
                // Products are matched by reference, so only the same definition object counts.
                if (ReferenceEquals(resourceSite.product, resource))
                {
                    hotspots.Add(resourceSite.center);
                    maxRadius = Mathf.Max(maxRadius, resourceSite.radius.max);
                }
            }

            if (hotspots.Count > 0)
            {
                int tile = this.warehouse.building.tile;
                hotspots.Sort((x, y) =>
                {
                    float distX = Tile.DistanceSq(x, tile);
                    float distY = Tile.DistanceSq(y, tile);
                    return distX.CompareTo(distY);
                });
                // The largest matching site radius plus the owner's radius, squared to compare
                // against squared distances: site radius 4 and owner radius 3 give 49.
                _radiusSq = maxRadius + moduleOwner.radius;
                _radiusSq *= _radiusSq;
            }
            else
            {
                // With no matching site, the warehouse tile is the only hotspot and the radius is
                // unlimited, so only the region bounds the area.
                hotspots.Add(this.warehouse.building.tile);
                _radiusSq = Int32.MaxValue;
            }
        }


        public override bool Contains(int tile, int hotspot)
        {
            return region.ContainsTile(tile) && Tile.DistanceSq(tile, hotspot) <= _radiusSq;
        }
    }
}
