/*
 * Drives the mod manager screen. It mirrors ModLoader's ordered mod list as reused ModViewModels,
 * lets the player reorder and toggle mods, and hides the main navigation while open. Reordering
 * saves positions through ModLoader.SetModOrder. Both reordering and toggling set
 * _restartRequired, so leaving the screen opens a dialog that can restart the executable instead
 * of simply navigating. DependencyViewModel only carries a dependency's display name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = System.Diagnostics.Debug;
using Object = System.Object;

namespace ProjectAutomata {
    // Not a real view model, just an adapter.
    public class DependencyViewModel {
        public DependencyViewModel(string name) {
            this.name = name;
        }

        public DependencyViewModel(ModInstance mod): this(mod.description.name) {
            // no-op
        }

        public string name { get; }
    }

    public class ModManagerViewModel : MonoBehaviour {
        public NavigationMenuUI _mainNavigation;
        
        // State
        private List<ModInstance> _modModels = new List<ModInstance>();
        /// <summary>
        /// Set by reorders and enable toggles. Nothing shown here clears it.
        /// </summary>
        private bool _restartRequired;
        
        // Bindable properties
        private List<ModViewModel> _mods = new List<ModViewModel>();
        public List<ModViewModel> mods => _mods;
        public bool hasAnyMods => mods.Count > 0;
        public ModViewModel selectedMod { get; private set; } = null;
        public bool hasSelectedMod => selectedMod != null;
        
        // Editable properties
        public string assetViewerSceneName = "AssetViewer";

        #region Interactions
        public void ShowDetailsForMod(ModViewModel mod) {
            selectedMod = mod;
        }

        public void HideModDetails() {
            ShowDetailsForMod(null);
        }

        /// <summary>
        /// A moveBy of -1 swaps the mod with the one before it, toward earlier loading.
        /// </summary>
        public void MoveModUp(ModViewModel mod) {
            SwapMods(mod, -1);
            UpdateUI();
        }

        public void MoveModDown(ModViewModel mod) {
            SwapMods(mod, 1);
            UpdateUI();
        }

        public void GoBack() {
            OnLeavingModManager(() => MainMenu.instance.NavigateTo(MainMenu.ViewId.GAME_MODES));
        }
        
        private void OnLeavingModManager(Action callback) {
            if(!_restartRequired) {
                callback();
                return;
            }

            var dialog = MainMenu.instance.dialog;
            var dialogConfig = MainMenu.instance.dialogs.modsChanged;
            // RestartApp and the navigation callback are given to the dialog as its two option
            // actions.
            dialog.Open(dialogConfig.title,
                        dialogConfig.body, 
                        dialogConfig.option1, 
                        dialogConfig.option2,
                        RestartApp, 
                        callback);
        }
        
        private void RestartApp() {
            // Derives the executable path from the data folder path, so "Game/Game_Data" becomes
            // "Game/Game.exe".
            var appPath = Application.dataPath.Replace("_Data", ".exe");
            Process.Start(appPath);
            Application.Quit();
        }
            
        public void LoadAssetViewer() {
            OnLeavingModManager(() => {
                MainMenu.instance.Hide();
                SceneManager.LoadScene(assetViewerSceneName);
            });
        }
        #endregion

        #region Order
        /// <summary>
        /// newIndex must stay inside the list. canMoveUp and canMoveDown are false for the first
        /// and last mods.
        /// </summary>
        private void SwapMods(ModViewModel mod, int moveBy) {
            var modModel = mod.modModel;
            var originalIndex = _modModels.IndexOf(modModel);
            var newIndex = originalIndex + moveBy;
            _modModels[originalIndex] = _modModels[newIndex];
            _modModels[newIndex] = modModel;
            // The whole list is saved, but SetModOrder stores positions only for mods without
            // dependencies.
            ModLoader.instance.SetModOrder(_modModels);
            _restartRequired = true;
        }
        #endregion

        private void UpdateUI() {
            // Rebuilt from ModLoader's ordered list on every update, so the screen shows the order
            // loading would use.
            _modModels.Clear();
            ModLoader.instance.GetAllCurrentMods(preAlloc: _modModels);
            
            for (int i = 0; i < _modModels.Count; i++) {
                var modModel = _modModels[i];
                ModViewModel viewModel;
                // Existing view models are reused by index, and only new ones get the
                // enabledChanged handler, so no handler is added twice.
                if(i < mods.Count) {
                    viewModel = mods[i];
                } else {
                    viewModel = new ModViewModel();
                    viewModel.enabledChanged += OnModEnabledStateChanged;
                    mods.Add(viewModel);
                }
                viewModel.SetModel(modModel);
                // These flags feed canMoveUp and canMoveDown on the view model.
                viewModel.isFirstMod = i == 0;
                viewModel.isLastMod = i == _modModels.Count - 1;
            }
        }

        private void OnModEnabledStateChanged(ModViewModel mod, bool isEnabled) {
            _restartRequired = true;
        }

        private void Awake() {
            // Unity's bool check builds the list only when a loader singleton exists.
            if (ModLoader.instance) UpdateUI();
        }

        private void OnEnable() {
            // Changes of an earlier visit still ask for a restart, as they apply only after one.
            _mainNavigation.gameObject.SetActive(false);
        }

        private void OnDisable() {
            // Restores the main navigation that OnEnable hid.
            _mainNavigation.gameObject.SetActive(true);
        }
    }
}
