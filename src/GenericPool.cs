/*
 * Keeps a FIFO queue of reusable components, created by a caller-supplied factory. When
 * `enabledInPool` is false, pooled objects are deactivated on Return and activated on Get.
 * Initialize must run before Get or Return, because it creates the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class GenericPool<T> where T : Component
    {
        protected Queue<T> pool;
        protected Func<T> createPoolObject;
        protected bool enabledInPool;

        public void Initialize(int amount, Func<T> createPoolObject, bool enabledInPool)
        {
            this.createPoolObject = createPoolObject;
            this.enabledInPool = enabledInPool;
            pool = new Queue<T>();
            for (int i = 0; i < amount; i++)
            {
                // Fills the queue up front with `amount` objects from the factory. Their active
                // state is whatever the factory gives them.
                PoolObject();
            }
        }

        public T Get()
        {
            // An empty pool grows by one factory object, so Get never fails for lack of stock.
            if (pool.Count == 0)
            {
                PoolObject();
            }
            T obj = pool.Dequeue();
            if (enabledInPool == false)
            {
                obj.gameObject.SetActive(true);
            }
            return obj;
        }

        public void Return(T obj)
        {
            if (enabledInPool == false)
            {
                obj.gameObject.SetActive(false);
            }
            // Nothing checks whether `obj` is already queued, so returning the same object twice
            // lets Get hand it out twice.
            pool.Enqueue(obj);
        }

        protected void PoolObject()
        {
            pool.Enqueue(createPoolObject());
        }
    }
}
