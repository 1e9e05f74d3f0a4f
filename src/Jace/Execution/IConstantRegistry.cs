/*
 * Registry of named numeric constants that enumerates ConstantInfo entries and supports lookup, a
 * name test, and registration with an optional overwritable flag.
 */
using System.Collections.Generic;

namespace Jace.Execution
{
    public interface IConstantRegistry : IEnumerable<ConstantInfo>
    {
        ConstantInfo GetConstantInfo(string constantName);
        bool IsConstantName(string constantName);
        void RegisterConstant(string constantName, double value);
        void RegisterConstant(string constantName, double value, bool isOverWritable);
    }
}
