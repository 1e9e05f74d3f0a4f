/*
 * Triggers help when a UI window opens. An empty windowName matches every window; otherwise the
 * window controller's object name must match exactly.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Window" )]
	public class OpenWindowCondition : HelpCondition<UIOpenedEvent> {
		[NonLocalizedField]
		public string windowName;
		
		protected override bool Handle( UIOpenedEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( !string.IsNullOrEmpty( windowName ) && e.windowController.name != windowName ) return false;
			return true;
		}
	}
}
