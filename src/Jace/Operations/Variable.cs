/*
 * Reads one variable's value from the dictionary passed at evaluation.
 */
using System;
using System.Collections.Generic;
using Jace.Execution;

namespace Jace.Operations
{
    /// <summary>
    /// A named value taken from the variables given at evaluation; names match in any case.
    /// </summary>
    public class Variable : Operation
    {
        public Variable(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override double Calculate(IDictionary<string, double> variables, IFunctionRegistry functionRegistry)
        {
            double value;
            if (variables != null)
            {
                // An exact key match is tried first. Otherwise the keys are scanned ignoring case,
                // so a formula's lower-cased "speed" finds a key "Speed". Among keys that differ
                // only in case, the first one enumerated wins.
                if (variables.TryGetValue(Name, out value))
                    return value;
                foreach (var pair in variables)
                {
                    if (string.Equals(pair.Key, Name, StringComparison.OrdinalIgnoreCase))
                        return pair.Value;
                }
            }
            // A null dictionary, or a name with no match, ends here.
            throw new VariableNotDefinedException(string.Format("The variable \"{0}\" used is not defined.", Name));
        }
    }
}
