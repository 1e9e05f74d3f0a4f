/*
 * Matches the selection of a building in the construction bar, optionally restricted to one
 * building and to a category. The two filters combine, so setting both requires a building that
 * also passes the category check.
 */
using ProjectAutomata.Events;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Construction Bar Building Select")]
    public class ConstructionBarBuildingSelectCondition : HelpCondition<ConstructionBarBuildingSelectEvent>
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        protected override bool Handle(ConstructionBarBuildingSelectEvent e, IDictionary<string, object> arguments)
        {
            if (building && e.building != building)
            {
                return false;
            }

            // With only the category set, any selected building for which IsInCategory holds
            // passes.
            if (category && !e.building.category.IsInCategory(category))
            {
                return false;
            }

            return true;
        }
    }
}
