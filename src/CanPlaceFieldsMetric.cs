/*
 * Checks whether field plots the same size as the building's footprint can fit around it, on the
 * side away from its road connection. It finds a road connection tile and the footprint extents.
 * Where the connection lies relative to those extents decides which ring cells around the building
 * are tried. A cell counts only if every tile in it is buildable and in a region whose permit
 * owner is the placing actor. The count, compared with fieldCount, gives both score and discard.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Can Place Fields")]
    public class CanPlaceFieldsMetric : AiBuildingPlacementEvaluationMetric
    {
        /// <summary>
        /// Target number of field plots; every loop below stops as soon as this many are found.
        /// </summary>
        public int fieldCount = 3;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            // Select a road connection that isnt rotated
            var connectionTile = prefab.topology.GetAnyConnectionTile(placement.tile, placement.rotation, "Road");

            // These coordinates are only compared with the footprint extents to pick which side of
            // the building the fields go on.
            Tile.GetCoordinates(connectionTile, out var connectionX, out var connectionY);

            prefab.topology.GetExtents(placement.tile, placement.rotation, out var extents);

            var minX = extents.minX;
            var minY = extents.minY;
            var maxX = extents.maxX;
            var maxY = extents.maxY;
            var width = extents.width;
            var height = extents.height;
            var suitableFieldTileCount = 0;

            // Evaluate roughly the correct relative adjacencies and incidence to roads
            if (connectionX > maxX)
            {
                // Connection beyond maxX: tries the building's own column and the one at lower x,
                // across three rows, which is five cells once the centre is skipped.
                for (var i = -1; i <= 0 && suitableFieldTileCount < fieldCount; i++)
                {
                    for (var j = -1; j <= 1 && suitableFieldTileCount < fieldCount; j++)
                    {
                        if (i == 0 && j == 0) // Skip center location
                            continue;

                        // Cell (i, j) is the footprint shifted by whole widths and heights; with
                        // width 3, i = -1 starts the cell at minX - 3.
                        suitableFieldTileCount += CountIfValid(owner, minX + i * width, minY + j * height, width, height);
                    }
                }
            }
            else if (connectionX < minX)
            {
                // Connection below minX: tries the building's own column and the one at higher x.
                for (var i = 0; i <= 1 && suitableFieldTileCount < fieldCount; i++)
                {
                    for (var j = -1; j <= 1 && suitableFieldTileCount < fieldCount; j++)
                    {
                        if (i == 0 && j == 0) // Skip center location
                            continue;

                        suitableFieldTileCount += CountIfValid(owner, minX + i * width, minY + j * height, width, height);
                    }
                }
            }
            else if (connectionY > maxY)
            {
                // Connection beyond maxY: tries the building's own row and the one at lower y.
                for (var i = -1; i <= 1 && suitableFieldTileCount < fieldCount; i++)
                {
                    for (var j = -1; j <= 0 && suitableFieldTileCount < fieldCount; j++)
                    {
                        if (i == 0 && j == 0) // Skip center location
                            continue;

                        suitableFieldTileCount += CountIfValid(owner, minX + i * width, minY + j * height, width, height);
                    }
                }
            }
            else // [minY, maxY] <= connectionY
            {
                // Reached when the connection is below minY, and also when it lies inside the
                // extents; this branch tries the building's own row and the one at higher y.
                for (var i = -1; i <= 1 && suitableFieldTileCount < fieldCount; i++)
                {
                    for (var j = 0; j <= 1 && suitableFieldTileCount < fieldCount; j++)
                    {
                        if (i == 0 && j == 0) // Skip center location
                            continue;

                        suitableFieldTileCount += CountIfValid(owner, minX + i * width, minY + j * height, width, height);
                    }
                }
            }

            // Zero suitable cells discards the placement outright.
            evaluation.discard = suitableFieldTileCount == 0;
            // Partial results are scaled to at most 0.5: with fieldCount 3, two cells give 0.5*2/3
            // ≈ 0.33, while three cells jump straight to 1.
            evaluation.score = suitableFieldTileCount >= fieldCount ? 1f : 0.5f * suitableFieldTileCount / fieldCount;
        }

        /// <summary>
        /// Returns 1 only if every tile of the width-by-height cell at (x, y) is buildable and
        /// owned by owner. The first failing tile returns 0.
        /// </summary>
        int CountIfValid(IActor owner, int x, int y, int width, int height)
        {
            var block = World.instance.block;
            var regionManager = ManagerBehaviour<RegionManager>.instance;
            var permitManager = ManagerBehaviour<PermitManager>.instance;
            
            for (var dx = 0; dx < width; dx++)
            {
                for (var dy = 0; dy < height; dy++)
                {
                    var tileIndex = Tile.GetIndex(x + dx, y + dy);
                    if (block.IsBlocked(tileIndex, BlockReason.CantBuild))
                        return 0;

                    var region = regionManager.GetRegionByTile(tileIndex);
                    var regionOwner = permitManager.GetPermitOwner(region);
                    // Reference comparison: a region whose permit owner is a different actor
                    // fails.
                    if (!ReferenceEquals(regionOwner, owner))
                        return 0;
                }
            }

            return 1;
        }
    }
}
