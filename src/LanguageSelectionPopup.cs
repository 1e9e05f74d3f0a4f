/*
 * Shows the language popup until a choice is remembered, storing the flag in PlayerPrefs as 1 or
 * 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    public class LanguageSelectionPopup : MainMenuPopupController
    {
        private const string LANGUAGE_WAS_SELECTED_KEY = "LANGUAGE_WAS_SELECTED_KEY";

        public bool languageWasSelected
        {
            // A missing key reads as 0, so on a first run the flag is false and the popup is
            // displayed.
            get => PlayerPrefs.GetInt(LANGUAGE_WAS_SELECTED_KEY, 0) != 0;

            private set => PlayerPrefs.SetInt(LANGUAGE_WAS_SELECTED_KEY, value ? 1 : 0);
        }

        public void RememberLanguageWasSelected()
        {
            languageWasSelected = true;
        }

        protected override bool ShouldDisplayPopup()
        {
            return !languageWasSelected;
        }

        protected override void OnPopupDisplayed() { }
    }
}
