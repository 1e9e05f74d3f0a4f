/*
 * Registry of named functions stored as delegates, with lookup, a name test, and registration with
 * an optional overwritable flag.
 */
namespace Jace.Execution
{
    public interface IFunctionRegistry
    {
        FunctionInfo GetFunctionInfo(string functionName);
        bool IsFunctionName(string functionName);
        void RegisterFunction(string functionName, System.Delegate function);
        void RegisterFunction(string functionName, System.Delegate function, bool isOverWritable);
    }
}
