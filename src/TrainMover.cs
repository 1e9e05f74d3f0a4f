/*
 * Moves a train along its waypoint path and keeps its wagons, tile footprint and look-ahead tile
 * in step with the lead vehicle. After each movement update, every wagon is placed at a growing
 * distance back along the same path. On each tile change, the occupied tiles are rasterized from
 * the lead and wagon positions, and the path segments are scanned for the next tile ahead that
 * differs from the current one. Route setup turns a tile path into smoothed, oriented waypoints.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using ProjectAutomata;

namespace ProjectAutomata {
	[RequireComponent(typeof(TrainVehicle))]
	[SavegameEntityComponent]
	public class TrainMover : WaypointMover, ITrafficAgentMover {
		public TrainVehicle trainVehicle { get { return vehicle as TrainVehicle; } }
		ConnectivityNetwork ITrafficAgentMover.network { get { return network as ConnectivityNetwork; } }
		Vehicle ITrafficAgentMover.vehicle { get { return vehicle; } }

		private int _frontTile;

		/// <summary>
		/// Rebuilt on every tile change; GetOccupiedTiles hands out this same list, so callers see
		/// it cleared and refilled.
		/// </summary>
		private List<int> _occupiedTiles = new List<int> ();
		public List<int> GetOccupiedTiles () {
			return _occupiedTiles;
		}

		public int GetTileInFrontOfMover () {
			return _frontTile;
		}

		protected override void OnAfterMovementUpdate ()
		{
			base.OnAfterMovementUpdate ();
			ReadOnlyList<TrainWagon> wagons = trainVehicle.wagons;
			// Distances add up anchor to center for each wagon. With anchorToCenterDistance 1 and
			// front and back distances of 0.5 on each wagon, the first wagon is placed at 1.5 and
			// the second at 2.5.
			float anchorCorrectedDistance = trainVehicle.anchorToCenterDistance;
			for (int i = 0; i < wagons.count; ++i) {
				TrainWagon wagon = wagons[i];
				anchorCorrectedDistance += wagon.frontAnchorToCenterDistance;
				wagon.ParallelFixedUpdate (waypointPath, waypointIndex, waypointProgress, anchorCorrectedDistance);
				anchorCorrectedDistance += wagon.backAnchorToCenterDistance;
			}
		}

		protected override void OnMovedToNewTile (int lastTile, int newTile)
		{
			base.OnMovedToNewTile (lastTile, newTile);
			_occupiedTiles.Clear ();
			ReadOnlyList<TrainWagon> wagons = trainVehicle.wagons;
			int count = wagons.count;
			var positions = ListPool<Vector3>.Get ();
			positions.Add (position);

			for (int i = 0; i < count; ++i)
				positions.Add (wagons[i].position);
			
			// The lead position comes first and the wagons follow in order, so the rasterized
			// tiles trace the train from the mover back through its wagons.
			PathHelper.Rasterize (positions, _occupiedTiles, 0);
			ListPool<Vector3>.Return (positions);

			int frontTile = newTile;
			int testIndex = waypointIndex;
			int loopPanic = 0;

			// Segments are scanned from the current waypoint until one ends on a tile other than
			// newTile. The scan also stops when no segment info is left, or after 51 segments.
			while (newTile == frontTile) {
				Vector3 startFrom;
				Vector3 startTo;
				Quaternion startRotation;
				Quaternion endRotation;
				float progress;
				if (waypointPath.ReadSegmentInfo (testIndex, out startFrom, out startTo, out startRotation, out endRotation, out progress)) {
					frontTile = Tile.GetIndex (startTo);
				} else {
					break;
				}
				++testIndex;
				++loopPanic;
				if (loopPanic > 50) {
					Debug.LogError ("Front tile getter on train mover ended due to loop panic!");
					break;
				}
			}
			// -1 means that no different tile was found ahead within the scanned segments.
			_frontTile = frontTile != newTile ? frontTile : -1;
		}

		public override void SyncUpdate () {
			base.SyncUpdate ();

			ReadOnlyList<TrainWagon> wagons = trainVehicle.wagons;
			for (int i = 0; i < wagons.count; ++i) {
				TrainWagon wagon = wagons[i];
				wagon.SyncUpdate ();
			}
		}

		protected override void InitializeMovement (WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath) {
			var waypointTileData = ListPool<PathHelper.WaypointTileData>.Get ();
			var waypointPositions = ListPool<Vector3>.Get ();

			PathHelper.GenerateWaypointData (path, network as ConnectivityNetwork, tunnelBridgeModule, null, waypointTileData);
			PathHelper.GeneratePositions (waypointTileData, waypointPositions);

			// The tile data is only needed to build positions, so it goes back to the pool before
			// the positions are smoothed.
			ListPool<PathHelper.WaypointTileData>.Return (waypointTileData);

			PathHelper.InsertTurningWaypoint (waypointPositions, 0.05f, normalizedCornerTurnDistance: true);
			PathHelper.MergeClumps (waypointPositions, null, threshold: 0.01f, yWeight: 1f);

			for (int i = 0; i < waypointPositions.Count; ++i) {
				waypointPath.Add (waypointPositions[i]);
			}

			waypointPath.ComputeOrientations ();

			ListPool<Vector3>.Return (waypointPositions);
		}

		public override void OnDrawGizmosSelected () {
			Gizmos.color = Color.red;
			Gizmos.DrawCube (World.Pos(GetTileInFrontOfMover()) + Vector3.up, new Vector3( 1, 0.1f, 1));
			Gizmos.color = Color.white;
			base.OnDrawGizmosSelected ();
		}
	}
}
