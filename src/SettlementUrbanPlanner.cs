/*
 * Drives a settlement's urban growth. ExpandUrbanArea queues house prefabs on the
 * ActorBuildingQueue, plus decorations for the lowest tier. Each completed request comes back
 * through OnBuilt, which asks the ResidentialBlockPlanner on the same object to wrap the building
 * in a road block. Block queries are passed straight to that planner. As a placement decorator it
 * offers block tiles as suggested sites for residential prefabs. For saving, block tiles are
 * copied into a serialized list, and they are added back after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class SettlementUrbanPlanner : SettlementBehaviour, ISettlementUrbanPlanner, IPlacementFinderDecorator
	{
		private SettlementDecorationConfig[] decorations
		{
			get
			{
				return base.settlement.type.decorations;
			}
		}

		/// <summary>
		/// A tile passes if it is in a block, or if none of its four neighbours is blocked for
		/// networks or is a road intersection.
		/// </summary>
		public bool ValidateTile(int tile)
		{
			return this.IsResidentialBlockTile(tile) || !this.MayBlockFurtherExpansion(tile);
		}

		public bool IsResidentialBlockTile(int tile)
		{
			return this._blockPlanner.IsResidentialBlockTile(tile);
		}

		public bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation)
		{
			return this._blockPlanner.CanPlaceBlockAroundBuilding(prefab, tile, rotation);
		}

		public List<int> TryGetBlockPath(Building prefab, int tile, Direction direction, List<int> preAlloc = null)
		{
			return this._blockPlanner.TryGetBlockPath(prefab, tile, direction, preAlloc);
		}

		public void ExpandUrbanArea(int count = 1, SettlementTier tier = null)
		{
			if (count <= 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			tier = (tier ?? base.settlement.tier);
			for (int i = 0; i < count; i++)
			{
				// Decorations are only requested alongside houses of a tier that has no previous
				// tier.
				if (tier.previousTier == null)
				{
					this.RequestDecorations(count, i);
				}
				this._buildingQueue.RequestBuilding(this.ChooseHousePrefab(tier), base.settlement.placementContext, new BuildingQueueRequestHandledDelegate(this.OnBuilt));
			}
		}

		public List<int> GetResidentialBlockTiles(List<int> preAlloc = null)
		{
			return this._blockPlanner.GetResidentialBlockTiles(preAlloc);
		}

		private void RequestDecorations(int houseCount, int houseIndex)
		{
			// Adds this batch to the buildings already counted under housesTag. The value is
			// recomputed for each house in the batch.
			int plannedHouseCount = houseCount + base.settlement.buildings.Count(this.housesTag);
			SettlementDecorationConfig[] array = this.decorations;
			for (int i = 0; i < array.Length; i++)
			{
				SettlementDecorationConfig decorationConfig = array[i];
				if (decorationConfig.prefabs.Length == 0)
				{
					throw new InvalidOperationException();
				}
				int existingDecorations = 0;
				foreach (Building prefab in decorationConfig.prefabs)
				{
					existingDecorations += base.settlement.buildings.Count(prefab);
				}
				// Example: density 0.1, 30 existing houses and a batch of 20 give floor(5) = 5.
				// With 1 decoration already built, the shortfall is 4 and the interval is 20 / 4 =
				// 5. If none finish meanwhile, decorations are requested with the 5th, 10th, 15th
				// and 20th houses.
				int shortfall = Mathf.FloorToInt(decorationConfig.density * plannedHouseCount) - existingDecorations;
				if (shortfall > 0)
				{
					int interval = Mathf.Max(1, houseCount / shortfall);
					if ((houseIndex + 1) % interval == 0)
					{
						Building decorationPrefab = decorationConfig.prefabs[UnityEngine.Random.Range(0, decorationConfig.prefabs.Length)];
						this._buildingQueue.RequestBuilding(decorationPrefab, base.settlement.placementContext, new BuildingQueueRequestHandledDelegate(this.OnBuilt));
					}
				}
			}
		}

		private Building ChooseHousePrefab(SettlementTier tier)
		{
			List<Building> housePrefabs = base.settlement.type.GetHousePrefabs(tier);
			return Utils.RandomItem<Building>(housePrefabs, true);
		}

		public void OnSavegameSerialize()
		{
			// The pooled copy from GetResidentialBlockTiles is copied into a fresh list, then
			// returned to the pool.
			this._savegameBlockTiles = new List<int>();
			List<int> residentialBlockTiles = this.GetResidentialBlockTiles(null);
			foreach (int item in residentialBlockTiles)
			{
				this._savegameBlockTiles.Add(item);
			}
			ListPool<int>.Return(residentialBlockTiles);
		}

		public void AfterSavegameLoad()
		{
			foreach (int tile in this._savegameBlockTiles)
			{
				this._blockPlanner.ForceAddResidentialBlockTile(tile);
			}
			// Cleared after restoring, so the tiles are held only by the block planner.
			this._savegameBlockTiles = null;
		}

		private bool MayBlockFurtherExpansion(int tile)
		{
			for (int i = 0; i < 4; i++)
			{
				int neighbour = tile + Tile.dir4[i];
				if (World.instance.block.IsBlocked(neighbour, BlockReason.CantBuildNetwork) || this.IsRoadIntersection(neighbour))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsRoadIntersection(int tile)
		{
			ConnectivityNetwork road = ConnectivityNetworks.Road;
			// A road tile counts as an intersection when both neighbours of any consecutive pair
			// of dir4 directions, including the pair 3 and 0, are also road.
			return road.At(tile) && ((road.At(tile + Tile.dir4[0]) && road.At(tile + Tile.dir4[1])) || (road.At(tile + Tile.dir4[1]) && road.At(tile + Tile.dir4[2])) || (road.At(tile + Tile.dir4[2]) && road.At(tile + Tile.dir4[3])) || (road.At(tile + Tile.dir4[3]) && road.At(tile + Tile.dir4[0])));
		}

		private void OnBuilt(BuildingQueueRequestHandledDelegateArgs args)
		{
			// A failed request gets no block, only a warning that names the settlement.
			if (args.state == BuildingQueueRequestState.FAILED)
			{
				Debug.LogWarning(string.Format("Could not build house for '{0}'.", base.settlement.settlementName));
				return;
			}
			this._blockPlanner.TryPlaceBlockAroundBuilding(args.building);
		}

		protected override void Awake()
		{
			this._buildingQueue = base.GetComponent<ActorBuildingQueue>();
			this._blockPlanner = base.GetComponent<ResidentialBlockPlanner>();
			base.Awake();
		}

		[ContextMenu("Build 100 T1 houses")]
		private void BuildTierOneHouses()
		{
			this.ExpandUrbanArea(100, this.FindTier(0));
		}

		[ContextMenu("Build 50 T2 houses")]
		private void BuildTierTwoHouses()
		{
			// Unlike the tier-one command, this queues houses with no callback, so no blocks or
			// decorations follow.
			this.BuildHouses(50, this.FindTier(1));
		}

		[ContextMenu("Build 10 T3 houses")]
		private void BuildTierTrheeHouses()
		{
			this.BuildHouses(10, this.FindTier(2));
		}

		private SettlementTier FindTier(int tierId)
		{
			// Yields null when no tier has the given id.
			return Enumerable.FirstOrDefault<SettlementTier>(((System.Collections.IEnumerable)GameData.instance.GetAssetsRO(typeof(SettlementTier))).Cast<SettlementTier>(), (SettlementTier x) => x.tierId == tierId);
		}

		private void BuildHouses(int count, SettlementTier tier)
		{
			for (int i = 0; i < count; i++)
			{
				this._buildingQueue.RequestBuilding(this.ChooseHousePrefab(tier), base.settlement.placementContext, null);
			}
		}

		public void GetSuggestedTiles(Building prefab, PlacementContext context, IActor owner, List<int> suggestedTiles)
		{
			// Only prefabs in the residential category get block tiles as suggestions.
			if (!prefab.category.IsInCategory(this.residentialCategory))
			{
				return;
			}
			List<int> residentialBlockTiles = this.GetResidentialBlockTiles(null);
			foreach (int item in residentialBlockTiles)
			{
				suggestedTiles.Add(item);
			}
			ListPool<int>.Return(residentialBlockTiles);
		}

		[GameDataObjectProperty(typeof(BuildingCategory), null)]
		public BuildingCategory residentialCategory;

		[GameDataObjectProperty(typeof(BuildingTag), null)]
		public BuildingTag housesTag;

		private ActorBuildingQueue _buildingQueue;

		private ResidentialBlockPlanner _blockPlanner;

		[SavegameSerialized]
		private List<int> _savegameBlockTiles;
	}
}
