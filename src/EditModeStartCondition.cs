/*
 * Matches the start of an edit mode using two independent optional filter groups. A building or
 * category filter requires a building-placement mode, and a terraforming filter requires a
 * terraforming mode with the configured sub-mode. With no filter set, any edit-mode start matches.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Edit Mode Start")]
    public class EditModeStartCondition : HelpCondition<EditModeStartEvent>
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;
        public bool isTerraforming;
        public TerraformingMode terraformingMode;

        protected override bool Handle(EditModeStartEvent e, System.Collections.Generic.IDictionary<string, object> arguments)
        {
            // Setting either field forces the mode check, so a non-building mode fails even when
            // only the category is set.
            if(building || category)
            {
                var buildMode = e.editMode as BuildBuildingMode;
                if (!buildMode) return false;

                if (building && buildMode.currentPrefab != building)
                {
                    return false;
                }

                if (category && !buildMode.currentPrefab.category.IsInCategory(category))
                {
                    return false;
                }
            }

            if(isTerraforming)
            {
                // This local shadows the field of the same name; the comparison below reads the
                // field through this.
                var terraformingMode = e.editMode as TerraformingEditMode;
                if (!terraformingMode) return false;

                if(terraformingMode.mode != this.terraformingMode)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
