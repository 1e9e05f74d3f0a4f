/*
 * Triggers help when the world becomes ready, optionally only for new worlds or only for loaded
 * saves. Setting both flags means it never matches.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/World Ready" )]
	public class WorldReadyCondition : HelpCondition<WorldReadyEvent> {
		public bool onlyOnCreation;
		public bool onlyOnLoading;
		
		protected override bool Handle( WorldReadyEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( onlyOnCreation && e.isLoadedFromSavegame ) return false;
			if ( onlyOnLoading && !e.isLoadedFromSavegame ) return false;
			return true;
		}
	}
}
