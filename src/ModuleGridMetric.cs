using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Module Grid")]
    public class ModuleGridMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;

            var hub = context.hub;
            hub.topology.GetExtents(out var hubExtents);
            prefab.topology.GetExtents(placement.tile, placement.rotation, out var prefabExtents);

            // Only occurs when first tile in hub is scrapped
            if (hubExtents.width > hubExtents.height && prefabExtents.width < prefabExtents.height ||
                hubExtents.width < hubExtents.height && prefabExtents.width > prefabExtents.height)
            {
                evaluation.discard = true;
                return;
            }

            var targetWidth = Mathf.Max(hubExtents.width, prefabExtents.width);
            var targetHeight = Mathf.Max(hubExtents.height, prefabExtents.height);
            var diffMinX = Mathf.Abs(prefabExtents.minX - hubExtents.minX);
            var diffMinY = Mathf.Abs(prefabExtents.minY - hubExtents.minY);

            // Invalid if difference in minX is not 0 or targetWidth
            // Invalid if difference in minY is not 0 or targetHeight
            evaluation.discard = (diffMinX != 0 && diffMinX != targetWidth) || (diffMinY != 0 && diffMinY != targetHeight);
            if (evaluation.discard) return; // Invalid case - disconnected from hub
            
            // Invalid if the hub's road connection and the prefab both lie beyond the same side of the hub
            var hubRoad = hub.topology.GetRoadConnection();
            Tile.GetCoordinates(hubRoad, out var hubRoadX, out var hubRoadY);
            // Disallows extending the hub toward the side where its road connection sits.
            evaluation.discard = hubRoadX < hubExtents.minX && prefabExtents.minX < hubExtents.minX || 
                                 hubRoadX > hubExtents.maxX && prefabExtents.maxX > hubExtents.maxX || 
                                 hubRoadY < hubExtents.minY && prefabExtents.minY < hubExtents.minY || 
                                 hubRoadY > hubExtents.maxY && prefabExtents.maxY > hubExtents.maxY;
        }
    }
}
