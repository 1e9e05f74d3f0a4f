using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Information about the distance between two positions on the map, passed when evaluating <see cref="SettlementDistanceRestrictionFormula"/> results.
    /// </summary>
    public struct SettlementDistanceRestrictionArguments : IFormulaArgumentsProvider
    {
        public double x0;

        public double x1;

        public double y0;

        public double y1;

        /// <summary>
        /// The constructor takes x0, y0, x1, y1 in that order, which differs from the order the
        /// fields are declared in.
        /// </summary>
        public SettlementDistanceRestrictionArguments(double x0, double y0, double x1, double y1)
        {
            this.x0 = x0;
            this.y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["x0"] = this.x0;
            arguments["y0"] = this.y0;
            arguments["x1"] = this.x1;
            arguments["y1"] = this.y1;
        }
    }
}
