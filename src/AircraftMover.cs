/*
 * Moves an aircraft along a tile path by building its own waypoint route instead of using the
 * network's leaving and parking paths. The route climbs from the origin airfield (or the current
 * position), cruises at a fixed height over each path tile facing the target airfield, then
 * descends onto the target airfield's origin position and orientation. InitializeMovement reads
 * targetAirfield without a null check, so SetPathInformation has to run first with a target that
 * carries an Airfield. ParallelFixedUpdate holds back the base waypoint update until the saved
 * takeoff counter reaches takeoffTime; ResetState re-arms that delay and SetPathInformation can
 * pre-fill it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AircraftMover : WaypointMover
    {
        /// <summary>
        /// Wait before the base mover starts advancing, measured in the movement manager's
        /// deltaTime units; 0 means no wait.
        /// </summary>
        public float takeoffTime = 0f;
        /// <summary>
        /// Height added above the raycast ground height at every cruise waypoint.
        /// </summary>
        public float flightHeight = 5f;
        /// <summary>
        /// Vertical offset of the climb-out and descent waypoints above each airfield position.
        /// </summary>
        public float takeoffTurnHeight = 1.5f;

        [SavegameSerialized]
        protected Building origin;
        [SavegameSerialized]
        protected Building target;
        [SavegameSerialized]
        protected Airfield originAirfield;
        [SavegameSerialized]
        protected Airfield targetAirfield;
        /// <summary>
        /// Saved with the game, so a load in the middle of a takeoff wait resumes it rather than
        /// restarting it.
        /// </summary>
        [SavegameSerialized]
        protected float _takeoffTimePassed = 0f;

        public AircraftMover()
        {
        }

        /// <summary>
        /// Straight line distance between path start and finish for airplane case
        /// Since we go around any obstacles between extremities of the path
        /// </summary>
        public override int distance
        {
            get
            {
                // Uses only the first and last tiles and rounds the result, so a 7.6 tile gap
                // reports 8; tilePath must be non-empty.
                return Mathf.RoundToInt(Tile.Distance(tilePath[0], tilePath[tilePath.Count - 1]));
            }
        }

        public override void ParallelFixedUpdate()
        {
            // With takeoffTime 2 and deltaTime 0.5, four ticks only add time (0 to 2), and the
            // fifth tick moves because 2 < 2 is false.
            if(_takeoffTimePassed < takeoffTime)
            {
                _takeoffTimePassed += _movementManager.deltaTime;
                return;
            }
            base.ParallelFixedUpdate();
        }

        private void OnDisable()
        {
            OnMovementStop();
        }

        public void SetPathInformation(Building origin, Building target, bool supressTakeOffPrepare)
        {
            this.origin = origin;
            this.target = target;
            // Origin may be null, as when a move is started without an origin building; the climb
            // then starts from the aircraft's current position.
            originAirfield = !Utils.IsNull(origin) ? origin.GetComponent<Airfield>() : null;
            targetAirfield = target.GetComponent<Airfield>();

            if(supressTakeOffPrepare)
            {
                // Pre-filling the counter makes the next ParallelFixedUpdate move immediately.
                _takeoffTimePassed = takeoffTime;
            }
        }

        protected override void ResetState()
        {
            base.ResetState();
            _takeoffTimePassed = 0;
        }

        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath)
        {
            List<Vector3> positions = ListPool<Vector3>.Get();
            List<Quaternion> rotations = ListPool<Quaternion>.Get();

            if (Utils.IsNull(originAirfield))
            {
                positions.Add(position);
            }
            else
            {
                positions.Add(originAirfield.originPos);
            }
            rotations.Add(rotation);

            // Skip the additional paths. We go directly to the target
            positions.Add(positions[0] + Vector3.up * takeoffTurnHeight);
            rotations.Add(rotation);

            // The y component is zeroed before normalizing, so the cruise rotation is a level
            // heading with no pitch toward the target.
            Vector3 normalToTargetAirport = (targetAirfield.originPos - positions[0]);
            normalToTargetAirport.y = 0;
            normalToTargetAirport.Normalize();
            Quaternion anglePointingToAirport = Quaternion.LookRotation(normalToTargetAirport, Vector3.up);

            for (int i = 0; i < path.Count; i++)
            {
                // Cruise waypoints follow the terrain under each tile, offset by flightHeight.
                positions.Add(PathHelper.RaycastHeight(World.Pos(path[i])) + Vector3.up * flightHeight);
                rotations.Add(anglePointingToAirport);
            }

            // Descent mirrors the climb: a point above the target airfield, then the airfield
            // itself with its own orientation.
            positions.Add(targetAirfield.originPos + Vector3.up * takeoffTurnHeight);
            rotations.Add(anglePointingToAirport);
            positions.Add(targetAirfield.originPos);
            rotations.Add(targetAirfield.originOrientation);

            // The copy loop below indexes rotations by the positions count, so both lists must
            // still have the same length after merging.
            PathHelper.MergeClumps(positions, rotations, 1.5f);

            for(int i = 0; i < positions.Count; i++)
            {
                waypointPath.Add(positions[i], rotations[i]);
            }

            // The pooled lists go back to the pool only after their contents have been copied into
            // waypointPath.
            ListPool<Vector3>.Return(positions);
            ListPool<Quaternion>.Return(rotations);
        }
    }
}
