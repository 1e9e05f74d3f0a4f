/*
 * Lowers a harvester's efficiency by a fixed step for each affected tile whose pollution is above
 * the threshold, stopping once efficiency reaches zero or less. At zero, a working harvester has
 * its progress reset, and a critical pollution event is dispatched for its owner.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class HarvesterPollutionEffect : ThresholdBuildingPollutionEffect
    {
        LazyComponentRef<Harvester> _harvester;
        [Range(0f, 1f)]
        public float pollutionEfficiencyReduction = 0f;
        public Harvester harvester => _harvester.Get(building);
        public bool isPolluted { get; private set; } = false;

        public override void ApplyPollutionEffect()
        {
            var pmIns = ManagerBehaviour<PollutionManager>.instance;
            float efficiency = 1f;
            foreach (var coordinate in _affectedCoords)
            {
                if (pmIns.GetPollution(coordinate.x, coordinate.y) > pollutionThreshold)
                {
                    // With a reduction of 0.25, two polluted tiles give 0.5 and four give 0. With
                    // 0.3, the fourth polluted tile brings efficiency to -0.2, and the loop then
                    // stops.
                    efficiency -= pollutionEfficiencyReduction;
                }

                if (efficiency <= 0)
                {
                    break;
                }
            }

            isPolluted = Mathf.Approximately(efficiency, 0);
            harvester.efficiency = efficiency;

            if (Mathf.Approximately(harvester.efficiency, 0))
            {
                if (harvester.isWorking)
                {
                    harvester.currentProgress = 0;
                    ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new Events.PollutionEfficiencyCriticalEvent(harvester.building.GetOwner()));
                }
            }
        }
    }
}
