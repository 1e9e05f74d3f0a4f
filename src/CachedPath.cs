/*
 * Keeps one pooled pathfinder result for an origin and destination tile on a network. UpdatePath
 * starts a new search when there is none, or when the last one failed or turned invalid. Otherwise
 * it asks the PathRebuildManager for a background recalculation and swaps that result in once it
 * succeeds. Initialize must set origin, destination and network before UpdatePath is called. Clear
 * waits for any pending search and then returns it to the pool. The lock serializes replacing or
 * returning the path against ValidatePath.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class CachedPath
	{
		Path _path;
		PathRebuildManager.PathRecalcTask _recalcTask;
		object _pathLock;

		public bool isValid;

		public CachedPath()
		{
			_pathLock = new object();
			this.isValid = true;
		}

		public CachedPath(int origin, int destination, NetworkManager network)
		{
			_pathLock = new object();
			this.isValid = true;
			Initialize(origin, destination, network);
		}

		public int origin
		{
			get;
			private set;
		}

		public int destination
		{
			get;
			private set;
		}

		public NetworkManager network
		{
			get;
			private set;
		}

		public bool isReady
		{
			get
			{
				return _path?.isReady ?? false;
			}
		}

		public bool wasFound
		{
			get
			{
				return this.isReady && _path.wasFound;
			}
		}

		public float pathUpdateTime
		{
			get;
			private set;
		}

		public List<int> tiles
		{
			get
			{
				if (!wasFound)
				{
					return null;
				}
				else
				{
					return _path.tiles;
				}
			}
		}

		PathfinderInstance pathfinder
		{
			get
			{
				return network.vehiclePathfinder;
			}
		}

		public void Initialize(int origin, int destination, NetworkManager network)
		{
			Clear();
			this.origin = origin;
			this.destination = destination;
			this.network = network;
		}

		public void Clear()
		{
			if (_path != null)
			{
				lock (_pathLock)
				{
					// Waits for the search to end first, so a search still in progress is never
					// handed back to the pool.
					_path.WaitForReady(-1);
					Pathfinding.pathPool.Return(_path);
					_path = null;
				}
			}

			_recalcTask = null;
			origin = -1;
			destination = -1;
			network = null;
			// NegativeInfinity means no update has been recorded yet; any real time passed to
			// UpdatePath is later than it.
			pathUpdateTime = float.NegativeInfinity;
			isValid = true;
		}

		public bool TryGetPath(out List<int> path)
		{
			if (!wasFound)
			{
				path = null;
				return false;
			}
			else
			{
				path = _path.tiles;
				return path != null;
			}
		}

		public void UpdatePath(float time, bool shouldRecalcPaths = true, PathfinderArguments pathfinderArguments = null)
		{
			UpdatePathIfNeeded(shouldRecalcPaths, pathfinderArguments);
			pathUpdateTime = time;
		}

		void UpdatePathIfNeeded(bool shouldRecalcPaths, PathfinderArguments pathfinderArguments)
		{
			// A search still running is left alone, but UpdatePath still records the time.
			if (_path != null && !_path.isReady)
			{
				return;
			}

			if (FindPathIfNeeded(pathfinderArguments))
			{
				return;
			}

			if (shouldRecalcPaths)
			{
				RecalcPathIfNeeded(pathfinderArguments);
			}
		}

		bool FindPathIfNeeded(PathfinderArguments pathfinderArguments)
		{
			if (_path != null)
			{
				// With no PathValidationManager present, the path checks itself here; otherwise
				// the public isValid is kept as it was set from outside.
				if (!ManagerBehaviour<PathValidationManager>.instance)
				{
					isValid = ValidatePath();
				}

				// A found, valid path is kept, and false lets UpdatePathIfNeeded go on to the
				// recalculation step. A failed or invalid path is returned and replaced. If
				// network is null, _path stays null and the next call searches again.
				if (_path.wasFound && this.isValid)
				{
					return false;
				}
				else
				{
					lock (_pathLock)
					{
						_path.WaitForReady(-1);
						Pathfinding.pathPool.Return(_path);
					}
				}
			}

			lock (_pathLock)
			{
				_path = network?.vehiclePathfinder.FindPath(origin, destination, pathfinderArguments);
			}
			return true;
		}

		public bool ValidatePath()
		{
			bool newValidity = false;
			lock (_pathLock)
			{
				newValidity = (_path != null && _path.isReady && _path.wasFound && pathfinder.ValidatePath(_path));
			}

			return newValidity;
		}

		bool RecalcPathIfNeeded(PathfinderArguments pathfinderArguments)
		{
			// This is reached only after FindPathIfNeeded returned false, so _path is non-null and
			// was found.
			if (!_path.wasFound)
			{
				return false;
			}

			// Only one recalculation task exists at a time; until it reports success, the current
			// path stays in use.
			if (_recalcTask == null && ManagerBehaviour<PathRebuildManager>.instance.NeedsRebuild(this))
			{
				_recalcTask = ManagerBehaviour<PathRebuildManager>.instance.Rebuild(pathfinder, origin, destination, pathfinderArguments);
				return true;
			}
			else if (_recalcTask != null && _recalcTask.success)
			{
				if (_path != null)
				{
					lock (_pathLock)
					{
						// The old path needs no wait here, because UpdatePathIfNeeded only gets
						// this far when it is ready.
						Pathfinding.pathPool.Return(_path);
						_path = _recalcTask.path;
					}
				}

				_recalcTask = null;
			}

			return false;
		}
	}
}
