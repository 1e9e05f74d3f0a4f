/*
 * Adds one filter to the building-module condition. After every base filter passes,
 * efficiencyUnlocks can also require that the local player has researched at least one of the
 * building's efficiency unlocks.
 */
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Building Module After Unlock" )]
	public class OpenBuildingModuleAfterUnlock : OpenBuildingModuleCondition {

		public bool efficiencyUnlocks;

		protected override bool Handle( BuildingModuleOpenEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( !base.Handle( e, arguments ) ) return false;

			if ( efficiencyUnlocks ) {
				BuildingEfficiency efficiency = e.buildingPanel.building.GetComponent<BuildingEfficiency>();
				if ( !efficiency ) return false;

				// All is true on an empty list, so a building with no efficiency unlocks never
				// matches.
				if ( efficiency.unlocks.All( u => !Player.localPlayer.techTree.IsUnlocked( u ) ) ) return false;
			}

			return true;
		}
	}
}
