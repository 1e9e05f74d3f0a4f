/*
 * Triggers help when a state category is selected. With category set, the selection must fall
 * within it according to IsInCategory; left unset, every selection matches.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/State Category Select" )]
	public class StateCategorySelectCondition : HelpCondition<StateCategorySelectEvent> {
		[GameDataObjectProperty( typeof( DataCategory ), "productCategories" )]
		public DataCategory category;

		protected override bool Handle( StateCategorySelectEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( category && !e.category.IsInCategory( category ) ) return false;

			return true;
		}
	}
}
