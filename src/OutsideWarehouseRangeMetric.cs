/*
 * Discards a placement when any tile it covers lies within range of a warehouse in the industrial
 * or rural zone of its region. If the owner has no zone manager, or its zones for that region are
 * not ready, the placement is kept with score 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Outside Warehouse Range")]
    public class OutsideWarehouseRangeMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation.score = 1f;
            evaluation.discard = false;

            var actor = owner.Get<AiPlayerZoneManager>();
            if (actor == null) return;
            
            var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(placement.tile);
            if (!actor.TryGetZonesIfReady(region, out var zones)) return;
            
            evaluation.discard = !EvaluateZone(zones.industrialZone, affectedTiles) || 
                                 !EvaluateZone(zones.ruralZone, affectedTiles);
        }

        /// <summary>
        /// Returns false at the first covered tile in any warehouse's range; no warehouses or no
        /// tiles gives true.
        /// </summary>
        bool EvaluateZone(RegionZone zone, List<int> affectedTiles)
        {
            foreach (var warehouse in zone.warehouses)
            {
                foreach (var tile in affectedTiles)
                {
                    if (warehouse.IsWithinRange(tile)) return false;
                }
            }
            
            return true;
        }
    }
}
