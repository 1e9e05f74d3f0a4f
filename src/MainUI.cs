/*
 * Supplies the main HUD with values and actions: visibility flags for panels, help-tip commands
 * and a cached version string. UpdateVersion builds the version string. It is rebuilt when the
 * world becomes ready, and once more when cheat use is first detected. In end-game worlds it
 * carries either a cheat marker or the difficulty score as a percentage.
 */
namespace ProjectAutomata {
    using System;
    using UnityEngine;

    public class MainUI : MonoBehaviour, IWorldReadyListener
    {
        [UnityEngine.Serialization.FormerlySerializedAs("_bugreporterButton")]
        public GameObject bugreporterToggleUiElement;
        
        public GeneralLocalizations localizations;

        public EasyDialog easyDialog;

        private string _versionString;
        private bool _versionStringUsedCheats;

        public string version
        {
            get
            {
                bool usedCheats = ManagerBehaviour<EndGameManager>.instance.usedCheats ||
                    ManagerBehaviour<ScenarioManager>.instance.usedCheats;

                // Cheat use is sticky: the first time it is seen, the cache is dropped so the " -
                // CH" suffix gets added, and the flag is never cleared afterwards.
                if (usedCheats && !_versionStringUsedCheats)
                {
                    _versionStringUsedCheats = true;
                    _versionString = null;
                }

                if (String.IsNullOrEmpty(_versionString))
                    UpdateVersion();

                return _versionString;
            }
        }

        /// <summary>
        /// Without a MainMenu instance, the version is shown by default.
        /// </summary>
        public bool displayVersion => ManagerBehaviour<MainMenu>.instance == null ||
                                      ManagerBehaviour<MainMenu>.instance.displayVersion;
        public bool headquartersPlaced => Player.localPlayer.hq;
        public bool techTreeButtonVisible => ManagerBehaviour<TechTreeManager>.instance.isEnabled;
        public bool isScenarioActive => ManagerBehaviour<ScenarioManager>.instance.isScenarioActive;
        public bool isScenarioEditorActive => ManagerBehaviour<ScenarioManager>.instance.isEditing;
        public bool localPlayerExists => Player.localPlayerExists;
        /// <summary>
        /// The money panel and the time controls both need a placed headquarters and no running
        /// scenario editor.
        /// </summary>
        public bool isMonetPanelVisible => !isScenarioEditorActive && headquartersPlaced;
        public bool areTimeControlsVisible => !isScenarioEditorActive && headquartersPlaced;

        public void ResetHelpTips()
        {
            easyDialog.Open(string.Empty, localizations.ui.resetHelpTooltip, localizations.ui.reset, localizations.ui.cancel, () => ManagerBehaviour<HelpManager>.instance.ResetAll());
        }
        public void ShowLastHelp()
        {
            // Does nothing until the help manager has recorded a last shown info.
            if (ManagerBehaviour<HelpManager>.instance.lastInfo)
                ManagerBehaviour<HelpManager>.instance.Show(ManagerBehaviour<HelpManager>.instance.lastInfo);
        }

        private void UpdateVersion()
        {
            GameVersion gameVersion = GameVersion.Get();
            _versionString = $"{gameVersion}";

            // Outside end-game worlds the version stays bare, with no suffix.
            if (!ManagerBehaviour<GameParametersManager>.instance.world.endGame)
                return;

            if (ManagerBehaviour<EndGameManager>.instance.usedCheats ||
                ManagerBehaviour<ScenarioManager>.instance.usedCheats)
            {
                _versionString += " - CH";
            }
            else
            {
                // The score modifier becomes a percentage with at most one decimal: 1.25 gives " -
                // 125%" and 0.875 gives " - 87.5%".
                float difficulty = ManagerBehaviour<GameParametersManager>.instance.difficulty.scoreModifier * 100f;
                _versionString += $" - {difficulty:0.#}%";
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            bugreporterToggleUiElement.SetActive(GameVersion.Get().bugreporterEnabled);
            UpdateVersion();
        }
    }
}
