/*
 * Presents one ModInstance to the mod manager UI. Text comes from its ModDesc, the resolved
 * dependencies are wrapped for display, and enable or disable requests go through ModLoader before
 * enabledChanged is raised.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ProjectAutomata {
    public class ModViewModel {
        public ModInstance modModel { get; private set; }
        public bool isFirstMod { get; set; }
        public bool isLastMod { get; set; }
        
        public string name => desc.name;
        public string description => desc.description;

        public string version => desc.versionString;

        public List<DependencyViewModel> dependencies => _dependencies;
        public bool hasDependencies => dependencies.Count > 0;

        /// <summary>
        /// Always true.
        /// </summary>
        public bool isCompatibleWithGameVersion => true;
        public bool isEnabled => modModel.isEnabled;
        /// <summary>
        /// Mods with resolved dependencies cannot move, matching SetModOrder, which does not save
        /// their position.
        /// </summary>
        public bool canMoveUp => !hasDependencies && !isFirstMod;
        public bool canMoveDown => !hasDependencies && !isLastMod;

        public event Action<ModViewModel, bool> enabledChanged;

        /// <summary>
        /// The dependency list is reused, so it is cleared and refilled from the model's resolved
        /// dependencies, not its declared names.
        /// </summary>
        public void SetModel(ModInstance modModel) {
            this.modModel = modModel;
            dependencies.Clear();
            foreach (var mod in this.modModel.dependencies) {
                dependencies.Add(new DependencyViewModel(mod));
            }
        }

        public void SetEnabledState(bool enabled) {
            if (enabled) {
                ModLoader.instance.EnableMod(modModel);
            } else {
                ModLoader.instance.DisableMod(modModel);
            }
            // Raised after the change is stored, for both enabling and disabling.
            enabledChanged?.Invoke(this, enabled);
        }

        public void ToggleEnabledState() {
            // Flips the model's current flag, which DisableMod and EnableMod update at once.
            SetEnabledState(!modModel.isEnabled);
        }
        
        private List<DependencyViewModel> _dependencies = new List<DependencyViewModel>();
        private ModDesc desc => modModel.description;
    }
}
