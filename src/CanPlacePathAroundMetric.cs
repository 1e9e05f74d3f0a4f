/*
 * Discards a placement when the AI player's pathfinder rejects a path ringing the building
 * footprint, corners included; otherwise the score stays 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Can Place Path Around")]
    public class CanPlacePathAroundMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;

            var pathArroundTiles = ListPool<int>.Get();
            prefab.topology.GetPathAroundBuilding(placement.tile, placement.rotation, pathArroundTiles, PathHelper.MakePathOptions.INCLUDE_CORNERS);

            // The owner is cast to AiPlayer, so this metric only works for AI-owned placements;
            // any other actor makes the cast throw.
            var isValidPath = ((AiPlayer) owner).pathfinder.ValidatePathPlacement(pathArroundTiles);

            evaluation.discard = !isValidPath;
            ListPool<int>.Return(pathArroundTiles);
        }
    }
}
