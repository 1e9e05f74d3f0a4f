/*
 * Discards a placement unless enough usable water tiles lie around it. It walks square rings of
 * growing size around the placement tile, out to a fraction of the owner module's radius, and
 * keeps only ring tiles that fall inside that circle. For each kept tile, EvaluateTile adds a
 * value between 0 and 1. The score is always 1; only discard depends on the total.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Can Place Coastal Harvesters")]
    public class CanPlaceCoastalHarvestersMetric : AiBuildingPlacementEvaluationMetric
    {
        /// <summary>
        /// Scales the owner radius down; a radius of 10 gives a range of 7 and a squared range of
        /// 49.
        /// </summary>
        public float ownerRangeMultiplier = 0.7f;
        public int threshold = 20;
        
        /// <summary>
        /// Set at the start of each Evaluate and read by EvaluateTile, so they are only valid
        /// during a call.
        /// </summary>
        WorldWater _water;
        WorldBlock _block;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            var world = World.instance;
            _water = world.water;
            _block = world.block;

            var ownerRange = prefab.moduleOwner.radius * ownerRangeMultiplier;
            var ownerRangeSq = ownerRange * ownerRange;
            
            Tile.GetCoordinates(placement.tile, out var originX, out var originY);

            var potentialHarvesters = 0f;
            // Ring n holds the tiles whose larger axis offset from the origin is exactly n. The
            // four loops trace the high-y row, the high-x column, the low-y row and the low-x
            // column, counting each corner once. The origin tile itself is never evaluated.
            for (var n = 1; n <= ownerRange; n++)
            {
                var minX = originX - n;
                var maxX = originX + n;
                var minY = originY - n;
                var maxY = originY + n;
                
                for (var x = minX; x <= maxX; x++)
                {
                    if (Tile.DistanceSq(x, maxY, originX, originY) > ownerRangeSq) continue;
                    // The break only leaves this side's loop; the remaining sides and rings still
                    // run, so the total can keep growing past the threshold.
                    if ((potentialHarvesters += EvaluateTile(x, maxY)) > threshold) break;
                }

                for (var y = maxY - 1; y > minY; y--)
                {
                    if (Tile.DistanceSq(maxX, y, originX, originY) > ownerRangeSq) continue;
                    if ((potentialHarvesters += EvaluateTile(maxX, y)) > threshold) break;
                }

                for (var x = maxX; x >= minX; x--)
                {
                    if (Tile.DistanceSq(x, minY, originX, originY) > ownerRangeSq) continue;
                    if ((potentialHarvesters += EvaluateTile(x, minY)) > threshold) break;
                }

                for (var y = minY + 1; y < maxY; y++)
                {
                    if (Tile.DistanceSq(minX, y, originX, originY) > ownerRangeSq) continue;
                    if ((potentialHarvesters += EvaluateTile(minX, y)) > threshold) break;
                }
            }

            evaluation.score = 1f;
            // The total is floored before comparing: with a threshold of 20, a total of 19.75
            // floors to 19 and is discarded.
            evaluation.discard = Mathf.FloorToInt(potentialHarvesters) < threshold;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        float EvaluateTile(int x, int y)
        {
            // Coordinates outside the world add nothing, so rings near the map edge contribute
            // fewer tiles.
            if (x < 0 || x >= World.Size) return 0f;
            if (y < 0 || y >= World.Size) return 0f;

            var tile = Tile.GetIndex(x, y);

            // A tile only counts if it is at least partly water and not blocked for resources on
            // water.
            if (!_water.IsPartiallyWater(tile) || _block.IsBlocked(tile, BlockReason.CantBuildResourceOnWater)) return 0f;
            
            var dir8 = Tile.dir8;
            var distance = 0;
            for (var i = 0; i < dir8.Length; i++)
            {
                var neighbor = tile + dir8[i];
                // Despite its name, distance counts the neighbours that are not blocked for
                // building.
                if (!_block.IsBlocked(neighbor, BlockReason.CantBuild)) distance++;
            }

            // Half or more of the neighbours buildable gives the full 1; for example, 2 of 8 gives
            // 2*2/8 = 0.5.
            return Mathf.Min(2f * distance / dir8.Length, 1f);
        }
    }
}
