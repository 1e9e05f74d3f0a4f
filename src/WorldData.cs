/*
 * Stores an exported map as a ScriptableObject: regions with resource sites and settlements,
 * buildings, road lists, terrain arrays and resource nodes, all keyed by flat tile indices.
 * WGImportWorld and WGImportTerrain read it to rebuild a world. The remaining fields and
 * context-menu methods are editor tools that edit the stored arrays in place: clearing resources
 * in a rectangle, adding a straight road, and removing buildings or a road tile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public class WorldData : ScriptableObject
  {
    [System.Serializable]
    public class ExportedResource
    {
      public ResourceNode prefab;
      public int tile;
      public bool isRootNode;
    }
    [System.Serializable]
    public class ExportedRegion
    {
      public int center;
      [HideInInspector]
      public int[] tiles;
      public bool hasSettlement;
      public string settlementName;
      public int settlementPopulation;
      public SettlementType settlementType;
      public bool grantPermitToPlayer;
      public PermitType permit;
      /// <summary>
      /// When null, a config is picked on import and written back here.
      /// </summary>
      public SettlementConfig config;
      public bool aiRegion;
      public ExportedResourceSite[] sites;
    }
    [System.Serializable]
    public class ExportedResourceSite
    {
      public ResourceNode resource;
      public int center;
      public int amount;
      public int[] nodeTiles;
    }
    [System.Serializable]
    public class ExportedBuilding
    {
      /// <summary>
      /// Key that context and job destinations refer to.
      /// </summary>
      public string guid;
      public Building prefab;
      public int tile;
      public byte rotation;
      public string nameOverride;
      public bool playerOwned;
      /// <summary>
      /// Owner settlement name; empty means state ownership unless playerOwned is set.
      /// </summary>
      public string settlement;
      /// <summary>
      /// GUID of another building that is passed as context when this one is created.
      /// </summary>
      public string context;
      public Recipe recipe;
      [FormerlySerializedAs("jobs")]
      public ExportedJob[] manualDestinations;
      public ProductDefinition[] storage;
    }
    [System.Serializable]
    public class ExportedJob
    {
      public string origin;
      public string destination;
      public ProductDefinition product;
      public int amount;
    }
    [System.Serializable]
    public class ExportedRoadList
    {
      public string settlement;
      /// <summary>
      /// roads, tiers and connectivity are parallel by index; tiers may be empty, and then no tiers
      /// are set on import.
      /// </summary>
      [HideInInspector]
      public int[] roads;
      [HideInInspector]
      public int[] tiers;
      [HideInInspector]
      public byte[] connectivity;
    }

    public ExportedRegion[] regions;
    public ExportedBuilding[] buildings;
    [FormerlySerializedAs("requiredProducts")]
    [GameDataObjectProperty(typeof(ProductDefinition))]
    public ProductDefinition[] productsAlwaysSoldByShops;
    public int[] stateConnections;
    [HideInInspector]
    public byte[] height;
    [HideInInspector]
    public uint[] water;
    [HideInInspector]
    public byte[] biomes;
    [HideInInspector]
    public ExportedResource[] resources;
    public ExportedRoadList[] roads;
    
    [SerializeField, Header("Editor Tools"), GameDataObjectProperty(typeof(ResourceNode))]
    private ResourceNode _clearResource;
    [SerializeField]
    private Vector2Int _clearAreaMin;
    [SerializeField]
    private Vector2Int _clearAreaMax;
    public int placePathFrom;
    public int placePathTo;
    public int placePathTier;
    [GameDataObjectProperty(typeof(Building))]
    public Building removePrefab;
    public int removeNetworkTile;

    /// <summary>
    /// Matches settlement names ignoring case and returns the first match's aiRegion; a region
    /// without a settlement, or one with no match, gives false.
    /// </summary>
    public bool IsValidAiPlayerRegion(Region region)
    {
      if (ReferenceEquals(region.settlement, null)) return false;
      foreach (var exportedRegion in regions)
      {
        if (!string.IsNullOrEmpty(exportedRegion.settlementName) && string.Equals(exportedRegion.settlementName, region.settlement.settlementName, System.StringComparison.OrdinalIgnoreCase))
        {
          return exportedRegion.aiRegion;
        }
      }
      return false;
    }
    /// <summary>
    /// Height holds (size + 1) squared samples, so the side is its square root minus one: 66049
    /// entries give 257 - 1 = 256.
    /// </summary>
    private int mapSize => height.Length > 0 ? Mathf.RoundToInt(Mathf.Sqrt(height.Length) - 1f) : 0;
    [ContextMenu("Clear Resources")]
    private void ClearResources()
    {
      if (!_clearResource) return;
      var tilesToClear = new HashSet<int>();

      // The rectangle is inclusive: min (0,0) and max (1,1) cover four tiles, each indexed as y *
      // mapSize + x.
      for (int xCoord = _clearAreaMin.x; xCoord <= _clearAreaMax.x; xCoord++)
      {
        for (int yCoord = _clearAreaMin.y; yCoord <= _clearAreaMax.y; yCoord++)
        {
          int tile = yCoord * mapSize + xCoord;
          tilesToClear.Add(tile);
        }
      }
      // Only resources of the chosen prefab inside the rectangle are removed; others in the area
      // stay.
      var e = resources.Where(r => r.prefab == _clearResource && tilesToClear.Contains(r.tile));
      int prevCount = resources.Length;
      resources = resources.Except(e).ToArray();
      Debug.Log($"Removed {prevCount - resources.Length} resources of type {_clearResource.name}.");
    }
    [ContextMenu("Place Path")]
    private void PlacePath()
    {
      var roadList = new List<ExportedRoadList>(roads);
      // Appends to the road list with no settlement, and creates an empty one when none exists.
      var noSettlement = roadList.FirstOrDefault(l => l.settlement == null);
      if (noSettlement == null)
      {
        noSettlement = new ExportedRoadList
        {
          roads = new int[0],
          tiers = new int[0]
        };
        roadList.Add(noSettlement);
      }
      var tiles = new List<int>(noSettlement.roads);
      var tiers = new List<int>(noSettlement.tiers);
      // The map size is set only for the direction lookup and reset to 0 right after.
      World.Size = mapSize;
      byte dir = Tile.GetDirectionNonAdjacent(placePathFrom, placePathTo);
      World.Size = 0;
      // A direction of 4 or more is not one of the four straight ones, so the path must lie on a
      // single row or column.
      if (dir >= 4)
      {
        Debug.LogError("Can only place straight paths!");
        return;
      }
      // Steps from placePathFrom to placePathTo inclusive; tiles already in the list keep their
      // existing tier and are not counted in the log.
      for (int test = placePathFrom; ; test += Tile.dir4[dir])
      {
        if (!tiles.Contains(test))
        {
          tiles.Add(test);
          tiers.Add(placePathTier);
        }
        if (test == placePathTo) break;
      }
      int prevCount = noSettlement.roads.Length;
      noSettlement.roads = tiles.ToArray();
      noSettlement.tiers = tiers.ToArray();
      roads = roadList.ToArray();
      Debug.Log($"Placed {noSettlement.roads.Length - prevCount} road tiles.");
    }
    [ContextMenu("Remove Prefab")]
    private void RemovePrefab()
    {
      // Drops every building whose prefab equals removePrefab; with removePrefab unset, the
      // buildings with no prefab are the ones dropped.
      buildings = buildings.Where(x => x.prefab != removePrefab).ToArray();
    }
    [ContextMenu("Remove Network Tile")]
    private void RemoveNetworkTile()
    {
      // Removes every occurrence of the tile from every road list; tier or connectivity entries
      // past the end of roads are kept.
      foreach (var road in roads)
      {
        // Tiers and connectivity are filtered by the same indices as roads, before roads
        // itself.
        if (road.tiers != null) road.tiers = road.tiers.Where((t, i) => i >= road.roads.Length || road.roads[i] != removeNetworkTile).ToArray();
        if (road.connectivity != null) road.connectivity = road.connectivity.Where((c, i) => i >= road.roads.Length || road.roads[i] != removeNetworkTile).ToArray();
        road.roads = road.roads.Where(x => x != removeNetworkTile).ToArray();
      }
    }
  }
}
