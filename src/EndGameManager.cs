/*
 * Ends the game when any loaded end-game condition holds. Awake loads every condition asset, and
 * OnWorldBecameReady enables checking only if the world settings allow an end game and a loaded
 * save has not already ended. Update then polls the conditions once per updateInterval of unscaled
 * time. The first condition that passes opens the end-game panel with that condition, reports the
 * win and final score, sets its stat, and sets the saved ended flag before disabling the
 * component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class EndGameManager : ManagerBehaviour<EndGameManager>, IWorldReadyListener
    {
        [GameDataObjectProperty(typeof(Formula))]
        public Formula scoreFormula;

        // Stats reading is a bit costly
        [UnityEngine.Serialization.FormerlySerializedAs("_updateInterval")]
        public float updateInterval = 1f;
        /// <summary>
        /// Zero lets the first check run on the first Update after the world is ready.
        /// </summary>
        private float _nextCheckTime = 0f;
        /// <summary>
        /// Keeps Update idle until OnWorldBecameReady has run.
        /// </summary>
        private bool _worldReady = false;

        /// <summary>
        /// Saved, so a reloaded game that already ended stays disabled.
        /// </summary>
        [SavegameSerialized]
        private bool _gameEnded;

        [UnityEngine.Serialization.FormerlySerializedAs("_endGamePanelName")]
        public string endGamePanelName = "End Game";

        public bool gameEnded { get { return _gameEnded; } }

        private List<EndGameCondition> _conditions = new List<EndGameCondition>();

        [SavegameSerialized]
        public bool usedCheats;


        /// <summary>
        /// Sums the local player's money balance and its headquarters' total assets, e.g. 1,000
        /// cash plus 4,000 in assets gives 5,000.
        /// </summary>
        public float GetFinalScoreTotalAssets()
        {
            float assets = 0;
            assets += (float)ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.localPlayer.Get<IMoneyAgent>());
            assets += ((Component)Player.localPlayer.hq).GetComponent<Headquarters>().totalAssets;

            return assets;
        }

        /// <summary>
        /// Feeds total assets, the difficulty score modifier and elapsed months into scoreFormula,
        /// then rounds the result to the nearest integer.
        /// </summary>
        public int GetFinalScore()
        {
            EndGameScoreFormulaArguments vars = new EndGameScoreFormulaArguments(
                GetFinalScoreTotalAssets(),
                GameParametersManager.instance.difficulty.scoreModifier,
                TimeManager.instance.today.CountDays() / GameDate.DAYS_IN_A_MONTH
            );

            return Mathf.RoundToInt((float)scoreFormula.Evaluate(vars));
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Disabling stops Update, so conditions are never checked when the world has the end
            // game turned off.
            base.enabled = GameParametersManager.instance.world.endGame;
            if (isLoadedFromSavegame)
                base.enabled &= !_gameEnded;

            _worldReady = true;
        }

        void Awake()
        {
            GameData.instance.GetAssets<EndGameCondition>(_conditions);
        }

        void Update()
        {
            if (!_worldReady)
                return;

            // Unscaled time keeps the check pace independent of game speed.
            if (Time.unscaledTime > _nextCheckTime)
            {
                CheckConditions();
                _nextCheckTime = Time.unscaledTime + updateInterval;
            }
        }

        void CheckConditions()
        {
            // Only the first passing condition ends the game, in the order the list was filled in
            // Awake.
            foreach (var cond in _conditions)
            {
                if (cond.Check())
                {
                    EndGame(cond);
                    break;
                }
            }
        }

        /// <summary>
        /// The UI opens and the win is logged before the flag is set and the component disabled,
        /// which stops any further polling.
        /// </summary>
        void EndGame(EndGameCondition condition)
        {
            OpenUi(condition);
            LogEndGame(condition);

            _gameEnded = true;
            base.enabled = false;
        }

        void OpenUi(EndGameCondition condition)
        {
            var panel = FullscreenPanelManager.instance.GetPanel(endGamePanelName);
            var ui = panel.GetComponent<EndGameUI>();
            ui.condition = condition;

            FullscreenPanelManager.instance.OpenPanel(endGamePanelName);
        }

        void LogEndGame(EndGameCondition condition)
        {
            // Analytics is skipped when no manager exists; the reported year is the current year
            // minus one.
            AnalyticsManager.instance?.PlayerWon((TimeManager.instance.today.Year - 1), GetFinalScore());
            condition.stat?.SetValue(1, true, true);

        }

    }
}
