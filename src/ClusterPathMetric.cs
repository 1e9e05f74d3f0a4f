/*
 * Lays a grid of cluster lines around the warehouse footprint, grown by one tile, and the path
 * metric discards any placement whose path leaves those lines. Lines repeat every block size plus
 * one tiles outward from the grown footprint's edges, so blocks of blockWidth by blockHeight tiles
 * sit between them. A placement with no paths keeps score 1.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ClusterMetric : AiBuildingPlacementEvaluationMetric
    {
        /// <summary>
        /// Interior size of a block; lines are blockWidth + 1 tiles apart.
        /// </summary>
        public int blockWidth = 9;
        public int blockHeight = 9;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool ClusterLineCheck(int i, int min, int max, int length)
        {
            // Coordinates above min are measured from max, the rest from min. Example with min 10,
            // max 14 and length 9: 14, 24 and 34 are lines, as are 10 and 0, but 11 to 13 are not.
            return Mathf.Abs(i - (i > min ? max : min)) % (length + 1) == 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnVerticalClusterLine(int x, BuildingExtents warehouseExtents)
        {
            return ClusterLineCheck(x, warehouseExtents.minX, warehouseExtents.maxX, blockWidth);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnHorizontalClusterLine(int y, BuildingExtents warehouseExtents)
        {
            return ClusterLineCheck(y, warehouseExtents.minY, warehouseExtents.maxY, blockHeight);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnAnyClusterLine(int x, int y, BuildingExtents warehouseExtents)
        {
            return IsOnVerticalClusterLine(x, warehouseExtents) || IsOnHorizontalClusterLine(y, warehouseExtents);
        }
    }
    
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cluster Path")]
    public class ClusterPathMetric : ClusterMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;
            
            var warehouse = context.warehouse;
            warehouse.building.topology.GetExtents(out var warehouseExtents);
            // Growing the extents by one makes the ring of tiles just outside the warehouse count
            // as cluster lines.
            warehouseExtents.Extrude(1);
            
            var paths = placement.paths;
            for (int p = 0, count = paths.Count; p < count; p++)
            {
                var path = paths[p];
                var pathTiles = path.tiles;
                for (int i = 0, n = pathTiles.Count; i < n; i++)
                {
                    var pathTile = pathTiles[i];
                    Tile.GetCoordinates(pathTile, out var pathX, out var pathY);

                    // A single path tile off every line discards the whole placement.
                    if (IsOnAnyClusterLine(pathX, pathY, warehouseExtents)) continue;

                    evaluation.discard = true;
                    return;
                }
            }
        }
    }
}
