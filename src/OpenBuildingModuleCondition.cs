/*
 * Matches building panel modules opened by the user. Optional filters are the module asset, module
 * name, building prefab, building category and settlement contract; each filter left unset is
 * skipped.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Building Module" )]
	public class OpenBuildingModuleCondition : HelpCondition<BuildingModuleOpenEvent> {
		[NonLocalizedField, GameDataObjectProperty( typeof( BuildingPanelModule ) )]
		public BuildingPanelModule module;

		[NonLocalizedField]
		public string name;

		[GameDataObjectProperty( typeof( Building ) )]
		public Building building;

		[GameDataObjectProperty( typeof( DataCategory ), "buildingCategories" )]
		public DataCategory category;

		public bool hasContract;
		public bool canBuy;

		protected override bool Handle( BuildingModuleOpenEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			// Events not flagged userSelected never match, whatever the filters say.
			if ( !e.userSelected ) return false;

			if ( module && e.module != module ) return false;
			// An empty name turns this check off; otherwise the opened module's object name must
			// equal it exactly.
			if ( !string.IsNullOrEmpty( name ) && e.module.name != name ) return false;
			if ( building && e.buildingPanel.building.prefab != building ) return false;
			if ( category && !e.buildingPanel.building.category.IsInCategory( category ) ) return false;

			// With hasContract set, the building's settlement must report a contract.
			if ( hasContract && !e.buildingPanel.building.settlement.contracts.hasContract ) return false;

			return true;
		}
	}
}
