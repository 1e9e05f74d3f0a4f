/*
 * Shows the main-menu demo popup only in demo builds, after a game has been played, and at most
 * once per run.
 */
using UnityEngine;

namespace ProjectAutomata 
{
    public class MainMenuDemoPopup : MainMenuPopupController 
    {
        private static bool displayedOnce { get; set; }

        protected override bool ShouldDisplayPopup()
        {
            return GameVersion.Get().demo && MainMenuPopupController.playedOnce && !displayedOnce;
        }

        protected override void OnPopupDisplayed()
        {
            displayedOnce = true;
        }
    }
}
