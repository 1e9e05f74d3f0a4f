/*
 * Evaluates a function call node: it calculates each argument in order, then fetches the delegate
 * from the registry by name. A replacement registered after the build is therefore used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jace.Execution;

namespace Jace.Operations
{
    /// <summary>
    /// A call of a registered function; its delegate is looked up in the registry at evaluation.
    /// </summary>
    public class Function : Operation
    {
        public Function(string functionName, IList<Operation> arguments)
        {
            FunctionName = functionName;
            Arguments = arguments;
        }

        public string FunctionName { get; private set; }
        public IList<Operation> Arguments { get; private set; }

        public override double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry)
        {
            double[] args = Arguments.Select(argument => argument.Calculate(variables, functionRegistry)).ToArray();
            Delegate function = functionRegistry.GetFunctionInfo(FunctionName).Function;
            // One- and two-argument Func delegates are called directly. Any other shape, such as
            // the three-argument if or four-argument ifless, goes through DynamicInvoke with boxed
            // values, and its result is unboxed as a double.
            var f1 = function as Func<double, double>;
            if (f1 != null)
                return f1(args[0]);
            var f2 = function as Func<double, double, double>;
            if (f2 != null)
                return f2(args[0], args[1]);
            return (double)function.DynamicInvoke(args.Cast<object>().ToArray());
        }
    }
}
