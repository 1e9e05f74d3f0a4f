/*
 * Traces a region's outline as vertex chains on a grid whose rows have World.Size + 1 vertices.
 * Every side of a region tile whose neighbour lies outside the region becomes a two-vertex edge.
 * Each new edge is merged repeatedly with the borders collected so far, so touching edges grow
 * into longer chains. The results live in a static list that the enumerator yields and then
 * clears.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
    public class RegionBorderGenerator {
        /// <summary>
        /// This list is shared across calls, so only one generation can be in progress at a time.
        /// </summary>
        private static readonly IList<RegionBorder> generatedBorders = new List<RegionBorder>();

        public static IEnumerable<RegionBorder> GenerateBordersForRegion(WGRegionData region, float borderThickness) {

            GenerateBorders (region);
            foreach (var border in generatedBorders) {
                yield return border;
            }
            // The list is cleared only after the caller has iterated to the end.
            generatedBorders.Clear();
        }

        private static void GenerateBorders(WGRegionData region) {

            foreach (int t in region.tiles) {
                int t0 = Tile.dir4 [0];
                int t1 = Tile.dir4 [1];
                int t2 = Tile.dir4 [2];
                int t3 = Tile.dir4 [3];
            
                int x, y;
                Tile.GetCoordinates(t, out x, out y);
                // The vertex index uses rows one wider than tile rows; for example, with
                // World.Size 64, tile (3,2) gives 2 * 65 + 3 = 133.
                int i = y * (World.Size + 1) + x;
                if (!region.Contains(t + t0)) { //N
                    // Each side's edge is added in a fixed vertex order, so edges on neighbouring
                    // sides share an endpoint with one edge's end matching the next edge's start,
                    // which is what MergeWith chains on.
                    AddBorderEdge (i + t1, i);
                }
                if (!region.Contains(t + t1)) { //E
                    AddBorderEdge (i + t1 + t2 + 1, i + t1);
                }
                if (!region.Contains(t + t2)) { //S
                    AddBorderEdge (i + t2 + 1, i + t2 + 1 + t1);
                }
                if (!region.Contains(t + t3)) { //W
                    AddBorderEdge (i, i + t2 + 1);
                }
            }
        }
    
        //creates a border from an edge, and tries to merge with other generated borders
        private static void AddBorderEdge(int fromVertexIndex, int toVertexIndex) {
            var generatedBorder = new RegionBorder(fromVertexIndex, toVertexIndex);

            var mergeSuccessful = true;
            // Merging repeats because one new edge can join two existing chains: first at one end
            // and then at the other.
            while(mergeSuccessful)
            {
                mergeSuccessful = MergeWithExistingBorders(generatedBorder);
            }

            generatedBorders.Add(generatedBorder);
        }

        private static bool MergeWithExistingBorders(RegionBorder border)
        {
            for (var i = 0; i < generatedBorders.Count; i++)
            {
                var existingBorder = generatedBorders[i];
                if (border.MergeWith(existingBorder))
                {
                    // The absorbed border is removed so that its vertices now exist only inside
                    // the merged one.
                    generatedBorders.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }
    }
}
