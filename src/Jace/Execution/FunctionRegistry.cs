/*
 * Keeps function delegates in a dictionary keyed by lower-cased name, together with the argument
 * count read from each delegate's type. AstBuilder checks names and counts against it at build
 * time, and Function fetches the delegate again at every evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jace.Execution
{
    /// <summary>
    /// Functions by lower-case name. A function may take only doubles and must return a double.
    /// </summary>
    public class FunctionRegistry : IFunctionRegistry
    {
        private readonly Dictionary<string, FunctionInfo> functions = new Dictionary<string, FunctionInfo>();

        public FunctionInfo GetFunctionInfo(string functionName)
        {
            FunctionInfo functionInfo;
            return functions.TryGetValue(functionName.ToLowerInvariant(), out functionInfo) ? functionInfo : null;
        }

        public bool IsFunctionName(string functionName)
        {
            return functions.ContainsKey(functionName.ToLowerInvariant());
        }

        public void RegisterFunction(string functionName, Delegate function)
        {
            RegisterFunction(functionName, function, true);
        }

        public void RegisterFunction(string functionName, Delegate function, bool isOverWritable)
        {
            if (string.IsNullOrEmpty(functionName))
                throw new ArgumentNullException("functionName");
            if (function == null)
                throw new ArgumentNullException("function");

            // The Invoke method of the delegate's type gives its signature. A return type other
            // than double, or any parameter that is not double, is rejected, so
            // Func<double,double,double> passes and Func<int,double> does not.
            var invoke = function.GetType().GetMethod("Invoke");
            if (invoke.ReturnType != typeof(double) || invoke.GetParameters().Any(p => p.ParameterType != typeof(double)))
                throw new ArgumentException("Only functions of doubles returning a double are supported.", "function");

            functionName = functionName.ToLowerInvariant();
            FunctionInfo existing;
            // As with constants, a fixed entry cannot be replaced, and a replaced entry takes the
            // new call's flag.
            if (functions.TryGetValue(functionName, out existing) && !existing.IsOverWritable)
                throw new Exception(string.Format("The function \"{0}\" cannot be overwriten.", functionName));

            // Stores the Invoke parameter count, for example 2 for Math.Max, which AstBuilder
            // compares with each call.
            functions[functionName] = new FunctionInfo(functionName, invoke.GetParameters().Length, isOverWritable, function);
        }
    }
}
