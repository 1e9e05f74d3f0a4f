/*
 * Colours the exit button from the UI skin at start and, on LoadMainMenu, returns to the main menu
 * and opens its mod manager view.
 */
using RuntimeInspectorNamespace;
using TMPro;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata {
    /// <summary>
    /// Discard changes and exit the runtime modding environment.
    /// </summary>
    public class ExitModdingWindow : MonoBehaviour {
        [SerializeField]
        private string _mainMenuSceneName;
        [SerializeField]
        private SVGImage _buttonImage;
        [SerializeField]
        private TextMeshProUGUI _buttonText;
        [SerializeField]
        private UISkin _uiSkin;

        private void Start() {
            _buttonImage.color = _uiSkin.ButtonBackgroundColor;
            _buttonText.color = _uiSkin.ButtonTextColor;
        }

        public void LoadMainMenu() {
            // The callback receives the main menu and sends it to the mod manager view.
            MainMenu.instance.ReturnToMainMenuImmediately(mainMenu => mainMenu.NavigateTo(MainMenu.ViewId.MOD_MANAGER));
        }
    }
}
