using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Moves along a fixed tile path, with an optional spawn path at the start and a parking path
    /// at the end.
    /// </summary>
    public class MovePathTask : Task
    {
        private List<int> _path;
        private ReadOnlyList<Vector3> _parkingPath;
        private ReadOnlyList<Vector3> _spawnPath;

        public MovePathTask(List<int> path, ReadOnlyList<Vector3> parkingPath = new ReadOnlyList<Vector3>(), ReadOnlyList<Vector3> spawnPath = new ReadOnlyList<Vector3>())
        {
            Setup(path, parkingPath, spawnPath);
        }

        /// <summary>
        /// The empty constructor and Setup let the job reuse one instance across pooled runs.
        /// </summary>
        public MovePathTask()
        {
        }

        public void Setup(List<int> path, ReadOnlyList<Vector3> parkingPath = new ReadOnlyList<Vector3>(), ReadOnlyList<Vector3> spawnPath = new ReadOnlyList<Vector3>())
        {
            _path = path;
            _parkingPath = parkingPath;
            _spawnPath = spawnPath;
        }

        protected override void StartTask()
        {
            vehicle.mover.Move(_path, _parkingPath, _spawnPath);
        }

        protected override bool UpdateTask()
        {
            // Also stays running while the mover is still initializing, so a vehicle that has not
            // yet set off does not end the task.
            return vehicle.mover.isInitializingOrMoving;
        }

        public override void LoadedFromSavegame()
        {
            //The start is valid even after a save/load because it was executed before the save and it
            //takes effect immediately, so no need to start it anew after a load.
            _isStarted = vehicle.mover.isInitializingOrMoving;
        }
    }
}
