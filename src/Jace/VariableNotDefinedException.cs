using System;

namespace Jace
{
    /// <summary>
    /// Thrown when a formula uses a variable that the evaluation was not given.
    /// </summary>
    public class VariableNotDefinedException : Exception
    {
        public VariableNotDefinedException(string message) : base(message) { }
    }
}
