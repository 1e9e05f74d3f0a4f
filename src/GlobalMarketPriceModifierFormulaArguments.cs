/*
 * Holds market demand figures for the global price modifier formula and adds one derived argument
 * to them.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate the global market modifier of products.
    /// </summary>
    public struct GlobalMarketPriceModifierFormulaArguments : IFormulaArgumentsProvider
    {
        public double demand;

        public double sold;

        public double stored;
        public GlobalMarketPriceModifierFormulaArguments(double demand, double sold, double stored)
        {
            this.demand = demand;
            this.sold = sold;
            this.stored = stored;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["demand"] = this.demand;
            arguments["sold"] = this.sold;
            arguments["stored"] = this.stored;
            // net is computed here rather than stored. For example, demand 10, sold 3 and stored 2
            // give net 5, and net becomes negative when sold plus stored exceeds demand.
            arguments["net"] = this.demand - this.sold - this.stored;
        }
    }
}
