/*
 * Keeps a two-way registry between ulong ids and entities taken from an object pool, and gives
 * callers THandle values instead of the entities themselves. Awake builds the pool from the
 * subclass's PoolConstructor and PoolOnReturn, so it must run before any GetHandle call. GetHandle
 * takes an entity from the pool, gets its id from CreateId, registers it in both dictionaries and
 * wraps it in a handle. ReturnEntity resolves a handle's id, gives the entity back to the pool and
 * removes both entries. For savegames, the dictionary is flattened into two parallel lists and
 * rebuilt from them after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AdvancedPooledEntityManager<THandle, TEntity> : ManagerBehaviour<AdvancedPooledEntityManager<THandle, TEntity>>, IWorldReadyListener
    {
        protected abstract TEntity PoolConstructor();
        protected abstract ulong CreateId(TEntity entity);
        protected abstract ulong GetEntityId(THandle handle);
        protected abstract THandle CreateHandle(TEntity entity, ulong id);
        protected abstract void PoolOnReturn(TEntity entity);

        private const float PREWARM_PERCENTAGE = 0.3f;

        private ObjectPool<TEntity> pool;

        [SavegameSerialized]
        protected List<TEntity> _savegameEntities;

        [SavegameSerialized]
        protected List<ulong> _savegameIds;

        /// <summary>
        /// RegisterEntity, ReturnEntity and AfterSavegameLoad each update this dictionary and
        /// _inverseLookup together, so each id and its entity stay paired in both directions.
        /// </summary>
        public Dictionary<ulong, TEntity> _entities = new Dictionary<ulong, TEntity>();
        public Dictionary<TEntity, ulong> _inverseLookup = new Dictionary<TEntity, ulong>();

        public THandle GetHandle()
        {
            TEntity entity = pool.Get();
            return CreateHandle(entity, RegisterEntity(entity));
        }

        /// <summary>
        /// Returns a handle for an entity that is already registered, without taking a new one from
        /// the pool; an unregistered entity logs an error and yields default(THandle).
        /// </summary>
        public THandle GetHandle(TEntity entity)
        {
            ulong id = 0;
            if (_inverseLookup.TryGetValue(entity, out id))
            {
                return CreateHandle(entity, id);
            }
            UnityEngine.Debug.LogError("Trying to get handle for an entity that is not registered");
            return default(THandle);
        }

        public bool HasEntity(THandle handle)
        {
            return _entities.ContainsKey(GetEntityId(handle));
        }

        /// <summary>
        /// A missing id only logs an error, and the caller then gets default(TEntity), so call
        /// HasEntity first when a handle may be stale.
        /// </summary>
        public TEntity GetEntity(THandle handle)
        {
            TEntity ents;
            if (!_entities.TryGetValue(GetEntityId(handle), out ents))
            {
                UnityEngine.Debug.LogError(string.Format("Error trying to get a non-existant entity from {0}", this));
            }
            return ents;
        }

        public virtual void ReturnEntity(THandle handle)
        {
            TEntity entity;
            ulong id = GetEntityId(handle);

            // An id that is not registered, such as one that was already returned, is ignored, so
            // returning the same handle twice does nothing the second time.
            if (_entities.TryGetValue(id, out entity)) {
                pool.Return(entity);
                _entities.Remove(id);
                _inverseLookup.Remove(entity);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if CreateId yields an id already in use or if the entity is
        /// already registered, so ids must be unique among live entities.
        /// </summary>
        protected ulong RegisterEntity(TEntity entity)
        {
            ulong id = CreateId(entity);
            _entities.Add(id, entity);
            _inverseLookup.Add(entity, id);
            return id;
        }

        protected virtual void Awake()
        {
            pool = new ObjectPool<TEntity>(PoolConstructor, PoolOnReturn, null);
        }
        
        public void OnSavegameSerialize()
        {
            // Keys and Values of the same unchanged Dictionary enumerate in matching order, so
            // index i in both lists describes one entry.
            _savegameEntities = _entities.Values.ToList();
            _savegameIds = _entities.Keys.ToList();
        }

        public virtual void AfterSavegameLoad()
        {
            if (_savegameIds.Count != _savegameEntities.Count)
            {
                Debug.LogError(
                   "Savegame entities and ids have different lengths, something has gone wrong with saving/loading");
            }

            // Only complete pairs are restored: with 5 ids and 4 entities, n is 4 and the fifth id
            // is dropped.
            int n = Mathf.Min(_savegameIds.Count, _savegameEntities.Count);
            for (int i = 0; i < n; i++)
            {
                // Entries are added on top of whatever is already registered, so an id that is
                // already present throws.
                _entities.Add(_savegameIds[i], _savegameEntities[i]);
                _inverseLookup.Add(_savegameEntities[i], _savegameIds[i]);
            }

            // Empties the temporary save copies; the dictionaries now hold the restored entries.
            _savegameEntities.Clear();
            _savegameIds.Clear();
        }

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
        }
        
    }
}
