/*
 * Base type for placement metrics: each one scores a candidate placement and can mark it for
 * discard.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AiBuildingPlacementEvaluationMetric : ScriptableObject
    {
        public abstract void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);
    }
}
