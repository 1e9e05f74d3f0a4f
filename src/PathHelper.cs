using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Converts tile routes into world-space waypoints. Methods that take a preAlloc list append to
	/// it (or to a pooled list when it is null) and return it, so callers own and return that list.
	/// </summary>
	public static class PathHelper
	{
		private const int RAY_OFFSET = 1000;

		public enum MakePathOptions
		{
			INCLUDE_CORNERS,
			DO_NOT_INCLUDE_CORNERS
		}

		[System.Obsolete]
		public static void InsertTunnelWaypoints(List<Vector3> path, float yOffset, TunnelBridgeModule tunnelBridgeModule)
		{
			// Check for tunnel 
			if (ReferenceEquals(tunnelBridgeModule, null))
			{
				return;
			}

			// Loop through positions
			for (int i = 0; i < path.Count - 1; i++)
			{
				// Get positions and indices
				Vector3 current = path[i];
				Vector3 next = path[i + 1];
				int currentIndex = Tile.GetIndex(current);
				int nextIndex = Tile.GetIndex(next);

				// Check for tunnel 
				if (currentIndex != nextIndex && tunnelBridgeModule.HasTunnel(currentIndex) && tunnelBridgeModule.HasTunnel(nextIndex))
				{
					path.Insert(i + 1, Vector3.Lerp(current, next, 0.5f) + Vector3.up * yOffset);

					// Increment to avoid infinite loop
					i++;
				}
			}
		}

		/**
		 * Breaks up a list of points into smaller segments.  
		 * Uses n^2 relationship for iterations.
		 * 
		 * "path" contains the points
		 * "iterations" the number of iterations/groupings of segments you want to do
		 */
		public static List<Vector3> Subdivide(List<Vector3> path, int iterations, List<Vector3> preAlloc = null)
		{
			// Output is appended, not overwritten; a reused preAlloc must be cleared by the caller
			// first.
			ListPool<Vector3>.GetIfNull(ref preAlloc);

			// Can't subdivide the path
			if (path.Count < 2)
			{
				for (int i = 0; i < path.Count; i++)
				{
					preAlloc.Add(path[i]);
				}
				return preAlloc;
			}

			// Two pooled buffers ping-pong between passes so each iteration reads one and writes
			// the other without allocating.
			List<Vector3> splitPath1 = ListPool<Vector3>.Get();
			List<Vector3> splitPath2 = ListPool<Vector3>.Get();

			// Create copy of path
			for (int i = 0; i < path.Count; ++i)
			{
				splitPath1.Add(path[i]);
			}

			// Interpolation
			for (int iter = 0; iter < iterations; ++iter)
			{
				// Find nearest two positions and calculate the new tween point between the two
				for (int i = 0; i < splitPath1.Count - 1; i++)
				{
					Vector3 point = splitPath1[i];
					Vector3 midPoint = splitPath1[i + 1];

					// Lerp point
					splitPath2.Add(point);
					splitPath2.Add(Vector3.Lerp(point, midPoint, 0.5f));
					if (i == splitPath1.Count - 2)
					{
						splitPath2.Add(midPoint);
					}
				}

				// Clear current contents
				splitPath1.Clear();


				// Swap so the freshly written list becomes the input of the next pass and the
				// cleared one receives output.
				List<Vector3> tempSwap = splitPath1;    // a
				splitPath1 = splitPath2;       // a = b
				splitPath2 = tempSwap;         // b = a
			}

			for (int i = 0; i < splitPath1.Count; i++)
			{
				preAlloc.Add(splitPath1[i]);
			}

			// Release lists back to pool
			ListPool<Vector3>.Return(splitPath1);
			ListPool<Vector3>.Return(splitPath2);

			// Return subdivided path
			return preAlloc;
		}

		/// <summary>
		/// Keeps the endpoints and only the interior points where the heading turns by more than
		/// angleThreshold degrees; straight runs collapse to their ends.
		/// </summary>
		public static List<Vector3> Decimate(List<Vector3> path, List<Vector3> preAlloc = null, float angleThreshold = 1f)
		{
			ListPool<Vector3>.GetIfNull(ref preAlloc);

			// Can't subdivide the path
			if (path.Count < 3)
			{
				for (int i = 0; i < path.Count; i++)
				{
					preAlloc.Add(path[i]);
				}
				return preAlloc;
			}

			// Always add the first point
			preAlloc.Add(path[0]);

			// Get the initial direction
			Vector3 lastDir = path[1] - path[0];

			// Iterate over each point
			for (int i = 1; i < path.Count - 1; i++)
			{
				Vector3 currentPoint = path[i];
				Vector3 nextPoint = path[i + 1];

				// Calculate direction to next point
				Vector3 dirToNext = (nextPoint - currentPoint).normalized;

				// Calculate the angle between the last direction and the direction to the next point
				float angle = Mathf.Abs(Vector3.Angle(lastDir, dirToNext));

				// Add the point if the angle is significant enough
				if (angle > angleThreshold)
				{
					preAlloc.Add(currentPoint);
				}

				// Update the last direction
				lastDir = dirToNext;
			}

			// Always add the last point
			preAlloc.Add(path[path.Count - 1]);

			// Return decimated path
			return preAlloc;
		}

		/// <summary>
		/// Walks each segment in unit steps from the far end back toward the start and records
		/// every tile touched once, in first-seen order. Positions before startIndex are skipped.
		/// </summary>
		public static List<int> Rasterize(List<Vector3> positions, List<int> preAlloc = null, int startIndex = 0)
		{
			ListPool<int>.GetIfNull(ref preAlloc);

			int positionsLength = positions.Count - startIndex;
			int index = 0;


			if (positionsLength > 0)
			{
				// One-tile path
				if (positionsLength == 1)
				{
					preAlloc.Add(Tile.GetIndex(positions[startIndex]));
				}
				// Multi-tile path
				else
				{
					HashSet<int> tempHashSet = HashSetPool<int>.Get();

					int lastIndex = positions.Count - 1;
					int nextIndex = lastIndex - 1;

					// Bunch of interpolation
					for (int i = startIndex; i < lastIndex; i++)
					{
						Vector3 currentPos = positions[i];
						Vector3 nextPos = positions[i + 1];

						index = Tile.GetIndex(currentPos);

						Vector3 currentToNext = currentPos - nextPos;
						float length = currentToNext.magnitude;

						// A segment of length 3.4 samples at 2.4, 1.4 and 0.4 units before
						// nextPos, i.e. one sample per whole unit between the endpoints.
						float lengthInt = length - 1f;

						// Avoid adding duplicate nodes
						if (!tempHashSet.Contains(index))
						{
							preAlloc.Add(index);
							tempHashSet.Add(index);
						}

						while (lengthInt > 0f)
						{
							// Store target position and get index
							Vector3 targetPos = Vector3.Lerp(nextPos, currentPos, lengthInt / length);
							index = Tile.GetIndex(targetPos);

							// Check for duplicate
							if (!tempHashSet.Contains(index))
							{
								// Add unique tile
								tempHashSet.Add(index);
								preAlloc.Add(index);
							}
							lengthInt--;
						}
					}

					// The final point is added separately because the loop only samples up to, not
					// including, each segment's end.
					index = Tile.GetIndex(positions[positions.Count - 1]);

					if (!tempHashSet.Contains(index))
					{
						preAlloc.Add(index);
					}

					HashSetPool<int>.Return(tempHashSet);
				}
			}

			return preAlloc;
		}

		/// <summary>
		/// Lists tiles along the straight line from t1 to t2; with includeExits false both ends are
		/// left out. Stops early if the walk leaves the valid tile range.
		/// </summary>
		public static List<int> GetTilesInbetweenWormhole(int t1, int t2, bool includeExits = false, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);

			// Get direction
			byte iDir = Tile.GetDirectionNonAdjacent(t1, t2);

			// Start index
			int startIndex = (includeExits ? t1 : Tile.Move(t1, iDir));

			// Loop through space between teleports
			while (Tile.IsValid(startIndex) && startIndex != t2)
			{
				// Add positions in between
				preAlloc.Add(startIndex);

				// Increment
				startIndex = Tile.Move(startIndex, iDir);
			}

			// Add end of wormhole
			if (includeExits)
			{
				preAlloc.Add(t2);
			}

			return preAlloc;
		}

		/// <summary>
		/// Maps each entry tile to the exit tile of every non-adjacent step in the path.
		/// Dictionary.Add throws if the same entry tile appears twice.
		/// </summary>
		public static Dictionary<int, int> FindWormholes(List<int> path, Dictionary<int, int> preAlloc = null)
		{
			DictionaryPool<int, int>.GetIfNull(ref preAlloc);

			// Loop through each tile
			for (int i = 0; i < path.Count - 1; i++)
			{
				// Get current and next tiles
				int current = path[i];
				int next = path[i + 1];

				// Non adjacent = next tunnel
				if (!Tile.IsAdjacent(current, next))
				{
					// Connect two tiles, all tiles inbetween compose the distance
					preAlloc.Add(current, next);
				}
			}

			// Return prealloc
			return preAlloc;
		}

		/// <summary>
		/// Expands each non-adjacent jump into the tiles it crosses, unless the jump starts on a
		/// bridge or tunnel whose filling was turned off.
		/// </summary>
		public static List<int> FillWormholes(List<int> path, List<int> preAlloc = null, bool fillBridges = true, bool fillTunnels = true, TunnelBridgeModule tbModule = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);

			if (path.Count == 0)
			{
				return preAlloc;
			}
			else if (path.Count == 1)
			{
				preAlloc.Add(path[0]);
				return preAlloc;
			}

			bool usingTbModule = !ReferenceEquals(tbModule, null);

			// Loop through each tile
			for (int i = 0; i < path.Count - 1; i++)
			{
				// Get current and next tiles
				int current = path[i];
				int next = path[i + 1];

				// Add current
				preAlloc.Add(current);

				// Non adjacent = next tunnel
				if (!Tile.IsAdjacent(current, next))
				{
					if (usingTbModule && ((!fillBridges && tbModule.HasBridge(current)) || (!fillTunnels && tbModule.HasTunnel(current))))
					{
						continue;
					}

					// Get direction of next tile
					byte iDir = Tile.GetDirectionNonAdjacent(current, next);

					// Loop until current == next
					int tempCurrent = current + Tile.dir8[iDir];

					// All directions are even, continue to next waypoint once current == next
					while (tempCurrent != next)
					{
						// Add current
						preAlloc.Add(tempCurrent);

						// Move towards wormhole exit
						tempCurrent += Tile.dir8[iDir];
					}
				}
			}

			// Add last
			preAlloc.Add(path[path.Count - 1]);

			return preAlloc;
		}

		/// <summary>
		/// Reduces a tile path to its endpoints plus the tiles around each turn. Each corner emits
		/// before, corner and after, then skips one index so "after" is not re-examined as a
		/// corner.
		/// </summary>
		public static List<int> OptimizePath(List<int> path, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);

			if (path.Count < 3)
			{
				preAlloc.AddRange(path);
			}
			else
			{
				preAlloc.Add(path[0]);

				// Loop around 
				for (int i = 1; i < path.Count - 1; i++)
				{
					int front = path[i - 1];
					int current = path[i];
					int back = path[i + 1];

					byte backDir = Tile.GetDirection(front, current);
					byte frontDir = Tile.GetDirection(current, back);

					// Check for corner
					if (backDir != frontDir)
					{
						// Unnecessary to add point if it is directly ahead in a straight line
						if (preAlloc[preAlloc.Count - 1] != front)
						{
							preAlloc.Add(front);
						}

						// Add corner + next
						preAlloc.Add(current);
						if (i + 1 < path.Count - 1)
						{
							preAlloc.Add(back);
						}

						// Avoid duplicate positions
						i++;
					}
				}

				preAlloc.Add(path[path.Count - 1]);
			}

			return preAlloc;
		}

		/// <summary>
		/// Replaces every corner waypoint with an entry point, the corner and an exit point,
		/// optionally bent into a curve. With normalized distance 0.1, the entry sits 90% along the
		/// incoming segment and the exit 10% along the outgoing one; otherwise cornerTurnDistance
		/// is an absolute distance in world units.
		/// </summary>
		public static void InsertTurningWaypoint(List<Vector3> waypoints, float cornerTurnDistance = 0.10f, bool normalizedCornerTurnDistance = true, float smoothness = 0f)
		{
			List<Vector3> cornerEdgePts = ListPool<Vector3>.Get();

			// Process each waypoint
			for (int i = 1; i < waypoints.Count - 1; i++)
			{
				Vector3 front = waypoints[i - 1];
				Vector3 current = waypoints[i];
				Vector3 next = waypoints[i + 1];

				Vector3 backDir = current - front;
				Vector3 frontDir = next - current;

				Vector3 backDir2d = backDir;
				Vector3 frontDir2d = frontDir;

				backDir2d.y = 0;
				frontDir2d.y = 0;

				backDir2d.Normalize();
				frontDir2d.Normalize();

				float backDist = backDir.magnitude;
				float frontDist = frontDir.magnitude;

				backDir /= backDist;
				frontDir /= frontDist;

				// The 3D difference catches slope changes too; the 2D one, with y removed, tells
				// whether the heading really turns in plan.
				float dirDiff = (backDir - frontDir).sqrMagnitude;

				// If there is a corner, generate two corner turning vertices
				float dirDiff2D = (backDir2d - frontDir2d).sqrMagnitude;

				const float eps = 0.01f;
				// Squared difference of unit vectors: 0.01 corresponds to roughly a 5.7 degree
				// turn.
				if (dirDiff > eps)
				{
					// If a 3d path with smoothing > 0, the turning radius == cornerToRadius, however we want the corner turn distance to be normalized for 3D to 2D, 
					// where a 3D path's corner turn radius will always be longer than a 2D path, which depends upon the slope, so we normalize it here to account for that
					if (normalizedCornerTurnDistance == true)
					{
						// Interpolate corner points
						cornerEdgePts.Add(Vector3.Lerp(front, current, 1f - cornerTurnDistance));     // Front->Back, intersection at t = 0.9f
						cornerEdgePts.Add(current);                                                    // Add corner point that we're going around
						cornerEdgePts.Add(Vector3.Lerp(current, next, cornerTurnDistance));            // Back->Next, intersction at t = 0.1f
					}
					else
					{
						// Interpolate corner points
						cornerEdgePts.Add(Vector3.Lerp(front, current, (backDist - cornerTurnDistance) / backDist));     // Front->Back, intersection at t = 0.9f
						cornerEdgePts.Add(current);                                                                      // Add corner point that we're going around
						cornerEdgePts.Add(Vector3.Lerp(current, next, 1f - (frontDist - cornerTurnDistance) / frontDist));            // Back->Next, intersction at t = 0.1f
					}

					// Make smoothing if we're absolutely sure that we've got a 3D corner, and we want smoothness
					if (dirDiff2D > eps && smoothness > 0f)
					{
						// Make a smooth curve out of the points
						List<Vector3> smoothEdge = ListPool<Vector3>.Get();
						MakeSmoothCurve(cornerEdgePts, 3f, smoothEdge);

						// Free the old list (but don't clear it )
						ListPool<Vector3>.Return(cornerEdgePts);

						// Set the reference to THE NEW SIMULATED LIST;
						cornerEdgePts = smoothEdge;
					}

					// Removed the offending position
					waypoints.RemoveAt(i);

					// Insert interpolated points at the position of the removed vertex
					waypoints.InsertRange(i, cornerEdgePts);

					// Skip past corner points + avoid re-inserting the same vertex
					i += cornerEdgePts.Count - 1;

					// Clear the instance for next use
					cornerEdgePts.Clear();
				}
			}

			// Return instance list
			ListPool<Vector3>.Return(cornerEdgePts);
		}

		/// <summary>
		/// Casts down from 100 units above v onto the tile plane; a miss leaves the distance at 0
		/// and returns the start point, 100 units above v.
		/// </summary>
		public static Vector3 RaycastHeight(Vector3 v, ConnectivityNetwork network = null)
		{
			Plane p = GetHeightPlane(Tile.GetIndex(v), true, network);
			Ray r = new Ray(v + 100f * Vector3.up, -Vector3.up);
			float intersection = 0;
			p.Raycast(r, out intersection);
			return r.GetPoint(intersection);
		}

		/// <summary>
		/// Lane offsets indexed by (entry direction &lt;&lt; 2) + exit direction, so each of the 16
		/// slots is one direction pair.
		/// </summary>
		private static Vector3[] deltaLanes = new Vector3[] {
			new Vector3(0.2f, 0, 0),   //0
			new Vector3(-0.2f, 0, 0.2f),//1
			new Vector3(-0.2f, 0, 0),   //2
			new Vector3(-0.2f, 0, -0.2f),//3
			new Vector3(0.2f, 0, -0.2f),//4
			new Vector3(0.0f, 0, 0.2f),//5
			new Vector3(-0.2f, 0, -0.2f),//6
			new Vector3(0.0f, 0, -0.2f),//7
			new Vector3(0.2f, 0, 0),
			new Vector3(0.2f, 0, 0.2f),
			new Vector3(-0.2f, 0, 0),
			new Vector3(0.2f, 0,-0.2f),
			new Vector3(0.2f, 0, 0.2f),
			new Vector3(0.0f, 0, 0.2f),
			new Vector3(-0.2f, 0, 0.2f),
			new Vector3(0.0f, 0, -0.2f),
		};

		/// <summary>
		/// Connectivity values counted as intersections.
		/// </summary>
		private static HashSet<int> intersections = new HashSet<int>() { 15, 13, 7, 14, 11 };

		/// <summary>
		/// Repeats until no neighbouring waypoints are closer than threshold, removing the earlier
		/// point of each close pair. yWeight scales height differences: 0 ignores height, above 1
		/// penalizes it.
		/// </summary>
		public static void MergeClumps(List<Vector3> waypoints, List<Quaternion> waypointOrientations = null, float threshold = 0.01f, float yWeight = 1f)
		{
			List<int> toMerge = ListPool<int>.Get();

			// Need to merge at least once
			bool merge = true;

			// If the visualization path has been regenerated with new waypoint orientations
			bool hasOrientations = !ReferenceEquals(waypointOrientations, null);

			while (merge)
			{
				// 1) Find waypoints that are too close to each other
				for (int i = 0; i < waypoints.Count - 1; i++)
				{
					// Subtract positions
					Vector3 current = waypoints[i];
					Vector3 next = waypoints[i + 1];
					Vector3 difference = current - next;

					// Weight differences in height/y
					difference.y *= yWeight;

					if (difference.magnitude < threshold)
					{
						// Add to delete queue
						toMerge.Add(i);
					}
				}

				// 2) Merge them now
				for (int i = 0; i < toMerge.Count; i++)
				{
					// Delete ahead
					waypoints.RemoveAt(toMerge[i] - i);
					if (hasOrientations)
					{
						waypointOrientations.RemoveAt(toMerge[i] - i);
					}
				}
				merge = toMerge.Count > 0;

				// 3) Clear list
				toMerge.Clear();
			}

			ListPool<int>.Return(toMerge);
		}

		/**
		 * Breaks up a 2d set a of control points into a smooth bezier curve.
		 * Uses n^2 relationship for iterations.
		 * 
		 * "path" contains the points
		 * "smoothness" the subdivision factor -- between 1 and 3 are good
		 */
		public static List<Vector3> MakeSmoothCurve(List<Vector3> sourcePath, float smoothness, List<Vector3> preAlloc = null)
		{
			// Check to see if we actually provided a list to write to
			if (ReferenceEquals(preAlloc, null))
			{
				preAlloc = ListPool<Vector3>.Get();
			}

			int pCount = 0;
			int subdivisions = 0;

			// Make sure interpolation is within valid range
			if (smoothness < 1)
			{
				smoothness = 1.0f;
			}

			pCount = sourcePath.Count;
			subdivisions = Mathf.RoundToInt(smoothness) * pCount - 1;

			float t = 0.0f;

			List<Vector3> workPath;

			for (int j = 0; j < (subdivisions + 1); j++)
			{
				t = Mathf.InverseLerp(0.0f, subdivisions, j);
				// A fresh copy for each sample, because the reduction below overwrites it in
				// place.
				workPath = new List<Vector3>(sourcePath);

				for (int i = pCount - 1; i > 0; i--)
				{
					for (int k = 0; k < i; k++)
					{
						workPath[k] = (1 - t) * workPath[k] + t * workPath[k + 1];
					}
				}

				preAlloc.Add(workPath[0]);
			}

			return preAlloc;
		}

		public static List<Vector3> Worldspace(List<int> path, List<Vector3> preAlloc = null)
		{
			ListPool<Vector3>.GetIfNull(ref preAlloc);

			// Get length
			int length = path.Count;

			// Get Positions from tiles
			for (int i = 0; i < length; i++)
			{
				preAlloc.Add(World.Pos(path[i]));
			}

			// Return list
			return preAlloc;
		}

		/// <summary>
		/// Appends a rectangle's border clockwise from (minX, minY); with INCLUDE_CORNERS the start
		/// tile is added again at the end to close the loop.
		/// </summary>
		public static void MakePath(int minX, int minY, int maxX, int maxY, ICollection<int> path, MakePathOptions options = MakePathOptions.INCLUDE_CORNERS)
		{
			// The enum value is 0 or 1, so DO_NOT_INCLUDE_CORNERS shrinks the top and bottom rows
			// by one tile at each end.
			for (int i = minX + (int)options; i <= (maxX - (int)options); i++)
			{
				path.Add(Tile.GetIndex(i, minY));
			}

			for (int i = minY + 1; i < maxY; i++)
			{
				path.Add(Tile.GetIndex(maxX, i));
			}
			for (int i = (maxX - (int)options); i >= (minX + (int)options); i--)
			{
				path.Add(Tile.GetIndex(i, maxY));
			}
			for (int i = maxY - 1; i > minY; i--)
			{
				path.Add(Tile.GetIndex(minX, i));
			}

			if(options == MakePathOptions.INCLUDE_CORNERS)
			{
				path.Add(Tile.GetIndex(minX, minY));
			}
		}

		public struct WaypointTileData
		{
			public int index;
			public Vector3 position;
			public Vector3 offset;
			public Plane plane;
			public bool isOneWay;
			public float maxHeight;
		}

		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			return GenerateWaypointData(tiles, network, tunnelBridgeModule, 0.5f, 2, oneWayModule, preAlloc);
		}

		/// <summary>
		/// Tunnel tiles sink linearly from the entry height by tunnelSlope per tile from the nearer
		/// end, capped at tunnelDepth tiles. With 0.5 and 2, a 7-tile tunnel's cap offsets run 0,
		/// 0.5, 1, 1, 1, 0.5, 0.
		/// </summary>
		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, float tunnelSlope, int tunnelDepth, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			ListPool<WaypointTileData>.GetIfNull(ref preAlloc);

			for(int tileIter = 0; tileIter < tiles.Count; tileIter++)
			{
				if(tileIter < tiles.Count - 1 && !Tile.IsAdjacent(tiles[tileIter], tiles[tileIter + 1]))
				{
					// entering a tunnel
					float entryHeight = World.Pos(tiles[tileIter]).y;
					bool startTunnel = tunnelBridgeModule.HasTunnel(tiles[tileIter]);

					var wormholeTiles = GetTilesInbetweenWormhole(tiles[tileIter], tiles[tileIter + 1], true);
					for(int wormholeTileIter = 0; wormholeTileIter < wormholeTiles.Count; wormholeTileIter++)
					{
						float maxHeight = float.PositiveInfinity;
						if(startTunnel)
						{
							bool endWormhole = (wormholeTileIter == 0 || wormholeTileIter == wormholeTiles.Count - 1);
							if(!endWormhole)
							{
								int offsetDist = Mathf.Min(wormholeTileIter, wormholeTiles.Count - wormholeTileIter - 1);
								offsetDist = Mathf.Min(offsetDist, tunnelDepth);
								maxHeight = entryHeight - (tunnelSlope * offsetDist);
							}
						}
						
						// Keeps wormhole tiles at the entry height over uneven ground; over water
						// no offset is added.
						float offsetHeight = World.Water.IsWater(wormholeTiles[wormholeTileIter]) ? 0.0f : entryHeight - World.Pos(wormholeTiles[wormholeTileIter]).y;

						preAlloc.Add(new WaypointTileData
						{
							index = wormholeTiles[wormholeTileIter],
							plane = GetHeightPlane(wormholeTiles[wormholeTileIter], true, network),
							offset = Vector3.up * offsetHeight,
							maxHeight = maxHeight,
							isOneWay = oneWayModule?.IsOneWayTile(tiles[tileIter], 0) ?? false
						});
					}

					ListPool<int>.Return(wormholeTiles);

					// The exit tile is already covered by the wormhole tiles, so it is skipped
					// here.
					tileIter++;
				}
				else
				{
					preAlloc.Add(new WaypointTileData
					{
						index = tiles[tileIter],
						plane = GetHeightPlane(tiles[tileIter], false, network),
						offset = Vector3.zero,
						maxHeight = float.PositiveInfinity,
						isOneWay = oneWayModule?.IsOneWayTile(tiles[tileIter], 0) ?? false
					});
				}
			}

			return preAlloc;
		}

		public static bool IsIntersection(int tile, ConnectivityNetwork network)
		{
			return intersections.Contains((int)network.realityLayer.GetConnectivity(tile));
		}

		/// <summary>
		/// Only tiles whose plane is hit get a position, so the output can be shorter than data;
		/// data entries are updated in place either way.
		/// </summary>
		public static List<Vector3> GeneratePositions(List<WaypointTileData> data, List<Vector3> prealloc)
		{
			ListPool<Vector3>.GetIfNull(ref prealloc);

			Vector3 rayAlign = Vector3.up * RAY_OFFSET;
			for(int iData = 0; iData < data.Count; iData++)
			{
				WaypointTileData newData = data[iData];
				Vector3 tile = World.Pos(newData.index) + newData.offset;

				Ray ray = new Ray(tile + rayAlign, Vector3.down);
				float intersect = 0.0f;
				if(newData.plane.Raycast(ray, out intersect))
				{
					// The offset is applied both to the ray origin and after the hit, so a
					// non-zero offset raises the result above the plane.
					Vector3 newWaypointPosition = ray.GetPoint(intersect) + (newData.offset.y * Vector3.up);
					newWaypointPosition.y = Mathf.Min(newWaypointPosition.y, newData.maxHeight);
					newData.position = newWaypointPosition;
					prealloc.Add(newData.position);
				}

				data[iData] = newData;
			}
			return prealloc;
		}

		/// <summary>
		/// Walks backwards from the path end, offsetting each waypoint into a lane from its entry
		/// and exit directions. Parking turns at intersections near the end pick the side.
		/// </summary>
		public static void ChooseLanes(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide, int parkingPathLength = 1)
		{
			// A lone tile has no direction to take a lane from, so it keeps its offset.
			if(data.Count < 2)
				return;
			DriveLaneSide parkingLane = defaultSide;
			DriveLaneSide lastLane = defaultSide;
			if(CanChooseBothLanesOnParkingPath(data, parkingPathLength))
			{
				parkingLane = ChooseParkingLane(data, network, defaultSide);
			}

			for(int dataIter = data.Count - 1; dataIter >= 0; dataIter--)
			{
				WaypointTileData newData = data[dataIter];

				// End tiles reuse the neighbouring step's direction, since they have only one
				// neighbour.
				byte dirToRemove = (byte)(dataIter > 0 ? Tile.GetDirection(data[dataIter].index, data[dataIter - 1].index) : Tile.GetDirection(data[dataIter + 1].index, data[dataIter].index));
				byte dirToAdd = (byte)(dataIter < data.Count - 1 ? Tile.GetDirection(data[dataIter + 1].index, data[dataIter].index) : Tile.GetDirection(data[dataIter].index, data[dataIter - 1].index));

				bool isIntersection = IsIntersection(newData.index, network);
				if(isIntersection && (dirToAdd != dirToRemove))
				{
					float signedAngle = Vector3.SignedAngle(Tile.GetRotation(dirToAdd) * Vector3.forward, Tile.GetRotation(dirToRemove) * Vector3.forward, Vector3.up);
					parkingLane = signedAngle < 0 ? DriveLaneSide.RIGHT_HANDED : DriveLaneSide.LEFT_HANDED;
				}

				DriveLaneSide laneChosen = defaultSide;
				if(dataIter <= 0 || (data[dataIter - 1].isOneWay && !IsIntersection(data[dataIter - 1].index, network)))
				{
					laneChosen = parkingLane;
				}

				bool isMergePoint = !isIntersection ? (newData.isOneWay == true ? true : false) : ((dataIter > 0 && data[dataIter - 1].isOneWay) || (dataIter < (data.Count - 1) && data[dataIter + 1].isOneWay) ? true : false);

				DriveLaneSide laneToUse = !isIntersection ? (isMergePoint == true ? parkingLane : defaultSide) : laneChosen;

				// The side chosen decides which of the two directions is flipped before indexing
				// deltaLanes.
				if(laneToUse == DriveLaneSide.RIGHT_HANDED)
					dirToRemove = Tile.InvertDirection(dirToRemove);
				else
					dirToAdd = Tile.InvertDirection(dirToAdd);

				newData.offset += deltaLanes[Mathf.Clamp((dirToRemove << 2) + dirToAdd, 0, deltaLanes.Length - 1)];

				// take into account last tile
				if(isIntersection && laneChosen != lastLane)
				{
					newData.offset -= 2 * deltaLanes[Mathf.Clamp((dirToAdd << 2) + dirToAdd, 0, deltaLanes.Length - 1)];
				}

				data[dataIter] = newData;

				lastLane = laneToUse;
			}
		}

		private static bool CanChooseBothLanesOnParkingPath(List<WaypointTileData> data, int parkingPathLength)
		{
			// Needs parkingPathLength + 1 one-way tiles at the end; a shorter path needs all its
			// tiles one-way.
			for(int dataIter = data.Count - 1; dataIter >= Mathf.Max(0, data.Count - 1 - parkingPathLength); dataIter--)
			{
				if(!data[dataIter].isOneWay)
				{
					return false;
				}
			}

			return true;
		}

		private static DriveLaneSide ChooseParkingLane(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide)
		{
			DriveLaneSide parkingLane = defaultSide;

			// The search stops at the first non-one-way tile or the first turning intersection,
			// scanning from the end.
			for(int dataIter = data.Count - 1; dataIter >= 0; dataIter--)
			{
				WaypointTileData newData = data[dataIter];
				if(network.realityLayer.IsIntersection(newData.index) && dataIter > 0 && dataIter < data.Count - 1)
				{
					int frontTileIndex = data[dataIter + 1].index;
					int backTileIndex = data[dataIter - 1].index;

					byte dirToAdd = Tile.GetDirection(frontTileIndex, newData.index);
					byte dirToRemove = (byte)Tile.GetDirection(newData.index, backTileIndex);

					if(dirToAdd != dirToRemove)
					{
						float signedAngle = Vector3.SignedAngle(Tile.GetRotation(dirToAdd) * Vector3.forward, Tile.GetRotation(dirToRemove) * Vector3.forward, Vector3.up);
						parkingLane = signedAngle < 0 ? DriveLaneSide.RIGHT_HANDED : DriveLaneSide.LEFT_HANDED;

						// Return early if the intersection found is the first (from end) one-way tile
						break;
					}
				}

				if(!newData.isOneWay)
				{
					break;
				}
			}

			return parkingLane;
		}

		/// <summary>
		/// Wormhole tiles with a special plane use it, raised by the custom displacement off water;
		/// all other tiles get the plane through three tile edges.
		/// </summary>
		public static Plane GetHeightPlane(int tile, bool isWormhole, ConnectivityNetwork network = null)
		{
			ConnectivityVisualizationSpecialHeightPlane specialPlane = !isWormhole || network == null ? null : network.realityLayer.GetSpecialHeightPlane(tile);

			if(specialPlane != null)
			{
				Vector3 pos = World.PlacePosition(tile, out Quaternion rot, specialPlane.rotateToSlope);
				if(!World.Water.IsWater(tile))
				{
					pos += Vector3.up * specialPlane.actualCustomWaterDisplacement;
				}
				return specialPlane.GetPlane(pos, rot);
			}

			// Otherwise, aim for average height
			TileEdge.GetTileEdges(tile, out int e0, out int e1, out int e2, out int e3);
			return new Plane(TileEdge.GetWorldspace(e1), TileEdge.GetWorldspace(e0), TileEdge.GetWorldspace(e2));
		}
	}
}
