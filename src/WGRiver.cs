/*
 * Carves rivers into the world height map, one after another, with the count set by the current
 * World.Size. For each river, two endpoints are chosen by repeated random sampling and rating,
 * joined by an A* path that avoids water and uneven ground, bent sideways by a sum of waves, and
 * cut short where it reaches an earlier river. The path is then widened into a band of tiles whose
 * edge heights are lowered. LoadWaterTiles and PreparePathfinder must run before any river is
 * made, because they fill the water list, the endpoint list and the pathfinder. Carved tiles and
 * endpoints are kept between rivers, so later rivers avoid earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class WGRiver : WGBehaviour
	{
		private const bool DEBUG = false;

		[Serializable]
		public struct RiverCountSetting
		{
			public int mapSize;
			public int count;
		}

		/// <summary>
		/// Tiles carved by earlier rivers in the current run; TrimPathToRivers stops a new path
		/// where it first meets one of them.
		/// </summary>
		private HashSet<int> riverTiles = new HashSet<int>();
		public RiverCountSetting[] riverCounts;
		public float lakeStartChance = 0.25f;
		public int minRiverFrequency = 1;
		public int maxRiverFrequency = 16;
		public int minWidth = 0;
		public int maxWidth = 5;
		public int maxDisplacement = 20;
		public int stepSize = 1;

		private Direction[] dryBorders;
		private Direction[] wetBorders;

		/// <summary>
		/// Start and end tiles of finished rivers; RateTile gives lower scores to candidates near
		/// them. PreparePathfinder recreates the list on each run.
		/// </summary>
		private List<int> startEndRiverTiles;
		/// <summary>
		/// Every water tile, sorted, from which lake starts are drawn.
		/// </summary>
		private List<int> waterTiles;
		private PathfinderInstance pathfinder;
		private WorldJITPathfinderGraph pathfinderGraph;

		protected override WGResult DoGenerate()
		{
			// First throws if no entry has a mapSize equal to World.Size, so riverCounts needs one
			// for each supported size.
			RiverCountSetting riverCountSettings = this.riverCounts.First(c => c.mapSize == World.Size);

			LoadWaterTiles();
			PreparePathfinder();

			var random = World.instance.deterministicRandom;

			//figure out where dry land is and where its water
			//use coastlines for that
			if (WGCoastline.generatedCoastlines == null || WGCoastline.generatedCoastlines.Length == 0)
			{
				// With no generated coastline, all four borders count as dry.
				dryBorders = new Direction[] { Direction.East, Direction.West, Direction.South, Direction.North };
				wetBorders = new Direction[0];
			}
			else
			{
				// A border is dry unless a coastline was generated on it; the rest are wet.
				dryBorders = Tile.directions.Take(4).Where(d => !WGCoastline.generatedCoastlines.Contains(d)).ToArray();
				wetBorders = Tile.directions.Take(4).Where(d => !dryBorders.Contains(d)).ToArray();
			}

			// For example, Size 512 with count 3 gives minRiverLength 384 and minRiverDistance
			// 512/4 = 128.
			int minRiverLength = Mathf.FloorToInt(0.75f * World.Size);
			int minRiverDistance = World.Size / (riverCountSettings.count + 1);
			Debug.LogFormat("minRiverLength: {0}, minRiverDistance: {1}", minRiverLength, minRiverDistance);
			for (int i = 0; i < riverCountSettings.count; i++)
			{
				// The upper width bound shrinks with each river but never drops below minWidth:
				// with maxWidth 5, rivers get 5, 2, 1, 1, and so on.
				GenerateRiver(minRiverLength, minRiverDistance, minRiverFrequency, maxRiverFrequency, minWidth, Mathf.Max(minWidth, maxWidth / (i + 1)), maxDisplacement);

			}
			// Cleared after all rivers are made, so the next run does not trim against rivers from
			// this one.
			riverTiles.Clear();

			return WGResult.Success();
		}

		private List<int> GenerateRiver(int minLength, int endpoingMinDistance, int minRiverFrequency, int maxRiverFrequency, int minWidth, int maxWidth, int maxDisplacement)
		{
			int startTile = -1;
			int endTile = -1;

			// The start is rated only against earlier endpoints, since otherTile is -1 and no
			// length penalty applies.
			startTile = GetStartEndTile(
				tile => RateTile(tile, endpoingMinDistance, -1, minLength), 
				() => GetRiverStartEndTile());

			// If the start lies on a border, the end may not come from that same border, which
			// stops a river from running along one edge. Direction.Invalid excludes no real
			// border.
			var ignoreBorders = new[]
			{
				Tile.IsBorder(startTile) ? Tile.GetBorderDir(startTile) : Direction.Invalid
			};

			endTile = GetStartEndTile(
				tile => RateTile(tile,endpoingMinDistance, startTile, minLength), 
				() => GetRiverStartEndTile(ignoreBorders));

			var path = pathfinder.FindPath(startTile, endTile);

			if(!path.wasFound)
			{
				Debug.LogError($"could not place river from {startTile} to {endTile}");
				return new List<int>();
			}

			var random = World.instance.deterministicRandom;
			int curveFreq1 = random.Next(minRiverFrequency, maxRiverFrequency);
			Debug.Log("frequency: " + curveFreq1);
			// Curvature and thickness use the same frequency but each gets its own random phase,
			// so width changes do not follow the bends.
			var curvature = GetContinuousFunction(curveFreq1, random.Next(minRiverFrequency, maxRiverFrequency));
			var thickness = GetContinuousFunction(curveFreq1, random.Next(minRiverFrequency, maxRiverFrequency));

			var tiles = TrimBorderPath(path.tiles);
			if(tiles.Count == 0)
			{
				Debug.LogError($"could not place river from {startTile} to {endTile}");
				return new List<int>();
			}

			var pathExtended = CreateRiverPath(tiles, curvature, maxDisplacement);
		
			// Start and end are re-read from the final path so the recorded endpoints match the
			// tiles that are carved.
			pathExtended = TrimPathToRivers(pathExtended);
			if(pathExtended.Count < 2)
			{
				Debug.LogError($"could not place river from {startTile} to {endTile}");
				return new List<int>();
			}
			endTile = pathExtended.Last();
			startTile = pathExtended[0];

			var tilesAffected = GenerateRiverTilesFromPath(pathExtended, minWidth, maxWidth, thickness);
			foreach(var tile in tilesAffected)
			{
				if(Tile.IsValid(tile))
				{
					var e = GetEdgeIndex(tile);
					// The height is only lowered, never raised: it becomes the smaller of the
					// current value and 12 minus a random depth that can grow with the width
					// bound.
					var depth = (byte)random.Next(2, Mathf.Max(2, maxWidth / 2));
					World.Height.SetHeight(e, (byte)Mathf.Min(World.Height.GetHeight(e), 12 - depth));
				}
			}

			//add the data to the exiting set or overwrite it
			riverTiles.UnionWith(tilesAffected);
			startEndRiverTiles.Add(startTile);
			startEndRiverTiles.Add(endTile);

			return tilesAffected.ToList();
		}

		/// <summary>
		/// Takes every stepSize-th tile, pushes it sideways by the curvature within the room to the
		/// map edge, then joins the shifted points with short paths. Paths under three tiles come
		/// back unchanged.
		/// </summary>
		private List<int> CreateRiverPath(List<int> path, Func<float, float, float> curvature, int maxDisplacement)
		{
			if(path.Count < 3) return new List<int>(path);

			var extendedPath = new List<int>();
			var extendedPathPass2 = new List<int>();

			// For example, 10 tiles with stepSize 3 give 4 samples at indices 0, 3, 6 and 9.
			// startIndex is capped at Count-2 so that startIndex+1 is always a valid index.
			int e = Mathf.CeilToInt((float)path.Count / (float)stepSize);
			for(int i = 0; i < e; i++)
			{
				int startIndex = Mathf.Min(i * stepSize, path.Count - 2);
				float time = ((float)i / (float)e);
				var dir = (Direction)Tile.GetDirection(path[startIndex], path[startIndex + 1]);

				Tile.GetAdjacentDirs(dir, out var leftDir, out var rightDir);
				float m = FindDistanceToEdge(path[startIndex], dir, maxDisplacement);
				int offset = Mathf.CeilToInt(curvature(time, m));

				//decide which direction is up depending on sign on offset
				//0 will be treated as positive offset
				var upDir = offset >= 0 ? rightDir : leftDir;
				offset = Mathf.Abs(offset);

				var start = path[startIndex];
				for(int j = 0; j < offset; j++)
				{
					var r = Tile.Move(start, upDir);

					//abort if we hit the end of the world
					if(!Tile.IsValid(r))
						break;

					start = r;
				}

				//at this point offsetting the tile might have triggered the edge
				//this is handled later on by extra pathfinding passes
				if(Tile.IsValid(start) && !extendedPathPass2.Contains(start))
					extendedPathPass2.Add(start);
			}

			// The last original tile is added so the bent path still ends where the straight one
			// did.
			extendedPathPass2.Add(path.Last());
			for(int i = 1; i < extendedPathPass2.Count; i++)
			{
				int start_ = extendedPathPass2[i - 1];
				int end_ = extendedPathPass2[i];
				// Neighbouring points are linked directly. Gaps are filled by the pathfinder, and
				// a segment whose path is missing or leaves the world is dropped with an error.
				if(Tile.IsAdjacent(start_, end_))
				{
					extendedPath.Add(end_);
				}
				else
				{
					Path p = pathfinder.FindPath(start_, end_);
					if(p.wasFound && p.tiles.FindIndex(t => !Tile.IsValid(t)) < 0)
					{
						extendedPath.AddRange(p.tiles);

					}
					else
					{
						Debug.LogError($"could not place river from {start_} to {end_}");
					}
				}
			}


			return extendedPath.ToList();
		}

		/// <summary>
		/// Steps outward to the left and right up to maxDistance times and stops once a checked
		/// coordinate falls outside the world. The count, reduced by one and floored at zero, is
		/// the scale that caps the curvature's push.
		/// </summary>
		private int FindDistanceToEdge(int tile, Direction dir, float maxDistance)
		{
			Tile.GetAdjacentDirs(dir, out var leftDir, out var rightDir);

			int x, y;
			Tile.GetCoordinates(tile, out x, out y);

			int x1 = x;
			int y1 = y;

			int i = 0;
			for(; i < maxDistance; i++)
			{
				Tile.Move(ref x1, ref y, (int)leftDir);
				Tile.Move(ref x, ref y1, (int)rightDir);

				if(!Tile.IsValid(x1, y) || !Tile.IsValid(x, y1))
				{
					break;
				}
			}

			//not sure where this offset comes from, but we have to subtract -1
			return Mathf.Max(i - 1  ,0);
		}

		private HashSet<int> GenerateRiverTilesFromPath(List<int> path, int minWidthPerSide, int maxWidthPerSide, Func<float, float, float> thickness)
		{
			var tiles = new HashSet<int>();
			var dirs = new Direction[2];

			var random = World.instance.deterministicRandom;
			for(int i = 0; i < path.Count; i++)
			{
				// The wave stays within ±0.965 at scale 1, so the factor 0.5+0.5*t lies about
				// between 0.02 and 0.98. For example, t=0.6, maxWidth 4, minWidth 0 gives
				// floor(0.8*4) = 3.
				int maxSideWidth = minWidthPerSide + Mathf.FloorToInt((0.5f + 0.5f * thickness((float)i / (float)path.Count, 1f)) * maxWidthPerSide);
				// Uses the direction from the previous tile, or toward the next one for the first
				// tile, so the path needs at least two tiles; the caller checks this.
				var dir = (Direction)(i == 0 ? Tile.GetDirection(path[i], path[i + 1]) : Tile.GetDirection( path[i - 1], path[i]));
				Tile.GetAdjacentDirs(dir, out dirs[0], out dirs[1]);

				var offset = new int[2] { path[i], path[i] };
				tiles.Add(path[i]);
				for(int j = 0; j <2; j++)
				{
					// Each side gets a small random change to its width, then is clamped to the
					// allowed range.
					float currentWidth = Mathf.Clamp(maxSideWidth + random.Next(-1, 1), minWidthPerSide, maxWidthPerSide);
					for(int k = 0; k < currentWidth; k++)
					{
						offset[j] = Tile.Move(offset[j], dirs[j]);
						if(!Tile.IsValid(offset[j]))
							break;
					
						tiles.Add(offset[j]);
					}
				}
			}

			return tiles;
		}

		/// <summary>
		/// Draws candidates until one rates 1 or more and returns it at once; otherwise it keeps
		/// the best seen. Ratings are never below 0, so the first candidate always sets bestTile.
		/// After 10001 tries it logs an error and returns the best.
		/// </summary>
		private int GetStartEndTile(Func<int, float> ratingFunc, Func<int> tileGetter)
		{
			float best = float.NegativeInfinity;
			int bestTile = -1;
			int tile = -1;
			int panic = 0;
			while(tile == -1)
			{
				tile = tileGetter();
				float currentRating = ratingFunc(tile);
				if(currentRating >= 1.0f)
				{
					return tile;
				}
				if(currentRating > best)
				{
					best = currentRating;
					bestTile = tile;
				}
				tile = -1;

				panic++;
				if(panic > 10000)
					break;
			}

			Debug.LogError("Finding tile on river generation triggered panic exit!");
			return bestTile;
		}

		/// <summary>
		/// Starts at 1 and halves if any earlier endpoint lies closer than endpoingMinDistance.
		/// Lerp clamps its factor, so the distance penalty falls from 0.5 at distance 0 to 0 at
		/// minLength. For example, a distance of 192 with minLength 384 gives 0.75, or 0.375 near
		/// an earlier endpoint.
		/// </summary>
		private float RateTile(int tile, int endpoingMinDistance, int otherTile, float minLength)
		{
			if(!Tile.IsValid(tile))
				return 0f;

			//see where this tile is any quality based on near
			float rating = 1f;

			//if the tile is too close to another river start/end point punish it
			int c = startEndRiverTiles.FindAll(t => Tile.Distance(tile, t) < endpoingMinDistance).Count;
			if(c > 0)
				rating *= 0.5f;

			if(otherTile > -1)
			{
				float dist = Tile.Distance(tile, otherTile);
				rating -= Mathf.Lerp(0.5f, 0.0f, dist / minLength);
			}


			return Mathf.Clamp01(rating);
		}

		private int GetRiverStartEndTile(Direction[] excludeBorders = null)
		{
			//get a dice roll if we need to roll a lake start
			var startRoll = World.instance.deterministicRandom.Next(0, 100) / 100f;
			// A roll at or below lakeStartChance starts the river at a random water tile;
			// otherwise a tile is taken on one of the allowed borders.
			bool lakeStart = startRoll <= lakeStartChance;

			int tile = -1;
			if(lakeStart)
			{
				//choose random water tile 
				tile = Utils.RandomItem(waterTiles, true);
			}
			else
			{
				Direction borderDirection = Direction.Invalid;

				var filtered = Tile.directions.Take(4).Where(d => excludeBorders == null || !excludeBorders.Contains(d)).ToArray();
				borderDirection = Utils.RandomItem(filtered, true);
				
				tile = Tile.GetRandomTileOnBorder(borderDirection, true, World.Size / 8);
			}

			return tile;
		}

		/// <summary>
		/// Adds five harmonics whose weights roughly halve each time, giving a smooth wave that
		/// peaks near ±0.965 times scale. value moves along the path and offset shifts the phase.
		/// </summary>
		private Func<float, float, float> GetContinuousFunction(float frequency, float offset)
		{
			//see https://en.wikipedia.org/wiki/Triangle_wave or https://en.wikipedia.org/wiki/Fourier_series
			//implement function with multiple cosine waves	
			return (value, scale) =>
			{
				return scale * (
					0.500f * Mathf.Sin(offset + frequency * value) + 
					0.250f * Mathf.Cos(2f * (offset + frequency * value)) +
					0.125f * Mathf.Sin(4f * (offset + frequency * value)) +
					0.060f * Mathf.Cos(8f * (offset + frequency * value)) +
					0.030f * Mathf.Sin(16f * (offset + frequency * value)));
			};
		}

		// + cost if we hit water
		private int PathCost(int from, int to)
		{
			// Water costs ten times as much as flat land, and non-flat blocked tiles cost a
			// hundred times as much, so A* goes around both where it can.
			if(World.Water.IsWater(to))
				return 100;

			if(World.Block.IsBlocked(to, BlockReason.NonFlat))
				return 1000;
			


			return 10;
		}

		private void LoadWaterTiles()
		{
			waterTiles = new List<int>();
			object lockObject = new object();

			//creating a list of water tiles costs a lot of time
			//use parallel
			Parallel.For(World.Size, x =>
			{
				for(int y = 0; y < World.Size; y++)
				{
					int tile = Tile.GetIndex(x, y);
					if(World.Water.IsWater(tile))
					{
						lock(lockObject)
						{
							waterTiles.Add(tile);
						}
					}
				}
			});

			//sort to get a deterministic order after the parallel fill
			waterTiles.Sort();
		}

		private void PreparePathfinder()
		{
			startEndRiverTiles = new List<int>();

			// A* over the world graph, with PathCost as edge cost and a Euclidean heuristic.
			pathfinderGraph = new WorldJITPathfinderGraph(PathCost, null, Tile.dir8I);
			pathfinder = new PathfinderInstance(Pathfinding.astar, pathfinderGraph, 
				new PathfinderArguments() { options = PathfinderOptions.NONE, heuristics = Pathfinding.EuclidHeuristic },null,null);
		}

		private void DrawDebugPath(List<int> path, Color color, float offset)
		{
			var up = Vector3.up * offset;
			for(int i = 0; i < path.Count - 1; i++)
			{
				var start = Tile.GetPosition(path[i]) + up;
				var end = Tile.GetPosition(path[i + 1]) + up;

				Debug.DrawLine(start, end, color, 10000f);
			}
		}

		private List<int> TrimBorderPath(List<int> path)
		{
			var firstTileInsideWorld = path.FindIndex(t => !Tile.IsBorder(t));
			var lastTileInsideWorld = path.FindLastIndex(t => !Tile.IsBorder(t));

			if(firstTileInsideWorld == -1 || lastTileInsideWorld == -1)
			{
				Debug.LogError("Could Not Trim Border Area from river, ignoring path");
				return new List<int>();
			}

			// One border tile is kept at each end. For example, B B x x x B, with inside tiles at
			// 2 to 4, gives the range 1 to 5.
			firstTileInsideWorld = Mathf.Max(0, firstTileInsideWorld - 1);
			lastTileInsideWorld = Mathf.Min(lastTileInsideWorld + 1, path.Count - 1);

			return path.GetRange(firstTileInsideWorld, lastTileInsideWorld - firstTileInsideWorld + 1);
		}

		private List<int> TrimPathToRivers(List<int> path)
		{
			//trim any other tiles when we reach a already generatd river
			//otherwiese we will mess up the heightmaps
			int firstExisting = path.FindIndex(t => riverTiles.Contains(t));

			// A path that starts on an earlier river (index 0) is returned whole; otherwise
			// everything from the first river tile onward is dropped.
			if(firstExisting > 0)
			{
				return path.GetRange(0, firstExisting);
			}

			return path;
		}

		private int GetEdgeIndex(int tile)
		{
			// Height is stored per tile edge, so tile coordinates are turned into an edge index
			// before it is read or written.
			return TileEdge.GetIndex(Tile.GetCoordinates(tile));
		}

	}
}
