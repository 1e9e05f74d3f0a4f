/*
 * Requires every connection tile that the prefab topology lists for the named network to already
 * lie on that network. The check passes without looking at tiles when the prefab has no connection
 * manager, or when the manager cannot resolve networkName. A prefab with no connection tiles for
 * that network also passes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Connected To Network", menuName = "Rise of Industry/Restrictions/Connected To Network")]
	public class ConnectedToNetworkRestriction : BuildingPlacementRestriction
	{
		[FormerlySerializedAs("_networkName")]
		[NonLocalizedField]
		public string networkName;

		private List<int> _connectionTiles = new List<int>();

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (object.ReferenceEquals(prefab.connectionManager, null))
			{
				return true;
			}
			ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
			if (object.ReferenceEquals(network, null))
			{
				return true;
			}
			BuildingTopology topology = prefab.topology;
			_connectionTiles.Clear();
			topology.GetConnectionTiles(_connectionTiles, tile, rotation, networkName);
			foreach (int connectionTile in _connectionTiles)
			{
				// A single connection tile that is not on the network fails the whole placement.
				if (!network.At(connectionTile))
				{
					return false;
				}
			}
			return true;
		}
	}
}
