/*
 * Adds a pollutionThreshold from 0 to 1, default 0.5, for subclasses; its own effect does nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ThresholdBuildingPollutionEffect : BuildingPollutionEffect
    {
        [Range(0, 1)]
        public float pollutionThreshold = 0.5f;

        public override void ApplyPollutionEffect()
        {
            // do nothing
        }
    }
}
