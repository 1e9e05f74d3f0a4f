using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	/// <summary>
	/// Generation step that gives every region a type and scatters land and water resource sites
	/// over the world according to the difficulty's frequency range.
	/// </summary>
	public class WGResources : WGBehaviour
	{
		/// <summary>
		/// A region flavour; resources lists which nodes may spawn in regions of this type.
		/// </summary>
		[System.Serializable] public class RegionType
		{
			/// <summary>
			/// Share of all regions that must get this type, e.g. 0.2 of 40 regions gives at least
			/// 8; any value still yields at least one region.
			/// </summary>
			[Range(0, 1)]
			public float minCoverage;
			public ResourceSpawnInfo[] resources;

			public bool CanSpawn(ResourceNode resource)
			{
				foreach(ResourceSpawnInfo info in resources)
				{
					if(info.resource == resource) return true;
				}

				return false;
			}
		}

		[System.Serializable] public class ResourceSpawnInfo
		{
			[GameDataObjectProperty(typeof(ResourceNode))]
			public ResourceNode resource;
			/// <summary>
			/// Running count across regions, reset in PairRegions so each generation starts from
			/// zero.
			/// </summary>
			[System.NonSerialized][HideInInspector]
			public int amountSpawned;

		}

		[FormerlySerializedAs("resourcesMultiply")]
		public float overallSpawnedAmountMultiplier = 1.0f;
		[FormerlySerializedAs("landResourcesMinDistanceToRegionCenter")]
		public int minDistanceToRegionCenter = 30;
		public int minWaterDepth = 3;
		[FormerlySerializedAs("tilesBetweenOcean")]
		[FormerlySerializedAs("tilesBetweenWater")]
		public int minDistanceBetweenWaterResources = 50;
		/// <summary>
		/// Water amount is scaled by world size times this, e.g. 1/256 on a 512 world doubles the
		/// rolled amount.
		/// </summary>
		public float waterResourcesAmountMultiplierPerTile = 1/256f;
		[FormerlySerializedAs("PANIC")]
		public int panic = 1000;

		public RegionType[] regionTypes;
		public RangedInt[] resourceFrequency;

		private readonly Dictionary<RegionType, int> _coverageMap = new Dictionary<RegionType, int>();

		protected override WGResult DoGenerate()
		{
			// One spawner is shared by land and water passes; each pass resets it with its own
			// candidate tiles.
			var spawner = new ResourceSpawner(minWaterDepth, panic);
			var regions = PairRegions();

			SpawnLandResources(spawner, regions);
			SpwanWaterResources(spawner, regions);

			// Must run after both spawn passes so regions see every placed site.
			UpdateRegions();

			return WGResult.Success();
		}

		private Dictionary<Region, RegionType> PairRegions()
		{
			//1 get all regions and store them in a list
			var regions = ManagerBehaviour<RegionManager>.instance.regions.ToList();

			//2 assign coverage counter depending on region type's min coverage
			foreach(var regionType in regionTypes)
			{
				// At least one region per type, so every configured type appears whenever there
				// are enough regions.
				int minCoverage = Mathf.Max(1, Mathf.CeilToInt(regions.Count * regionType.minCoverage));

				//3 reset spawnamount 
				foreach(var resourceSpawnInfo in regionType.resources)
				{
					resourceSpawnInfo.amountSpawned = 0;
				}

				_coverageMap[regionType] = minCoverage;
			}

			//4 pair random region type with region and store it a in new dictionary
			var regionDataPairs = new Dictionary<Region, RegionType>();
			foreach(var r in regions)
			{
				// Types are handed out in array order until each one's coverage count is used up.
				regionDataPairs.Add(r, PickRegionType());
			}

			return regionDataPairs;
		}

		private void SpawnLandResources(ResourceSpawner resourceSpawner, Dictionary<Region, RegionType> regionsTypePairs)
		{
			HashSet<int> regionBuildableTiles = new HashSet<int>();

			foreach (var kv in regionsTypePairs)
			{
				var regionType = kv.Value;
				var region = kv.Key;

				if (regionType.resources.Length <= 0) continue;

				//get buildable tiles
				regionBuildableTiles.Clear();
				// Candidates exclude border, unbuildable and water tiles and anything closer than
				// minDistanceToRegionCenter to the region center.
				regionBuildableTiles.UnionWith(region.tiles.Where(x =>
					!Tile.IsBorder(x) &&
					!World.instance.block.IsBlocked(x, BlockReason.CantBuild) &&
					!World.instance.water.IsWater(x) && 
					!(Mathf.CeilToInt(Tile.Distance(x, region.center)) < minDistanceToRegionCenter)
				));

				resourceSpawner.Reset(regionBuildableTiles);

				//sort ResourceSpawnInfo[] dependent on already spawned amount in ascending order
				var regionResources = regionType.resources.Where(spawnInfo => AllowResourceNodePrefab(spawnInfo.resource)).OrderBy(spawnInfo => spawnInfo.amountSpawned);
				foreach (var spawnInfo in regionResources)
				{
					if (!spawnInfo.resource.generation.canSpawnOnLand) continue;

					//pick a random amount X of the current resource to place from its range
					int amountCount = GetRandomResourceAmount(spawnInfo.resource);
					for (int i = 0; i < amountCount; i++)
					{
						var resourceSite = new ResourceSite(spawnInfo.resource);
						if (resourceSpawner.PlaceResourceSite(resourceSite))
						{
							region.AddResourceSite(resourceSite);
						}
					}

					//add amountCount to amountSpawned
					spawnInfo.amountSpawned += amountCount;
				}
			}
		}

		/// <summary>
		/// Returns the first type that still has coverage left and decrements it; a type leaves the
		/// map once its count reaches zero.
		/// </summary>
		private RegionType PickRegionType()
		{
			foreach(var regionType in regionTypes)
			{
				if(_coverageMap.TryGetValue(regionType, out int coverage))
				{
					coverage--;
					if(coverage <= 0)
						_coverageMap.Remove(regionType);
					else
						_coverageMap[regionType] = coverage;

					return regionType;
				}
			}

			//if nothings left in the list return something random to prevent the game from missing a pair
			return regionTypes[World.instance.deterministicRandom.Next(0, regionTypes.Length - 1)];
		}

		/// <summary>
		/// Hook for subclasses to leave resources out; the base allows all.
		/// </summary>
		protected virtual bool AllowResourceNodePrefab(ResourceNode node)
		{
			return true;
		}

		private int GetRandomResourceAmount(ResourceNode resource)
		{
			int difficultyIndex = ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex;
			// resourceFrequency needs an entry for every difficulty index in use.
			RangedInt scaleValues = this.resourceFrequency[difficultyIndex];

			// Both multipliers apply, e.g. range 4..8 with 1.0 and 0.5 gives 2..4.
			float scaleValue = overallSpawnedAmountMultiplier * resource.generation.spawnedAmountMultiplier;
			//round because its an int, but still add this a an float for multipliers like 0.5 and such
			int min = Mathf.RoundToInt(scaleValues.min * scaleValue);
			int max = Mathf.RoundToInt(scaleValues.max * scaleValue);

			//roll min inclusive, max exclusive 
			//therefore increment max value by one so it dosent roll the max value exclusive
			int amount = World.instance.deterministicRandom.Next(min, max + 1);

			//if rand is 0 but resources need to be spawned, increment to 1
			amount = Mathf.Max(amount, 1);

			return amount;
		}

		private void SpwanWaterResources(ResourceSpawner resourceSpawner, Dictionary<Region, RegionType> regionData)
		{
			// Tiles must be lower than 12 minus the required depth, e.g. depth 3 allows heights up
			// to 8.
			int maxWaterTerrainHeight = 12 - minWaterDepth;
			HashSet<int> buildableTiles = new HashSet<int>();
			//If the resource is part of a different region than the one where its build on
			//it might not be able to build because of RegionRestrictions
			//that why we pool all tiles from every region of the RegionType
			//which can now include multiple Regions over the map

			foreach(ResourceNode resource in GameData.instance.GetAssets<ResourceNode>())
			{
				if(!resource.generation.canSpawnOnWater || !AllowResourceNodePrefab(resource))
					continue;

				int amount = GetRandomResourceAmount(resource);
				//amount per parts, relative to the world size
				amount = Mathf.RoundToInt(amount * World.Size * waterResourcesAmountMultiplierPerTile);

				// Tiles are pooled from every region whose type lists this resource, so one
				// resource can land in any of them.
				var regions = regionData.Where(rd => rd.Value.CanSpawn(resource)).ToList();
		
				//pool all the tiles
				var tiles = regions.SelectMany(rd => rd.Key.tiles);

				//filter all valid tiles which are water and depth > minWaterDepth	
				tiles = tiles.Where(t => World.Water.IsWater(t));
				tiles = tiles.Where(t => World.Height.GetMaxHeight(t) < maxWaterTerrainHeight);
				tiles = tiles.Where(t => !Tile.IsBorder(t));
				tiles = tiles.Where(t =>
				{
					// Distance is checked against the center of the region that owns the tile, not
					// one of the pooled regions.
					var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(t);
					return Mathf.CeilToInt(Tile.Distance(t, region.center)) >= minDistanceToRegionCenter;
				});

				//save these tiles for later to prevent them from being spawned on again
				//these are just possible water tiles which will be checked for prefab restrictions like chunk height etc
				buildableTiles.Clear();
				buildableTiles.UnionWith(tiles);
				// The spawner now works on the same set that gets emptied below, so blocked tiles
				// drop out of later placements.
				resourceSpawner.Reset(buildableTiles);

				for (int i = 0; i < amount; i++)
				{
					//one by one spawn the resources on this map
					var resourceSite = new ResourceSite(resource);
					if(!resourceSpawner.PlaceResourceSite(resourceSite))
						continue;

					//add the site to the matching region
					var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(resourceSite.center);
					region.AddResourceSite(resourceSite);

					//dont touch waterresources near each other to have a wider range and cover the ressource better
					//if theres already a water resource nearby
					int x, y;
					Tile.GetCoordinates(resourceSite.center, out x, out y);
					// Clears a square of side 2 * minDistanceBetweenWaterResources + 1 around the
					// site, e.g. 101 by 101 tiles for 50.
					for (int dx = -1 * minDistanceBetweenWaterResources; dx <= minDistanceBetweenWaterResources; dx++)
					{
						for(int dy = -1 * minDistanceBetweenWaterResources; dy <= minDistanceBetweenWaterResources; dy++)
						{
							int x_ = x + dx;
							int y_ = y + dy;
							if(!Tile.IsValid(x_, y_))
								continue;

							buildableTiles.Remove(Tile.GetIndex(x_, y_));
						}
					}
				}
			}
		}

		private void UpdateRegions()
		{
			// Blocks the generator until every queued region has finished scanning.
			var await = new AutoResetEvent(false);
			// Counter starts at the region count; the worker that brings it to zero releases the
			// wait.
			int count = ManagerBehaviour<RegionManager>.instance.regionCount;
			foreach(var region in ManagerBehaviour<RegionManager>.instance.regions)
			{
				// Local function captures this loop's region, so each queued item scans its own
				// region.
				void GetRegionResources(System.Object state)
				{
					region.FindAvailableResources();

					if(Interlocked.Decrement(ref count) == 0)
					{
						await.Set();
					}
				}

				ThreadPool.QueueUserWorkItem(GetRegionResources);
			}
			await.WaitOne();
		}
	} 

}
