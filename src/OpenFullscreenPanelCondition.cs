/*
 * Triggers help when a fullscreen panel opens. It matches any panel when panelName is empty;
 * otherwise the panel's GameObject name must equal panelName exactly.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Fullscreen Panel" )]
	public class OpenFullscreenPanelCondition : HelpCondition<FullscreenPanelOpenEvent> {
		[NonLocalizedField]
		public string panelName;
		
		protected override bool Handle( FullscreenPanelOpenEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( !string.IsNullOrEmpty( panelName ) && e.panelGameObject.name != panelName ) return false;
			return true;
		}
	}
}
