/*
 * Keeps a building's footprint inside the blocks between the warehouse cluster lines. It first
 * rejects rotations whose connection to the configured network is not on a line, or sits on the
 * ring just outside the warehouse. It then rejects any footprint column or row that lies on a
 * line. Footprints that touch the warehouse's own column or row range get a score of negative
 * infinity, and are also discarded unless allowPlacementOutsideBlocks is set.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cluster Placement")]
    public class ClusterPlacementMetric : ClusterMetric
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        /// <summary>
        /// When true, such placements survive, but their negative infinity score drags the
        /// evaluator's averaged score to negative infinity.
        /// </summary>
        public bool allowPlacementOutsideBlocks = true;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;
            
            var warehouse = context.warehouse;
            warehouse.building.topology.GetExtents(out var warehouseExtents);
            warehouseExtents.Extrude(1);
            
            // Invalid rotation
            var roadConnectionTile = prefab.topology.GetAnyConnectionTile(placement.tile, placement.rotation, network.networkName);
            // A negative connection tile, meaning no connection on this network, skips the
            // rotation check.
            if (roadConnectionTile >= 0 && !EvaluateConnectionTile(roadConnectionTile, warehouseExtents))
            {
                evaluation.discard = true;
                return;
            }
            
            // Invalid placement within the clusters or building within partitioning
            prefab.topology.GetExtents(placement.tile, placement.rotation, out var prefabExtents);
            
            for (var x = prefabExtents.minX; x <= prefabExtents.maxX; x++)
            {
                // A column on a line would put the building on a path line, so this is always a
                // discard.
                if (IsOnVerticalClusterLine(x, warehouseExtents))
                {
                    evaluation.discard = true;
                    return;
                }

                if (warehouseExtents.ContainsHorizontal(x))
                {
                    // This does not return, so later columns and rows can still discard the
                    // placement.
                    evaluation.score = float.NegativeInfinity;
                    evaluation.discard = !allowPlacementOutsideBlocks;
                    if (evaluation.discard) return;
                }
            }
            
            for (var y = prefabExtents.minY; y <= prefabExtents.maxY; y++)
            {
                if (IsOnHorizontalClusterLine(y, warehouseExtents))
                {
                    evaluation.discard = true;
                    return;
                }
                
                if (warehouseExtents.ContainsVertical(y))
                {
                    evaluation.score = float.NegativeInfinity;
                    evaluation.discard = !allowPlacementOutsideBlocks;
                    if (evaluation.discard) return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool EvaluateConnectionTile(int connectionTile, BuildingExtents warehouseExtents)
        {
            Tile.GetCoordinates(connectionTile, out var tileX, out var tileY);
            // The connection must touch a cluster line, but not the grown warehouse outline, where
            // it would face the warehouse edge rather than a path.
            if (!IsOnAnyClusterLine(tileX, tileY, warehouseExtents)) return false;
            
            // Rotation was invalid as the rotation was on teh edge of the block or was crashing into a main path
            if (tileX == warehouseExtents.minX || tileX == warehouseExtents.maxX)
                if (tileY >= warehouseExtents.minY && tileY <= warehouseExtents.maxY)
                    return false;
            
            // Same case as above but for the vertical edges
            if (tileY == warehouseExtents.minY || tileY == warehouseExtents.maxY)
                if (tileX >= warehouseExtents.minX && tileX <= warehouseExtents.maxX)
                    return false;
                
            // On a line and off the warehouse outline, so the rotation is accepted.
            return true;
        }
    }
}
