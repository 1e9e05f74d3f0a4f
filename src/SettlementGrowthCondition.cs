/*
 * Triggers help when a settlement starts an advancement stage, and only in regions whose permit is
 * taken.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Settlement Advancement" )]
	public class SettlementGrowthCondition : HelpCondition<SettlementAdvancementStageStartEvent> {
		public bool startedOnly;
		public bool playerOwnedRegion;

		protected override bool Handle( SettlementAdvancementStageStartEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			// With startedOnly set, events whose started flag is false are rejected.
			if ( startedOnly && !e.started ) return false;

			// With playerOwnedRegion set, the local player must also own the region's permit.
			if ( playerOwnedRegion && !PermitManager.instance.OwnsPermitForRegion( Player.localPlayer, e.settlement.region ) ) return false; 
			return PermitManager.instance.IsPermitTaken( e.settlement.region );
		}
	}
}
