/*
 * Builds the world's regions. It labels tiles as land or water, makes one RegionGroup per land
 * blob, and picks the centre spacing from the sizes table by map size. RegionGenerator then places
 * centres, groups that got none are merged into their nearest group, TileMapper assigns every
 * tile, and each region gets borders and is registered with RegionManager under the next
 * settlement name. Merging must come before tile mapping, because MapLandTiles asks each group for
 * its closest region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class WGRegions : WGBehaviour {
		[Serializable]
		public class RegionSize {
			public RangedFloat regionSize;
			public int mapSizeThreshold;
		}
		
		public GeneralLocalizations generalLocalizations;
		public RegionSize[] sizes;

		public WGRegions() : base() {}
		
		private SettlementNameList settlementNames { get { return ManagerBehaviour<GameParametersManager>.instance.world.settlementNames; } }

		protected override WGResult DoGenerate() {
			// Order size array by map size threshold descending
			sizes = sizes.OrderByDescending(s => s.mapSizeThreshold).ToArray();
			
			// Label blobs
			var blobs = new BlobLabeler<BlobType>();
			blobs.DoLabel(LabelTile, (label1, label2) => label1 == label2);

			IList<RegionGroup> regionGroups = new List<RegionGroup>();
			foreach (TileBlob<BlobType> blob in blobs.GetBlobs(BlobType.Land)) {
				regionGroups.Add(new RegionGroup(blob.tiles));
			}

			// Determine region size relative to map size
			float minDistanceBetweenRegionCenters = 0;
			// If no threshold matches, the spacing stays 0. EvaluateTile then uses a one-tile
			// window, and the spacing check always passes.
			for (var index = 0; index < sizes.Length; index++) {
				if (World.Size >= sizes[index].mapSizeThreshold) {
					// Spacing is map size times a random factor from the entry's range times the
					// global regionSize setting.
					minDistanceBetweenRegionCenters = World.Size * sizes[index].regionSize.RandomInRange(true) *
					                                  ManagerBehaviour<GameParametersManager>.instance.world.regionSize;
					break;
				}
			}

			// Generate region centers
			var regionGenerator = new RegionGenerator(generalLocalizations);
			WGResult result = regionGenerator.GenerateRegions(regionGroups, Mathf.RoundToInt(minDistanceBetweenRegionCenters));
			if (!result.successful)
				return result;
			
			// Merge groups that have no regions into the closest region
			MergeEmptyGroups(regionGroups);
			
			// Map tiles to regions
			var tileMapper = new TileMapper();
			tileMapper.DoMapTiles(regionGroups, blobs);

			// Generate borders
			IEnumerable<WGRegionData> regions = regionGroups.SelectMany(buildGroup => buildGroup.regions);
			foreach (WGRegionData region in regions) {
				// Borders must exist before CreateRegion, which is passed region.borders.
				region.GenerateBorders(0.5f);
				ManagerBehaviour<RegionManager>.instance.CreateRegion(settlementNames.Next(), 
						Tile.GetIndex(region.center), region.tiles.ToList(), region.borders.ToList());
			}
			
			return WGResult.Success();
		}
		
		private BlobType LabelTile(int tile) {
			return World.Water.IsWater(tile) ? BlobType.Water : BlobType.Land;
		}

		private void MergeEmptyGroups(IList<RegionGroup> groups) {
			// Walks backwards so that RemoveAt does not shift unvisited entries.
			for (int index = groups.Count - 1; index >= 0; --index) {
				RegionGroup group = groups[index];
				if (group.regions.Count > 0)
					continue;
				
				groups.RemoveAt(index);
				// Distance is measured from the group's first tile in set order, not from its
				// centre.
				Int2 coordinates = Tile.GetCoordinates(group.tiles.ElementAt(0));
				float closestRegionDistance = float.PositiveInfinity;
				RegionGroup closestGroup = null;
				foreach (RegionGroup otherGroup in groups) {
					foreach (WGRegionData region in otherGroup.regions) {
						float distance = DistanceMetrics.Euclidean(coordinates, region.center);
						if (distance < closestRegionDistance) {
							closestRegionDistance = distance;
							closestGroup = otherGroup;
						}
					}
				}
				foreach (int tile in group.tiles) {
					// The tiles are only added to the group here; TileMapper later splits them
					// among that group's regions.
					closestGroup.tiles.Add(tile);
				}
			}
		}
	}
}
