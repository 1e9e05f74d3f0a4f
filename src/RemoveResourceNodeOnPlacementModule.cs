namespace ProjectAutomata
{
	/// <summary>
	/// Removes the resource nodes under the building's footprint when the building is placed.
	/// </summary>
	public class RemoveResourceNodeOnPlacementModule : BuildingBehaviour, IBuildingCreatedCallbackReceiver
	{
		public void OnCreated(Building building)
		{
			var tiles = ListPool<int>.Get();
			if (building.topology)
				building.topology.GetAffectedTiles(tiles);
			foreach (int tile in tiles)
			{
				var node = World.ResourceNodes.GetResource(tile);
				if (node)
					ResourceNode.Remove(node);
			}
			ListPool<int>.Return(tiles);
		}
	}
}
