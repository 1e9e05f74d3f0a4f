/*
 * Discards placements whose affected tiles span regions. Every affected tile must map to the same
 * region as the placement's anchor tile, or discard is set; the score stays 1 either way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Within Single Region")]
    public class WithinSingleRegionMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();

            evaluation.score = 1.0f;
            evaluation.discard = false;

            RegionManager manager = ManagerBehaviour<RegionManager>.instance;
            Region target         = manager.GetRegionByTile(placement.tile);
            foreach (int tile in affectedTiles)
            {
                Region region = manager.GetRegionByTile(tile);
                // Regions are compared by reference, and the loop stops at the first mismatch.
                if (region != target)
                {
                    evaluation.discard = true;
                    break;
                }
            }
        }
    }
}
