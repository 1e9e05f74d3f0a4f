/*
 * Shows the main-menu welcome popup until HideWelcome stores a flag in PlayerPrefs, which persists
 * across sessions; any nonzero stored value counts as shown.
 */
namespace ProjectAutomata {
    using UnityEngine;

    public class MainMenuPopup : MainMenuPopupController
    {
        const string WAS_SHOWN_KEY = "MAINMENU_WELCOME_SHOWN";

        public bool wasShown
        {
            get => PlayerPrefs.GetInt(WAS_SHOWN_KEY, 0) != 0;
            private set => PlayerPrefs.SetInt(WAS_SHOWN_KEY, value ? 1 : 0);
        }

        public void HideWelcome()
        {
            wasShown = true;
        }

        protected override bool ShouldDisplayPopup()
        {
            return !wasShown;
        }

        protected override void OnPopupDisplayed()
        {
        }
    }
}
