/*
 * Base for placement areas: hotspot tiles to search from, plus a per-subclass test of whether a
 * tile belongs.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{

    public abstract class PlacementArea : IPlacementArea
    {
        public List<int> hotspots { get; } = new List<int>();

        public virtual void Dispose()
        {
            hotspots.Clear();
        }

        public abstract bool Contains(int tile, int hotspot);
    }
}
