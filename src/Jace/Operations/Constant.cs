/*
 * Holds a fixed value in the tree, for number literals and for registered constants folded in at
 * build time. Calculate ignores both of its inputs.
 */
using System.Collections.Generic;
using Jace.Execution;

namespace Jace.Operations
{
    public class Constant : Operation
    {
        public Constant(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }

        public override double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry)
        {
            return Value;
        }
    }
}
