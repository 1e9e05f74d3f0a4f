using UnityEngine;

namespace ProjectAutomata
{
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
