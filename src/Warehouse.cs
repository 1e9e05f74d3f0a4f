/*
 * Tracks the buildings a warehouse can serve and decides, per building and product, whether
 * automatic pushes and pulls are allowed. Discoverer events add and remove clients in three lists:
 * all clients, push-capable ones, and pull-capable ones held in a sorted list ordered by
 * ClientPullComparison. Disabled operations are stored as sets of (building, product) keys that go
 * into the savegame; a key's presence means the operation is off, and Accepts tests that plus
 * transport priority for pulls. The pull mode sets both the pull order and which pulls are on by
 * default, and recipe changes carry disabled flags over to the new recipe's products. Awake must
 * run before any discoverer event, since it creates the client lists and the recipe delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    [RequireComponent(typeof(IProductStorage))]
    public class Warehouse : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IBuildingPanelModuleValidator
    {
        [Serializable]
        public enum AwhPullMode
        {
            EQUALLY,
            SHOPS_PLUS,
            USERS_PLUS,
            SHOPS_ONLY,
            SHOPS_NO,
            ALL_OFF
        }

        [SavegameSpecialSerialized]
        public class AutoWhOperationKeys : SavegameHashSet<AutoWhOperationKey>
        {
            public override void SerializeElement(BinaryWriter writer, AutoWhOperationKey element)
            {
                element.Serialize(writer);
            }

            public override bool DeserializeElement(BinaryReader reader, out AutoWhOperationKey key)
            {
                key = default(AutoWhOperationKey);
                key.Deserialize(reader);
                return true;
            }
        }

        [SavegameSpecialSerialized]
        public struct AutoWhOperationKey : IEquatable<AutoWhOperationKey>, ISavegameSerializable
        {
            public Building building;

            public ProductDefinition product;

            public AutoWhOperationKey(Building building, ProductDefinition product)
            {
                this.building = building;
                this.product = product;
            }

            /// <summary>
            /// Writes the building through GuidMapper and then the product name; Deserialize reads
            /// in the same order.
            /// </summary>
            public void Serialize(BinaryWriter writer)
            {
                GuidMapper.instance.Write(writer, building);
                writer.Write(product.name);
            }

            public void Deserialize(BinaryReader reader)
            {
                building = GuidMapper.instance.Read<Building>(reader);
                product = GameData.instance.GetAsset<ProductDefinition>(reader);
            }

            public bool Equals(AutoWhOperationKey other)
            {
                return this.building == other.building && this.product == other.product;
            }

            public override bool Equals(object other)
            {
                return other is AutoWhOperationKey && Equals((AutoWhOperationKey)other);
            }

            public override int GetHashCode()
            {
                // Combines the two hashes as (13 * 7 + building) * 7 + product, which matches
                // Equals because both use the same two fields.
                int hash = 13;
                hash = hash * 7 + building.GetHashCode();
                hash = hash * 7 + product.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// IGNORE_TRANSPORT_PRIORITY lets Accepts skip the transport-priority check and look only
        /// at the disabled sets.
        /// </summary>
        public enum AutoWhOperationValidation
        {
            IGNORE_TRANSPORT_PRIORITY,
            USE_TRANSPORT_PRIORITY
        }

        public enum Operation
        {
            PUSH,
            PULL
        }

        /// <summary>
        /// Set to the client count each time a client registers.
        /// </summary>
        public Stat clientsStat;
        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag shopTag;
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule requestsModule;
        private LazyComponentRef<IProductStorage> _storage;
        private LazyComponentRef<BuildingDiscoverer> _discoverer;
        private LazyComponentRef<TransportPriorityResolver> _transportPriority;
        [SavegameSerialized]
        private AutoWhOperationKeys _disabledPushes = new AutoWhOperationKeys();
        [SavegameSerialized]
        private AutoWhOperationKeys _disabledPulls = new AutoWhOperationKeys();
        [SavegameSerialized]
        private AwhPullMode _awhPullMode;
        private UnityAction<RecipeUser, Recipe, Recipe> _onRecipeChangedDelegate;
        private List<IWarehouseClient> _clients = new List<IWarehouseClient>();
        /// <summary>
        /// Clients whose canPush is true; a client may also be in _pullClients.
        /// </summary>
        private List<IWarehouseClient> _pushClients;
        /// <summary>
        /// Clients whose canPull is true, kept in ClientPullComparison order; the order depends on
        /// the current pull mode, so it is re-sorted when the mode changes.
        /// </summary>
        private SortedList<IWarehouseClient> _pullClients;

        public AwhPullMode awhPullMode
        {
            get
            {
                return _awhPullMode;
            }
        }

        public IProductStorage storage
        {
            get
            {
                return _storage.Get(this);
            }
        }

        private BuildingDiscoverer discoverer
        {
            get
            {
                return _discoverer.Get(this);
            }
        }

        private TransportPriorityResolver transportPriority
        {
            get
            {
                return _transportPriority.Get(this);
            }
        }

        public bool IsWithinRange(int tile)
        {
            return discoverer.IsWithinRange(tile);
        }

        /// <summary>
        /// Copies PUSH or PULL clients into the given list, or into a pooled list when none is
        /// passed, so the caller owns the result and may return it to the pool. PULL results come
        /// in the sorted pull order.
        /// </summary>
        public List<IWarehouseClient> GetClients(Operation operation, List<IWarehouseClient> preAlloc = null)
        {
            ListPool<IWarehouseClient>.GetIfNull(ref preAlloc);
            if (operation == Operation.PUSH)
            {
                using (List<IWarehouseClient>.Enumerator enumerator = _pushClients.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        IWarehouseClient client = enumerator.Current;
                        preAlloc.Add(client);
                    }
                }
            }
            else
            {
                using (var enumerator = _pullClients.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        IWarehouseClient client = enumerator.Current;
                        preAlloc.Add(client);
                    }
                }
            }
            return preAlloc;
        }

        /// <summary>
        /// Copies every discovered client, pull or push, into the given or pooled list.
        /// </summary>
        public List<IWarehouseClient> GetClients(List<IWarehouseClient> preAlloc = null)
        {
            ListPool<IWarehouseClient>.GetIfNull(ref preAlloc);

            using (List<IWarehouseClient>.Enumerator enumerator = _clients.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IWarehouseClient client = enumerator.Current;
                    preAlloc.Add(client);
                }
            }

            return preAlloc;
        }

        public bool Accepts(Building building, ProductDefinition product, Operation operation, AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            // A pull is refused when auto transport of the product is blocked, but only when
            // priority checking is requested; pushes never consult transport priority.
            if (operation == Operation.PULL && usePriority == AutoWhOperationValidation.USE_TRANSPORT_PRIORITY && transportPriority.IsTransportBlocked(product, TransportPriorityResolver.TransportType.AUTO))
            {
                return false;
            }
            // Any operation other than PUSH uses the pull set.
            HashSet<AutoWhOperationKey> hashSet = (operation != Operation.PUSH) ? _disabledPulls.hashSet : _disabledPushes.hashSet;
            // The result is true unless the (building, product) key is in the disabled set, so
            // every pair starts out accepted.
            return !hashSet.Contains(new AutoWhOperationKey(building, product));
        }

        public bool AcceptsPush(Building building, ProductDefinition product, AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            return Accepts(building, product, Operation.PUSH, usePriority);
        }

        public bool AcceptsPull(Building building, ProductDefinition product, AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            return Accepts(building, product, Operation.PULL, usePriority);
        }

        /// <summary>
        /// Changing the mode re-sorts pull clients because the comparison reads the mode, then
        /// resets every pull key of every pull client to the new mode's default, replacing earlier
        /// per-building pull choices. Setting the same mode again does nothing.
        /// </summary>
        public void SetAwhPullMode(AwhPullMode newState)
        {
            if (_awhPullMode != newState)
            {
                _awhPullMode = newState;
                _pullClients.Sort();
                UpdateAllOperations(Operation.PULL);
            }
        }

        /// <summary>
        /// Applies the default enablement for one operation to all clients in that operation's
        /// list; any other operation value throws.
        /// </summary>
        private void UpdateAllOperations(Operation operation)
        {
            switch (operation)
            {
                case Operation.PULL:
                    {
                        using (var enumerator = _pullClients.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                IWarehouseClient client = enumerator.Current;
                                UpdateAllOperations(client, operation);
                            }
                            break;
                        }
                    }
                case Operation.PUSH:
                    {
                        using (List<IWarehouseClient>.Enumerator enumerator = _pushClients.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                IWarehouseClient client = enumerator.Current;
                                UpdateAllOperations(client, operation);
                            }
                            break;
                        }
                    }
                default:
                    throw new ArgumentOutOfRangeException("operation");
            }
        }

        /// <summary>
        /// Walks the client's needed products and enables or disables each (building, product) pair
        /// by the default rule for the current pull mode.
        /// </summary>
        public void UpdateAllOperations(IWarehouseClient client, Operation operation)
        {
            using (List<Product>.Enumerator enumerator = client.GetNeededProducts().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Product product = enumerator.Current;
                    UpdateOperation(client.building, product.definition, operation, EnableClientPullByDefault(client, operation));
                }
            }
        }

        /// <summary>
        /// Enabling removes the key and disabling adds it, so repeated calls with the same value
        /// have no extra effect.
        /// </summary>
        public void UpdateOperation(Building building, ProductDefinition product, Operation operation, bool enabled)
        {
            HashSet<AutoWhOperationKey> hashSet = (operation != Operation.PUSH) ? _disabledPulls.hashSet : _disabledPushes.hashSet;
            AutoWhOperationKey item = new AutoWhOperationKey(building, product);
            if (enabled)
            {
                hashSet.Remove(item);
            }
            else
            {
                hashSet.Add(item);
            }
        }

        /// <summary>
        /// Toggles every product of the building's current recipe: results for PUSH, ingredients
        /// for PULL. Without a RecipeUser or a current recipe it does nothing.
        /// </summary>
        public void UpdateOperation(Building building, Operation operation, bool enabled)
        {
            RecipeUser component = building.GetComponent<RecipeUser>();
            if (!component || !component.currentRecipe)
                return;

            ProductList entries;
            if (operation == Operation.PUSH)
            {
                entries = component.currentRecipe.result;
            }
            else
            {
                entries = component.currentRecipe.ingredients;
            }


            foreach (Product product in entries)
            {              
                UpdateOperation(building, product.definition, operation, enabled);
            }
        }

        /// <summary>
        /// Default for a client's pulls under the current mode; pushes are on by default in every
        /// mode. Example: SHOPS_ONLY with a shop passes the switch and returns true because the
        /// mode is not ALL_OFF; with a non-shop it returns false.
        /// </summary>
        private bool EnableClientPullByDefault(IWarehouseClient client, Operation operation)
        {
            if (operation == Operation.PULL)
            {
                switch (_awhPullMode)
                {
                    case AwhPullMode.SHOPS_NO:
                        {
                            if (client.building.HasTag(shopTag))
                            {
                                return false;
                            }
                            break;
                        }
                    case AwhPullMode.SHOPS_ONLY:
                        if (!client.building.HasTag(shopTag))
                        {
                            return false;
                        }
                        break;
                }
                return _awhPullMode != AwhPullMode.ALL_OFF;
            }
            return true;
        }

        /// <summary>
        /// Whether newly registered clients get the AUTO_WH option, read from the game options at
        /// that moment.
        /// </summary>
        private bool EnableAutoWhModeByDefault()
        {
            return GameOptions.autoWhEnabled;
        }

        /// <summary>
        /// Non-client discoverables are ignored. A client with both abilities goes into both lists.
        /// </summary>
        private void OnDiscoverableRegistered(BuildingDiscoverer discoverer, IDiscoverable discoverable)
        {
            IWarehouseClient warehouseClient = discoverable as IWarehouseClient;
            if (warehouseClient == null)
            {
                return;
            }
            if (warehouseClient.canPull)
            {
                _pullClients.Add(warehouseClient);               
            }
            if (warehouseClient.canPush)
            {
                _pushClients.Add(warehouseClient);
            }
            _clients.Add(warehouseClient);
            clientsStat.SetValue(_clients.Count, true, true);
            // Clients already set to explicit manual mode keep their options; other clients get
            // AUTO_WH added when the game option is on.
            if (EnableAutoWhModeByDefault() && !warehouseClient.logistics.explicitManualMode)
            {
                warehouseClient.logistics.options |= LogisticsUserOptions.AUTO_WH;
            }
            RecipeUser component = warehouseClient.building.GetComponent<RecipeUser>();
            if (component)
            {
                // The cached delegate is passed here and again to RemoveListener, so the same
                // instance is removed on unregistration.
                component.onRecipeChanged.AddListener(_onRecipeChangedDelegate);
            }
        }

        /// <summary>
        /// Removes the client from its lists and deletes its disabled pull keys for needed products
        /// and its disabled push keys for current recipe results, so a client that registers again
        /// starts with those operations enabled.
        /// </summary>
        private void OnDiscoverableUnregistered(BuildingDiscoverer discoverer, IDiscoverable discoverable)
        {
            IWarehouseClient warehouseClient = discoverable as IWarehouseClient;
            if (warehouseClient == null)
            {
                return;
            }
            if (warehouseClient.canPull)
            {
                _pullClients.Remove(warehouseClient);               
            }
            if (warehouseClient.canPush)
            {
                _pushClients.Remove(warehouseClient);
            }
            _clients.Remove(warehouseClient);
            foreach (Product product in warehouseClient.GetNeededProducts())
            {
                _disabledPulls.Remove(new AutoWhOperationKey(warehouseClient.building, product.definition));
            }
            RecipeUser component = warehouseClient.building.GetComponent<RecipeUser>();
            if (component)
            {
                if (component.currentRecipe)
                {
                    foreach (Product product in component.currentRecipe.result.entries)
                    {
                        _disabledPushes.Remove(new AutoWhOperationKey(warehouseClient.building, product.definition));
                    }
                }
                component.onRecipeChanged.RemoveListener(_onRecipeChangedDelegate);
            }
        }

        /// <summary>
        /// Called by a client's RecipeUser when its recipe changes, and carries the push and pull
        /// toggles over to the new recipe.
        /// </summary>
        private void OnRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe recipe)
        {
            // A first recipe (no old one) turns off pushes for all its results when the client has
            // autoWarehousePush false; nothing else is carried over.
            if (!oldRecipe)
            {
                IWarehouseClient component = recipeUser.GetComponent<IWarehouseClient>();
                if (component != null && !component.autoWarehousePush)
                {
                    UpdateOperation(recipeUser.building, Operation.PUSH, false);
                }
                return;
            }
            // Every old result key is removed; the flag stays true only if each removal found a
            // key, that is, if every old result was disabled. An old recipe with no results leaves
            // it true.
            bool allPushesDisabled = true;
            foreach (Product product in oldRecipe.result.entries)
            {
                AutoWhOperationKey key = new AutoWhOperationKey(recipeUser.building, product.definition);
                if (!_disabledPushes.Remove(key))
                {
                    allPushesDisabled = false;
                }
            }
            // Example: old results A and B both disabled gives the new results disabled; if only A
            // was disabled, the new results are left enabled. Without a new recipe the old keys
            // are just cleared.
            if (allPushesDisabled && recipe)
            {
                foreach (Product product in recipe.result.entries)
                {
                    UpdateOperation(recipeUser.building, product.definition, Operation.PUSH, false);
                }
            }
            bool allPullsDisabled = true;
            // Unlike pushes, pulls are carried over only when the old recipe had at least one
            // ingredient, so a recipe without ingredients never disables the new recipe's pulls.
            bool hadIngredients = false;
            foreach (Product product in oldRecipe.ingredients.entries)
            {
                hadIngredients = true;
                AutoWhOperationKey key = new AutoWhOperationKey(recipeUser.building, product.definition);
                if (!_disabledPulls.Remove(key))
                {
                    allPullsDisabled = false;
                }
            }
            if (allPullsDisabled && hadIngredients && recipe)
            {
                foreach (Product product in recipe.ingredients.entries)
                {
                    UpdateOperation(recipeUser.building, product.definition, Operation.PULL, false);
                }
            }
        }

        private void Awake()
        {
            // The comparison is bound to this instance, so the pull order always reflects this
            // warehouse's current mode and shop tag.
            _pullClients = new SortedList<IWarehouseClient>(new Comparison<IWarehouseClient>(ClientPullComparison));
            _pushClients = new List<IWarehouseClient>();
            _onRecipeChangedDelegate = OnRecipeChanged;

            BuildingDiscoverer buildingDiscoverer = discoverer;
            buildingDiscoverer.discoverableRegistered += OnDiscoverableRegistered;
            buildingDiscoverer.discoverableUnregistered += OnDiscoverableUnregistered;
            buildingDiscoverer.discoverablesUpdated += OnDiscoverablesUpdated;
        }

        private void OnDestroy()
        {
            // The discoverer may already be destroyed during teardown; this Unity null check skips
            // unsubscribing from it in that case.
            if (discoverer)
            {
                BuildingDiscoverer buildingDiscoverer = discoverer;
                buildingDiscoverer.discoverableRegistered -= OnDiscoverableRegistered;
                buildingDiscoverer.discoverableUnregistered -= OnDiscoverableUnregistered;
                buildingDiscoverer.discoverablesUpdated -= OnDiscoverablesUpdated;
            }
        }

        /// <summary>
        /// Negative puts lhs first. SHOPS_PLUS ranks shops before non-shops and USERS_PLUS ranks
        /// non-shops first; all other modes, and pairs of the same kind, compare as equal.
        /// </summary>
        public int ClientPullComparison(IWarehouseClient lhs, IWarehouseClient rhs)
        {
            if (_awhPullMode == AwhPullMode.SHOPS_PLUS)
            {
                bool lhsIsShop = lhs.building.HasTag(shopTag);
                bool rhsIsShop = rhs.building.HasTag(shopTag);
                if (lhsIsShop && !rhsIsShop)
                {
                    return -1;
                }
                if (rhsIsShop && !lhsIsShop)
                {
                    return 1;
                }
            }
            else if (_awhPullMode == AwhPullMode.USERS_PLUS)
            {
                bool lhsIsShop = lhs.building.HasTag(shopTag);
                bool rhsIsShop = rhs.building.HasTag(shopTag);
                if (lhsIsShop && !rhsIsShop)
                {
                    return 1;
                }
                if (rhsIsShop && !lhsIsShop)
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// After the discoverer refreshes, the default pull rule is applied again to every pull
        /// client.
        /// </summary>
        private void OnDiscoverablesUpdated()
        {
            UpdateAllOperations(Operation.PULL);
        }

        /// <summary>
        /// A newly built warehouse starts in EQUALLY when sending to shops is enabled in the game
        /// options, otherwise in SHOPS_NO.
        /// </summary>
        public void OnBuilt(Building building)
        {
            _awhPullMode = ((!GameOptions.autoSendToShop) ? AwhPullMode.SHOPS_NO : AwhPullMode.EQUALLY);
        }

        public bool IsValidatorForModule(BuildingPanelModule module)
        {
            return module == requestsModule;
        }

        /// <summary>
        /// The requests module is shown only when the logistic requests game option is on.
        /// </summary>
        public bool ValidateModule(BuildingPanelModule module)
        {
            return module == requestsModule && GameOptions.logisticRequestsEnabled;
        }
    }

}
