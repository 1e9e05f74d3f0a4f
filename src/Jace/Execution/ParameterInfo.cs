namespace Jace.Execution
{
    /// <summary>
    /// Describes a parameter which is used in either a function or in a constant definition.
    /// </summary>
    public struct ParameterInfo
    {
        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string Name;

        /// <summary>
        /// The expected datatype of the parameter
        /// </summary>
        public DataType DataType;
    }
}
