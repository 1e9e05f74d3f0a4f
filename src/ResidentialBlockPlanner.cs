/*
 * Plans rectangular residential blocks ringed by road around houses and keeps the set of tiles
 * that lie inside those blocks. When a building is completed, TryPlaceBlockAroundBuilding either
 * removes the block tiles the building now covers or searches for a block rectangle that holds it.
 * After a successful search it lays the road ring on the reality layer and records the interior
 * tiles. Every reader and writer of the tile list locks on the list itself. Block sizes come from
 * the settlement's urban area config.
 */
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
			lock (residentialBlockTiles)
			{
				result = this._residentialBlockTiles.Contains(tile);
			}
			return result;
		}

		/// <summary>
		/// True when the tile already lies in a block, so no new block is needed, or when
		/// FindBlockExtents can fit a new one.
		/// </summary>
		public bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation)
		{
			int minX;
			int maxX;
			int minY;
			int maxY;
			return this.IsResidentialBlockTile(tile) || this.FindBlockExtents(prefab, tile, rotation, out minX, out maxX, out minY, out maxY);
		}

		public void TryPlaceBlockAroundBuilding(Building building)
		{
			List<int> buildingTiles = ListPool<int>.Get();
			building.topology.GetAffectedTiles(buildingTiles);
			List<int> residentialBlockTiles = this._residentialBlockTiles;
			lock (residentialBlockTiles)
			{
				int count = this._residentialBlockTiles.Count;
				// Walks backwards so that RemoveAt does not shift the indices still to be visited.
				for (int i = count - 1; i >= 0; i--)
				{
					int blockTile = this._residentialBlockTiles[i];
					if (buildingTiles.Contains(blockTile))
					{
						this._residentialBlockTiles.RemoveAt(i);
					}
				}
				// If the building covered any block tiles, it sits inside an existing block, so no
				// new block is planned.
				if (count != this._residentialBlockTiles.Count)
				{
					ListPool<int>.Return(buildingTiles);
					return;
				}
			}
			ListPool<int>.Return(buildingTiles);
			int minX;
			int maxX;
			int minY;
			int maxY;
			if (!this.FindBlockExtents(building, out minX, out maxX, out minY, out maxY))
			{
				return;
			}
			// PlacePathAroundBlock fills _path, which the next line marks important, so these two
			// calls must stay in this order.
			this.PlacePathAroundBlock(minX, maxX, minY, maxY);
			base.settlement.MakeTilesImportant(this._path);
			this.AddBlock(minX, maxX, minY, maxY);
		}

		private bool FindBlockExtents(Building prefab, int tile, Direction rotation, out int minX, out int maxX, out int minY, out int maxY)
		{
			minX = (maxX = (minY = (maxY = 0)));
			List<int> buildingRing = ListPool<int>.Get();
			prefab.topology.GetPathAroundBuilding(tile, rotation, buildingRing, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
			int ringMinX = int.MaxValue;
			int ringMaxX = int.MinValue;
			int ringMinY = int.MaxValue;
			int ringMaxY = int.MinValue;
			foreach (int ringTile in buildingRing)
			{
				int x;
				int y;
				Tile.GetCoordinates(ringTile, out x, out y);
				ringMinX = Mathf.Min(ringMinX, x);
				ringMaxX = Mathf.Max(ringMaxX, x);
				ringMinY = Mathf.Min(ringMinY, y);
				ringMaxY = Mathf.Max(ringMaxY, y);
			}
			ListPool<int>.Return(buildingRing);
			// The ring without corners lies one tile outside the footprint on each side. A
			// footprint at x 10..11 gives a ring from 9 to 12, so the width is 12 - 9 - 1 = 2.
			int footprintWidth = ringMaxX - ringMinX - 1;
			int footprintHeight = ringMaxY - ringMinY - 1;
			int tileX;
			int tileY;
			Tile.GetCoordinates(tile, out tileX, out tileY);
			// The tile coordinate gives a size that varies with position but is the same every
			// time for the same tile. With maxBlockWidth 4 and tileX 13 it gives 13 % 5 = 3, which
			// is then clamped to at least the footprint width and minBlockWidth.
			int blockWidth = tileX % (this.urbanAreaConfig.maxBlockWidth + 1);
			blockWidth = Mathf.Clamp(blockWidth, Mathf.Max(footprintWidth, this.urbanAreaConfig.minBlockWidth), this.urbanAreaConfig.maxBlockWidth);
			int blockHeight = tileY % (this.urbanAreaConfig.maxBlockHeight + 1);
			int minHeight = Mathf.Max(footprintHeight, this.urbanAreaConfig.minBlockHeight);
			// Height grows until the block reaches minBlockArea. With width 3, minimum height 2
			// and area 8, the product 6 is below 8, so the height rises to 3.
			while (blockWidth * minHeight < this.urbanAreaConfig.minBlockArea)
			{
				minHeight++;
			}
			int maxHeight = Mathf.Max(minHeight, this.urbanAreaConfig.maxBlockHeight);
			blockHeight = Mathf.Clamp(blockHeight, minHeight, maxHeight);
			ConnectivityNetwork road = ConnectivityNetworks.Road;
			ConnectivityNetworkLayer realityLayer = road.realityLayer;
			// Each offset shifts the block toward lower x and y by up to the spare interior space,
			// which keeps the building inside. The first candidate in this order whose ring
			// validates as a road path and whose interior holds no road wins.
			for (int i = 0; i <= blockWidth - footprintWidth; i++)
			{
				for (int j = 0; j <= blockHeight - footprintHeight; j++)
				{
					minX = ringMinX - i;
					minY = ringMinY - j;
					// The +1 puts min and max on the road ring, leaving an interior of blockWidth by
					// blockHeight tiles.
					maxX = minX + blockWidth + 1;
					maxY = minY + blockHeight + 1;
					List<int> blockRing = ListPool<int>.Get();
					PathHelper.MakePath(minX, minY, maxX, maxY, blockRing, PathHelper.MakePathOptions.INCLUDE_CORNERS);
					string error;
					if (!realityLayer.ValidatePathPlacement(blockRing, out error))
					{
						ListPool<int>.Return(blockRing);
					}
					else
					{
						ListPool<int>.Return(blockRing);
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

		/// <summary>
		/// Only interior tiles strictly between the bounds are checked, not the ring itself.
		/// </summary>
		private bool BlockContainsRoads(ConnectivityNetwork network, int minX, int maxX, int minY, int maxY)
		{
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
			// The ring is appended to preAlloc. When no block fits, preAlloc is returned
			// unchanged.
			ListPool<int>.GetIfNull(ref preAlloc);
			int minX;
			int maxX;
			int minY;
			int maxY;
			if (!this.FindBlockExtents(prefab, tile, rotation, out minX, out maxX, out minY, out maxY))
			{
				return preAlloc;
			}
			PathHelper.MakePath(minX, minY, maxX, maxY, preAlloc, PathHelper.MakePathOptions.INCLUDE_CORNERS);
			return preAlloc;
		}

		private void PlacePathAroundBlock(int minX, int maxX, int minY, int maxY)
		{
			this._path.Clear();
			PathHelper.MakePath(minX, minY, maxX, maxY, this._path, PathHelper.MakePathOptions.INCLUDE_CORNERS);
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
						// Interior tiles that are blocked for building at this point are left out
						// of the block.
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
