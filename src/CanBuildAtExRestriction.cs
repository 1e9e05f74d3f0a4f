/*
 * Checks a building whose footprint includes water-tagged tiles. Its connection tiles must allow
 * networks and carry no bridge or tunnel, and its water-tagged tiles must be water at least
 * minimumWaterDepth deep and not blocked for resources on water. Optionally, its untagged tiles
 * must also be buildable. Tiles are read from the prefab topology rather than from the caller's
 * affectedTiles, and one scratch list is reused by both checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Can Build At (Water)", menuName = "Rise of Industry/Restrictions/Can Build At (Water)")]
	public class CanBuildAtExRestriction : BuildingPlacementRestriction
	{
		/// <summary>
		/// Depth every water-tagged tile must reach; it also fills the {0} placeholder of the error
		/// text.
		/// </summary>
		[FormerlySerializedAs("_minimumWaterDepth")]
		public int minimumWaterDepth;

		[FormerlySerializedAs("_validateConnectionTiles")]
		public bool validateConnectionTiles = true;

		[FormerlySerializedAs("_validateAffectedTilesWithNoTag")]
		public bool validateAffectedTilesWithNoTag = true;

		[FormerlySerializedAs("_waterTag")]
		[NonLocalizedField]
		public string waterTag = "Water";

		/// <summary>
		/// Scratch list cleared and refilled before each check, so concurrent calls on one instance
		/// would share it.
		/// </summary>
		private readonly List<int> _tilesToValidate = new List<int>();

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			BuildingTopology topology = prefab.topology;
			// Connection tiles are checked first and only when validateConnectionTiles is set; the
			// affected-tile check always runs.
			if (validateConnectionTiles && !ValidateConnectionTiles(tile, rotation, topology))
			{
				return false;
			}
			if (!ValidateAffectedTiles(tile, rotation, topology))
			{
				return false;
			}
			return true;
		}

		public override string GetValidationError()
		{
			try
			{
				// If formatting throws, for example because validationError is null or its
				// placeholders don't match, the base message is returned instead.
				return string.Format(validationError, minimumWaterDepth);
			}
			catch
			{
				return base.GetValidationError();
			}
		}

		private bool ValidateConnectionTiles(int tile, Direction rotation, BuildingTopology topology)
		{
			_tilesToValidate.Clear();
			topology.GetConnectionTiles(_tilesToValidate, tile, rotation);
			foreach (int connectionTile in _tilesToValidate)
			{
				// A connection tile fails if it is blocked for network building.
				if (World.instance.block.IsBlocked(connectionTile, BlockReason.CantBuildNetwork))
				{
					return false;
				}
				// It also fails if any network's reality layer has a tunnel or bridge on it;
				// networks without a TunnelBridgeModule are skipped by the bool check.
				foreach (ConnectivityNetwork network in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Values)
				{
					TunnelBridgeModule module = network.realityLayer.GetModule<TunnelBridgeModule>();
					if ((bool)module && module.HasBridgeOrTunnel(connectionTile))
					{
						return false;
					}
				}
			}
			return true;
		}

		private bool ValidateAffectedTiles(int tile, Direction rotation, BuildingTopology topology)
		{
			_tilesToValidate.Clear();
			topology.GetAffectedTilesWithTag(tile, rotation, waterTag, _tilesToValidate);
			foreach (int waterTile in _tilesToValidate)
			{
				// A water-tagged tile fails if it is not water, is too shallow or is blocked for
				// resources on water; with minimumWaterDepth 2, a depth of 1 fails.
				if (!World.Water.IsWater(waterTile) || World.Water.GetWaterDepth(waterTile) < minimumWaterDepth || World.Block.IsBlocked(waterTile, BlockReason.CantBuildResourceOnWater))
				{
					return false;
				}
			}
			if (validateAffectedTilesWithNoTag)
			{
				_tilesToValidate.Clear();
				// Untagged tiles only need to be free of the CantBuild block.
				topology.GetAffectedTilesWithNoTag(tile, rotation, _tilesToValidate);
				foreach (int untaggedTile in _tilesToValidate)
				{
					if (World.instance.block.IsBlocked(untaggedTile, BlockReason.CantBuild))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
