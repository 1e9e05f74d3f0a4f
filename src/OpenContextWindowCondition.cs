/*
 * Triggers help when a context window opens. With no filter set it matches any window and adds no
 * arguments; any filter requires the window to carry a BuildingPanelViewModel.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Context Window" )]
	public class OpenContextWindowCondition : HelpCondition<ContextUIOpenEvent> {
		[GameDataObjectProperty( typeof( Building ) )]
		public Building building;

		[GameDataObjectProperty( typeof( DataCategory ), "buildingCategories" )]
		public DataCategory category;

		public bool playerControlledOnly;

		protected override bool Handle( ContextUIOpenEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( building || category || playerControlledOnly ) {
				BuildingPanelViewModel bpvm = e.ui.GetComponent<BuildingPanelViewModel>();

				if ( !bpvm ) return false;

				if ( building && bpvm.building.prefab != building ) return false;
				if ( category && !bpvm.building.category.IsInCategory( category ) ) return false;
				if ( playerControlledOnly && bpvm.building.buildingOwner != Player.localPlayer ) return false;

				// The building argument comes from the Building component on the window's context
				// object, not from the view model used for the filters.
				arguments.Add( "building", e.ui.context.GetComponent<Building>().buildingName );
			}

			return true;
		}
	}
}
