using UnityEngine;

namespace ProjectAutomata
{
	// is responsible to render the module in the BuildingPanel
	public class BuildingPanelModuleViewModel : MonoBehaviour
	{
		private BuildingPanelViewModel _buildingPanel;

		public BuildingPanelViewModel buildingPanel
		{
			get
			{
				// The parent lookup is cached once it finds a panel; a null result is tried again
				// on the next access.
				return this._buildingPanel ?? (this._buildingPanel = GetComponentInParent<BuildingPanelViewModel>());
			}
		}

		/// <summary>
		/// Null when no parent panel has been found.
		/// </summary>
		public Building building => this.buildingPanel?.building;

		public WindowController windowController => this.buildingPanel.windowController;

		public T GetComponentOnBuilding<T>() where T: MonoBehaviour
		{
			return building?.GetComponent<T>();
		}
	}

	// is responsible to render the module in the BuildingPanel
	public class BuildingPanelModuleViewModel<T> : BuildingPanelModuleViewModel where T: MonoBehaviour
	{
		private LazyComponentRef<T> _moduleTarget;

		/// <summary>
		/// Null whenever the panel has no building.
		/// </summary>
		public T moduleTarget => building ? this._moduleTarget.Get(building) : null;
	}
}
