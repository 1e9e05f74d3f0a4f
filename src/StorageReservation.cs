/*
 * Models reservations of product amounts against storages. StorageReservation is the pooled
 * entity, and StorageReservationHandle is a struct that holds the entity id, finds the entity
 * through the pool and forwards property reads to it. StorageReservationManager builds entities
 * and handles, and calls Release and then Clear when an entity goes back to the pool.
 * StorageReservationCache keeps a set of handles plus running totals per product and type, and
 * rebuilds those totals from the saved handles after a load. The remaining dictionary and set
 * classes save product-keyed data by product name and read it back through GameData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class StorageReservation
    {
        [SavegameSerialized]
        public StorageReservationType type;
        [SavegameSerialized]
        public IProductStorage storage;
        [SavegameSerialized]
        public ProductDefinition definition;
        [SavegameSerialized]
        public int amount;
        [SavegameSerialized]
        public bool wasHandled;
        [SavegameSerialized]
        public IActor reserver;

        /// <summary>
        /// Valid only while not yet handled, still attached to a storage, and still listed by that
        /// storage under the handle the pool gives for this entity.
        /// </summary>
        public bool isValid
        {
            get
            {
                return !this.wasHandled &&
                       this.storage != null && 
                       this.storage.HasReservation(ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle(this));
            }
        }

        /// <summary>
        /// Initialize subscribes the storage's ReleaseReservation here; Clear drops all
        /// subscribers.
        /// </summary>
        public event Action<StorageReservationHandle> onReleased;

        /// <summary>
        /// Puts the entity back into a reusable state; type is left unchanged. PoolOnReturn calls
        /// this after Release.
        /// </summary>
        public void Clear()
        {
            this.wasHandled = false;
            this.amount = 0;
            this.reserver = null;
            this.storage = null;
            this.definition = null;
            this.onReleased = null;
        }

        public void Initialize(
            int amount, 
            ProductDefinition product, 
            IProductStorage productStorage, 
            StorageReservationType type, 
            IActor reserver)
        {
            // Logs when an entity that still holds a storage and was never handled is set up again
            // with a positive amount; setup continues regardless.
            if (!this.wasHandled && this.storage != null && amount > 0)
            {
                Debug.LogError("Reusing unhandled reservation");
            }

            this.wasHandled = false;
            this.amount = amount;
            this.reserver = reserver;
            this.type = type;
            this.storage = productStorage;
            this.definition = product;
            // Uses +=, so every Initialize adds one subscriber; the Clear run by the pool on
            // return empties the event between uses.
            this.onReleased += productStorage.ReleaseReservation;
        }

        public void Release()
        {
            // Running this a second time has no effect, since wasHandled is already set; a
            // reservation with no storage is skipped as well.
            if (this.wasHandled || this.storage == null) return;

            StorageReservationHandle handle = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle(this);
            
            this.onReleased?.Invoke(handle);

            // Set only after the subscribers have run, so wasHandled still reads false inside
            // their callbacks.
            this.wasHandled = true;
        }

        /// <summary>
        /// onReleased has no SavegameSerialized attribute, so this adds the storage's
        /// ReleaseReservation subscriber back after a load.
        /// </summary>
        public void AfterSavegameLoad()
        {
            // Entries that are already handled or detached are logged and left without a
            // subscriber.
            if (this.storage == null || this.wasHandled) 
            {
                Debug.LogError("Keeping released reservation outside pool");
                return;
            }

            this.onReleased += this.storage.ReleaseReservation;
        }

        public override string ToString()
        {
            return "STORAGE RESERVATION " + this.type + " - " + this.storage + " - " + this.definition + " - " + this.amount;
        }
    }

    [SavegameSpecialSerialized]
    public class StorageReservationCache
    {
        /// <summary>
        /// Holds one product's totals in an array indexed by StorageReservationType cast to int;
        /// there are only two slots, so only type values 0 and 1 fit.
        /// </summary>
        class ReservationAmount
        {
            private int[] _data;

            public ReservationAmount()
            {
                this._data = new int[2];
            }

            public int Get(StorageReservationType type)
            {
                return this._data[(int) type];
            }

            public void Add(StorageReservationType type, int value)
            {
                this._data[(int) type] += value;
            }
        }

        private HashSet<StorageReservationHandle> _reservations = new HashSet<StorageReservationHandle>();
        /// <summary>
        /// Keyed by ProductDefinition.instanceId.
        /// </summary>
        private Dictionary<int, ReservationAmount> _amounts = new Dictionary<int, ReservationAmount>();

        /// <summary>
        /// Only the handles are saved; _amounts is rebuilt from them in AfterSavegameLoad.
        /// </summary>
        [SavegameSerialized]
        private List<StorageReservationHandle> _serializedReservations = new List<StorageReservationHandle>();

        public StorageReservationCache()
        {
        }

        public void AddReservation(StorageReservationHandle reservation)
        {
            this._reservations.Add(reservation);
            // Adds the reservation's amount to its product's total for its type; for example,
            // adding 5 and 3 of the same product and type makes Count report 8.
            this._amounts.GetSafe(reservation.definition.instanceId).Add(reservation.type, reservation.amount);
        }

        public void RemoveReservation(StorageReservationHandle reservation)
        {
            this._reservations.Remove(reservation);
            // Subtracts the amount even when the handle was not in the set, because the result of
            // HashSet.Remove is not checked. Continuing the example, removing the 5 leaves 3.
            this._amounts.GetSafe(reservation.definition.instanceId).Add(reservation.type, -reservation.amount);
        }

        public bool ContainsReservation(StorageReservationHandle reservation)
        {
            return this._reservations.Contains(reservation);
        }

        /// <summary>
        /// With a product, returns that product's total; with null, sums the given type over all
        /// products.
        /// </summary>
        public int Count(StorageReservationType type, ProductDefinition product)
        {
            if (product != null)
            {
                return this._amounts.GetSafe(product.instanceId).Get(type);
            }

            int amount = 0;

            foreach (KeyValuePair<int, ReservationAmount> kvp in this._amounts)
            {
                amount += kvp.Value.Get(type);
            }

            return amount;
        }

        public void Clear(StorageReservationType type, ProductDefinition product = null)
        {
            // Matches are collected first and handed back to the pool in a second pass, so
            // _reservations is not being iterated while the pool returns run.
            List<StorageReservationHandle> triggered = ListPool<StorageReservationHandle>.Get();

            foreach (StorageReservationHandle reservation in this._reservations)
            {
                if (reservation.type != type)
                {
                    continue;
                }

                // A null product matches every product of the given type.
                if (product != null && reservation.definition != product)
                {
                    continue;
                }

                triggered.Add(reservation);
            }

            foreach (StorageReservationHandle reservation in triggered)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }

            ListPool<StorageReservationHandle>.Return(triggered);
        }

        public void OnSavegameSerialize()
        {
            // Copies the live set into the saved list just before serialization.
            this._serializedReservations.Clear();

            foreach (StorageReservationHandle r in this._reservations)
            {
                this._serializedReservations.Add(r);
            }
        }

        /// <summary>
        /// Rebuilds the set through AddReservation, which also adds the amounts back into _amounts.
        /// Handles loaded by id alone look up their entity through the pool on the first property
        /// read.
        /// </summary>
        public void AfterSavegameLoad()
        {
            this._reservations.Clear();
            foreach (StorageReservationHandle r in this._serializedReservations)
            {
                this.AddReservation(r);
            }
        }
    }

    [SavegameSpecialSerialized]
    public struct StorageReservationHandle : IEquatable<StorageReservationHandle>
    {
        /// <summary>
        /// A handle carrying the pool's INVALID_ID and no cached entity.
        /// </summary>
        public static StorageReservationHandle EMPTY = new StorageReservationHandle(SequentialPooledEntityManager<StorageReservationHandle, StorageReservation>.INVALID_ID);

        [SavegameSerialized]
        private ulong _id;
        /// <summary>
        /// Never serialized; filled on first access through _reservation.
        /// </summary>
        [NonSerialized]
        private StorageReservation _cache;

        public StorageReservationHandle(ulong id, StorageReservation entity)
        {
            this._id = id;
            this._cache = entity;
        }

        //Used by savegame
        public StorageReservationHandle(ulong id)
        {
            this._id = id;
            this._cache = null;
        }

        public ulong id
        {
            get
            {
                return this._id;
            }
        }
        /// <summary>
        /// Looks up the entity on first use. Because this is a struct, the cached value stays only
        /// on the copy that did the lookup.
        /// </summary>
        private StorageReservation _reservation
        {
            get
            {
                if (this._cache == null)
                {
                    this._cache = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetEntity(this);
                }
                return this._cache;
            }
        }

        public bool isValidHandle
        {
            get
            {
                // Reads false when no manager instance exists, thanks to the null-conditional
                // operator.
                return ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance?.HasEntity(this) == true;
            }
        }

        /// <summary>
        /// Subscriptions go straight to the underlying entity's event.
        /// </summary>
        public event Action<StorageReservationHandle> onReleased
        {
            add
            {
                this._reservation.onReleased += value;
            }
            remove
            {
                this._reservation.onReleased -= value;
            }
        }

        public StorageReservationType type
        {
            get
            {
                return this._reservation.type;
            }
        }

        public IProductStorage storage
        {
            get
            {
                return this._reservation.storage;
            }
        }

        public ProductDefinition definition
        {
            get
            {
                return this._reservation.definition;
            }
        }

        public int amount
        {
            get
            {
                return this._reservation.amount;
            }
        }

        public bool wasHandled
        {
            get
            {
                return this._reservation.wasHandled;
            }
            set
            {
                this._reservation.wasHandled = value;
            }
        }

        public IActor reserver
        {
            get
            {
                return this._reservation.reserver;
            }
        }

        public bool isValidReservation
        {
            get
            {
                // The same test as StorageReservation.isValid, but this handle is passed to
                // HasReservation directly.
                return this._reservation.wasHandled == false && this._reservation.storage != null && this._reservation.storage.HasReservation(this);
            }
        }

        public void Initialize(int amount, ProductDefinition product, IProductStorage productStorage, StorageReservationType type, IActor reserver)
        {
            this._reservation.Initialize(amount, product, productStorage, type, reserver);
        }

        public void Release()
        {
            this._reservation.Release();
        }

        /// <summary>
        /// Equality compares ids only; the cached entity is ignored.
        /// </summary>
        public bool Equals(StorageReservationHandle other)
        {
            return this._id == other.id;
        }

        public override int GetHashCode()
        {
            // Folds the id into an int, e.g. id int.MaxValue + 5 hashes the same as id 5, and
            // Equals then tells the two apart.
            return (int) (this._id % (ulong)int.MaxValue);
        }
    }

    [SavegameManagerObject(queue = 100)]
    public class StorageReservationManager : SequentialPooledEntityManager<StorageReservationHandle, StorageReservation>
    {
        protected override StorageReservationHandle CreateHandle(StorageReservation entity, ulong id)
        {
            // The new handle already carries its entity, so it needs no lookup later.
            return new StorageReservationHandle(id, entity);
        }

        protected override ulong GetEntityId(StorageReservationHandle handle)
        {
            return handle.id;
        }

        protected override StorageReservation PoolConstructor()
        {
            return new StorageReservation();
        }

        protected override void PoolOnReturn(StorageReservation entity)
        {
            // Release runs first so subscribers are notified while the fields are intact; Clear
            // then wipes the fields and the subscribers for reuse.
            entity.Release();
            entity.Clear();
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            // After the base load, each entity gets its storage subscriber back.
            foreach (KeyValuePair<ulong, StorageReservation> kvp in this._entities)
            {
                kvp.Value.AfterSavegameLoad();
            }
        }
    }

    public class MaxAcceptedDictionary : SavegameDictionary<int, int>
    {
        protected override void SerializeKeyValue(System.IO.BinaryWriter writer, KeyValuePair<int, int> kvp)
        {
            // The int key is looked up as a product instance id and written as that product's
            // name, followed by the value.
            writer.Write(ProductDefinition.GetByInstanceId(kvp.Key).name);
            writer.Write(kvp.Value);
        }

        protected override bool DeserializeKeyValue(System.IO.BinaryReader reader, out KeyValuePair<int, int> kvp)
        {
            bool found = GameData.instance.TryGetAsset(reader, out ProductDefinition product);
            // An unknown product still has its value read, which keeps the stream aligned; it gets
            // key 0 and returns false.
            kvp = new KeyValuePair<int, int>(found ? product.instanceId : 0, reader.ReadInt32());
            return found;
        }
    }

    public class ReservationsSavegameHashset : SavegameHashSet<StorageReservationHandle>
    {
        public override bool DeserializeElement(System.IO.BinaryReader reader, out StorageReservationHandle reservationHandle)
        {
            // Only the id is stored, and the entity is found lazily when first used.
            reservationHandle = new StorageReservationHandle(reader.ReadUInt64());
            return true;
        }

        public override void SerializeElement(System.IO.BinaryWriter writer, StorageReservationHandle element)
        {
            writer.Write(element.id);
        }
    }

    /// <summary>
    /// Per-product counters for pulls, puts and stored amount, held in one three-slot array that is
    /// saved as a whole.
    /// </summary>
    [Serializable]
    [SavegameSpecialSerialized]
    public class StorageData
    {
        /// <summary>
        /// Slot indices into _storeData.
        /// </summary>
        private const int PULL_INDEX = 0;
        private const int PUT_INDEX = 1;
        private const int STORE_INDEX = 2;

        public int[] data
        {
            get { return this._storeData; }
        }

        [SavegameSerialized]
        private int[] _storeData = new int[3]; //0 -> PULL  | 1 -> PUT  | 2 -> STORE
        
        public bool isEmpty
        {
            get
            {
                // Empty only when all three counters are zero.
                return this._storeData[PULL_INDEX] == 0 &&
                       this._storeData[PUT_INDEX] == 0 &&
                       this._storeData[STORE_INDEX] == 0;
            }
        }

        public int pulls
        {
            get
            {
                return this._storeData[PULL_INDEX];
            }
            set
            {
                this._storeData[PULL_INDEX] = value;
            }
        }

        public int puts
        {
            get
            {
                return this._storeData[PUT_INDEX];
            }
            set
            {
                this._storeData[PUT_INDEX] = value;
            }
        }

        public int storage
        {
            get
            {
                return this._storeData[STORE_INDEX];
            }
            set
            {
                this._storeData[STORE_INDEX] = value;
            }
        }
    }

    public class StorageSavegameDictionary : SavegameDictionary<int, StorageData>
    {
        protected override void SerializeKeyValue(System.IO.BinaryWriter writer, KeyValuePair<int, StorageData> kvp)
        {
            writer.Write(ProductDefinition.GetByInstanceId(kvp.Key).name);
            // Written in pull, put, store order, which matches the reads in DeserializeKeyValue.
            writer.Write(kvp.Value.data[0]);
            writer.Write(kvp.Value.data[1]);
            writer.Write(kvp.Value.data[2]);
        }

        protected override bool DeserializeKeyValue(System.IO.BinaryReader reader, out KeyValuePair<int, StorageData> kvp)
        {
            bool found = GameData.instance.TryGetAsset(reader, out ProductDefinition product);
            StorageData value = new StorageData();
            value.pulls = reader.ReadInt32();
            value.puts = reader.ReadInt32();
            value.storage = reader.ReadInt32();
            // As with MaxAcceptedDictionary, an unknown product gives key 0 and false after all
            // three ints have been consumed.
            kvp = new KeyValuePair<int, StorageData>(found ? product.instanceId : 0, value);
            return found;
        }
    }
}
