/*
 * Links the three stages of a formula. Build lower-cases the text and has TokenReader split it
 * using the culture's decimal and list separators. AstBuilder then makes an Operation tree, and
 * the Interpreter wraps that tree in a delegate. One function registry and one constant registry
 * serve every build and every delegate. Constants are folded into each tree when it is built,
 * while function delegates are looked up again at each evaluation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jace.Execution;
using Jace.Operations;
using Jace.Tokenizer;

namespace Jace
{
    /// <summary>
    /// Parses formula text into an operation tree and gives a delegate that evaluates it for a set
    /// of variables. Formula text is read in lower case, so names match in any case.
    /// </summary>
    public class CalculationEngine
    {
        private readonly CultureInfo cultureInfo;
        private readonly IExecutor executor = new Interpreter();
        private readonly IFunctionRegistry functionRegistry = new FunctionRegistry();
        private readonly IConstantRegistry constantRegistry = new ConstantRegistry();

        /// <summary>
        /// The default functions, e and pi are all registered as fixed, so registering any of these
        /// names again throws.
        /// </summary>
        public CalculationEngine(CultureInfo cultureInfo)
        {
            this.cultureInfo = cultureInfo;
            RegisterDefaultFunctions();
            constantRegistry.RegisterConstant("e", Math.E, false);
            constantRegistry.RegisterConstant("pi", Math.PI, false);
        }

        /// <summary>
        /// Throws ParseException for a formula that cannot be read; the delegate throws
        /// VariableNotDefinedException for a variable it is not given.
        /// </summary>
        public Func<IDictionary<string, double>, double> Build(string formula)
        {
            // A null or empty formula is refused here. A formula of only spaces passes this check,
            // gives no tokens, and then fails in AstBuilder with a ParseException.
            if (string.IsNullOrEmpty(formula))
                throw new ArgumentNullException("formula");

            // Lower-casing makes "SIN(X)" call sin and use variable x. Variable then matches x
            // against the given keys in any case.
            List<Token> tokens = new TokenReader(cultureInfo).Read(formula.ToLowerInvariant());
            Operation operation = new AstBuilder(functionRegistry, constantRegistry).Build(tokens);
            return executor.BuildFormula(operation, functionRegistry);
        }

        /// <summary>
        /// Registers a one-argument function as overwritable, so a later AddFunction with the same
        /// name replaces it. Formulas already built then call the replacement, because Function
        /// fetches its delegate at each evaluation. The name of a default function throws, since
        /// those entries are fixed.
        /// </summary>
        public void AddFunction(string functionName, Func<double, double> function)
        {
            functionRegistry.RegisterFunction(functionName, function, true);
        }

        /// <summary>
        /// Each cast picks the delegate type, and the registry reads the argument count from that
        /// type. logn, max and min take two, if takes three, and ifless, ifmore and ifequal take
        /// four. logn(a, b) is the log of a to base b, so logn(8, 2) = 3, and if(a, b, c) gives b
        /// for any nonzero a.
        /// </summary>
        private void RegisterDefaultFunctions()
        {
            functionRegistry.RegisterFunction("sin", (Func<double, double>)Math.Sin, false);
            functionRegistry.RegisterFunction("cos", (Func<double, double>)Math.Cos, false);
            functionRegistry.RegisterFunction("csc", (Func<double, double>)(a => 1 / Math.Sin(a)), false);
            functionRegistry.RegisterFunction("sec", (Func<double, double>)(a => 1 / Math.Cos(a)), false);
            functionRegistry.RegisterFunction("asin", (Func<double, double>)Math.Asin, false);
            functionRegistry.RegisterFunction("acos", (Func<double, double>)Math.Acos, false);
            functionRegistry.RegisterFunction("tan", (Func<double, double>)Math.Tan, false);
            functionRegistry.RegisterFunction("cot", (Func<double, double>)(a => 1 / Math.Tan(a)), false);
            functionRegistry.RegisterFunction("atan", (Func<double, double>)Math.Atan, false);
            functionRegistry.RegisterFunction("acot", (Func<double, double>)(a => Math.Atan(1 / a)), false);
            functionRegistry.RegisterFunction("loge", (Func<double, double>)Math.Log, false);
            functionRegistry.RegisterFunction("log10", (Func<double, double>)Math.Log10, false);
            functionRegistry.RegisterFunction("logn", (Func<double, double, double>)Math.Log, false);
            functionRegistry.RegisterFunction("sqrt", (Func<double, double>)Math.Sqrt, false);
            functionRegistry.RegisterFunction("abs", (Func<double, double>)Math.Abs, false);
            functionRegistry.RegisterFunction("max", (Func<double, double, double>)Math.Max, false);
            functionRegistry.RegisterFunction("min", (Func<double, double, double>)Math.Min, false);
            functionRegistry.RegisterFunction("if", (Func<double, double, double, double>)((a, b, c) => a != 0 ? b : c), false);
            functionRegistry.RegisterFunction("ifless", (Func<double, double, double, double, double>)((a, b, c, d) => a < b ? c : d), false);
            functionRegistry.RegisterFunction("ifmore", (Func<double, double, double, double, double>)((a, b, c, d) => a > b ? c : d), false);
            functionRegistry.RegisterFunction("ifequal", (Func<double, double, double, double, double>)((a, b, c, d) => a == b ? c : d), false);
        }
    }
}
