/*
 * Matches a performed game action only when it is a building placement. The placement can then be
 * narrowed to one building prefab and to a category, and a filter left unset accepts any
 * placement.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Building Placed")]
    public class BuildingPlacedCondition : HelpCondition<GameActionPerformedEvent>
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        protected override bool Handle(GameActionPerformedEvent e, System.Collections.Generic.IDictionary<string, object> arguments)
        {
            // Every other action type fails here, before the placed building is read.
            if(!(e.action is BuildingPlacedGameAction action))
            {
                return false;
            }

            if(building && action.building.prefab != building)
            {
                return false;
            }

            // This check also runs when a prefab was set, so both filters must agree.
            if(category && !action.building.category.IsInCategory(category))
            {
                return false;
            }

            return true;
        }
    }
}
