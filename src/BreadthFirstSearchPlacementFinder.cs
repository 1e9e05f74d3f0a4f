using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
	// Provides a search based approach towards building construction placement solving.
	[CreateAssetMenu(menuName = "Rise of Industry/AI/Bfs Placement Finder")]
	public class BreadthFirstSearchPlacementFinder : PlacementFinder
	{
		/// <summary>
		/// Holds the per-search data the worker thread reads; one instance is reused for every
		/// search, so only one search may run at a time.
		/// </summary>
		class SearchState
		{
			[NonSerialized] List<int> _suggestedTiles = new List<int>();
			[NonSerialized] Queue<int> _open = new Queue<int>(); // tile indices
			[NonSerialized] HashSet<int> _closed = new HashSet<int>(); // tile indices
			
			public Building prefab { get; set; }
			public PlacementContext context { get; set; }
			public List<int> suggestedTiles => _suggestedTiles;
			public Queue<int> open => _open;
			public HashSet<int> closed => _closed;
			
			/// <summary>
			/// Clears the data so the next search starts with no leftover suggested, open or closed
			/// tiles.
			/// </summary>
			public void Dispose()
			{
				prefab = null;
				context = null;
				_suggestedTiles.Clear();
				_open.Clear();
				_closed.Clear();
			}
		}
		
		ObjectPool<Placement> _placementPool = new ObjectPool<Placement>(() => new Placement(), x => x.Dispose());
		
		/// <summary>
		/// Starts signalled so the first search does not wait; it is reset while a search runs and
		/// set again when the worker finishes.
		/// </summary>
		readonly ManualResetEventSlim _searchFinished = new ManualResetEventSlim(true);
		readonly SearchState _searchState = new SearchState();

		WaitCallback _findLocationWorker;
		
		public override void FindPlacement(Building prefab, PlacementContext context, List<IPlacementFinderDecorator> decorators = null)
		{
			// Waits up to one second for the previous search to finish, because the shared search
			// state cannot serve two searches at once.
			if (!_searchFinished.Wait(1000)) throw new InvalidOperationException();

			_searchFinished.Reset();
			
			state = PlacementFinderState.SEARCHING;

			_searchState.prefab = prefab;
			_searchState.context = context;

			if (decorators != null)
			{
				foreach (var decorator in decorators)
				{
					// Decorators append to the shared suggested list; these tiles are searched
					// before any hotspot.
					decorator.GetSuggestedTiles(prefab, context, actor, _searchState.suggestedTiles);
				}
			}

			StartWorkerThread(_searchState);
		}

		void StartWorkerThread(SearchState searchState)
		{
			// Caches the delegate so each search does not allocate a new one.
			if (_findLocationWorker == null) _findLocationWorker = FindLocationWorker;
			
			ThreadPool.QueueUserWorkItem(_findLocationWorker, searchState);
		}

		void FindLocationWorker(object state)
		{
			// Reads the shared field rather than the passed object; both refer to the same
			// instance.
			var args = _searchState;
			var prefab = args.prefab;
			var placementContext = args.context;
			var placementArea = placementContext.placementArea;
			var open = args.open;
			var closed = args.closed;

			// Process suggested tiles - only do this processing once per iteration
			foreach (var suggestedTile in args.suggestedTiles)
			{
				open.Enqueue(suggestedTile);
				closed.Add(suggestedTile);
			}
			
			// A starting point is a hotspot of the placement area
			var prefabOffsetTilesCount = args.suggestedTiles.Count;

			var startPoints = QueuePool<int>.Get();
			foreach (var hotspot in placementArea.hotspots)
			{
				startPoints.Enqueue(hotspot);
			}

			try
			{
				var startingHotspot = -1;
				// The loop ends only when every start point is used up or a stop is requested; c
				// counts the tiles processed across all hotspots.
				for (var c = 0; true;)
				{
					if (open.Count == 0)
					{
						// If open list is empty and start points are empty, then we failed.
						if (startPoints.Count == 0) break;

						// Otherwise, reset the open and closed list and add the given start point.
						closed.Clear();

						startingHotspot = startPoints.Dequeue();

						open.Enqueue(startingHotspot);
						closed.Add(startingHotspot);
					}

					var tile = open.Dequeue();
					// Square buildings with no connections look the same in every rotation, so
					// only one rotation is tried.
					var tileEligibleForRotations = prefab.connectionManager.connections.Length > 0 || prefab.topology.width != prefab.topology.height;
					var rotations = tileEligibleForRotations ? 4 : 1;
					for (var r = 0; r < rotations; r++)
					{
						var placement = _placementPool.Get();
						placement.tile = tile;
						placement.rotation = (Direction) r;
						placement.index = c;

						var affectedTiles = ListPool<int>.Get();
						prefab.topology.GetAffectedTiles(tile, (Direction) r, affectedTiles);

						// A placement that is not kept as a result goes back to the pool at once.
						if (!TryEnqueueResult(placement, prefab, placementContext, affectedTiles))
						{
							Dispose(placement);
						}

						ListPool<int>.Return(affectedTiles);
					}

					c++;

					// This condition ensures that we only attempt to place buildings along the hotspot's cluster region.
					// For example - placing a shovelmaker building in a cave should not attempt to consider adjacent
					// tiles that are outside any cluster gatherer's range - as any adjacent tiles outside this range
					// would just attempt a new solve anyway and end up wasting valuable resources in the void.
					if (c > prefabOffsetTilesCount)
					{
						for (var n = 0; n < 8; n++)
						{
							var neighbor = tile + Tile.dir8[n];

							// Before the first hotspot is taken, startingHotspot is -1.
							if (!placementArea.Contains(neighbor, startingHotspot)) continue;

							if (!closed.Add(neighbor)) continue;

							open.Enqueue(neighbor);
						}
					}

					// Checked once per tile, so a stop request takes effect only after the current
					// tile's rotations are done.
					if (this.state == PlacementFinderState.STOPPING) break;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				QueuePool<int>.Return(startPoints);

				// Runs even after an exception, so any results found so far are still handled.
				FlushLowScoreResults();

				_searchState.Dispose();

				this.state = PlacementFinderState.STOPPED;

				// Set last, so a waiting caller never sees the state half cleared.
				_searchFinished.Set();
			}
		}

		public override void Dispose(Placement placement)
		{
			_placementPool.Return(placement);
		}
	}
}
