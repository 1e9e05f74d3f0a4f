/*
 * Holds five numeric inputs for dispatch cost formulas and copies them into a named-argument
 * dictionary for evaluation.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate the specical cost of dispatches.
    /// </summary>
    public struct DispatchCostFormulaArguments : IFormulaArgumentsProvider
    {
        public double actions;

        public double difficulty;

        public double @event;

        public double stops;

        public double tiles;

        public DispatchCostFormulaArguments(double actions, double difficulty, double @event, double stops, double tiles)
        {
            this.actions = actions;
            this.difficulty = difficulty;
            this.@event = @event;
            this.stops = stops;
            this.tiles = tiles;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["actions"] = actions;
            arguments["difficulty"] = difficulty;
            arguments["event"] = @event;
            arguments["stops"] = stops;
            arguments["tiles"] = tiles;
        }
    }
}
