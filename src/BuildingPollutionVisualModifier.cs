/*
 * An asset-based visual change that is applied to a building and later undone by Reset.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class BuildingPollutionVisualModifier : ScriptableObject
    {
        public float pollutionThreshold;

        public abstract void Apply(Building building);

        public abstract void Reset(Building building);
    }
}
