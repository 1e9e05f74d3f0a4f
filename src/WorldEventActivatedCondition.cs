/*
 * Triggers help when a world event activates. With worldEventData set, only activations whose
 * event data is that asset match; left empty, any activation matches.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/World Event Activated")]
	public class WorldEventActivatedCondition : HelpCondition<WorldEventActivatedEvent> {
		[GameDataObjectProperty( typeof( StaticWorldEventData ) )]
		public StaticWorldEventData worldEventData;

		protected override bool Handle( WorldEventActivatedEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( worldEventData && worldEventData != e.activatedEvent.data ) return false;
			return true;
		}
	}
}
