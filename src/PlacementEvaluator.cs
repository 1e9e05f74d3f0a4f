/*
 * Evaluator that hands placement scoring to the evaluator attached to the building prefab. When
 * the prefab has none, each stage returns a fresh evaluation with score 1 and no discard. The
 * placement and path stages run under one static lock shared by every instance, so these two calls
 * never run prefab evaluators at the same time. CombineEvaluations runs without the lock.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Evaluator")]
    public class PlacementEvaluator : ScriptableObject, IPlacementEvaluator
    {
        private static readonly object _metricsLock = new object();

        public virtual void EvaluatePlacement(Placement placement, IActor owner, Building prefab, PlacementContext context,
                                              List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();

            // ReferenceEquals bypasses Unity's overloaded null check, so only a truly unassigned
            // reference takes this default path.
            if (ReferenceEquals(prefab.placementEvaluator, null))
            {
                evaluation.score = 1.0f;
                return;
            }

            lock (_metricsLock)
            {
                prefab.placementEvaluator.EvaluatePlacement(placement, owner, prefab, context, affectedTiles, out evaluation);
            }
        }

        public virtual void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context,
                                          List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();

            if (ReferenceEquals(prefab.placementEvaluator, null))
            {
                evaluation.score = 1.0f;
                return;
            }

            lock (_metricsLock)
            {
                prefab.placementEvaluator.EvaluatePaths(placement, owner, prefab, context, affectedTiles, out evaluation);
            }
        }

        /// <summary>
        /// Same fallback as the other stages: no prefab evaluator yields score 1, which meets any
        /// evaluationThreshold in the 0 to 1 range.
        /// </summary>
        public void CombineEvaluations(Building prefab, PlacementEvaluation placement,
                                       PlacementEvaluation paths, out PlacementEvaluation combined)
        {
            combined = new PlacementEvaluation();

            if (ReferenceEquals(prefab.placementEvaluator, null))
            {
                combined.score = 1.0f;
                return;
            }

            prefab.placementEvaluator.CombineEvaluations(prefab, placement, paths, out combined);
        }
    }
}
