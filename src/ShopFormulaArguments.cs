/*
 * Holds seven shop and production figures for formulas that compute a shop's per-tick global
 * market modifier, and copies them into the named-argument dictionary.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas calculating shop global market modifiers per tick.
    /// </summary>
    public struct ShopFormulaArguments : IFormulaArgumentsProvider
    {
        public double consumeInterval;

        public double difficulty;

        public double population;

        public double producedAmount;

        public double shopModifier;

        public double tierValue;

        public double timeToProduce;

        /// <summary>
        /// The values are stored unchanged. Range checks, such as for zero intervals or zero
        /// production times, are not made here and are left to whatever the formula does with them.
        /// </summary>
        public ShopFormulaArguments(double consumeInterval, double difficulty, double population, double producedAmount, double shopModifier, double tierValue, double timeToProduce)
        {
            this.consumeInterval = consumeInterval;
            this.difficulty = difficulty;
            this.population = population;
            this.producedAmount = producedAmount;
            this.shopModifier = shopModifier;
            this.tierValue = tierValue;
            this.timeToProduce = timeToProduce;
        }

        /// <summary>
        /// Each key matches its field name exactly. A formula that names any other key will not
        /// find it among these arguments, and entries already present under these keys are
        /// replaced.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["consumeInterval"] = consumeInterval;
            arguments["difficulty"] = difficulty;
            arguments["population"] = population;
            arguments["producedAmount"] = producedAmount;
            arguments["shopModifier"] = shopModifier;
            arguments["tierValue"] = tierValue;
            arguments["timeToProduce"] = timeToProduce;
        }
    }
}
