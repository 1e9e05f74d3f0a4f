using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Passes when a tile of the named network lies next to (not diagonally) any tile the building
	/// covers. A network name that is not found always passes.
	/// </summary>
	[CreateAssetMenu(fileName = "Adjacent To Network", menuName = "Rise of Industry/Restrictions/Adjacent To Network")]
	public class AdjacentToNetworkRestriction : BuildingPlacementRestriction
	{
		[NonLocalizedField]
		public string networkName;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
			if (ReferenceEquals(network, null))
				return true;
			foreach (int affectedTile in affectedTiles)
			{
				for (int dir = 0; dir < 4; dir++)
				{
					int neighbour = Tile.Move(affectedTile, (Direction)dir);
					if (Tile.IsValid(neighbour) && network.At(neighbour))
						return true;
				}
			}
			return false;
		}
	}
}
