/*
 * Integer heuristic estimate between origin and target grid coordinates.
 */
namespace ProjectAutomata
{
	public delegate int PathfinderHeuristics(int originX, int originY, int targetX, int targetY);
}
