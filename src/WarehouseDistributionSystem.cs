/*
 * Periodically hands out warehouse stock to nearby clients that need it, one unit per request per
 * warehouse pass. A flexible interval updater calls DistributeProducts for registered warehouses,
 * which collects requests per product from the warehouse's pull clients, sorts them with
 * RequestComparer and serves them in order until stock or the favoured group runs out. Each
 * client's last-served timestamp is saved, and the shared distribution counter advances whenever
 * the updater's UpdateElements returns false, so clients served longer ago win ties.
 * OnWorldBecameReady must run before any registration, since it subscribes to the building events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class WarehouseDistributionSystem : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Snapshot of one client's need for one product, taken while requests are collected.
        /// </summary>
        private struct ProductRequest
        {
            public readonly IWarehouseClient client;

            public readonly int storedAmount;

            public readonly ulong timestamp;

            public readonly bool isShop;

            public ProductRequest(IWarehouseClient client, int storedAmount, ulong timestamp, bool isShop)
            {
                this.client = client;
                this.storedAmount = storedAmount;
                this.timestamp = timestamp;
                this.isShop = isShop;
            }
        }

        /// <summary>
        /// Clients are written and read through GuidMapper.
        /// </summary>
        [SavegameSpecialSerialized]
        public class ClientTimestamps : SavegameDictionary<IWarehouseClient, ulong>
        {
            protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<IWarehouseClient, ulong> kvp)
            {
                GuidMapper.instance.Write(writer, kvp.Key);
                writer.Write(kvp.Value);
            }

            protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<IWarehouseClient, ulong> kvp)
            {
                bool found = GuidMapper.instance.TryRead(reader, out IWarehouseClient client);
                kvp = new KeyValuePair<IWarehouseClient, ulong>(client, reader.ReadUInt64());
                return found;
            }
        }

        private class RequestComparer : IComparer<ProductRequest>
        {
            public Warehouse warehouse;

            /// <summary>
            /// Order, lowest first: the warehouse's pull-mode comparison, then clients missing some
            /// needed products before those that have them all, then smaller stored amount, then
            /// older timestamp. Example: equal shop rank and product status, stored 2 and 5 puts
            /// the 2 first; equal stored amounts with timestamps 3 and 7 puts the 3 first.
            /// </summary>
            public int Compare(ProductRequest request, ProductRequest otherRequest)
            {
                int pullComparison = warehouse.ClientPullComparison(request.client, otherRequest.client);
                if (pullComparison != 0)
                {
                    return pullComparison;
                }
                bool hasAllNeededProducts = request.client.hasAllNeededProducts;
                bool otherHasAllNeededProducts = otherRequest.client.hasAllNeededProducts;
                if (hasAllNeededProducts && !otherHasAllNeededProducts)
                {
                    return 1;
                }
                if (!hasAllNeededProducts && otherHasAllNeededProducts)
                {
                    return -1;
                }
                if (request.storedAmount > otherRequest.storedAmount)
                {
                    return 1;
                }
                if (request.storedAmount < otherRequest.storedAmount)
                {
                    return -1;
                }
                return request.timestamp.CompareTo(otherRequest.timestamp);
            }
        }

        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag shopTag;

        [SerializeField]
        private float _udpateInterval = 0.1f;

        private List<Warehouse> _warehouses = new List<Warehouse>();

        /// <summary>
        /// Request lists per product for the warehouse being processed; the lists come from a pool
        /// and are returned after serving.
        /// </summary>
        private Dictionary<ProductDefinition, List<ProductRequest>> _productToRequests = new Dictionary<ProductDefinition, List<ProductRequest>>();

        [SavegameSerialized]
        private ClientTimestamps _clientTimestamp = new ClientTimestamps();

        /// <summary>
        /// Warehouse stock per product for the current pass, read once and counted down as units
        /// are handed out.
        /// </summary>
        private Dictionary<ProductDefinition, int> _warehouseAmount = new Dictionary<ProductDefinition, int>();

        [SavegameSerialized]
        private ulong _distributionTimestamp;

        private RequestComparer _comparer = new RequestComparer();

        private float _lastUpdateStart;

        private FlexibleIntervalUpdater<Warehouse> _warehouseUpdater;

        /// <summary>
        /// A new client gets timestamp 0; a client already listed, such as one loaded from a
        /// savegame, keeps its value. A building that is a new client returns before the warehouse
        /// check.
        /// </summary>
        private void OnBuildingRegistered(Building building)
        {
            IWarehouseClient client = building.GetComponent<IWarehouseClient>();
            if (client != null && !_clientTimestamp.ContainsKey(client))
            {
                _clientTimestamp[client] = 0uL;
                return;
            }
            Warehouse warehouse = building.GetComponent<Warehouse>();
            if (warehouse)
            {
                _warehouses.Add(warehouse);
            }
        }

        /// <summary>
        /// Removing a client's timestamp returns before the warehouse check, the same as on
        /// registration.
        /// </summary>
        private void OnBuildingDestroyed(Building building)
        {
            IWarehouseClient client = building.GetComponent<IWarehouseClient>();
            if (client != null)
            {
                _clientTimestamp.Remove(client);
                return;
            }
            Warehouse warehouse = building.GetComponent<Warehouse>();
            if (warehouse)
            {
                _warehouses.Remove(warehouse);
            }
        }

        /// <summary>
        /// Warehouses and clients that are switched off by the user are skipped. The comparer is
        /// pointed at this warehouse so its pull mode drives the sort.
        /// </summary>
        private void DistributeProducts(Warehouse warehouse)
        {
            if (!warehouse.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
            {
                return;
            }
            _comparer.warehouse = warehouse;
            ConnectivityNetwork roadNetwork = ConnectivityNetworks.Road;
            _productToRequests.Clear();
            _warehouseAmount.Clear();
            List<IWarehouseClient> clients = warehouse.GetClients(Warehouse.Operation.PULL, null);
            foreach (IWarehouseClient client in clients)
            {
                if (!client.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                {
                    continue;
                }
                // A client without a road path to the warehouse is skipped this pass; if no path
                // entry exists yet, AddPath is called first.
                if (!client.transport.HasPath(warehouse.logistics, (NetworkManager)roadNetwork))
                {
                    if (client.transport.ContainsPath(warehouse.logistics, roadNetwork))
                    {
                        continue;
                    }
                    client.transport.AddPath(warehouse.logistics, roadNetwork);
                }
                else
                {
                    bool isShop = client.building.HasTag(shopTag);
                    using (List<Product>.Enumerator productEnumerator = client.GetNeededProducts().GetEnumerator())
                    {
                        while (productEnumerator.MoveNext())
                        {
                            Product product = productEnumerator.Current;
                            // Products whose pull is disabled or transport-blocked, or that the
                            // client needs none of, make no request.
                            if (!warehouse.AcceptsPull(client.building, product.definition, Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY) || client.CountNeededAmount(product) <= 0)
                            {
                                continue;
                            }
                            int warehouseStock;
                            if (!_warehouseAmount.TryGetValue(product.definition, out warehouseStock))
                            {
                                warehouseStock = warehouse.storage.Count(product.definition);
                                _warehouseAmount[product.definition] = warehouseStock;
                            }
                            // Products the warehouse has none of make no request, so the request
                            // list stays empty for them.
                            if (warehouseStock <= 0)
                            {
                                continue;
                            }
                            int clientStock = client.building.storage.Count(product.definition, false, false);
                            List<ProductRequest> requests;
                            if (!_productToRequests.TryGetValue(product.definition, out requests))
                            {
                                requests = ListPool<ProductRequest>.Get();
                                _productToRequests[product.definition] = requests;
                            }
                            // A client whose timestamp is missing from _clientTimestamp makes this
                            // lookup throw.
                            requests.Add(new ProductRequest(client, clientStock, _clientTimestamp[client], isShop));
                        }
                    }
                }
            }
            ListPool<IWarehouseClient>.Return(clients);
            using (Dictionary<ProductDefinition, List<ProductRequest>>.Enumerator requestListEnumerator = _productToRequests.GetEnumerator())
            {
                while (requestListEnumerator.MoveNext())
                {
                    KeyValuePair<ProductDefinition, List<ProductRequest>> entry = requestListEnumerator.Current;
                    ProductDefinition definition = entry.Key;
                    List<ProductRequest> requests = entry.Value;
                    requests.Sort(_comparer);
                    // In SHOPS_PLUS or USERS_PLUS, once a favoured request is served, the first
                    // non-favoured one ends the loop. Because the sort puts favoured clients
                    // first, non-favoured clients get stock only when no favoured client asked for
                    // the product.
                    bool favouredServed = false;
                    foreach (ProductRequest request in requests)
                    {
                        if (warehouse.awhPullMode == Warehouse.AwhPullMode.SHOPS_PLUS && request.isShop || warehouse.awhPullMode == Warehouse.AwhPullMode.USERS_PLUS && !request.isShop)
                        {
                            favouredServed = true;                           
                        }
                        else if (favouredServed)
                        {
                            break;
                        }
                        // Each request gets at most one unit per pass, and the client's timestamp
                        // moves to the current counter so it falls behind clients served earlier.
                        request.client.AcquireProduct(warehouse, definition, 1);
                        _clientTimestamp[request.client] = _distributionTimestamp;
                        // Example: stock 2 with three requests serves the first, leaves 1, serves
                        // the second, reaches 0 and stops.
                        int stockLeft = _warehouseAmount[definition] - 1;
                        if (stockLeft <= 0)
                        {
                            break;
                        }
                        _warehouseAmount[definition] = stockLeft;
                    }
                    ListPool<ProductRequest>.Return(requests);
                }
            }
        }

        private void Awake()
        {
            _warehouseUpdater = new FlexibleIntervalUpdater<Warehouse>(_udpateInterval, _warehouses, DistributeProducts);
        }

        private void Update()
        {
            // The distribution counter is bumped on each frame where UpdateElements returns false.
            if (!_warehouseUpdater.UpdateElements())
            {
                _distributionTimestamp += 1uL;
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            BuildingManager instance = BuildingManager.instance;
            instance.OnBuildingRegistered += OnBuildingRegistered;
            instance.OnBuildingDestroyed += OnBuildingDestroyed;
            // For loaded savegames, the demo or an active tutorial, existing buildings are
            // registered here, since their registration events came before the subscription above.
            if (isLoadedFromSavegame || GameVersion.Get().demo || TutorialManager.instance.isTutorialActive)
            {
                foreach (Building building in BuildingManager.instance.buildingsList)
                {
                    OnBuildingRegistered(building);
                }
            }
        }
    }

}
