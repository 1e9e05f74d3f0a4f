using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Periodically hands out one unit per request from each enabled warehouse to its pull clients.
    /// A per-client timestamp records the last time each client was served.
    /// </summary>
    [SavegameManagerObject]
    public class WarehouseDistributionSystem : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// One client's need for one product in a single distribution pass. storedAmount is what
        /// the client already holds.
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

        /// <summary>
        /// Sorts requests so the first entry is served first. Order is: pull mode preference, then
        /// clients still missing products, then lower stored amount, then least recently served.
        /// </summary>
        private class RequestComparer : IComparer<ProductRequest>
        {
            public Warehouse warehouse;

            public int Compare(ProductRequest request, ProductRequest otherRequest)
            {
                int num = warehouse.ClientPullComparison(request.client, otherRequest.client);
                if (num != 0)
                {
                    return num;
                }
                bool hasAllNeededProducts = request.client.hasAllNeededProducts;
                bool hasAllNeededProducts2 = otherRequest.client.hasAllNeededProducts;
                if (hasAllNeededProducts && !hasAllNeededProducts2)
                {
                    return 1;
                }
                if (!hasAllNeededProducts && hasAllNeededProducts2)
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

        /// <summary>
        /// Passed to the updater in Awake, so changing it later has no effect.
        /// </summary>
        [SerializeField]
        private float _udpateInterval = 0.1f;

        private List<Warehouse> _warehouses = new List<Warehouse>();

        private Dictionary<ProductDefinition, List<ProductRequest>> _productToRequests = new Dictionary<ProductDefinition, List<ProductRequest>>();

        [SavegameSerialized]
        private ClientTimestamps _clientTimestamp = new ClientTimestamps();

        private Dictionary<ProductDefinition, int> _warehouseAmount = new Dictionary<ProductDefinition, int>();

        [SavegameSerialized]
        private ulong _distributionTimestamp;

        private RequestComparer _comparer = new RequestComparer();

        private float _lastUpdateStart;

        private FlexibleIntervalUpdater<Warehouse> _warehouseUpdater;

        /// <summary>
        /// A client building is never also added as a warehouse, because it returns early. A client
        /// that already has a timestamp (after a load) falls through to the warehouse check.
        /// </summary>
        private void OnBuildingRegistered(Building building)
        {
            IWarehouseClient component = building.GetComponent<IWarehouseClient>();
            // New clients start at timestamp 0, so they count as served longest ago.
            if (component != null && !_clientTimestamp.ContainsKey(component))
            {
                _clientTimestamp[component] = 0uL;
                return;
            }
            Warehouse component2 = building.GetComponent<Warehouse>();
            if (component2)
            {
                _warehouses.Add(component2);
            }
        }

        private void OnBuildingDestroyed(Building building)
        {
            IWarehouseClient component = building.GetComponent<IWarehouseClient>();
            if (component != null)
            {
                _clientTimestamp.Remove(component);
                return;
            }
            Warehouse component2 = building.GetComponent<Warehouse>();
            if (component2)
            {
                _warehouses.Remove(component2);
            }
        }

        /// <summary>
        /// For each needed product, builds the requests from reachable enabled clients, sorts them,
        /// and gives one unit per request until the warehouse's counted stock runs out.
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
            List<IWarehouseClient> list = warehouse.GetClients(Warehouse.Operation.PULL, null);
            foreach (IWarehouseClient current in list)
            {
                if (!current.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                {
                    continue;
                }
                // An unreachable client gets a path added once and is skipped for this pass. A
                // path that is pending but not usable yet is left alone.
                if (!current.transport.HasPath(warehouse.logistics, (NetworkManager)roadNetwork))
                {
                    if (current.transport.ContainsPath(warehouse.logistics, roadNetwork))
                    {
                        continue;
                    }
                    current.transport.AddPath(warehouse.logistics, roadNetwork);
                }
                else
                {
                    bool flag = current.building.HasTag(shopTag);
                    using (List<Product>.Enumerator enumerator2 = current.GetNeededProducts().GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            Product current2 = enumerator2.Current;
                            if (!warehouse.AcceptsPull(current.building, current2.definition, Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY) || current.CountNeededAmount(current2) <= 0)
                            {
                                continue;
                            }
                            int num;
                            // The warehouse stock is counted once per product for each pass, and
                            // then decremented locally as units are handed out.
                            if (!_warehouseAmount.TryGetValue(current2.definition, out num))
                            {
                                num = warehouse.storage.Count(current2.definition);
                                _warehouseAmount[current2.definition] = num;
                            }
                            if (num <= 0)
                            {
                                continue;
                            }
                            int num2 = current.building.storage.Count(current2.definition, false, false);
                            List<ProductRequest> list2;
                            if (!_productToRequests.TryGetValue(current2.definition, out list2))
                            {
                                list2 = ListPool<ProductRequest>.Get();
                                _productToRequests[current2.definition] = list2;
                            }
                            // The client's saved timestamp is read with the indexer. A client that
                            // was never registered with this system would throw here.
                            list2.Add(new ProductRequest(current, num2, _clientTimestamp[current], flag));
                        }
                    }
                }
            }
            ListPool<IWarehouseClient>.Return(list);
            using (Dictionary<ProductDefinition, List<ProductRequest>>.Enumerator enumerator3 = _productToRequests.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    KeyValuePair<ProductDefinition, List<ProductRequest>> current3 = enumerator3.Current;
                    ProductDefinition key = current3.Key;
                    List<ProductRequest> value = current3.Value;
                    value.Sort(_comparer);
                    // In SHOPS_PLUS or USERS_PLUS, favoured requests sort first. Once one of them
                    // has been served, the first unfavoured request ends the loop, so others get
                    // nothing while favoured clients are waiting.
                    bool flag2 = false;
                    foreach (ProductRequest current4 in value)
                    {
                        if (warehouse.awhPullMode == Warehouse.AwhPullMode.SHOPS_PLUS && current4.isShop || warehouse.awhPullMode == Warehouse.AwhPullMode.USERS_PLUS && !current4.isShop)
                        {
                            flag2 = true;                           
                        }
                        else if (flag2)
                        {
                            break;
                        }
                        current4.client.AcquireProduct(warehouse, key, 1);
                        _clientTimestamp[current4.client] = _distributionTimestamp;
                        // For example, a stock of 3 serves the first three requests, and the loop
                        // stops when the count reaches 0.
                        int num3 = _warehouseAmount[key] - 1;
                        if (num3 <= 0)
                        {
                            break;
                        }
                        _warehouseAmount[key] = num3;
                    }
                    ListPool<ProductRequest>.Return(value);
                }
            }
        }

        private void Awake()
        {
            _warehouseUpdater = new FlexibleIntervalUpdater<Warehouse>(_udpateInterval, _warehouses, DistributeProducts);
        }

        /// <summary>
        /// The pass counter increases only when UpdateElements returns false. Every timestamp
        /// written within one pass therefore shares the same value.
        /// </summary>
        private void Update()
        {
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
            // Buildings that already exist are registered here only in these cases. In other cases
            // registration happens through the event.
            if (isLoadedFromSavegame || GameVersion.Get().demo || TutorialManager.instance.isTutorialActive)
            {
                foreach (Building current in BuildingManager.instance.buildingsList)
                {
                    OnBuildingRegistered(current);
                }
            }
        }
    }

}
