/*
 * Evaluates one operator node of the tree: it calculates the left argument, then the right one,
 * and combines them by the symbol AstBuilder stored.
 */
using System;
using System.Collections.Generic;
using Jace.Execution;

namespace Jace.Operations
{
    /// <summary>
    /// An operator between two arguments: + - * / % ^, the comparisons &lt; &gt; ≤ ≥ = ≠ and the
    /// logical &amp; |, which give 1 for true and 0 for false.
    /// </summary>
    public class BinaryOperation : Operation
    {
        public BinaryOperation(char operatorSymbol, Operation argument1, Operation argument2)
        {
            OperatorSymbol = operatorSymbol;
            Argument1 = argument1;
            Argument2 = argument2;
        }

        public char OperatorSymbol { get; private set; }
        public Operation Argument1 { get; private set; }
        public Operation Argument2 { get; private set; }

        public override double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry)
        {
            // Both sides are always calculated, so & and | do not skip the right side; 0 & f(x)
            // still calls f.
            double a = Argument1.Calculate(variables, functionRegistry);
            double b = Argument2.Calculate(variables, functionRegistry);
            switch (OperatorSymbol)
            {
                case '+': return a + b;
                case '-': return a - b;
                case '*': return a * b;
                // This is plain double arithmetic, so division by zero gives infinity or NaN
                // instead of throwing. % keeps the sign of the left side, so -7 % 3 = -1.
                case '/': return a / b;
                case '%': return a % b;
                case '^': return Math.Pow(a, b);
                // Comparisons and logic give 1.0 for true and 0.0 for false, and the logic
                // operators treat any nonzero value, NaN included, as true. '=' is exact equality,
                // so 0.1+0.2 = 0.3 gives 0.
                case '<': return a < b ? 1.0 : 0.0;
                case '>': return a > b ? 1.0 : 0.0;
                case '≤': return a <= b ? 1.0 : 0.0;
                case '≥': return a >= b ? 1.0 : 0.0;
                case '=': return a == b ? 1.0 : 0.0;
                case '≠': return a != b ? 1.0 : 0.0;
                case '&': return a != 0 && b != 0 ? 1.0 : 0.0;
                case '|': return a != 0 || b != 0 ? 1.0 : 0.0;
                default: throw new ArgumentException(string.Format("Unknown operator \"{0}\".", OperatorSymbol));
            }
        }
    }
}
