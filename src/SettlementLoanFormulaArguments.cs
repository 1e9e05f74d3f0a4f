/*
 * Holds a loan duration and a settlement population, and writes them under the keys "duration" and
 * "population" for formula evaluation.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public struct SettlementLoanFormulaArguments : IFormulaArgumentsProvider
    {
        public double duration;

        public double population;

        public SettlementLoanFormulaArguments(double duration, double population)
        {
            this.duration = duration;
            this.population = population;
        }

        /// <summary>
        /// Existing entries under these keys are overwritten.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["duration"] = duration;
            arguments["population"] = population;
        }
    }
}
