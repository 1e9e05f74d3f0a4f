/*
 * Triggers help when the local player starts research. A non-empty unlocks array limits matches to
 * those unlocks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Research Start")]
	public class ResearchStartCondition : HelpCondition<LocalPlayerResearchStartEvent> {
		[GameDataObjectProperty( typeof( TechTreeUnlock ) )]
		public TechTreeUnlock[] unlocks;
		public bool queuedOnly;

		protected override bool Handle( LocalPlayerResearchStartEvent e, IDictionary<string, object> arguments ) {
			if ( unlocks != null && unlocks.Length > 0 && !unlocks.ArrayContains( e.unlock ) ) return false;
			// With queuedOnly set, events flagged unlockedFromPoints are rejected.
			if ( queuedOnly && e.unlockedFromPoints ) return false;
			return true;
		}
	}
}
