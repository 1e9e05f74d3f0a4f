using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate the score received at the end of the game.
    /// </summary>
    public struct EndGameScoreFormulaArguments : IFormulaArgumentsProvider
    {
        public double assets;

        public double difficulty;

        public double months;

        public EndGameScoreFormulaArguments(double assets, double difficulty, double months)
        {
            this.assets = assets;
            this.difficulty = difficulty;
            this.months = months;
        }

        /// <summary>
        /// Provides the three end-of-game inputs under their field names. Existing keys are
        /// overwritten.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["assets"] = assets;
            arguments["difficulty"] = difficulty;
            arguments["months"] = months;
        }
    }
}
