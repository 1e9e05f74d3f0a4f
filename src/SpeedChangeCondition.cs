/*
 * Triggers help when the game speed changes, but only for changes flagged as made by the user.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Speed Change")]
	public class SpeedChangeCondition : HelpCondition<SpeedChangeEvent> {
		protected override bool Handle( SpeedChangeEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( !e.userChanged ) return false;

			return true;
		}
	}
}
