/*
 * Evaluates an Operation tree by calling Calculate on its root, which recurses through the nodes.
 * Nothing is compiled, so each call walks the whole tree again.
 */
using System;
using System.Collections.Generic;
using Jace.Operations;

namespace Jace.Execution
{
    /// <summary>
    /// Executes an operation tree by walking it on every call.
    /// </summary>
    public class Interpreter : IExecutor
    {
        public double Execute(Operation operation, IFunctionRegistry functionRegistry)
        {
            // With no variables given, an empty dictionary is passed, so any Variable in the tree
            // throws VariableNotDefinedException.
            return Execute(operation, functionRegistry, new Dictionary<string, double>());
        }

        public double Execute(Operation operation, IFunctionRegistry functionRegistry, IDictionary<string, double> variables)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            return operation.Calculate(variables, functionRegistry);
        }

        public Func<IDictionary<string, double>, double> BuildFormula(Operation operation, IFunctionRegistry functionRegistry)
        {
            // The delegate keeps the tree and the registry, and evaluates them afresh for each
            // variable set passed to it.
            return variables => Execute(operation, functionRegistry, variables);
        }
    }
}
