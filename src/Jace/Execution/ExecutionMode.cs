/*
 * Whether formulas are interpreted or compiled for execution.
 */
namespace Jace.Execution
{
    public enum ExecutionMode
    {
        Interpreted,
        Compiled
    }
}
