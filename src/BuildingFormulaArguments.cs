using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which perform calculations related to <see cref="ProjectAutomata.Building"/> objects.
    /// </summary>
    /// <seealso cref="MathFormula"/>
    public struct BuildingFormulaArguments : IFormulaArgumentsProvider
    {
        public double buildingCost;

        /// <summary>
        /// Takes a snapshot of the building's base cost at construction time.
        /// </summary>
        public BuildingFormulaArguments(Building building)
        {
            this.buildingCost = building.baseCost;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            // Formulas read this value under the name buildingCost.
            arguments["buildingCost"] = this.buildingCost;
        }
    }
}
