/*
 * Holds an operator value and a value for formulas evaluated by unlock effect actions, under the
 * keys "operatorValue" and "value".
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments sent when evaluating formulas for actions in <see cref="UnlockEffect"/>s.
    /// </summary>
    public struct UnlockEffectActionFormulaArguments : IFormulaArgumentsProvider
    {
        public double operatorValue;

        public double value;

        public UnlockEffectActionFormulaArguments(double operatorValue, double value)
        {
            this.operatorValue = operatorValue;
            this.value = value;
        }

        /// <summary>
        /// The keys match the field names, and entries already present under them are replaced.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["operatorValue"] = operatorValue;
            arguments["value"] = value;
        }
    }
}
