/*
 * Triggers help when a residential building dies, but only in a region whose permit is taken.
 * humanOwnedRegionOnly instead requires the local player to own that region's permit.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Residential Death" )]
	public class ResidentialDeathCondition : HelpCondition<ResidentialBuildingDeathEvent> {
		public bool humanOwnedRegionOnly;

		protected override bool Handle( ResidentialBuildingDeathEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( humanOwnedRegionOnly ) return PermitManager.instance.OwnsPermitForRegion( Player.localPlayer, e.building.region );
			else return PermitManager.instance.IsPermitTaken( e.building.region );
		}
	}
}
