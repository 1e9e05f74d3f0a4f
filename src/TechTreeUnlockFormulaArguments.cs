/*
 * Holds the efficiency and tier that tech-tree unlock cost formulas read, under the keys
 * "efficiency" and "tier".
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas calculating <see cref="TechTreeUnlock"/> costs.
    /// </summary>
    public struct TechTreeUnlockFormulaArguments : IFormulaArgumentsProvider
    {
        public double efficiency;

        public double tier;

        /// <summary>
        /// The tier is copied when the struct is built, so a later change to the unlock's tier is
        /// not seen. The float efficiency is widened to double.
        /// </summary>
        public TechTreeUnlockFormulaArguments(TechTreeUnlock unlock, float efficiency)
        {
            this.efficiency = efficiency;
            this.tier = unlock.tier;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["efficiency"] = efficiency;
            arguments["tier"] = tier;
        }
    }
}
