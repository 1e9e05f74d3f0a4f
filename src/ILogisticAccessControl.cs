/*
 * Decides whether a given actor may access the logistics object.
 */
namespace ProjectAutomata
{
	public interface ILogisticAccessControl
	{
		bool CanAccess(IActor actor);
	}
}
