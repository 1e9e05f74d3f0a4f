/*
 * Supplies a factory building's panel with its recipe progress and a pollution label. The label is
 * one of five designer-set strings chosen from the building's polluter component. Pollution only
 * counts while IsStateFlagSet accepts the combined UserEnabled, RequirementsMet and IsWorking
 * flags; otherwise the label is the "none" text.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    [LocalizedType]
    public class FactoryUIView : RecipeUserUIView
    {
        public Factory factory =>
            recipeUser as Factory;

        private LazyComponentRef<PolluterBuilding> _polluter;

        public float currentProgress
        {
            get
            {
                if (!factory)
                    return 0;

                return factory.currentProgress;
            }
        }

        [Header("Pollution levels text")]
        public string pollutionLevelNone;
        public string pollutionLevelLow;
        public string pollutionLevelMedium;
        public string pollutionLevelHigh;
        public string pollutionLevelVeryHigh;

        public string pollutionGeneratedLevel
        {
            get
            {
                var pollution = 0f;

                if (building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled |
                    BuildingStateFlags.RequirementsMet |
                    BuildingStateFlags.IsWorking))
                {
                    // The local shadows the field; the polluter component is looked up lazily from
                    // the building, and a missing one counts as zero pollution.
                    var _polluter = this._polluter.Get(building);
                    pollution = _polluter?.pollutionAmount ?? 0;
                }

                // Comparisons are strict, so 0.07 gives Medium, exactly 0.1 gives High, and zero
                // or negative gives None.
                if (pollution > 0.1f)
                    return pollutionLevelVeryHigh;
                else if (pollution > 0.08f)
                    return pollutionLevelHigh;
                else if (pollution > 0.065f)
                    return pollutionLevelMedium;
                else if (pollution > 0f)
                    return pollutionLevelLow;

                return pollutionLevelNone;
            }
        }
    }
}
