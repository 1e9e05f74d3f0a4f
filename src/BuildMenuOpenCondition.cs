/*
 * Matches build-menu-open events against optional filters: a command list, a building category and
 * an all-locked flag. Each filter rejects by returning false, so an event matches only when every
 * configured filter passes. A filter left unset is skipped.
 */
using ProjectAutomata.Events;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Build Menu Open")]
    public class BuildMenuOpenCondition : HelpCondition<BuildMenuOpenEvent>
    {
        [GameDataObjectProperty(typeof(ConstructionBarCommand))]
        public ConstructionBarCommand[] commands;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory buildingCategory;
        public bool allLocked;

        protected override bool Handle(BuildMenuOpenEvent e, System.Collections.Generic.IDictionary<string, object> arguments)
        {
            // A null or empty command list accepts any command.
            if(this.commands != null && this.commands.Length > 0 && !this.commands.Contains(e.command))
            {
                return false;
            }

            // Rejects only when no building in the event is in the category. With an empty
            // building list, All is true, so a set category rejects the event.
            if(buildingCategory && e.buildings.All(b => !b.building.category.IsInCategory(buildingCategory)))
            {
                return false;
            }

            if(this.allLocked)
            {
                // An empty building list passes this check.
                if (e.buildings.Any(b => !b.isLocked)) return false;
            }

            return true;
        }
    }
}
