/*
 * Refuses links on this network that would cross another network's tiles in a disallowed way. When
 * the world becomes ready it caches every other network and its reality layer's
 * TunnelBridgeModule; before that, CanConnect allows everything. Both end tiles are checked
 * against each cached network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
  public class CrossingsModule : ConnectivityNetworkLayerModule, IWorldReadyListener
  {
    private ConnectivityNetwork[] _networks;
    private Dictionary<ConnectivityNetwork, TunnelBridgeModule> _networkBrigeModules = new Dictionary<ConnectivityNetwork, TunnelBridgeModule>();

    public override void Initialize(bool isLoadedFromSavegame)
    {
    }

    public override bool CanConnect(int tile1, int tile2)
    {
      if (this._networks == null)
        return true;
      byte connectivity = Tile.GetConnectivity(tile1, tile2);
      return this.CheckTile(tile1, connectivity) && this.CheckTile(tile2, connectivity) && base.CanConnect(tile1, tile2);
    }

    private bool CheckTile(int tile, byte tileConnectivity)
    {
      for (int index = 0; index < this._networks.Length; ++index)
      {
        ConnectivityNetwork network = this._networks[index];
        if (network.realityLayer.At(tile, true))
        {
          // Values of 16 or more carry a bit for a direction value of 4 or above, so a diagonal
          // link may not touch another network's tile.
          if (tileConnectivity >= (byte) 16)
            return false;
          // The indexer throws for a network missing from the dictionary; OnWorldBecameReady adds
          // one entry per cached network.
          TunnelBridgeModule bridgeModule = this._networkBrigeModules[network];
          if ((object) bridgeModule != null && bridgeModule.HasBridgeOrTunnel(tile))
            return false;
          byte connectivity = network.realityLayer.GetConnectivity(tile);
          // A tile with no stored connectivity falls back to the bridge direction there, or 0
          // without a bridge module.
          if ((int) connectivity == 0)
          {
            TunnelBridgeModule bridgeModule2 = this._networkBrigeModules[network];
            byte? nullable = (object) bridgeModule2 != null ? new byte?(bridgeModule2.GetBridgeDirectionAtTile(tile)) : new byte?();
            connectivity = nullable.HasValue ? nullable.Value : (byte) 0;
          }
          if (!this.IsIntersectionAllwoed(tileConnectivity, connectivity))
            return false;
        }
      }
      return true;
    }

    private bool IsIntersectionAllwoed(byte tileConnectivity, byte otherNetworkConnectivity)
    {
      switch (ConnectivityUtils.GetJunctionState(otherNetworkConnectivity))
      {
        case JunctionState.DEAD_END:
          // A dead end has one bit set, so log2 gives its direction, for example bit 4 gives
          // direction 2. With the opposite bit added, the new link may use neither, leaving only a
          // perpendicular crossing.
          Direction dir = (Direction) (byte) Mathf.Log((float) otherNetworkConnectivity, 2f);
          return ((int) Tile.ConnectivitySetDir(otherNetworkConnectivity, Tile.InvertDirection(dir)) & (int) tileConnectivity) == 0;
        case JunctionState.NO_CONNECTION:
          return true;
        case JunctionState.STRAIGHT:
          // A straight piece may be crossed only by a link sharing none of its bits, and only if
          // the piece has no diagonal bit set.
          if (((int) otherNetworkConnectivity & (int) tileConnectivity) != 0)
            return false;
          for (Direction direction = Direction.SouthEast; (byte) direction <= (byte) 7; ++direction)
          {
            if (((int) otherNetworkConnectivity & 1 << (int) (byte) direction) != 0)
              return false;
          }
          return true;
        // Corners, T-junctions, crosses and illegal shapes are never crossed.
        default:
          return false;
      }
    }

    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
      // Every network except this module's own, compared by reference.
      this._networks = ((IEnumerable<ConnectivityNetwork>) ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Values).Where<ConnectivityNetwork>((Func<ConnectivityNetwork, bool>) (net => (UnityEngine.Object) net != (UnityEngine.Object) this.network)).ToArray<ConnectivityNetwork>();
      foreach (ConnectivityNetwork network in this._networks)
        this._networkBrigeModules.Add(network, network.realityLayer.GetComponent<TunnelBridgeModule>());
    }
  }
}
