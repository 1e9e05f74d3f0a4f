/*
 * Triggers help when a tech tree unlock is selected. A non-empty unlocks array limits which
 * selections count.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Unlock Select" )]
	public class UnlockSelectCondition : HelpCondition<UnlockSelectEvent> {
		[GameDataObjectProperty( typeof( TechTreeUnlock ) )]
		public TechTreeUnlock[] unlocks;
		public bool lockedOnly;
		
		protected override bool Handle( UnlockSelectEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( unlocks != null && unlocks.Length > 0 && !unlocks.ArrayContains( e.unlock )) return false;
			// With lockedOnly set, unlocks the local player has already researched are ignored.
			if ( lockedOnly && Player.localPlayer.techTree.IsUnlocked( e.unlock ) ) return false;
			return true;
		}
	}
}
