/*
 * Path-following mover: Move takes a list of tile indices plus optional parking and leaving point
 * paths, Stop halts it, and progress, tile position, distance, speed and status flags can be read.
 * Update work comes in two calls, ParallelFixedUpdate and SyncUpdate. Its attribute marks it as a
 * savegame entity component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IMover
	{
		float progress { get; }

		/// <summary>
		/// Combined query alongside the separate isInitializing and isMoving flags.
		/// </summary>
		bool isInitializingOrMoving { get; }

		bool isMoving { get; }

		bool isInitializing { get; }

		bool isBroken { get; }

		bool isInTunnel { get; }

		/// <summary>
		/// currentTileIndex and tilesInPath are counts within the path given to Move.
		/// </summary>
		int currentTileIndex { get; }

		int tilesInPath { get; }

		int distance { get; }

		float currentMovementSpeed { get; }

		void ParallelFixedUpdate();

		void SyncUpdate();

		void Move(List<int> path, ReadOnlyList<Vector3> parkingPath = default(ReadOnlyList<Vector3>), ReadOnlyList<Vector3> leavingPath = default(ReadOnlyList<Vector3>));

		void Stop();
	}
}
