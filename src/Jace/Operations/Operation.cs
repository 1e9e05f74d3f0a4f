using System.Collections.Generic;
using Jace.Execution;

namespace Jace.Operations
{
    /// <summary>
    /// A node of a parsed formula.
    /// </summary>
    public abstract class Operation
    {
        public abstract double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry);
    }
}
