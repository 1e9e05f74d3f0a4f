/*
 * Places a resource site by choosing a center from a candidate tile set and scattering nodes
 * around it. Candidates are tried in deterministic random order until one passes, up to the panic
 * limit. The chosen center's core tiles, and each node tile, are removed from the candidate set,
 * so one spawner can place further sites without reusing those tiles. Reset swaps in a new
 * candidate set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class ResourceSpawner
	{
		private int _panic = 100;

		private int _minWaterDepth = 3;

		/// <summary>
		/// This collection must be set before PlaceResourceSite, which enumerates it and removes
		/// the tiles it uses.
		/// </summary>
		private ICollection<int> _tileRange;

		public ResourceSpawner(int minWaterDepth, int panic, ICollection<int> possibleTiles = null)
		{
			_minWaterDepth = minWaterDepth;
			_panic = panic;
			Reset(possibleTiles);
		}

		public void Reset(ICollection<int> possibleTiles)
		{
			_tileRange = possibleTiles;
		}

		public bool PlaceResourceSite(ResourceSite site)
		{
			List<int> possibleTiles = new List<int>();
			List<int> centerTiles = new List<int>();
			int center = -1;
			int density = World.instance.deterministicRandom.Next(site.resource.generation.minDensity, 1 + site.resource.generation.maxDensity);
			int attempts = 0;
			// OrderBy buffers and shuffles the whole set on the first MoveNext, so removals from
			// _tileRange later in the loop do not change this sequence.
			IEnumerator<int> enumerator = _tileRange.OrderBy((int t) => World.instance.deterministicRandom.NextDouble()).GetEnumerator();
			// A success sets the center, and continue skips the reset, so the loop ends. Each
			// failed candidate, and each pass after the enumerator runs out, uses up one attempt.
			while (center < 0 && attempts < _panic)
			{
				if (enumerator.MoveNext())
				{
					center = enumerator.Current;
					// The center needs strictly more candidate tiles than the density: a density
					// of 4 needs at least 5.
					if (CanPlaceRecourceCenter(center, site.resource.generation.canSpawnOnWater, site.resource.generation.spawnRadius, _tileRange, out possibleTiles, out centerTiles) && possibleTiles.Count > density)
					{
						site.center = center;
						for (int i = 0; i < centerTiles.Count; i++)
						{
							_tileRange.Remove(centerTiles[i]);
							// Marking the core with ResorceSite stops later land sites from using
							// these tiles as centers, because CanPlaceCenter checks that flag for
							// land.
							World.instance.block.blocked[centerTiles[i]] |= BlockReason.ResorceSite;
						}
						for (int j = 0; j < density; j++)
						{
							int nodeTile = Utils.RandomItem(possibleTiles, true);
							_tileRange.Remove(nodeTile);
							site.AddNode(ResourceNode.Create(site.resource, nodeTile));
							// Removing the picked tile stops it from being chosen again for a
							// second node.
							possibleTiles.Remove(nodeTile);
						}
						possibleTiles.Clear();
						continue;
					}
				}
				attempts++;
				center = -1;
			}
			if (center < 0)
			{
				Debug.LogError($"Placing Recource {site.resource.resourceProduct.productName} panicked after {_panic} attempts");
			}
			return center > 0;
		}

		/// <summary>
		/// The scan covers a square of offsets from -max up to max-1. Every tile where both |x| and
		/// |y| are at most min forms the core, which must consist entirely of valid center tiles in
		/// range, or the whole center is rejected. Outer tiles within distance max that pass
		/// CanPlaceResource become node candidates. Radius 1..3 gives 36 offsets, with a core of 9.
		/// </summary>
		private bool CanPlaceRecourceCenter(int tile, bool water, RangedInt radius, ICollection<int> tileRange, out List<int> possibleTiles, out List<int> centerTiles)
		{
			possibleTiles = new List<int>();
			centerTiles = new List<int>();
			Vector2Int coordinatesVector = Tile.GetCoordinatesVector(tile);
			Vector2Int offset = Vector2Int.zero;
			for (offset.x = -radius.max; offset.x < radius.max; offset.x++)
			{
				for (offset.y = -radius.max; offset.y < radius.max; offset.y++)
				{
					int index = Tile.GetIndex(coordinatesVector + offset);
					if (Mathf.Abs(offset.x) > radius.min || Mathf.Abs(offset.y) > radius.min)
					{
						if (Tile.Distance(tile, index) <= (float)radius.max && tileRange.Contains(index) && CanPlaceResource(index, needsSpaceAround: false, water))
						{
							possibleTiles.Add(index);
						}
					}
					else
					{
						if (CanPlaceCenter(index, water) && tileRange.Contains(index))
						{
							centerTiles.Add(index);
							continue;
						}
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Water centers are checked only against CantBuild and DepositSite, and must be water.
		/// Land centers also exclude roads, bridges, other sites and tiles flagged
		/// CantBuildResourceOnLand.
		/// </summary>
		private bool CanPlaceCenter(int tile, bool water)
		{
			BlockReason blockReason = (water ? (BlockReason.CantBuild | BlockReason.DepositSite) : (BlockReason.CantBuild | BlockReason.Road | BlockReason.Bridge | BlockReason.ResorceSite | BlockReason.DepositSite | BlockReason.CantBuildResourceOnLand));
			if (World.instance.block.IsBlocked(tile, blockReason))
			{
				return false;
			}
			if (water && !World.Water.IsWater(tile))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// For a land node, a tile blocked by CantBuild is rejected only if it is land, so blocked
		/// water tiles pass this check. Shore tiles are rejected for land nodes. Water nodes need a
		/// maximum height of at most 12 minus _minWaterDepth. The space-around check tests the 8
		/// neighbours once each, without going further out.
		/// </summary>
		private bool CanPlaceResource(int place, bool needsSpaceAround, bool water)
		{
			BlockReason reason = BlockReason.CantBuild;
			if (water)
			{
				reason = BlockReason.CantBuildResourceOnWater;
			}
			if (World.instance.block.IsBlocked(place, reason))
			{
				if (water || !World.Water.IsWater(place))
				{
					return false;
				}
			}
			if (!water && World.instance.biomes.GetBiome(place) == Biome.Shore)
			{
				return false;
			}
			if (water && World.instance.height.GetMaxHeight(place) > 12 - _minWaterDepth)
			{
				return false;
			}
			if (needsSpaceAround)
			{
				for (int i = 0; i < Tile.dir8.Length; i++)
				{
					if (!CanPlaceResource(place + Tile.dir8[i], needsSpaceAround: false, water))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
