/*
 * A map region whose Create instantiates a prefab, stores the region's tiles with a hash set for
 * membership checks, and keeps its borders. Create also records its arguments for savegame
 * reconstruction and registers the region with RegionManager. FindAvailableResources scans the
 * tiles to count resource nodes per product and remember the node tile nearest the center for each
 * product. It also adds the region's water resources when any tile is water. OnWorldBecameReady
 * reruns that scan only for loaded games, then initializes each resource site. Tick counts the two
 * permit cooldowns down toward zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class Region : MonoBehaviour, IWorldReadyListener
    {
        [SavegameSerialized]
        private string _regionName;
        [FormerlySerializedAs("_waterResources")]
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition[] waterResources;

        public string regionName => _regionName;

        [SavegameSerialized]
        [HeaderAttribute("DEBUG Runtime Info")]
        [FormerlySerializedAs("_regionalBuilding")]
        public Building regionalBuilding;

        [SavegameSerialized]
        [FormerlySerializedAs("_settlement")]
        public SettlementBase settlement;
        public bool hasSettlement => settlement;
        
        private         Guid                                     _id;
        public          Guid                                     id => _id;

        private int _center;
        public  int center => _center;
        
        private readonly Dictionary<ProductDefinition, int>      _resourceAmounts = new Dictionary<ProductDefinition, int>();
        private readonly Dictionary<ProductDefinition, int>      _closestResourceTiles = new Dictionary<ProductDefinition, int>();
        private          List<int>                               _tiles;
        /// <summary>
        /// Builds a new ReadOnlyList wrapper on every read.
        /// </summary>
        public           ReadOnlyList<int>                       tiles => new ReadOnlyList<int>(_tiles);
        /// <summary>
        /// Mirrors _tiles so that ContainsTile is a hash lookup instead of a list scan.
        /// </summary>
        private          HashSet<int>                            _tileLookup;
  
        public           List<RegionBorder>                      borders { get; private set; }
        /// <summary>
        /// Exposes the live dictionary, so callers see the counts that FindAvailableResources
        /// rewrites.
        /// </summary>
        public          Dictionary<ProductDefinition, int>      availableResources => _resourceAmounts;
        [SavegameSerialized]
        private         List<ResourceSite>                      _resourceSites = new List<ResourceSite>();
        public          List<ResourceSite>                      resourceSites => _resourceSites; 
        
        
        [SavegameSerialized]
        private int _permitAuctionCooldown;
        [SavegameSerialized]
        private int _permitPurchaseCooldown;
        
        [SavegameConstructorParams]
        private object[] _constructorParameters;

        public int permitAuctionCooldown
        {
            get => _permitAuctionCooldown;
            set => _permitAuctionCooldown = value;
        }
        
        public int permitPurchaseCooldown
        {
            get => _permitPurchaseCooldown;
            set => _permitPurchaseCooldown = value;
        }

        public static Region Create(Region prefab, string regionName, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            // A fresh Guid is turned into a string, and the other overload parses it back with new
            // Guid(id). The same string form is what gets stored as a constructor argument.
            return Create(prefab, regionName, Guid.NewGuid().ToString(), center, tiles, borders);
        }

        [SavegameEntityConstructor]
        public static Region Create(Region prefab, string regionName, string id, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            var region = Instantiate(prefab);
            region.name = region._regionName = regionName;
            region._id = new Guid(id);
            region._center = center;
            region._tiles = new List<int>(tiles);
            region._tileLookup = new HashSet<int>(region._tiles);
            region.borders = new List<RegionBorder>(borders);
            // Stores this call's arguments in the field marked SavegameConstructorParams, with the
            // prefab replaced by a SavegamePrefabIdentifier.
            region._constructorParameters = new object[] { SavegamePrefabIdentifier.Create(prefab), regionName, id, center, tiles, borders };

            ManagerBehaviour<RegionManager>.instance.AddRegion(region);
            return region;
        }

        public bool ContainsTile(int tile)
        {
            return _tileLookup.Contains(tile);
        }

        public bool IsResourceAvailable(ProductDefinition product)
        {
            return _resourceAmounts.ContainsKey(product);
        }

        /// <summary>
        /// Products absent from the region count as 0.
        /// </summary>
        public int CountResource(ProductDefinition product)
        {
            if (!_resourceAmounts.TryGetValue(product, out var n))
                return 0;
            return n;
        }

        public void FindAvailableResources()
        {
            var water = World.instance.water;
            var foundWaterHere = false;
            _resourceAmounts.Clear();
            var closestDistance = DictionaryPool<ProductDefinition, float>.Get();
            
            foreach (var tile in tiles)
            {
                if (water.IsWater(tile))
                    foundWaterHere = true;
                var node = ResourceNode.All.Get(tile);
                // Tiles without a resource node, or with a node that has no product, add nothing.
                if (!node || !node.resourceProduct)
                    continue;
                if (!_resourceAmounts.TryGetValue(node.resourceProduct, out var n))
                    n = 0;
                _resourceAmounts[node.resourceProduct] = n + 1;
                var dist = Tile.Distance(center, tile);
                // Strict comparison, so ties keep the earlier tile. Example: product P found at
                // distances 5, then 3, then 4 records the tile at distance 3.
                if (!closestDistance.TryGetValue(node.resourceProduct, out var closestDist) || (closestDist > dist))
                {
                    closestDist = dist;
                    _closestResourceTiles[node.resourceProduct] = tile;
                }

                closestDistance[node.resourceProduct] = closestDist;
            }
            DictionaryPool<ProductDefinition, float>.Return(closestDistance);
            
            if (foundWaterHere)
            {
                // Each water resource gets an amount of 1 however many tiles are water,
                // overwriting any node count for the same product.
                foreach (var waterResource in waterResources)
                {
                    _resourceAmounts[waterResource] = 1;
                }
            }
        }

        public void AddResourceSite(ResourceSite resouceSite)
        {
            _resourceSites.Add(resouceSite);
        }
        
        public bool TryGetClosestResource(ProductDefinition product, out int tile)
        {
            return _closestResourceTiles.TryGetValue(product, out tile);
        }
        
        public bool TryGetResourceSite(int tile, out ResourceSite site)
        {
            // Linear search; the first site whose center equals the tile wins.
            site =_resourceSites.Find(r => r.center == tile);
            return site!=null;
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // _resourceAmounts and _closestResourceTiles carry no SavegameSerialized attribute, so
            // a loaded region rebuilds them here before its sites are initialized.
            if (isLoadedFromSavegame) FindAvailableResources();
            foreach (var resourceSite in _resourceSites)
            {
                resourceSite.Initialize(this,isLoadedFromSavegame);
            }
        }

        public void Tick()
        {
            // Each Tick lowers a positive cooldown by one and leaves zero alone; a cooldown of 3
            // reaches 0 after three ticks.
            if (_permitAuctionCooldown > 0)
            {
                _permitAuctionCooldown--;
            }

            if (_permitPurchaseCooldown > 0)
            {
                _permitPurchaseCooldown--;
            }
        }
    }
}
