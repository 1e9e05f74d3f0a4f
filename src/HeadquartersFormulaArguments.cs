/*
 * Holds a headquarters tier and type as doubles and writes them under the keys "tier" and "type"
 * for formula evaluation.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate <see cref="Headquarters"/>-specific values.
    /// </summary>
    public struct HeadquartersFormulaArguments : IFormulaArgumentsProvider
    {
        public double tier;

        public double type;

        /// <summary>
        /// Both values are stored as given, with no range check.
        /// </summary>
        public HeadquartersFormulaArguments(double tier, double type)
        {
            this.tier = tier;
            this.type = type;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["tier"] = tier;
            arguments["type"] = type;
        }
    }
}
