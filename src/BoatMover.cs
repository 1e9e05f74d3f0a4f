/*
 * Builds a boat's waypoints from the mover's tilePath: the tiles are optimized, turned into world
 * positions, given turning waypoints and merged where points nearly coincide. The points are then
 * added with blank rotations, and waypointPath.ComputeOrientations is called on the whole path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class BoatMover : WaypointMover
    {
        public BoatMover()
        {
        }

        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath)
        {
            List<int> optimizePath = ListPool<int>.Get();
            PathHelper.OptimizePath(tilePath, optimizePath);
            List<Vector3> positions = ListPool<Vector3>.Get();
            PathHelper.Worldspace(optimizePath, positions);
            PathHelper.InsertTurningWaypoint(positions, 0.5f, false, 3);
            // No rotation list exists at this stage, so null is passed.
            PathHelper.MergeClumps(positions, null, 0.01f);

            for(int i = 0; i < positions.Count; i++)
            {
                waypointPath.Add(positions[i], new Quaternion());
            }
            waypointPath.ComputeOrientations(false, false);

            ListPool<Vector3>.Return(positions);
            // Both pooled lists are returned only after waypointPath holds its own entries.
            ListPool<int>.Return(optimizePath);
        }
    }
}
