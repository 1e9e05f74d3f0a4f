using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ResidentialBlockPlanner : SettlementBehaviour
	{
		private SettlementUrbanAreaConfig urbanAreaConfig
		{
			get
			{
				return base.config.urbanArea;
			}
		}

		public bool IsResidentialBlockTile(int tile)
		{
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			bool result;
			// Every access to the tile list takes this lock.
			lock (residentialBlockTiles)
			{
				result = this._residentialBlockTiles.Contains(tile);
			}
			return result;
		}

		public bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation)
		{
			int num;
			int num2;
			int num3;
			int num4;
			return this.IsResidentialBlockTile(tile) || this.FindBlockExtents(prefab, tile, rotation, out num, out num2, out num3, out num4);
		}

		public void TryPlaceBlockAroundBuilding(Building building)
		{
			List<int> list = ListPool<int>.Get();
			building.topology.GetAffectedTiles(list);
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			lock (residentialBlockTiles)
			{
				// If the new building covers tiles of an existing block, those tiles are used up
				// and no new block is made. Only a building outside every block starts one.
				int count = this._residentialBlockTiles.Count;
				for (int i = count - 1; i >= 0; i--)
				{
					int num = this._residentialBlockTiles[i];
					if (list.Contains(num))
					{
						this._residentialBlockTiles.RemoveAt(i);
					}
				}
				if (count != this._residentialBlockTiles.Count)
				{
					ListPool<int>.Return(list);
					return;
				}
			}
			ListPool<int>.Return(list);
			int num3;
			int num4;
			int num5;
			int num6;
			if (!this.FindBlockExtents(building, out num3, out num4, out num5, out num6))
			{
				return;
			}
			// The road ring is placed before its tiles are marked important and the interior
			// becomes the block.
			this.PlacePathAroundBlock(num3, num4, num5, num6);
			base.settlement.MakeTilesImportant(this._path);
			this.AddBlock(num3, num4, num5, num6);
		}

		private bool FindBlockExtents(Building prefab, int tile, Direction rotation, out int minX, out int maxX, out int minY, out int maxY)
		{
			// All four outputs stay zero when no block is found.
			minX = (maxX = (minY = (maxY = 0)));
			List<int> list = ListPool<int>.Get();
			prefab.topology.GetPathAroundBuilding(tile, rotation, list, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
			int num = int.MaxValue;
			int num2 = int.MinValue;
			int num3 = int.MaxValue;
			int num4 = int.MinValue;
			foreach (int tile2 in list)
			{
				int num5;
				int num6;
				Tile.GetCoordinates(tile2, out num5, out num6);
				num = Mathf.Min(num, num5);
				num2 = Mathf.Max(num2, num5);
				num3 = Mathf.Min(num3, num6);
				num4 = Mathf.Max(num4, num6);
			}
			ListPool<int>.Return(list);
			// The ring around the building excludes corners, so its extents minus one give the
			// footprint size. For a footprint at x 5..6 the ring spans x 4..7, and 7 - 4 - 1 = 2.
			int num7 = num2 - num - 1;
			int num8 = num4 - num3 - 1;
			int num9;
			int num10;
			Tile.GetCoordinates(tile, out num9, out num10);
			// Using the tile coordinate modulo (maxBlockWidth + 1) varies block width by position.
			// With x = 23 and max 5, 23 % 6 = 5. The clamp keeps the width at least the footprint
			// and minBlockWidth, and at most maxBlockWidth.
			int num11 = num9 % (this.urbanAreaConfig.maxBlockWidth + 1);
			num11 = Mathf.Clamp(num11, Mathf.Max(num7, this.urbanAreaConfig.minBlockWidth), this.urbanAreaConfig.maxBlockWidth);
			int num12 = num10 % (this.urbanAreaConfig.maxBlockHeight + 1);
			int num13 = Mathf.Max(num8, this.urbanAreaConfig.minBlockHeight);
			// Height grows until the area reaches minBlockArea. That can exceed maxBlockHeight, so
			// the upper clamp bound takes the larger of the two.
			while (num11 * num13 < this.urbanAreaConfig.minBlockArea)
			{
				num13++;
			}
			int val = Mathf.Max(num13, this.urbanAreaConfig.maxBlockHeight);
			num12 = Mathf.Clamp(num12, num13, val);
			ConnectivityNetwork road = ConnectivityNetworks.Road;
			ConnectivityNetworkLayer realityLayer = road.realityLayer;
			// Tries every offset that still contains the building. The first offset whose ring
			// validates and whose interior has no road wins.
			for (int i = 0; i <= num11 - num7; i++)
			{
				for (int j = 0; j <= num12 - num8; j++)
				{
					minX = num - i;
					minY = num3 - j;
					// The +1 puts min and max on the road ring, leaving an interior of num11 by
					// num12 tiles.
					maxX = minX + num11 + 1;
					maxY = minY + num12 + 1;
					List<int> list2 = ListPool<int>.Get();
					PathHelper.MakePath(minX, minY, maxX, maxY, list2, PathHelper.MakePathOptions.INCLUDE_CORNERS);
					string text;
					if (!realityLayer.ValidatePathPlacement(list2, out text))
					{
						ListPool<int>.Return(list2);
					}
					else
					{
						ListPool<int>.Return(list2);
						if (!this.BlockContainsRoads(road, minX, maxX, minY, maxY))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool FindBlockExtents(Building building, out int minX, out int maxX, out int minY, out int maxY)
		{
			int tile = building.tile;
			Direction rotation = building.rotation;
			return this.FindBlockExtents(building.prefab, tile, rotation, out minX, out maxX, out minY, out maxY);
		}

		private bool BlockContainsRoads(ConnectivityNetwork network, int minX, int maxX, int minY, int maxY)
		{
			// Only interior tiles are checked; the ring itself may already be road.
			for (int i = minX + 1; i < maxX; i++)
			{
				for (int j = minY + 1; j < maxY; j++)
				{
					if (network.At(Tile.GetIndex(i, j)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public List<int> TryGetBlockPath(Building prefab, int tile, Direction rotation, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			int num;
			int num2;
			int num3;
			int num4;
			if (!this.FindBlockExtents(prefab, tile, rotation, out num, out num2, out num3, out num4))
			{
				return preAlloc;
			}
			PathHelper.MakePath(num, num3, num2, num4, preAlloc, PathHelper.MakePathOptions.INCLUDE_CORNERS);
			return preAlloc;
		}

		private void PlacePathAroundBlock(int minX, int maxX, int minY, int maxY)
		{
			this._path.Clear();
			PathHelper.MakePath(minX, minY, maxX, maxY, this._path, PathHelper.MakePathOptions.INCLUDE_CORNERS);
			// FORCE_REPLACE_OWNER gives the settlement ownership of road already lying on the
			// ring.
			ConnectivityNetworks.Road.realityLayer.PlacePath(this._path, base.settlement, null, ConnectivityNetworkLayer.PlaceOptions.FORCE_REPLACE_OWNER);
		}

		private void AddBlock(int minX, int maxX, int minY, int maxY)
		{
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			lock (residentialBlockTiles)
			{
				for (int i = minX + 1; i < maxX; i++)
				{
					for (int j = minY + 1; j < maxY; j++)
					{
						int index = Tile.GetIndex(i, j);
						// Interior tiles that can't be built on are left out of the block.
						if (!World.instance.block.IsBlocked(index, BlockReason.CantBuild))
						{
							this._residentialBlockTiles.Add(index);
						}
					}
				}
			}
		}

		public List<int> GetResidentialBlockTiles(List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			lock (residentialBlockTiles)
			{
				foreach (int item in this._residentialBlockTiles)
				{
					preAlloc.Add(item);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Adds the tile without a duplicate check; used to restore saved tiles.
		/// </summary>
		public void ForceAddResidentialBlockTile(int tile)
		{
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			lock (residentialBlockTiles)
			{
				this._residentialBlockTiles.Add(tile);
			}
		}

		private List<int> _residentialBlockTiles = new List<int>();

		private readonly List<int> _path = new List<int>();
	}
}
