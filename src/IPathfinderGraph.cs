/*
 * Grid graph for pathfinding: it gives its width and height, returns nodes by coordinates or by
 * flat index, and converts between the two, for example GetIndex(x, y) and GetCoordinates on that
 * index. GetLockObject returns a ReaderWriterLockSlim that callers can use to guard concurrent
 * reads and writes of the graph.
 */
using System.Threading;

namespace ProjectAutomata
{
	public interface IPathfinderGraph
	{
		void GetGraphDimensions(out int x, out int y);

		PathfinderGraphNode GetGraphNode(int x, int y);

		PathfinderGraphNode GetGraphNode(int index);

		ReaderWriterLockSlim GetLockObject();

		int GetIndex(int x, int y);

		void GetCoordinates(int index, out int x, out int y);
	}
}
