/*
 * Exposes a pathfinder instance and its path queries for debugging.
 */
namespace ProjectAutomata
{
	public interface IPathfindingDebuggable
	{
		PathfinderInstance GetPathfinderInstance();

		DebugPathQuery[] GetPathQueries();
	}
}
