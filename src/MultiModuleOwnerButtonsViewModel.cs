/*
 * Creates one button model per module prefab of the target owner when the panel starts. Each
 * button shows cost, name and icon, reports whether it can be built, and starts placement when
 * pressed. The final entry is flagged so the layout can treat it differently.
 */
using System.Collections.Generic;


namespace ProjectAutomata
{
    public class MultiModuleOwnerButtonsViewModel : BuildingPanelModuleViewModel<MultiModuleOwner>
    {
        public class ModulePrefabViewModel
        {
            public MultiModuleOwnerButtonsViewModel panel;
            public MultiModuleOwner owner;
            public MultiModuleOwner.ModulePrefab prefab;

            public string cost => Currency.ToString(prefab.prefab.GetLocalPlayerCost(), CurrencyFormat.AUTO);
            public string prefabName => prefab.prefab.buildingName;
            public SVGImporter.SVGAsset icon { get; set; }
            /// <summary>
            /// Needs both the owner's own allowance and the prefab being unlocked in the tech tree
            /// of the building's owner.
            /// </summary>
            public bool canBuild => owner.CanBuild(prefab) &&
                owner.building.GetOwner().techTree.IsBuildingUnlocked(prefab.prefab);
            public bool isLast { get; set; }

            public void Build()
            {
                // Starts placing the module, then hides the panel window until build mode is
                // turned off; each link of the window chain may be null.
                owner?.StartBuildNode(prefab);
                panel.buildingPanel
                    ?.window
                    ?.HideTillBuildModeDisabled();
            }
        }

        private readonly List<ModulePrefabViewModel> _modulePrefabs = new List<ModulePrefabViewModel>();

        public List<ModulePrefabViewModel> modulePrefabs => _modulePrefabs;

        /// <summary>
        /// Runs once from Start; UpdateModules appends without clearing, so prefabs added later are
        /// not shown.
        /// </summary>
        private void Start()
        {
            UpdateModules();
        }

        private void UpdateModules()
        {
            if (moduleTarget)
            {
                foreach (var module in moduleTarget.prefabs)
                {
                    modulePrefabs.Add(new ModulePrefabViewModel()
                    {
                        prefab = module,
                        owner = moduleTarget,
                        panel = this,
                        icon = module.prefab.svgIcon
                    });
                }

                // With three prefabs only index 2 gets isLast.
                for (var i = 0; i < modulePrefabs.Count; i++)
                {
                    modulePrefabs[i].isLast = i == modulePrefabs.Count - 1;
                }
            }
        }

    }
}
