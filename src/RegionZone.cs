/*
 * Tracks one zone of a region: the warehouses, gatherers and producers added to it, the set of
 * their buildings, and a cache of prefab, warehouse and hub combinations that failed to build.
 * Adding a building subscribes to its demolish and owner-change events, and either event removes
 * it from every list; CleanUp drops all of them at once. The building set and the can't-build
 * cache are saved through the nested hash-set types, while event subscriptions and the production
 * tracker are not, so AfterSavegameLoad must run after loading to resubscribe and rebuild
 * production figures.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class RegionZone : IProductionTracker
    {
        [SavegameSerialized]
        private Region _region;

        [SavegameSerialized]
        private int _center;

        [SavegameSerialized]
        private bool _needsMoreSpace;

        [SavegameSerialized]
        private List<Warehouse> _warehouses = new List<Warehouse>();

        [SavegameSerialized]
        private List<RecipeUser> _gatherers = new List<RecipeUser>();

        [SavegameSerialized]
        private List<RecipeUser> _producers = new List<RecipeUser>();

        [SavegameSerialized]
        private BuildingSavegameHashSet _buildings = new BuildingSavegameHashSet();

        /// <summary>
        /// Keys of combinations that failed to build; CanBuild answers false for any key in here
        /// until ClearCantBuildCache empties it.
        /// </summary>
        [SavegameSerialized]
        private CantBuildKeySavegameHashSet _cantBuild = new CantBuildKeySavegameHashSet();

        /// <summary>
        /// Not saved; its daily figures are rebuilt from the gatherer and producer lists in
        /// AfterSavegameLoad.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RegionZoneProductionTracker _productionTracker = new RegionZoneProductionTracker();

        public RegionZone()
        {
            // Necessary for savegames.
        }

        public RegionZone(Region region, int center)
        {
            _region = region;
            _center = center;
        }

        public Region region => _region;
        public int center => _center;
        public ReadOnlyList<Warehouse> warehouses => new ReadOnlyList<Warehouse>(_warehouses);
        public ReadOnlyList<RecipeUser> gatherers => new ReadOnlyList<RecipeUser>(_gatherers);
        public RegionZoneProductionTracker productionTracker => _productionTracker;
        public ReadOnlyList<RecipeUser> producers => new ReadOnlyList<RecipeUser>(_producers);

        /// <summary>
        /// The warehouse added most recently that has not been cleaned up since, or null when there
        /// is none. CanBuild and RememberCouldNotBuild use it as the default warehouse for
        /// recipe-user prefabs.
        /// </summary>
        public Warehouse lastWarehouse
        {
            get => _warehouses.Count > 0 ? _warehouses[_warehouses.Count - 1] : null;
        }

        public void AddWarehouse(Warehouse warehouse)
        {
            _warehouses.Add(warehouse);
            Add(warehouse.building);
        }

        /// <summary>
        /// A <see cref="RecipeUser"/> that gathers resources without the need for raw materials, e.g. mines or farms.
        /// </summary>
        public void AddGatherer(RecipeUser gatherer)
        {
            _gatherers.Add(gatherer);
            Add(gatherer.building);
        }

        /// <summary>
        /// A <see cref="RecipeUser"/> that produces resources as a product of raw materials, e.g. manufacturers.
        /// </summary>
        public void AddProducer(RecipeUser producer)
        {
            _producers.Add(producer);
            Add(producer.building);
        }

        /// <summary>
        /// Every Add* method ends here, putting the building in the set and hooking its demolish
        /// and owner-change events so it leaves the zone on its own when either happens.
        /// </summary>
        public void Add(Building building)
        {
            _buildings.Add(building);
            building.onDemolish += OnBuildingDemolished;
            building.onOwnerChanged += OnBuildingOwnerChanged;
            _needsMoreSpace = false; //< New building created, let's see if we can build at last.
        }

        private void OnBuildingDemolished(Building building, IActor demolisher, IActor buildingOwner)
        {
            CleanUp(building);
        }

        private void OnBuildingOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            CleanUp((Building) obj);
        }

        /// <summary>
        /// Shared by both event handlers and by CleanUp(). Unsubscribing first means a building
        /// that changes owner and is later demolished is not processed a second time. List.Remove
        /// just returns false for absent items, so the building's recipe user is removed from both
        /// recipe-user lists without knowing which one holds it.
        /// </summary>
        private void CleanUp(Building building)
        {
            // Unregister event handlers.
            building.onDemolish -= OnBuildingDemolished;
            building.onOwnerChanged -= OnBuildingOwnerChanged;

            // Clean up data structrues.
            _buildings.Remove(building);

            var warehouse = building.GetComponent<Warehouse>();
            if (!ReferenceEquals(warehouse, null))
            {
                _warehouses.Remove(warehouse);
            }

            if (!ReferenceEquals(building.recipeUser, null))
            {
                _gatherers.Remove(building.recipeUser);
                _producers.Remove(building.recipeUser);
            }
        }

        public bool Contains(Building building)
        {
            return _buildings.Contains(building);
        }

        /// <summary>
        /// Remember that we could not build <paramref name="prefab"/> with given
        /// <paramref name="warehouse"/> and <paramref name="hub"/>.
        /// </summary>
        public void RememberCouldNotBuild(Building prefab, Warehouse warehouse, ModuleOwner hub, bool needsMoreSpace)
        {
            // Recipe-user prefabs given no warehouse are keyed on lastWarehouse, the same
            // substitution CanBuild makes, so a failure recorded here matches the later query.
            // Example: with warehouses A then B added, a failure for recipe-user prefab P with no
            // warehouse is stored as (P, B, hub).
            if (!ReferenceEquals(prefab.recipeUser, null) && ReferenceEquals(warehouse, null))
            {
                warehouse = lastWarehouse;
            }

            _cantBuild.Add(new CantBuildKey(prefab, warehouse, hub));
            // Only the flag from the latest failure is kept; Add resets it to false when a new
            // building arrives.
            _needsMoreSpace = needsMoreSpace;
        }

        /// <summary>
        /// Recipe users can assume that, if there is at least one warehouse,
        /// a new building would be placed in the warehouse with the highest serial number.
        /// </summary>
        public bool CanBuild(Building prefab, Warehouse warehouse = null, ModuleOwner hub = null)
        {
            // Continuing the example, once a warehouse C is added the same query becomes (P, C,
            // hub), which is not cached, so building P is attempted again.
            if (!ReferenceEquals(prefab.recipeUser, null) && ReferenceEquals(warehouse, null))
            {
                warehouse = lastWarehouse;
            }

            return !_cantBuild.Contains(new CantBuildKey(prefab, warehouse, hub));
        }

        [SavegameSpecialSerialized]
        public class CantBuildKeySavegameHashSet : SavegameHashSet<CantBuildKey>
        {
            public override void SerializeElement(BinaryWriter writer, CantBuildKey element)
            {
                // The prefab is saved by name and the warehouse and hub as mapped references; the
                // reader resolves them in the same order and always reports success.
                writer.Write(element.prefab.name);
                GuidMapper.instance.Write(writer, element.warehouse);
                GuidMapper.instance.Write(writer, element.hub);
            }

            public override bool DeserializeElement(BinaryReader reader, out CantBuildKey key)
            {
                key = new CantBuildKey(
                    GameData.instance.GetAsset<Building>(reader),
                    GuidMapper.instance.Read<Warehouse>(reader),
                    GuidMapper.instance.Read<ModuleOwner>(reader)
                );
                return true;
            }
        }

        /// <summary>
        /// Identifies one failed build attempt by prefab, warehouse and hub; a null warehouse or
        /// hub is a valid part of the key.
        /// </summary>
        public struct CantBuildKey : System.IEquatable<CantBuildKey>
        {
            public Building prefab;
            public Warehouse warehouse;
            public ModuleOwner hub;

            public CantBuildKey(Building prefab, Warehouse warehouse, ModuleOwner hub)
            {
                this.prefab = prefab;
                this.warehouse = warehouse;
                this.hub = hub;
            }

            /// <summary>
            /// Reference equality on all three fields, so keys match only when they point at the
            /// very same objects.
            /// </summary>
            public bool Equals(CantBuildKey other)
            {
                return ReferenceEquals(prefab, other.prefab) && ReferenceEquals(warehouse, other.warehouse) && ReferenceEquals(hub, other.hub);
            }

            public override bool Equals(object obj)
            {
                return obj is CantBuildKey other && Equals(other);
            }

            /// <summary>
            /// Seeds with 17 and folds in each instance id by multiplying by 31, skipping a null
            /// warehouse or hub. Example: prefab id 5 with both others null gives 17*31+5 = 532.
            /// The prefab's id is read unconditionally, so prefab must be non-null.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = 17;
                hashCode = hashCode * 31 + prefab.GetInstanceID();
                if (!ReferenceEquals(warehouse, null)) hashCode = hashCode * 31 + warehouse.GetInstanceID();
                if (!ReferenceEquals(hub, null)) hashCode = hashCode * 31 + hub.GetInstanceID();
                return hashCode;
            }
            
        }

        [SavegameSpecialSerialized]
        public class BuildingSavegameHashSet : SavegameHashSet<Building>
        {
            public override void SerializeElement(BinaryWriter writer, Building element)
            {
                GuidMapper.instance.Write(writer, element);
            }

            public override bool DeserializeElement(BinaryReader reader, out Building building)
            {
                return GuidMapper.instance.TryRead(reader, out building);
            }
        }

        /// <summary>
        /// Collects the module owners of every gatherer and producer whose building came from
        /// moduleOwnerPrefab, gatherers first, and reports the first that can still take a module.
        /// The pooled list goes back to ListPool before the result is returned.
        /// </summary>
        public bool CanBuildModule(Building moduleOwnerPrefab, Warehouse warehouse, out ModuleOwner moduleOwner)
        {
            var moduleOwners = ListPool<ModuleOwner>.Get();
            foreach (var recipeUser in _gatherers)
            {
                if (!ReferenceEquals(recipeUser.building.prefab, moduleOwnerPrefab))
                    continue;
                
                // Like producers, gatherers are added only with a module owner.
                var owner = recipeUser.building.moduleOwner;
                if (!ReferenceEquals(owner, null))
                {
                    moduleOwners.Add(owner);
                }
            }

            foreach (var recipeUser in _producers)
            {
                if (!ReferenceEquals(recipeUser.building.prefab, moduleOwnerPrefab))
                    continue;

                var owner = recipeUser.building.moduleOwner;
                if (!ReferenceEquals(owner, null))
                {
                    moduleOwners.Add(owner);
                }
            }
            
            var r = CanBuildModule(moduleOwners, out moduleOwner);
            ListPool<ModuleOwner>.Return(moduleOwners);
            return r;
        }

        /// <summary>
        /// Tries candidates in order; one qualifies when canBuildModules is set and its module
        /// prefab has no cached failure with this owner as hub. If the module prefab is itself a
        /// recipe user, CanBuild keys the check on lastWarehouse rather than null.
        /// </summary>
        private bool CanBuildModule(List<ModuleOwner> moduleOwners, out ModuleOwner moduleOwner)
        {
            moduleOwner = null;

            for (var i = 0; i < moduleOwners.Count; i++)
            {
                moduleOwner = moduleOwners[i];

                if (!moduleOwner.canBuildModules)
                    continue;
                
                // Global warehouse is null.
                if (!CanBuild(moduleOwner.modulePrefab, null, moduleOwner))
                    continue;
                
                // moduleOwner still holds this candidate, which is the value handed back.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears cache of all warehouses.
        /// </summary>
        public void ClearCantBuildCache()
        {
            _cantBuild.Clear();
        }

        /// <summary>
        /// Tells whether production is pended due to lack of space.
        /// </summary>
        public bool NeedsMoreSpace()
        {
            return _needsMoreSpace;
        }

        /// <summary>
        /// These three delegate to the zone's tracker, so they reflect the recipes registered with
        /// it rather than the building lists directly.
        /// </summary>
        public float GetDailyProduction(ProductDefinition product)
        {
            return productionTracker.GetDailyProduction(product);
        }

        public float GetDailyConsumption(ProductDefinition product)
        {
            return productionTracker.GetDailyConsumption(product);
        }

        public float GetDailyNetProduction(ProductDefinition product)
        {
            return productionTracker.GetDailyNetProduction(product);
        }

        /// <summary>
        /// Old building owners may keep references to buildings owned before they switched sides.
        /// To prevent stale references, clean up buildings that switch region.
        /// </summary>
        public void CleanUp()
        {
            // Copy the hashset into a list so that we don't need to iterate through the hashset
            // directly while we remove entries. Circle 9 challenge completed. :-)
            var buildings = ListPool<Building>.Get();
            // CleanUp(building) removes from _buildings, so the set is copied first; the second
            // loop then empties the set and all three lists and detaches every handler.
            foreach (var building in _buildings)
            {
                buildings.Add(building);
            }

            foreach (var building in buildings)
            {
                CleanUp(building);
            }

            ListPool<Building>.Return(buildings);
        }

        public void AfterSavegameLoad()
        {
            // Event subscriptions are not part of the savegame, so each loaded building is hooked
            // up again; otherwise demolished or transferred buildings would stay in the zone.
            foreach (var building in _buildings)
            {
                building.onDemolish += OnBuildingDemolished;
                building.onOwnerChanged += OnBuildingOwnerChanged;
            }

            // Runs after the building lists are loaded, since the tracker rebuilds its totals from
            // gatherers and producers.
            productionTracker.RestoreAfterSavegameLoad(this);
        }
    }
}
