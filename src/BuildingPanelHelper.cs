/*
 * Extension method that opens a building's panel through its OpenBuildingPanelOnClick component.
 * With no module it returns true. Given a module, it returns whether the panel could select that
 * module.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public static class BuildingPanelHelper
	{
		public static bool OpenBuildingPanel(this Building building, BuildingPanelModule module = null)
		{
			OpenBuildingPanelOnClick openPanel = building.GetComponent<OpenBuildingPanelOnClick>();

			openPanel.Open();

			if (!module) return true;

			BuildingPanelViewModel viewModel = openPanel.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
			
			return viewModel.TrySelectModule(module);
		}
	}
}
