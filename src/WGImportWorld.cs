/*
 * Rebuilds a saved world from WorldData. Regions are created during DoGenerate; everything else is
 * queued as one main-thread action that runs in a fixed order. Three lookup tables link the steps:
 * exported regions to live regions, settlement names to settlements, and building GUIDs to placed
 * buildings. Earlier steps fill these tables, later steps read them, and they are dropped at the
 * end. Resources come before regions because sites look up resource nodes, and settlements come
 * before roads and buildings because owners are found by name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public class WGImportWorld : WGImportBehaviour
  {
    [GameDataObjectProperty(typeof(Building))]
    public Building statePrefab;
    /// <summary>
    /// When set, every region's permit goes to the local player regardless of its
    /// grantPermitToPlayer flag.
    /// </summary>
    public bool grantAllPermits;
    /// <summary>
    /// Configs are drawn from this list, filtered by settlement type, when an exported region has
    /// none.
    /// </summary>
    private List<SettlementConfig> _settlementConfigs = new List<SettlementConfig>();
    private Dictionary<WorldData.ExportedRegion, Region> _regionsByExportedRegion;
    private Dictionary<string, SettlementBase> _settlementsByName;
    private Dictionary<string, Building> _buildingsByGuid;

    protected override WGResult DoGenerate()
    {
      // The tables are recreated on each run, so a second generate starts empty.
      _regionsByExportedRegion = new Dictionary<WorldData.ExportedRegion, Region>();
      _settlementsByName = new Dictionary<string, SettlementBase>();
      _buildingsByGuid = new Dictionary<string, Building>();
      foreach (var exportedRegion in world.regions)
      {
        // The region shape is rebuilt from the exported tile list and center, and borders are
        // computed before the region is created with an empty name.
        var regionData = new WGRegionData(Tile.GetCoordinates(exportedRegion.center));
        foreach (int tile in exportedRegion.tiles) regionData.AddTile(tile);
        regionData.GenerateBorders();
        var region = RegionManager.instance.CreateRegion(string.Empty, Tile.GetIndex(regionData.center), regionData.tiles, regionData.borders);
        _regionsByExportedRegion[exportedRegion] = region;
        if (grantAllPermits || exportedRegion.grantPermitToPlayer) PermitManager.instance.GrantPermitToActor(region, exportedRegion.permit, Player.localPlayer);
      }
      EnqueueMainThreadAction(() =>
      {
        TrafficManager.instance.Initialize();
        CreateResources();
        CreateRegions();
        // Wormholes wait until after buildings, because their gap check treats building-blocked
        // tiles as obstacles.
        PlaceRoadsWithoutWormholes();
        PlaceBuildings();
        SetupManualDestinations();
        PlaceWormholes();
        CreateState();
        // The tables are released only after the last step, since buildings, destinations and
        // wormholes still read them.
        _buildingsByGuid = null;
        _settlementsByName = null;
        _regionsByExportedRegion = null;
      });
      return WGResult.Success();
    }

    private void CreateResources()
    {
      foreach (var resource in world.resources) ResourceNode.Create(resource.prefab, resource.tile);
    }

    private void CreateRegions()
    {
      foreach (var exportedRegion in world.regions)
      {
        var region = _regionsByExportedRegion[exportedRegion];
        region.FindAvailableResources();
        foreach (var site in exportedRegion.sites)
        {
          var resourceSite = new ResourceSite(site.resource);
          // Tiles with no resource node are logged and skipped; a site left with no nodes at all
          // is dropped instead of being added to the region.
          foreach (int nodeTile in site.nodeTiles)
          {
            var resource = World.instance.resourceNodes.GetResource(nodeTile);
            if (!resource)
            {
              Debug.LogError($"No resource at node index {nodeTile}.");
              continue;
            }
            resourceSite.nodes.Add(resource);
            resource.resourceSite = resourceSite;
          }
          if (resourceSite.nodes.Count == 0)
          {
            Debug.LogError("World data contained site with no resources.");
            continue;
          }
          resourceSite.center = site.center;
          resourceSite.SetAmount(site.amount);
          resourceSite.Initialize(region, true);
          region.resourceSites.Add(resourceSite);
        }
        if (!exportedRegion.hasSettlement) continue;
        // A missing config is chosen at random among configs that can spawn this type and written
        // back onto the exported region, so later reads of the same data see it.
        if (exportedRegion.config == null)
        {
          exportedRegion.config = Utils.RandomItem
          (
            _settlementConfigs.FindAll(sc => sc.CanSpawnType(exportedRegion.settlementType))
            , false
          );
        }
        region.settlement = SettlementManager.instance.CreateSettlement(exportedRegion.settlementName, exportedRegion.settlementType, exportedRegion.settlementPopulation, region, exportedRegion.config);
        // Registered under its final name; roads and buildings name their owner with this string,
        // and a later settlement with the same name replaces the entry.
        _settlementsByName[region.settlement.settlementName] = region.settlement;
      }
    }

    private void PlaceRoadsWithoutWormholes()
    {
      var tierModule = ConnectivityNetworks.Road.realityLayer.GetComponent<TierModule>();
      foreach (var road in world.roads)
      {
        int[] tiles = road.roads;
        int[] tiers = road.tiers;
        byte[] connectivity = road.connectivity;
        var path = new List<int>();
        // Each tile is placed as its own one-tile path, owned by the named settlement or by the
        // state when the name is empty. Blocked tiles are skipped, and a tier is set only if the
        // list stores tiers, indexed in parallel with tiles.
        for (int i = 0; i < tiles.Length; i++)
        {
          int tile = tiles[i];
          if (World.instance.block.IsBlocked(tile, BlockReason.CantBuildNetwork)) continue;
          path.Add(tile);
          ConnectivityNetworks.Road.realityLayer.PlacePath(path, string.IsNullOrEmpty(road.settlement) ? (IActor)State.instance : _settlementsByName[road.settlement]);
          if (tiers.Length > 0) tierModule.SetTier(tile, (byte)tiers[i]);
          path.Clear();
        }
        // Connectivity is applied in a second pass, once every tile of the list is placed; it
        // shares the tile index, so connectivity must be at least as long as roads.
        for (int i = 0; i < tiles.Length; i++)
        {
          int tile = tiles[i];
          if (World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork)) continue;
          Tile.GetCoordinates(tile, out int x, out int y);
          ConnectivityNetworks.Road.realityLayer.SetConnectivity(x, y, connectivity[i]);
          ConnectivityNetworks.Road.realityLayer.UpdateTile(tiles[i]);
        }
      }
    }

    private void PlaceBuildings()
    {
      foreach (var b in world.buildings)
      {
        // Entries without a prefab are skipped and so never enter the GUID table.
        if (!b.prefab) continue;
        Tile.GetCoordinates(b.tile, out int x, out int y);
        // Ownership priority: the player first, then the named settlement, then the state.
        IActor actor;
        if (b.playerOwned) actor = Player.localPlayer;
        else if (!string.IsNullOrEmpty(b.settlement)) actor = _settlementsByName[b.settlement];
        else actor = State.instance;
        GameObject context = null;
        // A context GUID must belong to a building earlier in the list, since only buildings
        // already placed are in the table.
        if (!string.IsNullOrEmpty(b.context)) context = _buildingsByGuid[b.context].gameObject;
        var building = Building.Create(b.prefab, x, y, (Direction)b.rotation, actor, context);
        _buildingsByGuid[b.guid] = building;
        // Settlement-owned buildings get OnBuilt callbacks, and a TownCenter becomes the regional
        // building. For other owners, a RegionCenter becomes the regional building of the region
        // under its tile.
        if (actor is Settlement settlement)
        {
          Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (receiver, built) => receiver.OnBuilt(built));
          if (b.prefab.GetComponent<TownCenter>()) settlement.region.regionalBuilding = building;
        }
        else if (b.prefab.GetComponent<RegionCenter>())
        {
          Region region = RegionManager.instance.GetRegionByTile(b.tile);
          region.regionalBuilding = building;
        }
        if (b.recipe)
        {
          var recipeUser = building.GetComponent<RecipeUser>();
          if (recipeUser) recipeUser.currentRecipe = b.recipe;
        }
        // Each listed product is stored once per entry, so a product listed twice puts two units;
        // with no storage component, continue also skips the headquarters check below.
        if (b.storage.Length > 0)
        {
          var storage = building.GetComponent<IProductStorage>();
          if (storage == null) continue;
          foreach (var productDef in b.storage) storage.Put(productDef, 1);
        }
        if (b.playerOwned && building.GetComponent<Headquarters>()) Player.localPlayer.hq = building;
      }
    }

    private void PlaceWormholes()
    {
      foreach (var road in world.roads)
      {
        int[] roadTiles = road.roads;
        var path = new List<int>(2);
        // Consecutive road tiles that are not neighbours may be joined by a two-tile wormhole path
        // with no owner.
        for (int i = 0; i < roadTiles.Length - 1; i++)
        {
          int a = roadTiles[i];
          int b = roadTiles[i + 1];
          byte dir = Tile.GetDirectionNonAdjacent(a, b);
          // Only straight gaps qualify; adjacent pairs and direction values of 4 or more are
          // skipped.
          bool pathCut = !Tile.IsAdjacent(a, b) && dir < 4;
          int test = a;
          // Walks from a toward b one tile at a time. pathCut stays true only if every tile
          // strictly between them has neither a building block nor a road, and reaching b ends the
          // walk with it still true.
          while (pathCut)
          {
            test += Tile.dir4[dir];
            if (test == b) break;
            pathCut = !World.instance.block.IsBlocked(test, BlockReason.Building) && !ConnectivityNetworks.Road.At(test);
          }
          if (!pathCut) continue;
          path.Add(a);
          path.Add(b);
          ConnectivityNetworks.Road.realityLayer.PlacePath(path, null);
          path.Clear();
        }
      }
    }

    private void SetupManualDestinations()
    {
      foreach (var b in world.buildings)
      {
        // Destinations are matched to the manager's slots by index, so the manager needs at least
        // as many slots as entries, and each GUID involved must name a placed building.
        if (b.manualDestinations.Length == 0) continue;
        var building = _buildingsByGuid[b.guid];
        var manager = building.GetComponent<ManualDestinationManager>();
        if (!manager) continue;
        for (int i = 0; i < b.manualDestinations.Length; i++)
        {
          WorldData.ExportedJob job = b.manualDestinations[i];
          ManualDestinationSlot slot = manager.slots[i];
          slot.destinationManager = manager;
          slot.destination = _buildingsByGuid[job.destination].logistics;
          slot.product = job.product;
        }
      }
    }

    private void CreateState()
    {
      // Falls back to the game-data asset named State; without it, the method returns before any
      // state connections are added or the state building is created.
      if (!statePrefab)
      {
        statePrefab = GameData.instance.GetAsset<Building>("State");
        if (!statePrefab) return;
      }
      foreach (var connection in world.stateConnections) State.instance.AddStateConnection(connection);
      State.CreateBuilding(statePrefab);
    }
  }
}
