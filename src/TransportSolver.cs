/*
 * Defines the contract for transport solvers. SolveTransport takes a required amount and vehicle
 * types with size, availability and cost, fills solution with index and amount pairs, and reports
 * the total size and cost.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    // Base class for solving logistic transportation problems
    public abstract class TransportSolver
    {
        public struct TransportSoverInput
        {
            public int vehicleSize;
            public int available;
            public float cost;
        }

        public struct TransportSolutionItem
        {
            public int index;
            public int amount;
        }

        public abstract ReadOnlyList<TransportSolutionItem> solution { get; }
        public abstract int solutionSize { get; }
        public abstract float solutionCost { get; }

        public abstract void SolveTransport(int requiredAmount, List<TransportSoverInput> input);
    }
}
