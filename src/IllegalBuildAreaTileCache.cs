/*
 * Marks which tiles lie within a set distance of the local player's buildings so that CanBuiltAt
 * can refuse them. Each building's footprint bounding box is grown by that distance and clamped to
 * the world. Every tile in the box gets its reference count raised, and demolition lowers the
 * counts again. An overlapping area therefore stays blocked until every building covering it is
 * gone. Initialize must run once: it counts the existing buildings and subscribes to new
 * registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class IllegalBuildAreaTileCache
	{
		public int distanceFromPlayerBuildings { get; }

		readonly Action<Building, IActor, IActor> _onBuildingRemovedDelegate;
		/// <summary>
		/// _affected keeps, for each building, the exact tiles counted for it, which are needed to
		/// undo the counts. _count maps a tile index to the number of buildings covering it, and a
		/// missing key means the tile is free.
		/// </summary>
		readonly Dictionary<Building, List<int>> _affected = new Dictionary<Building, List<int>>();
		readonly Dictionary<int, int> _count = new Dictionary<int, int>();
		/// <summary>
		/// The lock guards only _count; _affected is read and written outside it.
		/// </summary>
		readonly object _lock = new object();

		public IllegalBuildAreaTileCache(int distanceFromPlayerBuildings)
		{
			this.distanceFromPlayerBuildings = distanceFromPlayerBuildings;

			this._onBuildingRemovedDelegate = OnBuildingRemoved;
		}

		public void Initialize()
		{
			foreach (var building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
			{
				this.OnBuildingAdded(building);
			}

			ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered += this.OnBuildingAdded;
		}

		public bool CanBuiltAt(int tile)
		{
			lock (_lock)
			{
				// A tile is buildable only if no building area counts it.
				return !this._count.ContainsKey(tile);
			}
		}

		public void OnBuildingAdded(Building building)
		{
			if (building.GetOwner() != Player.localPlayer)
				return;
			
			if (this._affected.ContainsKey(building))
			{
				Debug.LogWarning($"{nameof(OnBuildingAdded)} invoked more than once for building {building.prefab.buildingName}.");
				return;
			}

			var affectedTiles = ListPool<int>.Get();
			building.topology.GetAffectedTiles(affectedTiles);

			int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
			foreach (var tile in affectedTiles)
			{
				int tileX, tileY;
				Tile.GetCoordinates(tile, out tileX, out tileY);
				minX = Mathf.Min(minX, tileX);
				maxX = Mathf.Max(maxX, tileX);

				minY = Mathf.Min(minY, tileY);
				maxY = Mathf.Max(maxY, tileY);
			}

			// Example: a footprint spanning x 10..12 with a distance of 3 gives 7..15; near the
			// edge, a minX of 1 - 3 becomes 0.
			minX = Mathf.Max(minX - this.distanceFromPlayerBuildings, 0);
			maxX = Mathf.Min(maxX + this.distanceFromPlayerBuildings, World.Size - 1);
			minY = Mathf.Max(minY - this.distanceFromPlayerBuildings, 0);
			maxY = Mathf.Min(maxY + this.distanceFromPlayerBuildings, World.Size - 1);
			
			// The same pooled list is reused to hold the expanded area, and it stays in _affected
			// until the building is removed.
			affectedTiles.Clear();

			lock(this._lock)
			{
				for (var tileX = minX; tileX <= maxX; tileX++)
				{
					for (var tileY = minY; tileY <= maxY; tileY++)
					{
						var tileIndex = Tile.GetIndex(tileX, tileY);
						affectedTiles.Add(tileIndex);
						int count;
						if (!_count.TryGetValue(tileIndex, out count))
							count = 0;
						this._count[tileIndex] = count + 1;
					}
				}
			}

			this._affected[building] = affectedTiles;
			// The duplicate check above ensures the demolish handler is added only once per
			// building.
			building.onDemolish += this._onBuildingRemovedDelegate;
		}

		public void OnBuildingRemoved(Building building, IActor actor, IActor owner)
		{
			building.onDemolish -= this._onBuildingRemovedDelegate;

			// Only a building that the local player owned releases the tiles, whoever demolished
			// it; the handler is still unsubscribed first in every case.
			if (owner != Player.localPlayer)
				return;
	
			List<int> affectedTiles;
			if (!this._affected.TryGetValue(building, out affectedTiles))
			{
				Debug.LogWarning($"{nameof(OnBuildingRemoved)} invoked for unknown building {building.buildingName}.");
				return;
			}

			lock (this._lock)
			{
				foreach (var affectedTile in affectedTiles)
				{
					// When a count drops to zero its key is removed, so CanBuiltAt treats the tile
					// as free again.
					if ((this._count[affectedTile] -= 1) == 0)
						this._count.Remove(affectedTile);
				}
			}

			this._affected.Remove(building);
			// The list goes back to the pool only here, after it has left _affected.
			ListPool<int>.Return(affectedTiles);
		}
	}
}
