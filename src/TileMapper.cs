using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class TileMapper {
		/// <summary>
		/// Water blobs that touch the map edge and have at least this many tiles count as rivers.
		/// All other water is treated as a lake.
		/// </summary>
		const int LAKE_THRESHOLD = 3000;

		public TileMapper() { }
	
		public void DoMapTiles(IEnumerable<RegionGroup> regionGroups, BlobLabeler<BlobType> blobs) {
			// Map land tiles
			Parallel.ForEach(regionGroups, MapLandTiles);
			
			// Map water tiles
			foreach (TileBlob<BlobType> blob in blobs.GetBlobs(BlobType.Water)) {
				if (blob.touchesWorldBoundaries && blob.tiles.Count >= LAKE_THRESHOLD) {
					MapRiverTiles(blob, regionGroups);
				} else {
					MapLakeTiles(blob, regionGroups);
				}
			}
			
			// Make sure each region has a single connected blob
			MergeIsolatedBlobs(regionGroups);
		}

		private void MapLandTiles(RegionGroup group) {
			foreach (int tile in group.tiles) {
				// The coordinates are shifted by up to 10 tiles with Perlin noise before the
				// nearest-centre lookup, so region borders wiggle instead of being straight
				// Voronoi edges.
				Int2 noisyCoords = GetCoordsPerlin(tile, noiseRadius: 10, noiseFrequency: 0.1f);
				WGRegionData closestRegion = group.FindClosestRegion(noisyCoords);

				closestRegion.AddLandTile(tile);
			}
		}
		
		private void MapLakeTiles(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups) {
			// The lake goes to the group owning the first land tile found on its contour. Region
			// lookups for it then happen within that group only.
			RegionGroup group = FindEnclosingGroup(blob, regionGroups);
			
			IDictionary<WGRegionData, int> regionTileCounter = new Dictionary<WGRegionData, int>();
			// On a tie the region that reached the count first keeps the lake, because the
			// comparison is strict.
			int maxTileCount = int.MinValue;
			WGRegionData regionWithMostTiles = null;
			
			foreach (int tile in blob.tiles) {
				Int2 noisyCoords = GetCoordsPerlin(tile, noiseRadius: 10, noiseFrequency: 0.1f);
				WGRegionData closestRegion = group.FindClosestRegion(noisyCoords);
				
				if (!regionTileCounter.TryGetValue(closestRegion, out var tileCount)) {
					tileCount = 0;
				}
				regionTileCounter[closestRegion] = ++tileCount;
				
				if (tileCount > maxTileCount) {
					maxTileCount = tileCount;
					regionWithMostTiles = closestRegion;
				}
			}
			
			// Assign all lake tiles to the region with the largest portion of the lake's tiles
			foreach (int tile in blob.tiles) {
				regionWithMostTiles.AddWaterTile(tile);
			}
		}
		
		private void MapRiverTiles(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups) {
			foreach (int tile in blob.tiles) {
				Int2 noisyCoords = GetCoordsPerlin(tile, noiseRadius: 10, noiseFrequency: 0.1f);
				
				// Of the nearest region in each group, the two closest are kept. The one with the
				// lower land tile count plus (World.Size/2) times distance wins, so distance
				// dominates.
				WGRegionData closestRegion = regionGroups.Select(group => group.FindClosestRegion(noisyCoords))
					.OrderBy(region => DistanceMetrics.Euclidean(region.center, noisyCoords))
					.Take(2).OrderBy(region => (float)region.landTileCount + (World.Size / 2) * DistanceMetrics.Euclidean(region.center, noisyCoords))
					.First();
				
				closestRegion.AddWaterTile(tile);
			}
		}
		
		private Int2 GetCoordsPerlin(int tile, int noiseRadius, float noiseFrequency) {
			Int2 coords = Tile.GetCoordinates(tile);

			// The x offset depends only on y and the y offset only on x. Each noise value is
			// mapped from 0..1 to -1..1, so the shift stays within ±noiseRadius.
			float slowVar = 2 * Mathf.PerlinNoise(0, coords.y * noiseFrequency) - 1;
			float fastVar = 2 * Mathf.PerlinNoise(coords.x * noiseFrequency, 0) - 1;

			int xPart = coords.x + (int) (slowVar * noiseRadius);
			int yPart = coords.y + (int) (fastVar * noiseRadius);
			return new Int2(xPart, yPart);
		}
	
		private RegionGroup FindEnclosingGroup(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups) {
			RegionGroup enclosingGroup = null;
			foreach (int contourTile in blob.contour[BlobType.Land]) {
				if ((enclosingGroup = GetGroupByTile(contourTile, regionGroups)) != null) {
					return enclosingGroup;
				}
			}
	
			return enclosingGroup;
		}

		private RegionGroup GetGroupByTile(int tile, IEnumerable<RegionGroup> regionGroups) {
			return regionGroups.FirstOrDefault(group => group.tiles.Contains(tile));
		}
		
		private static void MergeIsolatedBlobs(IEnumerable<RegionGroup> regionGroups) {
			// Maps tiles to regions to find in constant time the region
			// that contains a given tile.
			IDictionary<int, WGRegionData> regionsByTile = new Dictionary<int, WGRegionData>(World.SizeIndex);
			foreach (RegionGroup group in regionGroups) {
				foreach (WGRegionData region in group.regions) {
					foreach (int tile in region.tiles) {
						regionsByTile[tile] = region;
					}
				}
			}
	
			// For each region, do a connectedness search
			var regionLabeler = new BlobLabeler<WGRegionData>();
	
			// Label tiles based on what region they belong to
			regionLabeler.DoLabel(tile => {
				if (!regionsByTile.TryGetValue(tile, out WGRegionData region)) {
					Debug.LogError($"Found tile {tile} with no region assigned.");
					return null;
				}
				return region;
			}, (r1, r2) => r1 == r2);

			// For each group, re-map tiles from secondary blobs
			foreach (RegionGroup group in regionGroups) {
				foreach (WGRegionData region in group.regions) {
					if (regionLabeler.GetBlobCount(region) == 1) {
						// ^ Only one blob associated with region
						continue;
					}
	
					// For each secondary blob, map tiles back to the label
					// with the largest tile count
					var secondaryBlobs = regionLabeler.GetBlobs(region).OrderByDescending(blob => blob.tiles.Count).Skip(1);
					foreach (TileBlob<WGRegionData> secondaryBlob in secondaryBlobs) {
						// Remove the secondary blob from the region
						foreach (int tile in secondaryBlob.tiles) {
							region.RemoveTile(tile);
						}
	
						// Find the contour tile group with the most tile count
						int maxTilesInGroup = int.MinValue;
						WGRegionData regionWithMostTiles = null;
						foreach (var contourPair in secondaryBlob.contour) {
							WGRegionData touchingRegion = contourPair.Key;
							ICollection<int> contourGroup = contourPair.Value;
							if (contourGroup.Count > maxTilesInGroup) {
								maxTilesInGroup = contourGroup.Count;
								regionWithMostTiles = touchingRegion;
							}
						}
	
						// By asserting non-nullity we imply that every inner blob has a contour
						// region with at least one tile
						foreach (int tile in secondaryBlob.tiles) {
							regionWithMostTiles.AddTile(tile);
						}
					}
				}
			}
		}
	}
}
