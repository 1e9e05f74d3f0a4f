/*
 * Component holding waypoint lists keyed by a start and end direction, with an editor context-menu
 * action that copies one set's points, reversed, into another. It destroys itself in Start, so its
 * data is read only before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
  public class ConnectivityWaypointSet : MonoBehaviour
  {
    [Header("Debugging")]
    [SerializeField]
    private Direction startDirDebug;
    [SerializeField]
    private Direction endDirDebug;
    [Header("Mirroring")]
    [SerializeField]
    private int mirrorSource;
    [SerializeField]
    private int mirrorDestination;
    public ConnectivityWaypointSet.WaypointSet[] pointSets = new ConnectivityWaypointSet.WaypointSet[0];

    /// <summary>
    /// Overwrites the destination set's waypoints with the source's in reverse order; both indices
    /// must lie within pointSets.
    /// </summary>
    [ContextMenu("Mirror")]
    private void Mirror() => this.pointSets[this.mirrorDestination].waypoints = ((IEnumerable<Vector3>) this.pointSets[this.mirrorSource].waypoints).Reverse<Vector3>().ToArray<Vector3>();

    public void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Returns the first set matching both directions, or null if none; the stored array itself is
    /// returned, not a copy.
    /// </summary>
    public IEnumerable<Vector3> GetWaypoints(
      Direction startDir,
      Direction endDir)
    {
      ConnectivityWaypointSet.WaypointSet pointSet = ((IEnumerable<ConnectivityWaypointSet.WaypointSet>) this.pointSets).Where<ConnectivityWaypointSet.WaypointSet>((System.Func<ConnectivityWaypointSet.WaypointSet, bool>) (p => p.startDir == startDir && p.endDir == endDir)).FirstOrDefault<ConnectivityWaypointSet.WaypointSet>();
      return pointSet != null ? (IEnumerable<Vector3>) pointSet.waypoints : (IEnumerable<Vector3>) null;
    }

    public void Start() => UnityEngine.Object.Destroy((UnityEngine.Object) this);

    [Serializable]
    public class WaypointSet
    {
      public Direction startDir;
      public Direction endDir;
      public Vector3[] waypoints;
    }
  }
}
