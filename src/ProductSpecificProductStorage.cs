/*
 * Holds products with a separate capacity for each product: every product may hold up to `slots`
 * units on its own. Entries are keyed by product instance id, and each keeps the stored amount
 * plus pending put and pull reservation totals. Reserve records a pending amount and issues a
 * handle from the pool manager. That pending amount counts against later reservations until the
 * handle is settled by the reservation overloads of Put or Pull, or dropped by ReleaseReservation.
 * Count reports what can still be taken, while FreeSpace also counts incoming reservations. After
 * loading, the pending totals are rebuilt from the saved reservation set.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    [SavegameEntityComponent]
    public class ProductSpecificProductStorage : MonoBehaviour, IProductStorage
    {
        /// <summary>
        /// Capacity applied to each product separately, not to the total across products.
        /// </summary>
        public int slots;

        [SavegameSerialized]
        private StorageSavegameDictionary _storage = new StorageSavegameDictionary();

        /// <summary>
        /// Per-product limits keyed by instance id; a null product uses the default key.
        /// </summary>
        [SavegameSerialized]
        private MaxAcceptedDictionary _maxAcceptedMap = new MaxAcceptedDictionary();

        /// <summary>
        /// Live reservation handles; the pending totals in each storage entry must match the sum of
        /// these, which AfterSavegameLoad restores.
        /// </summary>
        [SavegameSerialized]
        private ReservationsSavegameHashset _reservations = new ReservationsSavegameHashset();

        private IActorOwned _actorOwned;
        private ILogisticsUser _logistics;
        private IWarehouseClient _whClient;
        private Building _building;

        /// <summary>
        /// Resolves to the one-parameter Count overload, which for null sums stored minus pending
        /// pulls across all products.
        /// </summary>
        public int occupiedSlots => Count(null);
        /// <summary>
        /// Example: with slots 50, product A at 30 stored and 5 incoming, and product B at 10, this
        /// gives min(15, 40) = 15. An empty storage reports slots.
        /// </summary>
        public int freeSlots => FreeSpace(ignorePutReservations: false, ignorePullReservations: true);
        public bool isEmpty => _storage.Count == 0;

        public event StorageEvent onPull;
        public event StorageEvent onPut;
        public event ReservationEvent onReserved;
        public event ReservationEvent onReservationReleased;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMaxAccepted(ProductDefinition product)
        {
            return GetMaxAcceptedHelper(product?.instanceId ?? default);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetMaxAcceptedHelper(int productInstanceId)
        {
            // Products with no limit set report 0.
            return _maxAcceptedMap.GetSafe(productInstanceId, 0);
        }

        public void SetMaxAccepted(ProductDefinition product, int value)
        {
            // A negative value means the full capacity; anything above slots is clamped. With
            // slots 20, -1 becomes 20 and 30 becomes 20.
            if (value < 0) value = slots;
            _maxAcceptedMap[product?.instanceId ?? default] = Mathf.Min(value, slots);
        }

        public void ResetMaxAccepted()
        {
            _maxAcceptedMap.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
        {
            // With no product given, it returns the tightest free space among stored products,
            // stopping early at 0, and never more than slots.
            if (ReferenceEquals(definition, null))
            {
                var min = int.MaxValue;

                foreach (var item in _storage)
                {
                    var tmpFreeS = FreeSpaceHelper(item.Key, ignorePutReservations, ignorePullReservations);
                    min = Mathf.Min(min, tmpFreeS);
                    if (min == 0) return 0;
                }

                return Mathf.Min(min, slots);
            }

            return FreeSpaceHelper(definition.instanceId, ignorePutReservations, ignorePullReservations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int FreeSpaceHelper(int productInstanceId, bool ignorePutReservations = false, bool ignorePullReservations = true)
        {
            // By default this counts stored plus incoming puts and ignores pending pulls, so space
            // already promised to incoming reservations is not offered again.
            var count = CountHelper(productInstanceId, ignorePutReservations, ignorePullReservations);
            var freeS = slots - count;
            return Mathf.Max(0, freeS);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSlots(ProductDefinition definition = null)
        {
            return slots;
        }

        public bool CanTake(ProductDefinition definition, int amount)
        {
            // Compares against stored minus pending pulls, so units already reserved for pickup
            // are not offered.
            return Count(definition) >= amount;
        }

        // ReSharper disable Unity.PerformanceAnalysis
        public int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            // The defaults give the amount free to take: stored units minus pending pulls, with
            // incoming puts left out.
            if (definition == null)
            {
                var result = 0;

                foreach (var item in _storage)
                {
                    result += CountHelper(item.Key, ignorePutReservations, ignorePullReservations);
                }

                return result;
            }

            return CountHelper(definition.instanceId, ignorePutReservations, ignorePullReservations);
        }

        public int Count(ProductDefinition definition = null)
        {
            if (ReferenceEquals(definition, null))
                return Count(definition, ignorePutReservations: true, ignorePullReservations: false);

            // Same result as the general overload's defaults, read straight from the entry.
            if (_storage.TryGetValue(definition.instanceId, out var entry))
                return entry.storage - entry.pulls;

            return 0;
        }

        private int CountHelper(int productInstanceId, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            if (_storage.TryGetValue(productInstanceId, out var entry))
            {
                var result = entry.storage;
                if (!ignorePutReservations) result += entry.puts;
                if (!ignorePullReservations) result -= entry.pulls;
                return result;
            }

            return 0;
        }

        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual int Put(ProductDefinition definition, int amount, IActor putter = null)
        {
            // Direct puts ignore reservations and are capped only by the product's capacity. With
            // slots 10 and 7 stored, putting 5 adds 3 and returns 3.
            var existing = _storage.GetSafe(definition.instanceId, null);

            var freeSpace = slots - existing.storage;
            var actuallyPut = Mathf.Min(freeSpace, amount);

            existing.storage += actuallyPut;

            if (existing.storage > slots)
                Debug.LogError($"Storage overflow found in {this}");

            onPut?.Invoke(definition, amount, putter);

            return actuallyPut;
        }

        public virtual int Put(StorageReservationHandle reservation)
        {
            // Only reservations still held by this storage are settled; others add nothing and
            // return 0.
            if (!_reservations.Remove(reservation)) return 0;

            if (!_storage.TryGetValue(reservation.definition.instanceId, out var existing))
            {
                Debug.Log("Releasing reservation for a missing product");
                existing = new StorageData();
                _storage.Add(reservation.definition.instanceId, existing);
            }

            var freeSpace = slots - existing.storage;
            var actuallyPut = Mathf.Min(freeSpace, reservation.amount);

            existing.storage += actuallyPut;

            if (existing.storage > slots)
                Debug.LogError($"Storage overflow found in {this}");

            onPut?.Invoke(reservation.definition, reservation.amount, reservation.reserver);

            // The pending put total drops by the full reserved amount, even if less fitted, and is
            // clamped at 0 if it would go negative.
            existing.puts -= reservation.amount;
            
            if (existing.puts < 0)
            {
                Debug.LogError($"Put reservations underflow found in {this}");
                existing.puts = 0;
            }

            // The handle is detached from ReleaseReservation before it goes back to the pool.
            reservation.onReleased -= ReleaseReservation;
            ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            onReservationReleased?.Invoke(reservation);

            return actuallyPut;
        }

        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual int Pull(ProductDefinition definition, int amount, IActor puller = null)
        {
            if (_storage.TryGetValue(definition.instanceId, out var existing))
            {
                // The amount is clamped to between 0 and what is stored; a direct pull leaves
                // pending pull reservations unchanged.
                var actuallyPulled = Mathf.Max(0, Mathf.Min(existing.storage, amount));
                existing.storage -= actuallyPulled;

                // Entries that report empty are dropped from the dictionary.
                if (existing.isEmpty)
                {
                    _storage.Remove(definition.instanceId);
                }
                
                onPull?.Invoke(definition, amount, puller);

                return actuallyPulled;
            }

            return 0;
        }

        public virtual int Pull(StorageReservationHandle reservation)
        {
            // Settling removes the handle from the set first; a handle not held here yields 0.
            if (!_reservations.Remove(reservation)) return 0;

            if (!_storage.TryGetValue(reservation.definition.instanceId, out var existing))
            {
                Debug.Log("Releasing reservation for a missing product");
                existing = new StorageData();
                _storage.Add(reservation.definition.instanceId, existing);
            }

            var actuallyPulled = Mathf.Max(0, Mathf.Min(existing.storage, reservation.amount));
            existing.storage -= actuallyPulled;
            // Clears the whole reserved amount from the pending pulls, even if less was stored,
            // and clamps at 0.
            existing.pulls -= reservation.amount;

            if (existing.pulls < 0)
            {
                Debug.LogError($"Pull reservations underflow found in {this}");
                existing.pulls = 0;
            }

            if (existing.isEmpty)
            {
                _storage.Remove(reservation.definition.instanceId);
            }

            onPull?.Invoke(reservation.definition, reservation.amount, reservation.reserver);

            reservation.onReleased -= ReleaseReservation;
            ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            onReservationReleased?.Invoke(reservation);

            return actuallyPulled;
        }

        public void Clear(ProductDefinition product = null)
        {
            if (product == null)
            {
                // Zeroes all stock first, then drops every pull reservation, since nothing is left
                // to satisfy them.
                foreach (var item in _storage)
                    item.Value.storage = 0;

                ReleaseReservations(StorageReservationType.PULL);

                // Keys are gathered first and removed afterwards, because the dictionary cannot
                // change while it is being enumerated.
                var toRemove = ListPool<int>.Get();
                foreach (var item in _storage)
                {
                    var data = item.Value;
                    if (data.isEmpty)
                    {
                        toRemove.Add(item.Key);
                    }
                }

                foreach (var item in toRemove)
                {
                    _storage.Remove(item);
                }

                ListPool<int>.Return(toRemove);
            }
            else
            {
                // The single-product path zeroes that product and returns only its pull
                // reservations to the pool.
                var data = _storage.GetSafe(product.instanceId, null);
                data.storage = 0;

                var toRemove = ListPool<StorageReservationHandle>.Get();
                foreach (var reservation in _reservations)
                {
                    if (reservation.definition == product && reservation.type == StorageReservationType.PULL)
                    {
                        toRemove.Add(reservation);
                    }
                }

                for (var i = 0; i < toRemove.Count; i++)
                {
                    ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(toRemove[i]);
                }

                ListPool<StorageReservationHandle>.Return(toRemove);

                if (data.isEmpty)
                {
                    _storage.Remove(product.instanceId);
                }
            }
        }

        public virtual bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            reservation = StorageReservationHandle.EMPTY;
            // Reservations beyond what CanReserve allows are refused, and the handle stays EMPTY.
            if (!CanReserve(product, amount, type, actor)) return false;

            reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
            reservation.Initialize(amount, product, this, type, actor);

            _reservations.Add(reservation);

            var entry = _storage.GetSafe(product.instanceId, null);
            // The pending counter selected by the reservation type grows by the reserved amount.
            entry.data[(int)type] += amount;

            onReserved?.Invoke(reservation);
            return true;
        }

        public bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
        {
            var entry = _storage.GetSafe(product.instanceId, null);

            switch (type)
            {
                case StorageReservationType.PULL:
                    // Example: with 6 stored and 4 already reserved for pickup, at most 2 more can
                    // be reserved.
                    return (entry.storage - entry.pulls) >= amount;
                case StorageReservationType.PUT:
                    // Example: with slots 10, 6 stored and 2 incoming, at most 2 more can be
                    // reserved. Any other type throws ArgumentOutOfRangeException.
                    return (slots - (entry.storage + entry.puts)) >= amount;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public virtual void ReleaseReservations(StorageReservationType type)
        {
            var list = ListPool<StorageReservationHandle>.Get();
            // Matching reservations are copied to a separate list before each is handed back to
            // the pool manager.
            list = _reservations.Where(sr => sr.type == type).ToList();

            for (var i = 0; i < list.Count; i++)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(list[i]);
            }

            ListPool<StorageReservationHandle>.Return(list);
        }

        public virtual void ReleaseReservation(StorageReservationHandle reservation)
        {
            // The handle is removed from the set before the validity checks, so an invalid or
            // already handled one is still dropped from this storage.
            if (!_reservations.Remove(reservation))
            {
                Debug.LogError($"Tried to release a wrong reservation: {reservation} at {this}");
                return;
            }

            if (!reservation.isValidHandle || reservation.wasHandled)
            {
                Debug.LogError($"Trying to release a handled reservation: {reservation}");
                return;
            }

            var entry = _storage.GetSafe(reservation.definition.instanceId, null);
            var reservedAmount = entry.data[(int)reservation.type];

            if (reservedAmount < reservation.amount)
                Debug.LogError($"Trying to release more than we have reserved in {this}, reservation: {reservation}");

            // The pending counter is reduced but never below 0; releasing more than was reserved
            // logs an error.
            entry.data[(int)reservation.type] = Mathf.Max(0, reservedAmount - reservation.amount);

            if (entry.isEmpty)
                _storage.Remove(reservation.definition.instanceId);
            
            // Marking the handle handled makes a second release attempt fail the check above.
            reservation.wasHandled = true;
            onReservationReleased?.Invoke(reservation);
        }

        public virtual bool HasReservation(StorageReservationHandle storageReservation)
        {
            return _reservations.Contains(storageReservation);
        }

        public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
        {
            foreach (var item in _storage)
            {
                // Only products with stored units are listed; pending puts alone do not count. The
                // list is appended to, not cleared.
                if (item.Value.storage > 0)
                {
                    lst.Add(ProductDefinition.GetByInstanceId(item.Key));
                }
            }

            return lst;
        }

        public IEnumerator<Product> GetEnumerator()
        {
            foreach (var pair in _storage)
            {
                if (pair.Value.storage > 0)
                {
                    // Yields the stored amount without subtracting pending pulls.
                    yield return Product.Create(ProductDefinition.GetByInstanceId(pair.Key), pair.Value.storage);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Awake()
        {
            _actorOwned = GetComponent<IActorOwned>();
            _logistics = GetComponent<ILogisticsUser>();
            _whClient = GetComponent<IWarehouseClient>();
            _building = GetComponent<Building>();
        }

        public virtual void AfterSavegameLoad()
        {
            // Remove invalid reservations
            if (_reservations.RemoveWhere(res => !res.isValidHandle) > 0)
                Debug.LogError($"Removing invalid reservations from {this}");

            foreach (var item in _storage)
            {
                // Stock loaded above capacity is clamped to slots.
                if (item.Value.storage > slots)
                {
                    Debug.LogError($"Storage overlow found in {this}");
                    item.Value.storage = slots;
                }
                    
                // Pending totals are zeroed here so the loop below can rebuild them from the
                // surviving reservations alone.
                item.Value.pulls = 0;
                item.Value.puts = 0;
            }

            // compute current pulls and puts, according to the restored reservations
            foreach (var item in _reservations)
            {
                var entry = _storage.GetSafe(item.definition.instanceId, null);
                entry.data[(int)item.type] += item.amount;
            }
        }
    }
}
