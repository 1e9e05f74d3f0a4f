/*
 * Registry of placed buildings. It keeps the live building list, maps each occupied tile index to
 * its building, and calls UpdateBuilding on every registered building in LateUpdate. Register and
 * DeRegister keep three tile records in step: the dictionary, a one-bit-per-tile map and the
 * world's Building block flag. They also raise the tile and building events. The bit map is only
 * created in OnWorldPrepared, so HasBuilding, and Register for a building with topology, need that
 * call first. As a demolish provider, the manager also lists which buildings and attached modules
 * an actor may demolish on a tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class BuildingManager : ManagerBehaviour<BuildingManager>, IDemolishableProvider, IWorldPreparedListener
    {
        /// <summary>
        /// Per owner, a value per prefab. After n registrations of a prefab for one owner the
        /// stored value is n+1, and DeRegister never lowers it.
        /// </summary>
        private Dictionary<IActor, Dictionary<Building, int>> buildingCounters;

        public List<Building> buildingsList => buildings;
        private NBitDataMap blockMap;
        private Dictionary<int, Building> tileBuildingsMapping;

        [SavegameEntityList]
        protected List<Building> buildings;


        /// <summary>
        /// Raised with the tile index each time a tile gains or loses its building.
        /// </summary>
        public Action<int> OnCreateOrDestroyBuildingOnTile;
        public Action<Building> OnBuildingRegistered;
        public Action<Building> OnBuildingDestroyed;

        public void Awake()
        {
            buildings = new List<Building>();
            tileBuildingsMapping = new Dictionary<int, Building>();
            buildingCounters = new Dictionary<IActor, Dictionary<Building, int>>();
            // Registering as a provider lets the demolish manager ask GetDemolishables for
            // buildings on a tile.
            ManagerBehaviour<DemolishManager>.instance.RegisterProvider(this);
        }

        /// <summary>
        /// One bit per tile, set while a building occupies it; HasBuilding reads this instead of
        /// the dictionary. Made once the world's size is known.
        /// </summary>
        public void OnWorldPrepared(bool isLoadedFromSavegame)
        {
            blockMap = new NBitDataMap(1);
        }

        public void Register(Building building)
        {
            ValidateBuilding(building);
            // Linear search of the list. Registering the same building a second time throws before
            // any state changes.
            if (buildings.Contains(building))
                throw new ArgumentException("This building is already registered!");

            buildings.Add(building);
            OnBuildingRegistered?.Invoke(building);

            // Ownerless buildings and Harvesters (exact type only) are left out of the per-owner
            // counts.
            if (building.buildingOwner != null && building.GetType() != typeof(Harvester))
            {
                int buildingCount = -1;
                Dictionary<Building, int> dictionary;
                if (!buildingCounters.TryGetValue(building.buildingOwner, out dictionary))
                {
                    dictionary = new Dictionary<Building, int>();
                    buildingCounters.Add(building.buildingOwner, dictionary);
                }

                // A prefab seen for the first time is seeded with 1, so the update below stores 2.
                if (!dictionary.TryGetValue(building.prefab, out buildingCount))
                {
                    dictionary.Add(building.prefab, 1);
                    buildingCount = 1;
                }

                var nameGenerator = building.GetComponent<BuildingNameGenerator>();
                if (nameGenerator)
                {
                    // Runs before the stored count is advanced below.
                    nameGenerator.Initialize();
                }


                // Example: the first building of a prefab for an owner leaves 2 stored, the second
                // leaves 3.
                dictionary[building.prefab] = buildingCount + 1;
            }

            if (building.topology)
            {
                var tiles = ListPool<int>.Get();
                building.topology.GetAffectedTiles(tiles);
                foreach (var t in tiles)
                {
                    // A tile already held by another building is logged and keeps its first
                    // building, while the new building stays registered in the list.
                    if (tileBuildingsMapping.ContainsKey(t))
                    {
                        Int2 v = Tile.GetCoordinates(t);
                        Debug.LogError("Index is already taken. Trying to place: " + building.buildingName + " at " + v +
                                       " - But " + tileBuildingsMapping[t].buildingName + " was there.");
                    }
                    else
                    {
                        tileBuildingsMapping.Add(t, building);
                        blockMap.Set(t, 0, true);
                        OnCreateOrDestroyBuildingOnTile?.Invoke(t);
                        World.Block.blocked[t] |= BlockReason.Building;
                    }
                }

                ListPool<int>.Return(tiles);
            }
        }

        public void DeRegister(Building building, bool throwExceptionIfNotExisting = true)
        {
            ValidateBuilding(building);
            if (!buildings.Contains(building))
            {
                if (throwExceptionIfNotExisting)
                    throw new ArgumentException("This building is not registered!");
                return;
            }

            buildings.Remove(building);
            OnBuildingDestroyed?.Invoke(building);

            var tiles = ListPool<int>.Get();
            // A building without topology releases no tiles.
            building?.topology?.GetAffectedTiles(tiles);
            foreach (var t in tiles)
            {
                tileBuildingsMapping.Remove(t);
                blockMap.Set(t, 0, false);
                OnCreateOrDestroyBuildingOnTile?.Invoke(t);
                // Block flags are only cleared while a World instance exists.
                if (World.instance)
                    World.instance.block.blocked[t] &= ~BlockReason.Building;
            }
            ListPool<int>.Return(tiles);
        }


        private void ValidateBuilding(Building building)
        {
            if (building == null)
                throw new NullReferenceException();
        }

        public bool HasBuilding(int tileIndex)
        {
            // Reads bit 0 of the tile's entry, which Register sets and DeRegister clears.
            return blockMap.Get(tileIndex, 0);
        }

        public Building GetBuilding(int tileIndex)
        {
            return tileBuildingsMapping.TryGetValue(tileIndex, out var building) ? building : null;
        }

        public bool TryGetBuilding(int tileIndex, out Building building)
        {
            return tileBuildingsMapping.TryGetValue(tileIndex, out building);
        }

        public void DestroyAllBuildings()
        {
            // Clears the tile dictionary and destroys each building's object. The building list,
            // bit map and block flags are not touched here.
            tileBuildingsMapping.Clear();
            foreach (var b in buildings)
                Utils.Destroy(b.gameObject);
        }

        public bool CanBuild(int x, int y)
        {
            return CanBuild(Tile.GetIndex(x, y));
        }

        public bool CanBuild(int index)
        {
            // A tile is buildable if its index is valid, it is not flagged CantBuild and it is not
            // water. Whether a building already stands there is not checked here.
            if (!Tile.IsValid(index) || World.Block.IsBlocked(index, BlockReason.CantBuild) || World.Water.IsWater(index))
                return false;
            return true;
        }

        private readonly List<IBuildingValidator> buildingValidators = new List<IBuildingValidator>();

        public bool CanBuild(Building building)
        {
            // With no validators registered, TrueForAll returns true, so every building passes.
            return buildingValidators.TrueForAll(v => v.CanBuild(building));
        }

        public void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables,
            HashSet<IDemolishable> lookup = null)
        {
            var building = GetBuilding(tile);
            if (!building)
                return;
            if (!building.GetOwner().CanDemolishBuilding(actor, building))
                return;
            // The optional lookup lets several calls fill one result list without duplicates. A
            // building already in it is skipped, together with its modules.
            if (lookup != null && lookup.Contains(building))
                return;
            IBuildModeInfo buildModeInfo = building.GetComponent<IBuildModeInfo>();
            if (buildModeInfo != null && !buildModeInfo.CanBeDemolished()) 
                return;
            var moduleOwner = building.GetComponent<ModuleOwner>();
            // The owner building is listed before its modules, and modules are added without their
            // own ownership or demolishability checks.
            Utils.AddWithLookup<IDemolishable>(demolishables, building, lookup);
            if (moduleOwner != null)
            {
                foreach (Module attachedModule in moduleOwner.modules)
                    Utils.AddWithLookup<IDemolishable>(demolishables, attachedModule.building, lookup);
            }
        }

        public void RegisterValidator(IBuildingValidator validator)
        {
            buildingValidators.Add(validator);
        }

        public bool IsRegistered(Building building) => buildings.Contains(building);

        private void LateUpdate()
        {
            // Runs UpdateBuilding once per frame for every registered building, after all Update
            // calls.
            foreach (Building building in buildings)
                building.UpdateBuilding();
        }
    }
}
