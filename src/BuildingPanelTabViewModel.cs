using UnityEngine;

namespace ProjectAutomata
{
	// ViewModel used as template for the Module Tab bar
	public class BuildingPanelTabViewModel
	{
		/// <summary>
		/// Name and icon are read from the module on each access, so edits to the module show up
		/// here.
		/// </summary>
		public BuildingPanelTabViewModel(BuildingPanelModule module)
		{
			this.module = module;
		}

		public BuildingPanelModule module { get; }

		public string name => this.module.moduleName;

		public SVGImporter.SVGAsset icon => this.module.icon;

		public bool selected { get; set; }
	}
}
