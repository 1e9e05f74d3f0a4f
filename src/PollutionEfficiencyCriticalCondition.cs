/*
 * Triggers help when pollution pushes efficiency to critical. With humanOnly set, only events
 * whose actor is the local player match; otherwise events for any actor match.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Pollution Efficiency Critical" )]
	public class PollutionEfficiencyCriticalCondition : HelpCondition<PollutionEfficiencyCriticalEvent> {
		public bool humanOnly;

		protected override bool Handle( PollutionEfficiencyCriticalEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( humanOnly && e.actor != Player.localPlayer ) return false;

			return true;
		}
	}
}
