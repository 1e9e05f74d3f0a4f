/*
 * Describes a plane, placed relative to an object, along which a network piece is shown. It builds
 * that plane for a given position and rotation. When the network visualisation starts it moves the
 * object to the height of the bridge under it, and in the editor it draws the plane. The bridge is
 * looked up first in the layer's own TunnelBridgeModule and then in each layer listed in the
 * visualisation's concat layers.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class ConnectivityVisualizationSpecialHeightPlane : MonoBehaviour
  {
    public Vector3 planeOrigin;
    public Vector3 planeDirection = Vector3.up;
    public float visualCustomWaterDisplacement = -0.11f;
    public float actualCustomWaterDisplacement = -0.14f;
    public bool rotateToSlope;
    public bool forceIgnoreTerrain;
    public Vector3 debugPoint;
    public Vector3 debugDir;

    public Plane GetPlane(Vector3 origin, Quaternion quaternion)
    {
      // planePoint is the local origin offset by the given position.
      Vector3 planePoint = this.planeOrigin + origin;
      // Only the normal is rotated; planeOrigin is added to origin unrotated.
      Vector3 normal = quaternion * this.planeDirection;
      return new Plane(normal, planePoint);
    }

    /// <summary>
    /// Keeps the normal unit length after each inspector edit.
    /// </summary>
    public void OnValidate() => this.planeDirection.Normalize();

    public void OnNetworkVisualizationInit(ConnectivityNetworkLayer layer)
    {
      TunnelBridgeModule layerBridgeModule = layer.GetComponent<TunnelBridgeModule>();
      Int2 bridgeEndpoints;
      if (!this.TryGetBridgeEndpoints(layer, out bridgeEndpoints))
        return;
      // Height of the bridge's first endpoint; the displacement is added only when that tile is
      // not water.
      float y = World.Pos(bridgeEndpoints.x).y;
      if (!World.Water.IsWater(bridgeEndpoints.x))
        y += this.visualCustomWaterDisplacement;
      // All of localPosition is replaced, so its local x and z become zero and only the height
      // difference remains.
      this.transform.localPosition = Vector3.up * (y - this.transform.position.y);
    }

    private bool TryGetBridgeEndpoints(
      ConnectivityNetworkLayer layer,
      out Int2 bridgeEndpoints)
    {
      var layerBridgeModule = (TunnelBridgeModule) layer.GetComponent<TunnelBridgeModule>();
      // The tile under this object's world position is the segment searched for.
      int index = Tile.GetIndex(this.transform.position);
      bridgeEndpoints = new Int2();
      if (((object) layerBridgeModule != null ? (layerBridgeModule.TryGetBridgeBySegment(index, out bridgeEndpoints) ? 1 : 0) : 0) == 0)
      {
        foreach (ConnectivityNetworkLayer connectivityLayer in layer.viz.visualizationConnectivityConcatLayers)
        {
          var bridgeModule = (TunnelBridgeModule) connectivityLayer.GetComponent<TunnelBridgeModule>();
          if (((object) bridgeModule != null ? (bridgeModule.TryGetBridgeBySegment(index, out bridgeEndpoints) ? 1 : 0) : 0) != 0)
            return true;
        }
        return false;
      }
      return true;
    }

    public void OnDrawGizmosSelected()
    {
      Vector3 planePoint;
      Quaternion rotationUnderCursor;
      if (Application.isPlaying)
      {
        // In play mode the point snaps to the world placement position and rotation of the tile
        // below, tilted to the slope when rotateToSlope is set.
        planePoint = World.PlacePosition(Tile.GetIndex(this.transform.position), out rotationUnderCursor, this.rotateToSlope) + this.planeOrigin;
      }
      else
      {
        planePoint = this.transform.position + this.planeOrigin;
        rotationUnderCursor = this.transform.rotation;
      }
      this.debugPoint = planePoint;
      this.debugDir = rotationUnderCursor * this.planeDirection;
      // The matrix makes the flat cube lie in the plane; it is reset afterwards so later gizmos
      // are drawn unaffected.
      Gizmos.matrix = Matrix4x4.TRS(planePoint, Quaternion.LookRotation(rotationUnderCursor * this.planeDirection), Vector3.one);
      Gizmos.DrawCube(Vector3.zero, new Vector3(1f, 1f, 0.01f));
      Gizmos.matrix = Matrix4x4.identity;
      GizmosEx.Arrow(planePoint, rotationUnderCursor * this.planeDirection, 0.25f, 20f);
    }
  }
}
