/*
 * Scores a placement by how many matching, harvestable resource nodes lie within a radius of its
 * tile. With a hub in the context, the radius comes from the prefab's harvester and the recipe
 * from the hub; without one, they come from the prefab's module owner and the prefab itself. The
 * score is found / resourceCount. The placement is discarded when fewer than ceil(resourceCount *
 * discardThreshold) nodes are found: with 3 and 1, all 3 are needed; with 3 and 0.5, 2 are enough.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Resources Within Range")]
    public class ResourcesWithinRangeMetric : AiBuildingPlacementEvaluationMetric
    {
        public int resourceCount = 3;
        [Range(0f, 1f)] public float discardThreshold = 1f;

        /// <summary>
        /// Per-instance working state: _recipe is set before each search so the cached delegate can
        /// read it, and _nodes is cleared and refilled every call.
        /// </summary>
        List<ResourceNode> _nodes = new List<ResourceNode>();
        Func<ResourceNode, bool> _validateResourceDelegate;
        Recipe _recipe;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            
            Tile.GetCoordinates(placement.tile, out var originX, out var originY);

            var searchRadius = GetSearchRadius(prefab, context.hub);
            // The method group is turned into a delegate only once and then reused.
            if (_validateResourceDelegate == null) _validateResourceDelegate = IsHarvestedResource;

            _recipe = GetRecipe(prefab, context.hub);
            _nodes.Clear();
            ResourceNode.All.SearchObjects(originX, originY, searchRadius, _nodes, _validateResourceDelegate, resourceCount);

            evaluation.score = (float) _nodes.Count / resourceCount;
            evaluation.discard = _nodes.Count < Mathf.CeilToInt(resourceCount * discardThreshold);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        float GetSearchRadius(Building prefab, Building hub)
        {
            return !ReferenceEquals(hub, null) ? prefab.harvester.radius : prefab.moduleOwner.radius;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        Recipe GetRecipe(Building prefab, Building hub)
        {
            var recipeUser = !ReferenceEquals(hub, null) ? hub.recipeUser : prefab.recipeUser;
            // Only the first available recipe is used to decide which resource counts.
            return recipeUser.availableRecipes[0];
        }
        
        bool IsHarvestedResource(ResourceNode node)
        {
            // A node must yield the recipe's first result resource, agree with the recipe on water
            // placement, be harvestable and not reserved.
            var targetResource = _recipe.result.entries[0].definition;
            if (!ReferenceEquals(targetResource, node.resourceProduct)) return false;
            if (node.generation.canSpawnOnWater != _recipe.usedByWaterResourceHarvester) return false;
            if (!node.canBeHarvested) return false;
            if (node.reserved) return false;

            return true;
        }
    }
}
