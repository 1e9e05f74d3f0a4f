using System.Threading;

namespace ProjectAutomata
{
	/// <summary>
	/// Keeps one prebuilt node per tile, so nodes stay valid between calls until that tile is
	/// updated.
	/// </summary>
	public class WorldPathfinderGraph : WorldJITPathfinderGraph
	{
		protected readonly PathfinderGraphNode[] nodes;
		private readonly ManagedList<int> dataStore = new ManagedList<int>();

		public WorldPathfinderGraph(GetCost costFnc, GetAdditionalConnections addConnectionsFnc, Int2[] adjacentDirs) : base(costFnc, addConnectionsFnc, adjacentDirs)
		{
			nodes = new PathfinderGraphNode[World.SizeIndex];
		}

		public void BuildGraph()
		{
			for (int tile = 0; tile < nodes.Length; tile++)
			{
				UpdateTile(tile);
			}
		}

		public void UpdateTile(int tile)
		{
			ReaderWriterLockSlim l = GetLockObject();
			// Skips taking the write lock when this thread already holds it; the finally block
			// releases only a lock taken here, so a caller's held lock stays held.
			bool entered = !l.IsWriteLockHeld;
			if (entered)
				l.EnterWriteLock();
			try
			{
				int x, y;
				GetCoordinates(tile, out x, out y);
				if (nodes[tile] == null)
				{
					nodes[tile] = new PathfinderGraphNode(dataStore);
				}
				// Rebuilds into the existing node, so references held by readers see the new
				// edges.
				nodes[tile] = _BuildGraphNode(x, y, nodes[tile]);
			}
			finally
			{
				if (entered)
					l.ExitWriteLock();
			}
		}

		public override PathfinderGraphNode GetGraphNode(int x, int y)
		{
			return GetGraphNode(GetIndex(x, y));
		}

		public override PathfinderGraphNode GetGraphNode(int index)
		{
			// Returns null for a tile until BuildGraph or UpdateTile has run for it.
			return nodes[index];
		}
	}
}
