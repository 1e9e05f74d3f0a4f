/*
 * Supplies the values and button actions for the end-game panel. EndGameManager assigns condition
 * before opening the panel, and the properties read score, assets, elapsed time and the cheat flag
 * from the managers on every access. Buttons open share links, close the panel to keep playing, or
 * return to the main menu.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class EndGameUI : MonoBehaviour
    {
        [SerializeField]
        private string _cheatMessage;

        [SerializeField]
        private string _twitterUrlFormat;
        [SerializeField]
        private string _discordUrl;

        public EndGameCondition condition { get; set; }

        public string totalAssets
        {
            get
            {
                return ManagerBehaviour<EndGameManager>.instance.GetFinalScoreTotalAssets().ToString("N0");
            }
        }

        /// <summary>
        /// Subtracts one so the count starts from zero, e.g. calendar year 3 shows 2.
        /// </summary>
        public int years
        {
            get
            {
                return ManagerBehaviour<TimeManager>.instance.year - 1;
            }
        }

        public int months
        {
            get
            {
                return ManagerBehaviour<TimeManager>.instance.month - 1;
            }
        }

        /// <summary>
        /// Shows the modifier as a signed percentage with at most one decimal: 0.25 gives +25,
        /// -0.125 gives -12.5, and 0 gives +0.
        /// </summary>
        public string scoreModifier
        {
            get
            {
                return (100f * ManagerBehaviour<GameParametersManager>.instance.difficulty.scoreModifier)
                    .ToString("+0.#;-0.#;+0");
            }
        }

        /// <summary>
        /// Recomputed from EndGameManager on every read; scoreString adds group separators.
        /// </summary>
        public int score {
            get {
                return ManagerBehaviour<EndGameManager>.instance.GetFinalScore();
            }
        }
        public string scoreString {
            get {
                return score.ToString("N0");
            }
        }

        /// <summary>
        /// Relies on condition, which EndGameManager sets before opening the panel.
        /// </summary>
        public string description
        {
            get
            {
                return condition.GetDescription();
            }
        }

        public bool cheated
        {
            get
            {
                return ManagerBehaviour<EndGameManager>.instance.usedCheats;
            }
        }

        /// <summary>
        /// Puts the score into the format's {0}; when formatting throws, the raw format string is
        /// used instead, and a null or empty result opens nothing.
        /// </summary>
        public void OpenTwitter()
        {
            string link;

            try {
                link = string.Format(_twitterUrlFormat, score);
            } catch {
                link = _twitterUrlFormat;
            }

            if (string.IsNullOrEmpty(link))
                return;

            Application.OpenURL(link);
        }

        public void OpenDiscord()
        {
            if (string.IsNullOrEmpty(_discordUrl))
                return;

            Application.OpenURL(_discordUrl);
        }

        /// <summary>
        /// Only closes the panel; EndGameManager stays disabled, so no further end check runs.
        /// </summary>
        public void KeepPlaying()
        {
            FullscreenPanelManager.instance.ClosePanel();
        }

        public void ReturnToMainMenu()
        {
            MainMenu.instance.ReturnToMainMenuImmediately(null);
        }
    }
}
