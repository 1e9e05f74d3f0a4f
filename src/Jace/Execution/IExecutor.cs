using System;
using System.Collections.Generic;
using Jace.Execution;
using Jace.Operations;

namespace Jace.Execution
{
    /// <summary>
    /// Defines the methods for an object which is able to execute a mathematic formula.
    /// </summary>
    public interface IExecutor
    {
        /// <summary>
        /// Executes the given operation.
        /// </summary>
        /// <param name="operation">The operation tree on which the calculations shall be executed. This is normally the result of
        /// the call to <see cref="CalculationEngine.Build"/>.</param>
        /// <param name="functionRegistry">The function registry which is passed to <see cref="Operation.Calculate"/></param>
        /// <returns>The result of the calculation.</returns>
        double Execute(Operation operation, IFunctionRegistry functionRegistry);

        /// <summary>
        /// Executes the given operation with the given variables.
        /// </summary>
        /// <param name="operation">The operation tree on which the calculations shall be executed. This is normally the result of
        /// the call to <see cref="CalculationEngine.Build"/>.</param>
        /// <param name="functionRegistry">The function registry which is passed to <see cref="Operation.Calculate"/></param>
        /// <param name="variables">A collection of variables which will be injected before the calculation is performed.</param>
        /// <returns>The result of the calculation.</returns>
        double Execute(Operation operation, IFunctionRegistry functionRegistry, IDictionary<string, double> variables);

        /// <summary>
        /// Compiles the given operation and returns a function delegate which will be able to perform the calculation
        /// whenever is called.
        /// </summary>
        /// <param name="operation">The operation tree on which the calculations shall be executed. This is normally the result of
        /// the call to <see cref="CalculationEngine.Build"/>.</param>
        /// <param name="functionRegistry">The function registry which is passed to <see cref="Operation.Calculate"/></param>
        /// <returns>A function delegate which will perform the calculation of the formula whenever is is called.</returns>
        Func<IDictionary<string, double>, double> BuildFormula(Operation operation, IFunctionRegistry functionRegistry);
    }
}
