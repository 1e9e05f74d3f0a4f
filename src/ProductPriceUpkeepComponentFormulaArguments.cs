using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate the upkeep component of <see cref="ProductDefinition"/> prices.
    /// </summary>
    public struct ProductPriceUpkeepComponentFormulaArguments : IFormulaArgumentsProvider
    {
        public float hubUpkeep;
        public float moduleUpkeep;

        public ProductPriceUpkeepComponentFormulaArguments(float hubUpkeep, float moduleUpkeep)
        {
            this.hubUpkeep = hubUpkeep;
            this.moduleUpkeep = moduleUpkeep;
        }

        /// <summary>
        /// Gives the formula the hub and module upkeep parts separately, under their field names.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["hubUpkeep"] = hubUpkeep;
            arguments["moduleUpkeep"] = moduleUpkeep;
        }
    }
}
