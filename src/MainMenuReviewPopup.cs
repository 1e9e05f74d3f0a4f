/*
 * Shows a review-request popup on the main menu once recorded playtime reaches requiredPlayHours.
 * A PlayerPrefs flag hides it for good, and a static flag limits it to one display per run.
 * ShouldDisplayPopup checks both flags, and base.Awake consults it before the component is
 * disabled for players who opted out.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MainMenuReviewPopup : MainMenuPopupController
    {
        private const string NEVER_SHOW_KEY = "ReviewNeverShow";

        [UnityEngine.SerializeField]
        [UnityEngine.Header("Review Popup Config")]
        private float requiredPlayHours;

        private static bool popupDisplayed = false;

        public bool neverShowAgain
        {
            get 
            {
                return PlayerPrefs.GetInt(NEVER_SHOW_KEY, 0) > 0;
            }
            set 
            {
                PlayerPrefs.SetInt(NEVER_SHOW_KEY, value ? 1 : 0);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (this.neverShowAgain) 
            {
                this.enabled = false;
                return;
            }
        }

        protected override void OnPopupDisplayed()
        {
            MainMenuReviewPopup.popupDisplayed = true;
        }

        protected override bool ShouldDisplayPopup()
        {
            var playtime = ManagerBehaviour<PlaytimeRecorder>.instance.totalPlaytime;
            var playHours = playtime.TotalHours;
            // Example: 2.5 recorded hours with requiredPlayHours 2 shows the popup unless either
            // flag is set.
            var shouldPopup = !this.neverShowAgain && !MainMenuReviewPopup.popupDisplayed && playHours >= this.requiredPlayHours;

            return shouldPopup;
        }
    }
}
