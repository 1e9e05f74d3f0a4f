/*
 * Shows the tutorial popup on the main menu until a game has been played, once per minor game
 * version, and keeps the version it last showed in PlayerPrefs. Demo builds show it whatever
 * version is stored.
 */
namespace ProjectAutomata
{
    public class MainMenuTutorialPopup : MainMenuPopupController
    {
        private const string DISPLAYED_IN_VERSION_KEY = "MainMenuTutorialPopup.DISPLAYED_IN_VERSION_KEY";

        private int displayedInVersion 
        {
            get 
            {
                // -1 is returned when nothing is stored. For example, stored 3 with minor 4 shows
                // the popup, and displaying it stores 4.
                return UnityEngine.PlayerPrefs.GetInt(DISPLAYED_IN_VERSION_KEY, -1);
            }
            set 
            {
                UnityEngine.PlayerPrefs.SetInt(DISPLAYED_IN_VERSION_KEY, value);
            }
        }

        private int version
        {
            get 
            {
                return ProjectAutomata.GameVersion.Get().minor;
            }
        }

        protected override bool ShouldDisplayPopup()
        {
            return (this.displayedInVersion != this.version || GameVersion.Get().demo) && !MainMenuPopupController.playedOnce;
        }

        protected override void OnPopupDisplayed()
        {
            this.displayedInVersion = this.version;
        }
    }
}
