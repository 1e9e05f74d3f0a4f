/*
 * Keeps named constants in a dictionary keyed by lower-cased name, so lookups and registrations
 * ignore case. AstBuilder reads names and values through IsConstantName and GetConstantInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jace.Execution
{
    /// <summary>
    /// Constants by lower-case name.
    /// </summary>
    public class ConstantRegistry : IConstantRegistry
    {
        private readonly Dictionary<string, ConstantInfo> constants = new Dictionary<string, ConstantInfo>();

        public IEnumerator<ConstantInfo> GetEnumerator()
        {
            return constants.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public ConstantInfo GetConstantInfo(string constantName)
        {
            ConstantInfo constantInfo;
            return constants.TryGetValue(constantName.ToLowerInvariant(), out constantInfo) ? constantInfo : null;
        }

        public bool IsConstantName(string constantName)
        {
            return constants.ContainsKey(constantName.ToLowerInvariant());
        }

        /// <summary>
        /// This two-argument form registers the constant as overwritable.
        /// </summary>
        public void RegisterConstant(string constantName, double value)
        {
            RegisterConstant(constantName, value, true);
        }

        public void RegisterConstant(string constantName, double value, bool isOverWritable)
        {
            if (string.IsNullOrEmpty(constantName))
                throw new ArgumentNullException("constantName");

            constantName = constantName.ToLowerInvariant();
            ConstantInfo existing;
            // A fixed entry makes re-registration throw. An overwritable entry is replaced, and
            // the new entry takes this call's flag, so a name can be made fixed later.
            if (constants.TryGetValue(constantName, out existing) && !existing.IsOverWritable)
                throw new Exception(string.Format("The constant \"{0}\" cannot be overwriten.", constantName));

            constants[constantName] = new ConstantInfo(constantName, value, isOverWritable);
        }
    }
}
