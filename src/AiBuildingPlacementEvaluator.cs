/*
 * Scores a candidate building placement in two parts, a placement score and a paths score, and
 * blends them by weight. The placement part is the mean of the placementMetrics assets. The paths
 * part is either the mean of pathsMetrics or a built-in per-tile penalty on the placement's paths.
 * EvaluatePlacement and EvaluatePaths are called separately, and CombineEvaluations then merges
 * their two results. Each metric is called under a lock on that metric instance, so metrics that
 * keep state in fields are not entered by two threads at once.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiBuildingPlacementEvaluator : BuildingBehaviour, IPlacementEvaluator
    {
        public enum DefaultPathsMetricType
        {
            PLACED_TILES,
            PATH_LENGTH
        }
        
        [GameDataObjectProperty(typeof(AiBuildingPlacementEvaluationMetric))]
        public List<AiBuildingPlacementEvaluationMetric> placementMetrics;
        
        /// <summary>
        /// The weights are not normalised: CombineEvaluations simply adds them, so with 0.5 and 0.5
        /// two scores of 1 combine to 1, while 1 and 1 would give 2.
        /// </summary>
        [Range(0, 1)] public float placementWeight = 0.5f;
        [Range(0, 1)] public float pathsWeight = 0.5f;

        public DefaultPathsMetricType defaultPathsMetricType;
        
        public bool enableDefaultPathsMetric = true;
        
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;
        
        [GameDataObjectProperty(typeof(AiBuildingPlacementEvaluationMetric))]
        public List<AiBuildingPlacementEvaluationMetric> pathsMetrics;
        /// <summary>
        /// Score lost per path tile in the default paths metric; with 0.01, a placement whose paths
        /// need 30 new tiles scores 1 - 0.3 = 0.7.
        /// </summary>
        public float placeNetworkTilePenalty = 0.01f;

        public void EvaluatePlacement(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            // A weight of about zero skips every metric, so this part scores 0 and, with discard
            // left false, can never cause a discard.
            if (Mathf.Approximately(placementWeight, 0f))
            {
                evaluation.score = 0f;
                return;
            }
            
            EvaluateWithMetrics(placementMetrics, placement, owner, prefab, context, affectedTiles, out evaluation);
        }

        public virtual void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            
            if (Mathf.Approximately(pathsWeight, 0f))
            {
                evaluation.score = 0f;
                return;
            }
            
            // The default metric ignores pathsMetrics entirely, so that list only matters when
            // this flag is off.
            if (enableDefaultPathsMetric)
            {
                EvaluatePathsDefaultMetric(placement, out evaluation);
            }
            else
            {
                EvaluateWithMetrics(pathsMetrics, placement, owner, prefab, context, affectedTiles, out evaluation);
            }
        }

        public void CombineEvaluations(Building prefab, PlacementEvaluation placement, PlacementEvaluation paths, out PlacementEvaluation combined)
        {
            // Example: weights 0.5 and 0.5 with a placement score of 0.8 and a paths score of 0.6
            // give 0.7; a discard from either part discards the whole placement whatever the
            // score.
            combined.score = placementWeight * placement.score + pathsWeight * paths.score;
            combined.discard = placement.discard || paths.discard;
        }

        void EvaluatePathsDefaultMetric(Placement placement, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;
            
            // The network is looked up by name each call, so the network field must be assigned
            // and registered with the manager.
            var networkLayer = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(network.networkName).realityLayer;
            var paths = placement.paths;
            var pathCount = paths.Count;

            if (defaultPathsMetricType == DefaultPathsMetricType.PATH_LENGTH)
            {
                var pathlength = 0;
                for (var p = 0; p < pathCount; p++)
                {
                    var path = paths[p];
                    pathlength += path.tiles.Count;
                }
                
                // PATH_LENGTH counts every path tile, even ones already on the network, and has no
                // floor: 150 tiles at 0.01 gives -0.5.
                evaluation.score = 1f - placeNetworkTilePenalty * pathlength;
            }
            else
            {
                for (var p = 0; p < pathCount; p++)
                {
                    var path = paths[p];
                    var pathTiles = path.tiles;
                    for (int i = 0, count = pathTiles.Count; i < count; i++)
                    {
                        var pathTile = pathTiles[i];
                        // PLACED_TILES only charges for tiles that are not yet on the network
                        // layer, so reusing existing road is free.
                        if (!networkLayer.At(pathTile)) // tile will be placed alongside holding structure
                        {
                            evaluation.score -= placeNetworkTilePenalty; 
                            // Stopping once the score reaches about zero keeps this mode's score
                            // near zero at worst, at most one penalty below it.
                            if (Mathf.Approximately(evaluation.score, 0) || evaluation.score < 0) // exit early
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Averages the scores of the given metrics. An empty list counts as a perfect score of 1,
        /// and the first metric that discards ends the loop.
        /// </summary>
        void EvaluateWithMetrics(List<AiBuildingPlacementEvaluationMetric> metrics, Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            var count = metrics.Count;
            if (count == 0)
            {
                evaluation.score = 1f;
                return;
            }

            for (var i = 0; i < count; i++)
            {
                var metric = metrics[i];

                // Evaluate should be locked to keep thread safety
                PlacementEvaluation result;
                lock (metric)
                {
                    metric.Evaluate(placement, owner, prefab, context, affectedTiles, out result);
                }
                
                // On discard the method returns with the raw sum of scores so far, not yet
                // divided, but callers see discard set.
                evaluation.discard = result.discard;
                if (evaluation.discard)
                    return;

                evaluation.score += result.score;
            }

            // Example: three metrics scoring 1, 0.5 and 0 average to 0.5; a metric that returns
            // negative infinity makes the mean negative infinity.
            evaluation.score /= metrics.Count;
        }
    }
}
