/*
 * Triggers help on every toggle-dispatch event it receives; Handle applies no filter and adds no
 * arguments.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Toggle Dispatch" )]
	public class ToggleDispatchCondition : HelpCondition<ToggleDispatchEvent> {
		protected override bool Handle( ToggleDispatchEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			return true;
		}
	}
}
