using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	/// <summary>
	/// The resource node on each tile, and a spatial index of all nodes.
	/// </summary>
	public class WorldResourceNodes : WorldComponent
	{
		[NonSerialized]
		public ResourceNode[] resourceNodes;

		public ISpatialCollection2D<ResourceNode> resourceNodeQuadTree { get; private set; }

		/// <summary>
		/// Raised with the tile of each node that leaves the world.
		/// </summary>
		public event Action<int> OnResourceDestroyed;

		public override void OnPrepareWorld()
		{
			base.OnPrepareWorld();
			resourceNodes = new ResourceNode[World.SizeIndex];
			resourceNodeQuadTree = new SpatialGrid<ResourceNode>(World.Size, node => Tile.GetIndex(node.transform.position), tile => OnResourceDestroyed?.Invoke(tile));
		}

		public ResourceNode GetResource(int tile)
		{
			return resourceNodes[tile];
		}

		/// <summary>
		/// The save data of every node, grouped by the name of its prefab.
		/// </summary>
		public Dictionary<string, List<SavegameResourceNodeData>> GetResourceNodesData()
		{
			return resourceNodes.Where(node => node).GroupBy(node => node.prefab.name).ToDictionary(g => g.Key, g => g.Select(node => node.GetSaveData()).ToList());
		}
	}
}
