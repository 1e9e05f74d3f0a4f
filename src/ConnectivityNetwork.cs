/*
 * A tile-based network built from child layers: the reality layer answers presence, connectivity,
 * pathfinding and movement queries, and the two preview layers are only recoloured here. Create
 * clones a prefab, parents it under the network manager, records the prefab name for savegames and
 * registers it. On a fresh world Init runs from Create; on load it runs from OnSavegameDeserialize
 * with the per-layer bytes that OnSavegameSerialize stored, matched by layer index. Init also
 * subscribes to building and resource events so that every layer re-queues the affected tile. The
 * class also offers bare network tiles as demolition candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjectAutomata;

namespace ProjectAutomata
{
  [SavegameEntityObject]
  public class ConnectivityNetwork : NetworkManager, IDemolishableProvider, IWorldReadyListener
  {
    [SavegameConstructorParams]
    protected object[] constructorParams;

    public PermitType requiredPermit;
    public BlockReason checkBlockMask;
    public ConnectivityMode connectivityMode;
    public ConnectivityNetworkLayer realityLayer;
    public ConnectivityNetworkLayer previewLayer;
    public ConnectivityNetworkLayer buildingConnectionsPreviewLayer;
    public ConnectivityWaypointSet waypointSet;

    [Header("Network configuration")]
    public float minVehiclesSpeedModifier = 0.25f;

    List<ConnectivityNetworkLayer> _layers;

    WorldEventManager worldEventManager;

    [SavegameEntityConstructor]
    public static ConnectivityNetwork Create(ConnectivityNetwork prefab)
    {
      var gameObject = UnityEngine.Object.Instantiate(prefab.gameObject);
      gameObject.transform.parent = ConnectivityNetworkManager.instance.transform;
      gameObject.transform.position = Vector3.zero;
      gameObject.transform.rotation = Quaternion.identity;

      var network = gameObject.GetComponent<ConnectivityNetwork>();
      network.constructorParams = new object[] { SavegamePrefabIdentifier.Create<ConnectivityNetwork>(prefab.name) };
      // Initialize does nothing when the world comes from a savegame; in that case Init is left to
      // OnSavegameDeserialize, which passes the saved layer data.
      network.Initialize(World.instance.isLoadedFromSavegame);

      ConnectivityNetworkManager.instance.Register(network);
      return network;
    }

    [SavegameSerialized]
    protected byte[][] layerSavegameData;

    public override PathfinderInstance vehiclePathfinder
    {
      get
      {
        return this.realityLayer.pathfinder;
      }
    }

    public override PathfinderInstance buildingPathfinder
    {
      get
      {
        return this.realityLayer.buildPathfinder;
      }
    }

    /// <summary>
    /// A number from <see cref="ConnectivityUtility"/> denoting how many (out of 8 possible) directions
    /// a connection might have.
    /// </summary>
    /// <value>The possible connection directions.</value>
    public int possibleConnectionDirections
    {
      get
      {
        // Diagonal mode allows the four straight neighbours plus the four diagonal ones; every
        // other mode allows only the four straight ones.
        return this.connectivityMode == ConnectivityMode.Diagonal ? 8 : 4;
      }
    }

    public List<ConnectivityNetworkLayer> layers
    {
      get
      {
        // Layers are read from child components once and cached, so children added later are not
        // picked up.
        if (this._layers == null)
          this._layers = this.GetComponentsInChildren<ConnectivityNetworkLayer>().ToList();
        return this._layers;
      }
    }

    private void Initialize(bool loadedFromSave)
    {
      if (loadedFromSave)
        return;

      Init(loadedFromSave);
    }

    public override void Awake()
    {
      base.Awake();
      DemolishManager.instance.RegisterProvider(this);
      this.worldEventManager = WorldEventManager.instance;
    }

    public void OnSavegameDeserialize()
    {
      Init(true);
    }

    public void AfterSavegameLoad()
    {
      for (int i = 0; i < this.layers.Count; i++)
      {
        this.layers[i].AfterSavegameLoad();
      }
    }

    private void Init(bool loadedFromSave)
    {
      for (int i = 0; i < this.layers.Count; i++)
      {
        // Layer i gets saved entry i only on load and only if the saved array has that index;
        // otherwise it gets null. For example, with three layers and two saved entries, the third
        // layer gets null.
        this.layers[i].Initialize(
          loadedFromSave && i < this.layerSavegameData.Length ?
          this.layerSavegameData[i] : null
        );
      }

      if (loadedFromSave)
      {
        for (int i = 0; i < this.layers.Count; i++)
        {
          var layer = this.layers[i];
          // Layers flagged doNotSaveData skip the full rebuild after load; the others refresh
          // every tile from the restored data.
          if (layer.doNotSaveData)
            continue;
          layer.UpdateAllTiles();
        }
      }

      // Both events supply a tile index, and QueueTileCacheUpdate hands that index to every
      // layer's queue.
      BuildingManager.instance.OnCreateOrDestroyBuildingOnTile += this.QueueTileCacheUpdate;
      World.ResourceNodes.OnResourceDestroyed += this.QueueTileCacheUpdate;
    }

    public void OnSavegameSerialize()
    {
      // Data is stored by list position, so the child layer order at save time must match the
      // order at load for each layer to get its own bytes.
      this.layerSavegameData = new byte[this.layers.Count][];
      for (int i = 0; i < this.layers.Count; i++)
      {
        this.layerSavegameData[i] = this.layers[i].Serialize();
      }
    }

    public void QueueTileCacheUpdate(int tile)
    {
      foreach (var layer in this.layers)
        layer.QueueTileCacheUpdate(tile);
    }

    public override bool At(int index)
    {
      return this.realityLayer.At(index);
    }

    public override bool IsConnected(int index1, int index2)
    {
      return this.realityLayer.IsConnected(index1, index2);
    }

    public override float GetMovementCoefficient(int tile, IActor actor)
    {
      // Each factor becomes a delta from 1, the deltas are summed and 1 is added back, then the
      // result is clamped to the minimum. For example, a tile at 1.2 and a vehicle at 0.8 give 0.2
      // − 0.2 + 1 = 1.0; a tile at 0.5 and a vehicle at 0.6 give 0.1, which is raised to the
      // default 0.25.
      float tileCoefficient = this.realityLayer.GetMovementCoefficient(tile) - 1f;

      Region tileRegion = RegionManager.instance.GetRegionByTile(tile);
      float vehicleCoefficient = actor.modifiers.GetVehicleSpeedModifier(this, tileRegion) - 1f;

      float modifier = tileCoefficient + vehicleCoefficient;
      float finalModifier = modifier + 1f;
      finalModifier = Mathf.Max(this.minVehiclesSpeedModifier, finalModifier);
      return finalModifier;
    }

    /// <summary>
    /// Builds world positions for a tile path: the first tile's centre, then for each inner tile
    /// either its centre or the waypoint-set offsets for that turn, then the last tile's centre. An
    /// empty path gives an empty list.
    /// </summary>
    public List<Vector3> GetWaypointsFromTilePath(List<int> tilePath, ConnectivityNetworkLayer layer = null)
    {
      if (layer == null)
        layer = this.realityLayer;

      var waypoints = new List<Vector3>();
      if (tilePath.Count > 0)
      {
        waypoints.Add(World.Pos(tilePath.First()));
        // A path of one tile gives only its position; longer paths end on the end tile.
        if (tilePath.Count > 1)
        {
          for (int i = 1; i < (tilePath.Count - 1); i++)
          {
            var tile = tilePath[i];

            // Without a waypoint set, each inner tile contributes only its centre.
            if (this.waypointSet == null)
            {
              waypoints.Add(World.Pos(tile));
              continue;
            }

            var prevTile = tilePath[i - 1];
            var nextTile = tilePath[i + 1];

            // This tile's connections to the prevT and nextT
            var prevT = (Direction)Tile.GetDirection(tile, prevTile);
            // Both directions point from this tile toward its neighbours, so together they name
            // the sides by which the path enters and leaves.
            var nextT = (Direction)Tile.GetDirection(tile, nextTile);

            var waypointsToAdd = this.waypointSet.GetWaypoints(prevT, nextT);
            // A null result means the set has no entry for this direction pair, so the tile falls
            // back to its centre.
            if (waypointsToAdd == null)
            {
              waypoints.Add(World.Pos(tile));
              continue;
            }

            // Waypoints are offsets relative to the tile, so each one is added to the tile's world
            // position.
            waypoints.AddRange(
              waypointsToAdd.Select((wp) => World.Pos(tile) + wp)
            );
          }
          waypoints.Add(World.Pos(tilePath.Last()));
        }
      }

      return waypoints;
    }

    public void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables, HashSet<IDemolishable> lookup = null)
    {
      if (!this.realityLayer.At(tile)) // return if no network is present
        return;

      // return if demolishing network is not ok
      var owner = this.realityLayer.GetOwner(tile);
      // Tiles with no owner pass this check; an owner can veto demolition for this actor and tile.
      if (!ReferenceEquals(owner, null) && !owner.CanDemolishNetwork(actor, this, tile))
        return;

      // return if the tile has a building at it
      if (BuildingManager.instance.HasBuilding(tile))
        return;

      var x = 0;
      var y = 0;
      Tile.GetCoordinates(tile, out x, out y);
      var conn = this.realityLayer.GetConnectivity(tile);
      // Only directions present in this tile's connectivity are checked, so a building that is
      // adjacent but not connected does not block demolition.
      foreach (var dir in Tile.GetDirsFromConnectivity(conn))
      {
        var otherX = x;
        var otherY = y;
        Tile.Move(ref otherX, ref otherY, (int)dir);

        // return if the connected tile has a building at it,
        // this means we are part of that building's connection, and not our own.
        if (Tile.IsValid(otherX, otherY) && BuildingManager.instance.HasBuilding(Tile.GetIndex(otherX, otherY)))
          return;
      }

      // The demolishable is taken from a shared pool and bound to this network and tile before
      // being added, with the optional lookup passed along.
      var demolishable = ConnectivityDemolishable.pool.Get();
      demolishable.Init(this, tile);
      Utils.AddWithLookup(demolishables, demolishable, lookup);
    }

    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
      Color previewColor;
      // Preview colours change only when the theme defines a colour for this network, and each
      // preview layer is skipped if it is unassigned.
      if (GameOptions.theme.TryGetNetworkPreviewLayerColor(this, out previewColor))
      {
        if (this.previewLayer)
          this.previewLayer.viz.visualizationColor = previewColor;
        if (this.buildingConnectionsPreviewLayer)
          this.buildingConnectionsPreviewLayer.viz.visualizationColor = previewColor;
      }
    }
  }
}
