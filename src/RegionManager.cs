/*
 * Keeps every region indexed by id and by tile, creates its border renderers and refreshes them
 * lazily. Once the world is ready, it listens for tile updates, permit changes and day ends. Tile
 * and permit events only add a region id to a dirty set. Each Update recomputes heights and
 * colours for those ids' borders and clears the set, so many events in one frame cost one refresh.
 * Day ends tick every region, and the toggle button shows or hides all regions and borders through
 * their shared folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 85)]
    public class RegionManager : ManagerBehaviour<RegionManager>, IWorldReadyListener
    {
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton regionToggleButton;
        private const string REGION_FOLDER_NAME = "Regions";

        [SerializeField, GameDataObjectProperty(typeof(Region))]
        private Region _regionPrefab;
        [SerializeField]
        private RegionBorderRenderer _borderPrefab;
        
        [SavegameEntityList]
        private ICollection<Region> _serializedRegions = new List<Region>();
        
        /// <summary>
        /// Holds one renderer per border of each region, keyed by region id.
        /// </summary>
        private IDictionary<Guid, List<RegionBorderRenderer>> borderRegionRenderers = new Dictionary<Guid, List<RegionBorderRenderer>>();
        /// <summary>
        /// A set, so repeated marks of one region within a frame collapse into one refresh.
        /// </summary>
        private HashSet<Guid> dirtyRegionBorders = new HashSet<Guid>();
        private readonly Dictionary<Guid, Region> _regionsById = new Dictionary<Guid, Region>();
        /// <summary>
        /// Maps each tile index to its region; a tile outside every region has no key.
        /// </summary>
        private readonly Dictionary<int, Region> _regionsByTile = new Dictionary<int, Region>();

        public IEnumerable<Region> regions => _regionsById.Values;
        public int regionCount => _regionsById.Count;

        /// <summary>
        /// Resolved through SceneFolders on every access, and toggling its active state hides every
        /// region, since region transforms are parented under it.
        /// </summary>
        public Transform regionFolder => SceneFolders.GetFolder(REGION_FOLDER_NAME);

        /// <summary>
        /// Only builds the region through Region.Create; indexing and border renderers happen in
        /// AddRegion.
        /// </summary>
        public Region CreateRegion(string regionName, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            return Region.Create(_regionPrefab, regionName, center, tiles, borders);
        }

        /// <summary>
        /// A region may be added only once: a second add with the same id makes
        /// borderRegionRenderers.Add throw after the other indexes were already overwritten. When
        /// two regions share a tile, the one added last owns it in the tile index.
        /// </summary>
        public void AddRegion(Region region)
        {
            _serializedRegions.Add(region);
            _regionsById[region.id] = region;
            foreach (var tile in region.tiles)
            {
                _regionsByTile[tile] = region;
            }
            CreateBorderRenderers(region);
            region.transform.SetParent(regionFolder, false);
        }

        public Region GetRegionById(Guid regionId)
        {
            return _regionsById.TryGetValue(regionId, out var region) ? region : null;
        }

        public Region GetRegionByTile(int tile)
        {
            return _regionsByTile.TryGetValue(tile, out var region) ? region : null;
        }
        
        public bool TileBelongsToRegion(int tile, Region region)
        {
            // With a null region this returns true for any tile outside every region, since the
            // lookup returns null there too.
            return region == GetRegionByTile(tile);
        }

        /// <summary>
        /// Only visual updates mark a border dirty, since border heights follow the terrain. A tile
        /// outside every region makes GetRegionByTile return null, and no border is marked for it.
        /// </summary>
        void OnTileUpdate(int tile, WorldUpdateMask updateMask)
        {
            if ((updateMask & WorldUpdateMask.VISUALS) == 0) return;

            var region = GetRegionByTile(tile);
            if (region == null) return;
            MarkRegionBorderDirty(region);
        }

        private void OnPermitChange(Region region)
        {
            MarkRegionBorderDirty(region);
        }
        
        public void Update()
        {
            // The toggle works only while permit management is enabled, and it flips the folder's
            // current state.
            if (PermitManager.instance.permitManagementEnabled && InputManager.GetButtonDown(regionToggleButton))
            {
                regionFolder.gameObject.SetActive(!regionFolder.gameObject.activeSelf);
            }
            ManageDirtyRegions();
        }

        private void ManageDirtyRegions()
        {
            // Ids without renderers are skipped. Nothing may mark a region dirty inside this loop,
            // because adding to a HashSet while it is enumerated throws; the set is cleared only
            // afterwards.
            foreach (var regionIdToUpdate in dirtyRegionBorders)
            {
                if (borderRegionRenderers.TryGetValue(regionIdToUpdate, out var borders))
                {
                    foreach (var border in borders)
                    {
                        border.UpdateHeights();
                        UpdateRegionBorderColor(border, GetRegionById(regionIdToUpdate));
                    }
                }
            }
            dirtyRegionBorders.Clear();
        }

        private void UpdateRegionBorderColor(RegionBorderRenderer renderer, Region region)
        {
            var regionOwner = PermitManager.instance.GetPermitOwner(region);
            // A region without a permit owner gets defaultBorderColor.
            renderer.SetColor(regionOwner?.color ?? defaultBorderColor);
        }

        public void MarkRegionBorderDirty(Region region)
        {
            dirtyRegionBorders.Add(region.id);
        }
        
        private void CreateBorderRenderers(Region region)
        {
            int i = 0;
            List<RegionBorderRenderer> borders = new List<RegionBorderRenderer>(region.borders.Count);
            foreach (var border in region.borders)
            {
                // Created under the region folder, then reparented to the region with its local
                // values kept, so it sits relative to the region's transform.
                var borderRenderer = Instantiate(_borderPrefab, regionFolder);
                // Borders are numbered from 01 in two digits, so a region named North gets North -
                // Border 01, North - Border 02, and so on.
                borderRenderer.name = $"{region.name} - Border {++i:00}";
                borderRenderer.transform.SetParent(region.transform, false);
                borderRenderer.Initialize(border);
                UpdateRegionBorderColor(borderRenderer, region);
                
                borders.Add(borderRenderer);
            }
            borderRegionRenderers.Add(region.id, borders);
        }

        public override void OnDestroy()
        {
            // Each unsubscribe is guarded so teardown still runs when that manager no longer
            // exists; these pair with the subscriptions in OnWorldBecameReady.
            if (World.instance != null)
            {
                World.instance.onWorldTileUpdated -= OnTileUpdate;
            }
            if (PermitManager.instance != null)
            {
                PermitManager.instance.onRegionPermitChangeEvent -= OnPermitChange;
            }
            if (TimeManager.instance != null)
            {
                TimeManager.instance.onDayEnd -= OnDayEnd;
            }
            base.OnDestroy();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Regions start visible only when permit management is enabled.
            regionFolder.gameObject.SetActive(PermitManager.instance.permitManagementEnabled);
            foreach (var region in _regionsById.Values)
            {
                // Every border is marked dirty so the first Update sets heights and colours
                // against the ready terrain and the current permit owners.
                MarkRegionBorderDirty(region);
            }
            World.instance.onWorldTileUpdated += OnTileUpdate;
            PermitManager.instance.onRegionPermitChangeEvent += OnPermitChange;
            TimeManager.instance.onDayEnd += OnDayEnd;
        }

        public Color defaultBorderColor;

        /// <summary>
        /// Each day end ticks every region once.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            Tick();
        }

        private void Tick()
        {
            foreach (var region in _regionsById.Values)
            {
                region.Tick();
            }
        }
    }
}
