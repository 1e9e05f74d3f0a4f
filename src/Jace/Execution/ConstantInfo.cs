namespace Jace.Execution
{
    /// <summary>
    /// A named constant known to the engine, such as pi.
    /// </summary>
    public class ConstantInfo
    {
        public ConstantInfo(string constantName, double value, bool isOverWritable)
        {
            ConstantName = constantName;
            Value = value;
            IsOverWritable = isOverWritable;
        }

        public string ConstantName { get; private set; }
        public double Value { get; private set; }
        public bool IsOverWritable { get; private set; }
    }
}
