/*
 * Places region centres inside each land group. GenerateRegions puts candidate centres on a
 * 16-tile lattice, scores each with EvaluateTile in chunks of eight, and sorts them best first.
 * Each candidate then joins any group that contains it if it passes the score, group-size and
 * spacing checks, and each check that fails adds a flag to that group's error entry. If no group
 * gets a region, the flag shared by every failing group chooses the localized error. Because
 * EnforceDistanceBetweenRegions only compares against centres already accepted, the sort lets
 * higher-scored centres win spacing conflicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class RegionGenerator {
		/// <summary>
		/// Groups smaller than this never get a region; this is checked after the score test, so a
		/// weak candidate in a small group records NotEnoughFlatSpots instead.
		/// </summary>
		private const int MIN_REGION_SIZE = 5000;
		/// <summary>
		/// Lowest EvaluateTile result a candidate may have, as a fraction of flat tiles in its
		/// window.
		/// </summary>
		private const float MIN_REGION_SCORE = 0.5f;

		/// <summary>
		/// Flag values so that one group can collect several reasons over many candidates, combined
		/// with |.
		/// </summary>
		[Flags]
		private enum FailReason {
			None = 0,
			NotEnoughTiles = 1,
			RegionsTooClose = 2,
			NotEnoughFlatSpots = 4,
		}

		/// <summary>
		/// The score starts at zero and is filled in by the chunked pass; each candidate index is
		/// visited once there.
		/// </summary>
		internal class RegionEvaluation {
			public Int2 center;
			public float score;

			public RegionEvaluation(Int2 center, float score = 0) {
				this.center = center;
				this.score = score;
			}
		}
		
		private GeneralLocalizations _generalLocalizations;
		
		public RegionGenerator(GeneralLocalizations generalLocalizations) {
			_generalLocalizations = generalLocalizations;
		}
		
		public WGResult GenerateRegions(ICollection<RegionGroup> regionGroups, int minDistanceBetweenRegionCenters) {
			var regionGroupErrors = new Dictionary<RegionGroup, FailReason>();

			var evaluations = new List<RegionEvaluation>();
			
			// Candidate centres lie on a 16-tile lattice inside the map.
			for (var y = 16; y < World.Size; y += 16) {
				for (var x = 16; x < World.Size; x += 16) {
					evaluations.Add(new RegionEvaluation(new Int2(x, y)));
				}
			}
			
			int chunkSize = 8;
			// The last chunk is trimmed by minCount: for example, 70 candidates give eight chunks
			// of 8 and a final chunk of 6.
			for (int i = 0; i < evaluations.Count; i += chunkSize) {
				// Evaluate candidate centers in parallel chunks
				int minCount = Mathf.Min(evaluations.Count - i, chunkSize);

				Parallel.For(minCount, evaluator => {
					RegionEvaluation evaluation = evaluations[i + evaluator];
					int tile = Tile.GetIndex(evaluation.center);
					evaluation.score = EvaluateTile(tile, minDistanceBetweenRegionCenters);
				});
			}
			
			// Sorting best first matters because spacing is checked only against centres accepted
			// earlier.
			evaluations.Sort((RegionEvaluation x, RegionEvaluation y) => y.score.CompareTo(x.score));
			foreach (RegionEvaluation evaluation in evaluations) {
				foreach (RegionGroup group in regionGroups) {
					// A candidate outside a group records no error for that group.
					if (!group.tiles.Contains(Tile.GetIndex(evaluation.center)))
						continue;
					
					if (evaluation.score < MIN_REGION_SCORE) {
						regionGroupErrors.SetSafe(group, regionGroupErrors.GetSafe(group, FailReason.None) | FailReason.NotEnoughFlatSpots);
						continue;
					}

					if (group.tiles.Count < MIN_REGION_SIZE) {
						regionGroupErrors.SetSafe(group, regionGroupErrors.GetSafe(group, FailReason.None) | FailReason.NotEnoughTiles);
						continue;
					}

					if (!EnforceDistanceBetweenRegions(evaluation.center, group, minDistanceBetweenRegionCenters)) {
						regionGroupErrors.SetSafe(group, regionGroupErrors.GetSafe(group, FailReason.None) | FailReason.RegionsTooClose);
						continue;
					}

					group.regions.Add(new WGRegionData(evaluation.center));
				}
			}

			// Region Generation has failed
			if (!regionGroups.Any(g => g.regions.Count > 0)) {
				// The checks run in this order, so a mix of reasons across groups falls through to
				// noRegionsFound.
				if (regionGroupErrors.Values.All(r => r.HasFlag(FailReason.NotEnoughTiles)))
					return WGResult.Fail(_generalLocalizations.worldGen.notEnoughTiles);

				if (regionGroupErrors.Values.All(r => r.HasFlag(FailReason.NotEnoughFlatSpots)))
					return WGResult.Fail(_generalLocalizations.worldGen.notEnoughFlatSpots);

				if (regionGroupErrors.Values.All(r => r.HasFlag(FailReason.RegionsTooClose)))
					return WGResult.Fail(_generalLocalizations.worldGen.regionsTooClose);

				return WGResult.Fail(_generalLocalizations.worldGen.noRegionsFound);
			}
			return WGResult.Success();
		}
		
		/// <summary>
		/// Returns 0 if the centre is unbuildable or if any unbuildable tile lies within 4 tiles on
		/// both axes. Otherwise it returns the fraction of buildable tiles in a square of side
		/// 2r+1. For example, a spacing of 40 gives r = 20 and a 41×41 window.
		/// </summary>
		private float EvaluateTile(int tile, int minDistanceBetweenRegionCenters) {
			if (World.Block.IsBlocked(tile, BlockReason.CantBuild))
				return 0;

			int radius = minDistanceBetweenRegionCenters / 2;
			Tile.GetCoordinates(tile, out int x, out int y);

			int flatTileCount = 0;
			for (var yOffset = -radius; yOffset <= radius; ++yOffset) {
				for (var xOffset = -radius; xOffset <= radius; ++xOffset) {
					int xT = x + xOffset;
					int yT = y + yOffset;
					
					if (!Tile.IsValid(xT, yT))
						continue;

					tile = Tile.GetIndex(xT, yT);

					if (!World.instance.block.IsBlocked(tile, BlockReason.CantBuild)) {
						flatTileCount++;
						continue;
					}

					// Blocked tiles farther out only lower the score; near ones reject the
					// candidate outright.
					if (Mathf.Abs(xOffset) < 5 && Mathf.Abs(yOffset) < 5) {
						return 0;
					}
				}
			}

			// This equals (2r+1)², e.g. 1681 for r = 20. Off-map tiles are skipped but still
			// counted here, so candidates near the edges score lower.
			int tileCountInRadius =  4 * radius * (radius + 1) + 1;
			return (float)flatTileCount / tileCountInRadius;
		}
		
		/// <summary>
		/// Uses squared distances, truncated to int, so no square root is needed.
		/// </summary>
		private bool EnforceDistanceBetweenRegions(Int2 tile, RegionGroup group, int minDistance) {
			int minDistSq = minDistance * minDistance;
			
			foreach (WGRegionData region in group.regions) {
				if ((int)DistanceMetrics.EuclideanSquared(tile, region.center) < minDistSq)
					return false;
			}

			return true;
		}
	}
}
