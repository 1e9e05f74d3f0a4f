/*
 * Checks an ordinary placement. Every tile in the caller's affectedTiles must be a valid map tile
 * that is not blocked for building, and every connection tile from the prefab topology must allow
 * networks and hold no bridge or tunnel. Affected tiles are checked first, so the connection pass
 * runs only for an otherwise buildable footprint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Can Build At", menuName = "Rise of Industry/Restrictions/Can Build At")]
	public class CanBuildAtRestriction : BuildingPlacementRestriction
	{
		/// <summary>
		/// Scratch list refilled by each call of ValidateConnectionTiles; as an instance field, it
		/// is shared by all calls on the same instance.
		/// </summary>
		private readonly List<int> _connectionTiles = new List<int>();

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (!ValidateAffectedTiles(affectedTiles))
			{
				return false;
			}
			if (!ValidateConnectionTiles(prefab, tile, rotation))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the affectedTiles passed in by the caller rather than asking the topology again; a tile
		/// off the map (a building at the map's edge) cannot be built on.
		/// </summary>
		private bool ValidateAffectedTiles(IEnumerable<int> affectedTiles)
		{
			foreach (int affectedTile in affectedTiles)
			{
				// Because of the short-circuit ||, the block map is queried only for tiles that
				// Tile.IsValid accepts.
				if (!Tile.IsValid(affectedTile) || World.instance.block.IsBlocked(affectedTile, BlockReason.CantBuild))
				{
					return false;
				}
			}
			return true;
		}

		private bool ValidateConnectionTiles(Building prefab, int tile, Direction rotation)
		{
			BuildingTopology topology = prefab.topology;
			_connectionTiles.Clear();
			topology.GetConnectionTiles(_connectionTiles, tile, rotation);
			foreach (int connectionTile in _connectionTiles)
			{
				if (World.instance.block.IsBlocked(connectionTile, BlockReason.CantBuildNetwork))
				{
					return false;
				}
				// Any network whose TunnelBridgeModule has a bridge or tunnel on the connection
				// tile rejects the placement; networks without the module are skipped.
				foreach (ConnectivityNetwork value in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Values)
				{
					TunnelBridgeModule module = value.realityLayer.GetModule<TunnelBridgeModule>();
					if ((bool)module && module.HasBridgeOrTunnel(connectionTile))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
