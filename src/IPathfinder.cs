/*
 * Finds a Path between two node indices on an IPathfinderGraph, using arguments and an additional
 * cost callback.
 */
namespace ProjectAutomata
{
	public interface IPathfinder
	{
		Path FindPath(int start, int target, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc);
	}
}
