/*
 * Scores a settlement's placement by how it fits residential blocks. Owners that are not
 * settlements, and tiles already inside a block, score 1. Otherwise the score starts at 0.5. With
 * no block path, the placement is discarded unless houses outside blocks are allowed, and it is
 * pushed to negative infinity when blocks are favored. With a block path, each path tile without a
 * road costs placeTilePenalty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Within Residential Block")]
    public class WithinResidentialBlockMetric : AiBuildingPlacementEvaluationMetric
    {
        public bool allowHousesOutsideBlocks = true;
        public bool favorHousesInsideBlocks = true;
        public float placeTilePenalty = 1.0f;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
                                      List<int> affectedTiles,
                                      out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();
            evaluation.score = 1.0f;

            SettlementBase settlement = owner as SettlementBase;
            if (ReferenceEquals(settlement, null)) return;

            ISettlementUrbanPlanner urbanPlanner = settlement.urbanPlanner;
            if (urbanPlanner.IsResidentialBlockTile(placement.tile)) return;

            evaluation.score = 0.5f;

            List<int>  blockPath = settlement.urbanPlanner.TryGetBlockPath(prefab, placement.tile, placement.rotation);
            int count = blockPath.Count;

            if (count == 0)
            {
                evaluation.discard = !allowHousesOutsideBlocks;
                // Negative infinity keeps the candidate but ranks it below every finite score.
                if (!evaluation.discard && favorHousesInsideBlocks)
                    evaluation.score = float.NegativeInfinity;
            }
            else if (!Mathf.Approximately(placeTilePenalty, 0.0f))
            {
                ConnectivityNetworkLayer roads = ConnectivityNetworks.Road.realityLayer;

                for (int i = 0; i < count; i++)
                {
                    int tile = blockPath[i];
                    // With penalty 1 and a three-tile path where one tile is already road, the
                    // score becomes 0.5 - 2 = -1.5.
                    if (roads.At(tile)) continue;

                    evaluation.score -= placeTilePenalty;
                }
            }

            // The pooled block path is returned on every route past its fetch; the earlier returns
            // happen before it exists.
            ListPool<int>.Return(blockPath);
        }
    }
}
