/*
 * Negates its one argument. AstBuilder makes this node from the '_' token, so -2^2 evaluates as
 * (-2)^2 = 4.
 */
using System.Collections.Generic;
using Jace.Execution;

namespace Jace.Operations
{
    public class UnaryMinus : Operation
    {
        public UnaryMinus(Operation argument)
        {
            Argument = argument;
        }

        public Operation Argument { get; private set; }

        public override double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry)
        {
            return -Argument.Calculate(variables, functionRegistry);
        }
    }
}
