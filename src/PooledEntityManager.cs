/*
 * Provides a pooling base for entity managers. Entities come from an ObjectPool built from
 * subclass callbacks, and every entity handed out is tracked in a set that is copied into a
 * savegame list on serialize. When the world is ready, the pool is prewarmed based on the tracked
 * count. The sequential variant issues ids from a counter that is saved with the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable CS0618 // Type or member is obsolete

namespace ProjectAutomata
{
    public abstract class PooledEntityManager<T> : ManagerBehaviour<PooledEntityManager<T>>, IWorldReadyListener
    {
        private const float PREWARM_PERCENTAGE = 0.3f;

        public string entitiesGameObjectName;
        private ObjectPool<T> pool;

        [SavegameEntityList]
        protected List<T> _savegameEntities;

        public GameObject entitiesGameObject
        {
            get;
            private set;
        }
        /// <summary>
        /// Because this is a set, registering the same entity twice tracks it only once.
        /// </summary>
        public HashSet<T> _entities = new HashSet<T>();

        public T GetEntity()
        {
            // Awake must have created the pool before this call.
            var entity = this.pool.Get();
            this.RegisterEntity(entity);
            return entity;
        }

        public virtual void RegisterEntity(T entity)
        {
            this._entities.Add(entity);
        }

        public virtual void ReturnEntity(T entity)
        {
            this.pool.Return(entity);
            this._entities.Remove(entity);
        }

        protected abstract T PoolConstructor();

        protected abstract void PoolOnReturn(T entity);

        protected virtual void Awake()
        {
            this.pool = new ObjectPool<T>(this.PoolConstructor, this.PoolOnReturn);
            // With no name set, a T of type Car gives a child object named CarEntities.
            if (string.IsNullOrEmpty(this.entitiesGameObjectName)) this.entitiesGameObjectName = string.Format("{0}Entities", typeof(T).Name);
            this.entitiesGameObject = new GameObject(this.entitiesGameObjectName);
            // Passing false keeps the child's local transform values instead of its world
            // position.
            this.entitiesGameObject.transform.SetParent(transform, false);
        }

        public void OnSavegameSerialize()
        {
            // Copies the tracked entities into the saved list, so later changes to the set do not
            // alter it.
            _savegameEntities = new List<T>(_entities);
        }

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Example: 25 tracked entities prewarm (int)7.5 = 7, and fewer than 4 prewarm none.
            var prewarmAmount = (int)(_entities.Count * PREWARM_PERCENTAGE);
            Debug.Log($"{this} has {_entities.Count} entities, prewarming with {prewarmAmount}");
            this.pool.Prewarm(prewarmAmount);
        }

    }

    public abstract class SequentialPooledEntityManager<THandle, TEntity> : AdvancedPooledEntityManager<THandle, TEntity>, IWorldReadyListener
    {
        public static ulong INVALID_ID = ulong.MaxValue;

        [SavegameSerialized]
        protected ulong _idCounter = 0;

        protected override ulong CreateId(TEntity entity)
        {
            // Returns the current value and then increments it; ulong.MaxValue % ulong.MaxValue is
            // 0, so INVALID_ID is never issued.
            return this._idCounter++ % ulong.MaxValue;  //wrap around when reaching max value
        }
    }
}
