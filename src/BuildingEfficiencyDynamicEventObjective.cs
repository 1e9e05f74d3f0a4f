/*
 * Defines an objective that asks the player to move a building's efficiency to a configured
 * target. The target is either an exact value or a signed change from a starting value.
 * TargetFullfilled compares a BuildingEfficiency's current value against that target. Description
 * fills the description text with the event region's settlement name and the building chosen by
 * the event's building-efficiency checker. possiblePrefabs lists the candidate buildings, and
 * DynamicWorldEventsTrigger uses it to check that the actor owns at least one of them.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Project Automata/Building Efficiency World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class BuildingEfficiencyDynamicEventObjective : DynamicEventObjective
    {
        [System.Serializable]
        public class ObjectiveBuildingTarget
        {
            public string name;
            public WorldEventBuildingFilter buildingFilter;
        }

        [System.Serializable]
        public class ObjectiveEfficiencyTarget
        {
            public enum EfficiencyTargetType
            {
                ABSOLUTE, 
                RELATIVE
            }

            public float target;
            public EfficiencyTargetType targetType;
        }

        [GameDataObjectProperty(typeof(Building))]
        public Building[] possiblePrefabs;

        [TextArea]
        public string descriptionText;

        /// <summary>
        /// These are literal tokens that String.Replace swaps out, not format specifiers.
        /// </summary>
        private const string SETTLEMENT_FORMAT_PARAM = "%s";
        private const string BUILDINGS_FORMAT_PARAM = "%b";

        public ObjectiveEfficiencyTarget efficiencyTarget;

        /// <summary>
        /// ABSOLUTE passes only when the current efficiency is approximately equal to the target.
        /// RELATIVE needs the change to be at least as large as the target and in the same
        /// direction. For example, with original 1.0 and target -0.2, an efficiency of 0.75 gives
        /// dif -0.25 and passes, while 1.3 gives dif +0.3 and fails on the sign. Any other target
        /// type returns false.
        /// </summary>
        public bool TargetFullfilled(BuildingEfficiency buildingEfficiency, float originalEfficiency)
        {
            if (efficiencyTarget.targetType == ObjectiveEfficiencyTarget.EfficiencyTargetType.ABSOLUTE)
            {
                return Mathf.Approximately(buildingEfficiency.efficiency, efficiencyTarget.target);
            }
            else if (efficiencyTarget.targetType == ObjectiveEfficiencyTarget.EfficiencyTargetType.RELATIVE)
            {
                var dif = buildingEfficiency.efficiency - originalEfficiency;
                
                return Mathf.Abs(dif) >= Mathf.Abs(efficiencyTarget.target) &&
                    Mathf.Sign(dif) == Mathf.Sign(efficiencyTarget.target);
            }

            return false;
        }

        public override string Description(DynamicWorldEvent dynamicEvent)
        {
            // The event's checker must be a WorldEventObjectiveCheckerBuildingEfficiency.
            // Otherwise the as-cast yields null and the SelectedPrefab call below throws.
            var objectiveChecker = (dynamicEvent.objectiveChecker as WorldEventObjectiveCheckerBuildingEfficiency);

            return descriptionText
                .Replace(SETTLEMENT_FORMAT_PARAM, dynamicEvent.region.settlement.settlementName)
                .Replace(BUILDINGS_FORMAT_PARAM, objectiveChecker.SelectedPrefab(dynamicEvent).buildingName);
        }
    }
}
