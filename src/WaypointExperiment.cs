/*
 * Lets the user click two road tiles and builds a smoothed waypoint path between them for
 * inspection in the scene view. Update records the clicks, and once both ends are set it finds a
 * vehicle path on the "Road" network. It then passes that path's tiles through PathHelper steps
 * that first build per-tile data and pick lanes. Further steps place and refine positions, and the
 * result goes into a WaypointPath. OnDrawGizmos draws the chosen tiles, the per-tile data and
 * planes, and the finished path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WaypointExperiment : MonoBehaviour
    {
        public float alpha = 0.5f;
        /// <summary>
        /// A value of −1 means the end has not been chosen; the start and end hold tile indices
        /// once chosen.
        /// </summary>
        int _startTile = -1;
        int _endTile = -1;
        public float cornerTurnDistance;
        public float smoothness;

        ConnectivityNetwork network;
        private Path _path;
        private WaypointPath waypointPath;

        /// <summary>
        /// Kept as a field and cleared on each build, so that OnDrawGizmos can draw the data from
        /// the most recent build.
        /// </summary>
        private List<PathHelper.WaypointTileData> waypointData = new List<PathHelper.WaypointTileData>();

        void Start()
        {
            network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork("Road");
        }

        // Update is called once per frame
        void Update()
        {
            // A click counts only when it is not over UI and the reality layer reports the tile
            // under the mouse as set.
            bool mouseDown = Input.GetMouseButtonDown(0) && !Utils.IsPointerOverUI() && network.realityLayer.At(MousePos.tileIndex);
            if(mouseDown)
            {
                // A click after a complete pair clears it, so every third click starts a new
                // selection instead of being ignored.
                if(_startTile != -1 && _endTile != -1)
                {
                    _startTile = -1;
                    _endTile = -1;
                    _path = null;
                }
                if(_startTile == -1)
                {
                    if (mouseDown)
                        _startTile = MousePos.tileIndex;
                }
                else
                    _endTile = MousePos.tileIndex;

                if(_startTile != -1 && _endTile != -1)
                {
                    // The path is waited on before its tiles are read, so this click blocks until
                    // the search is ready.
                    _path = network.vehiclePathfinder.FindPath(_startTile, _endTile);
                    _path.WaitForReady();
                    // Create waypoints depending on this path.
                    waypointPath = new WaypointPath();
                    GenerateWaypointPath(waypointPath, _path.tiles, default(ReadOnlyList<Vector3>));
                }
            }
        }
        void GenerateWaypointPath(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> additionalPath)
        {
            // The list comes from a pool and is returned at the end, so it must not be kept after
            // this method.
            List<Vector3> tempWaypointList = ListPool<Vector3>.Get();

            waypointData.Clear();
            PathHelper.GenerateWaypointData(path, network,
                                            network.GetComponent<TunnelBridgeModule>(),
                                            network.realityLayer.GetComponent<OneWayTraversabilityModule>(),
                                            waypointData);
            // Lanes are chosen for left-handed traffic with the argument 1, before positions are
            // generated from the lane data.
            PathHelper.ChooseLanes(waypointData, network, DriveLaneSide.LEFT_HANDED, 1);

            // After positions are generated, tunnel waypoints are inserted first, then turn
            // waypoints, and finally points closer than 0.01 are merged.
            PathHelper.GeneratePositions(waypointData, tempWaypointList);
            // Create additional tunnel based waypoints.
            PathHelper.InsertTunnelWaypoints(tempWaypointList, -2, network.realityLayer.GetComponent<TunnelBridgeModule>());

            // Insert, don't replace.
            PathHelper.InsertTurningWaypoint(tempWaypointList, cornerTurnDistance, false, smoothness);

            // Merge waypoints together closer than 0.01f.
            PathHelper.MergeClumps(tempWaypointList, null, 0.01f, 1f);

            // Points are added with a default rotation because ComputeOrientations fills in the
            // orientations afterwards.
            for (int i = 0; i < tempWaypointList.Count; i++)
                waypointPath.Add(tempWaypointList[i], default(Quaternion));

            waypointPath.ComputeOrientations(false, false);

            ListPool<Vector3>.Return(tempWaypointList);
        }

        private void OnDrawGizmos()
        {
            if(_startTile != -1)
            {
                Gizmos.color = new Color(1f, 1f, 0, alpha);
                Gizmos.DrawSphere(World.Pos(_startTile), 0.4f);
            }
            if(_endTile != -1)
            {
                Gizmos.color = new Color(1f, 1f, 0, alpha);
                Gizmos.DrawSphere(World.Pos(_endTile), 0.4f);
            }

            Vector3 blockSize = new Vector3(1, 4, 1);
            // Show waypoints.
            for (int i = 0; i < waypointData.Count; i++)
            {
                Gizmos.color = new Color(1f, 0, 0, alpha);
                Vector3 waypointTilePosition = World.Pos(waypointData[i].index);
                Gizmos.DrawWireCube(waypointTilePosition, blockSize);

                // The flat cube is drawn at the tile's projection onto the plane and rotated so
                // that its up axis follows the plane normal. The matrix is reset afterwards so
                // that later gizmos draw in world space.
                Vector3 closestPoint = waypointData[i].plane.ClosestPointOnPlane(waypointTilePosition);
                Gizmos.matrix = Matrix4x4.TRS(closestPoint, Quaternion.FromToRotation(Vector3.up, waypointData[i].plane.normal), Vector3.one);
                Gizmos.DrawCube(Vector3.zero, new Vector3(1, 0.05f, 1));
                Gizmos.matrix = Matrix4x4.identity;
                GizmosEx.Arrow(closestPoint, waypointData[i].plane.normal);

                // debug: ensuring the waypoints lie correctly.
                Gizmos.color = new Color(0, 0, 1, alpha * 2);
                Gizmos.DrawCube(waypointData[i].position, Vector3.one * 0.1f);
            }
            // Resetting the color keeps the later path gizmos and other drawers from inheriting
            // this tint.
            Gizmos.color = Color.white;

            if (waypointPath != null)
                waypointPath.DebugDrawGizmos();
        }

        struct WaypointData
        {
            int pathIndex;
            bool isWormhole;
        }
    }
}
