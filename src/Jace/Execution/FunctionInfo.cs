using System;

namespace Jace.Execution
{
    /// <summary>
    /// A function known to the engine: its name, argument count and the delegate that computes it.
    /// </summary>
    public class FunctionInfo
    {
        public FunctionInfo(string functionName, int numberOfParameters, bool isOverWritable, Delegate function)
        {
            FunctionName = functionName;
            NumberOfParameters = numberOfParameters;
            IsOverWritable = isOverWritable;
            Function = function;
        }

        public string FunctionName { get; private set; }
        public int NumberOfParameters { get; private set; }
        public bool IsOverWritable { get; private set; }
        public Delegate Function { get; private set; }
    }
}
