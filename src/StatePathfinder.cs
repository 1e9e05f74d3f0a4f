/*
 * Keeps the road links between regions usable for the state. Each RegionConnection stores its end
 * tiles and the set of tiles it currently relies on. When a tile update removes one of those
 * tiles, or turns one into a one-way tile, the connection is scheduled for a rebuild. A rebuild
 * first searches on a thread-pool worker for existing road in both directions. Update, on the main
 * thread, adopts both results if both are found; otherwise it queues a search that may build road
 * and places the result as two-way road. Failed rebuilds are retried every rebuildFailedPathsDelay
 * days.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class StatePathfinder : MonoBehaviour, IWorldReadyListener, ILateWorldReadyListener
	{
		[SavegameSpecialSerialized]
		public class RegionConnection
		{
			[SavegameSerialized]
			public int fromTile;

			[SavegameSerialized]
			public int toTile;

			[SavegameSerialized]
			public IntSavegameHashset tiles = new IntSavegameHashset();

			[SavegameSerialized]
			public Path existingPathTo;

			[SavegameSerialized]
			public Path existingPathFrom;

			[SavegameSerialized]
			public Path path;

			/// <summary>
			/// True while a worker job owns the connection. Update skips it until the worker clears
			/// the flag. Not saved.
			/// </summary>
			public bool scheduled;
		}

		/// <summary>
		/// Tile events are ignored until late world-ready processing has finished.
		/// </summary>
		private bool _worldReady;

		private AiPlayerSharedPathfinder _pathfinder;

		private OneWayTraversabilityModule _oneWayModule;

		[SavegameSerialized]
		private List<RegionConnection> _connections = new List<RegionConnection>();

		/// <summary>
		/// Endpoints of every connection. State refuses network demolition on these tiles.
		/// </summary>
		[SavegameSerialized]
		private IntSavegameHashset _importantTiles = new IntSavegameHashset();

		private List<RegionConnection> _ongoingRebuilds = new List<RegionConnection>();

		[SavegameSerialized]
		private List<RegionConnection> _failedRebuilds = new List<RegionConnection>();

		/// <summary>
		/// Starts at 0, so the first day end retries failed rebuilds at once.
		/// </summary>
		private int _rebuildingFailedDaysCounter;

		public int rebuildFailedPathsDelay = 7;

		/// <summary>
		/// Replaces the pathfinder's default buildRoadPenalty for the state's road searches.
		/// </summary>
		public int buildRoadPenalty = 1000;

		private ConnectivityNetwork network => ConnectivityNetworks.Road;

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			_pathfinder = UnityEngine.Object.FindObjectOfType<AiPlayerSharedPathfinder>();
			_oneWayModule = network.realityLayer.GetComponent<OneWayTraversabilityModule>();
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<TileUpdateEvent>(this, HandleTileUpdateEvent);
			ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (isLoadedFromSavegame)
			{
				foreach (RegionConnection connection in _connections)
				{
					// Saves without a tile set get one built from the saved path tiles. If no path
					// of any kind was saved, a rebuild is scheduled.
					if (connection.tiles == null)
					{
						connection.tiles = new IntSavegameHashset(connection.path?.tiles ?? new List<int>());
						if (connection.path == null && connection.existingPathTo == null && connection.existingPathFrom == null)
						{
							ScheduleRebuild(connection, _ongoingRebuilds);
						}
					}
				}
			}
			_worldReady = true;
		}

		private void OnDayEnd(GameDate gd)
		{
			// Counts down once per day. With a delay of 7, failed rebuilds are retried every 7
			// days.
			_rebuildingFailedDaysCounter--;
			if (_rebuildingFailedDaysCounter <= 0)
			{
				_rebuildingFailedDaysCounter = rebuildFailedPathsDelay;
				foreach (RegionConnection failedRebuild in _failedRebuilds)
				{
					ScheduleRebuild(failedRebuild, _ongoingRebuilds);
				}
				// Cleared after the loop, since every entry is now queued in the ongoing rebuilds.
				_failedRebuilds.Clear();
			}
		}

		private void HandleTileUpdateEvent(TileUpdateEvent obj)
		{
			if (!_worldReady)
			{
				return;
			}
			// The set makes sure each affected connection is scheduled only once per event.
			HashSet<RegionConnection> hashSet = HashSetPool<RegionConnection>.Get();
			foreach (RegionConnection connection in _connections)
			{
				bool hasRemovedTile = false;
				foreach (int removedTile in obj.removedTiles)
				{
					// A removed tile is enough to rebuild, so the changed-tile check is skipped
					// for this connection.
					if (connection.tiles.Contains(removedTile))
					{
						hasRemovedTile = true;
						hashSet.Add(connection);
						break;
					}
				}
				if (hasRemovedTile)
				{
					continue;
				}
				foreach (int changedTile in obj.changedTiles)
				{
					// A changed tile matters only if it is now one-way, because the connection
					// must be passable both ways.
					if (connection.tiles.Contains(changedTile) && _oneWayModule.IsOneWayTile(changedTile))
					{
						hashSet.Add(connection);
						break;
					}
				}
			}
			foreach (RegionConnection item in hashSet)
			{
				ScheduleRebuild(item, _ongoingRebuilds);
			}
		}

		private void ScheduleRebuild(RegionConnection conn, List<RegionConnection> ongoingRebuilds)
		{
			// ClearPath waits for any unfinished path before pooling it, so old results cannot be
			// released while a worker still fills them.
			ClearPath(ref conn.existingPathTo);
			ClearPath(ref conn.existingPathFrom);
			ClearPath(ref conn.path);
			// The flag is set before queuing, so Update cannot read the paths before the worker
			// has written both.
			conn.scheduled = true;
			ThreadPool.QueueUserWorkItem(StartFindExistingPath, conn);
			// The Contains check keeps a connection that is rebuilt again from being listed twice.
			if (!ongoingRebuilds.Contains(conn))
			{
				ongoingRebuilds.Add(conn);
			}
		}

		private void StartFindExistingPath(object state)
		{
			RegionConnection regionConnection = (RegionConnection)state;
			regionConnection.existingPathTo = ConnectivityNetworks.Road.vehiclePathfinder.FindPath(regionConnection.fromTile, regionConnection.toTile, null);
			regionConnection.existingPathFrom = ConnectivityNetworks.Road.vehiclePathfinder.FindPath(regionConnection.toTile, regionConnection.fromTile, null);
			// Cleared last, after both path references are assigned.
			regionConnection.scheduled = false;
		}

		private void StartPathfinding(object state)
		{
			RegionConnection regionConnection = (RegionConnection)state;
			AiPlayerSharedPathfinder.CostValues defaultValues = _pathfinder.GetDefaultValues();
			defaultValues.buildRoadPenalty = buildRoadPenalty;
			regionConnection.path = _pathfinder.FindPath(regionConnection.fromTile, regionConnection.toTile, State.instance, defaultValues, new List<int>());
			regionConnection.scheduled = false;
		}

		private void Update()
		{
			// Iterates backwards so RemoveAt leaves the indices still to be visited unchanged.
			for (int i = _ongoingRebuilds.Count - 1; i >= 0; i--)
			{
				RegionConnection regionConnection = _ongoingRebuilds[i];
				if (regionConnection.scheduled)
				{
					continue;
				}
				// A path that is not yet ready matches none of the branches, so the connection
				// waits for a later frame.
				if (regionConnection.path != null && regionConnection.path.isReady)
				{
					// Tiers are read before placement and written back after it, so each tile
					// keeps the tier it had before PlacePathAndValidate.
					List<byte> tiers = ListPool<byte>.Get();
					TierModule module = network.realityLayer.GetModule<TierModule>();
					foreach (int tile in regionConnection.path.tiles)
					{
						tiers.Add(module.GetTier(tile));
					}
					string errorMessage = null;
					if (regionConnection.path.wasFound && ConnectivityUtils.PlacePathAndValidate(network.realityLayer, regionConnection.path.tiles, out errorMessage, State.instance, null))
					{
						for (int j = 0; j < tiers.Count; j++)
						{
							module.SetTier(regionConnection.path.tiles[j], tiers[j]);
						}
						// Made two-way, the same condition that HandleTileUpdateEvent watches for
						// through one-way tiles.
						network.realityLayer.MakePathTwoWay(regionConnection.path.tiles, null);
						regionConnection.tiles.Clear();
						// Future tile events now watch the tiles of the placed road.
						Utils.AddRange(regionConnection.tiles, regionConnection.path.tiles);
					}
					else
					{
						Debug.LogError($"Issue finding path - found: {regionConnection?.path?.wasFound}, placement error: {errorMessage}");
						// Queued for retry on the day-end countdown.
						_failedRebuilds.Add(regionConnection);
					}
					ListPool<byte>.Return(tiers);
					_ongoingRebuilds.RemoveAt(i);
				}
				else if (regionConnection.existingPathTo != null && regionConnection.existingPathFrom != null && regionConnection.existingPathTo.isReady && regionConnection.existingPathFrom.isReady)
				{
					// If road already exists both ways, the connection relies on the union of both
					// paths and no road is built.
					if (regionConnection.existingPathTo.wasFound && regionConnection.existingPathFrom.wasFound)
					{
						regionConnection.tiles.Clear();
						Utils.AddRange(regionConnection.tiles, regionConnection.existingPathTo.tiles);
						Utils.AddRange(regionConnection.tiles, regionConnection.existingPathFrom.tiles);
						_ongoingRebuilds.RemoveAt(i);
					}
					else
					{
						// Otherwise a search that may build road is queued. Clearing the existing
						// paths sends the next Update into the path branch.
						regionConnection.scheduled = true;
						ThreadPool.QueueUserWorkItem(StartPathfinding, regionConnection);
						ClearPath(ref regionConnection.existingPathTo);
						ClearPath(ref regionConnection.existingPathFrom);
					}
				}
				else if (regionConnection.path == null && regionConnection.existingPathFrom == null && regionConnection.existingPathTo == null)
				{
					Debug.LogError("Non scheduled region connection found in ongoing rebuilds. Removing");
					_ongoingRebuilds.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Does nothing on null. Otherwise it blocks until the path is ready, returns it to the
		/// pool and nulls the caller's reference.
		/// </summary>
		private void ClearPath(ref Path path)
		{
			if (path != null)
			{
				if (!path.isReady)
				{
					path.WaitForReady();
				}
				Pathfinding.pathPool.Return(path);
				path = null;
			}
		}

		public void AddConnection(List<int> tiles)
		{
			// tiles must not be empty; its first and last entries are the endpoints. For [5, 6,
			// 9], the connection runs from 5 to 9.
			int fromTile = tiles[0];
			int toTile = tiles[tiles.Count - 1];
			RegionConnection regionConnection = new RegionConnection
			{
				fromTile = fromTile,
				toTile = toTile,
				tiles = new IntSavegameHashset(tiles)
			};
			_importantTiles.Add(regionConnection.fromTile);
			_importantTiles.Add(regionConnection.toTile);
			_connections.Add(regionConnection);
		}

		public bool IsValidStateConnection(int tile)
		{
			foreach (RegionConnection connection in _connections)
			{
				// True for any tile a connection relies on, not only for its endpoints.
				if (connection.tiles.Contains(tile))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsImportantTile(int tile)
		{
			return _importantTiles.Contains(tile);
		}

		public virtual void OnSavegameSerialize()
		{
			// Rebuilds in progress are added to the saved failed list, because worker jobs cannot
			// be saved.
			_failedRebuilds.AddRange(_ongoingRebuilds);
		}

		public virtual void AfterSavegameLoad()
		{
			// On load, saved failed rebuilds move to the ongoing list and the failed list is
			// emptied.
			_ongoingRebuilds.Clear();
			_ongoingRebuilds.AddRange(_failedRebuilds);
			_failedRebuilds.Clear();
		}
	}
}
