/*
 * Keeps a queue of ready-made instances of T so that callers can reuse objects instead of
 * allocating new ones. The constructor fills the queue up front, and Get dequeues from it, adding
 * a new batch whenever it is empty. Recycle runs the optional reset callback on an object before
 * putting it back in the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class Pool<T> where T : new()
    {
        private const int DEFAULT_CAPACITY = 16;

        private readonly Queue<T> _pool;
        private readonly Action<T> _recycle;

        public Pool(int initialCapacity = 0, Action<T> recycle = null)
        {
            // A zero or negative capacity falls back to DEFAULT_CAPACITY, so 16 objects are built
            // ahead of time.
            if (initialCapacity <= 0)
            {
                initialCapacity = DEFAULT_CAPACITY;
            }

            _pool = new Queue<T>(initialCapacity);
            Grow(initialCapacity);
            _recycle = recycle;
        }

        public T Get(int growCount = DEFAULT_CAPACITY)
        {
            if (_pool.Count == 0)
            {
                // If growCount is not positive, an empty pool logs an error and returns default(T)
                // instead of allocating more objects.
                if (growCount <= 0)
                {
                    Debug.LogErrorFormat("Empty pool {0}.", typeof(T));
                    return default(T);
                }

                Grow(growCount);
            }

            return _pool.Dequeue();
        }

        public void Recycle(T obj)
        {
            _recycle?.Invoke(obj);
            _pool.Enqueue(obj);
        }

        private void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _pool.Enqueue(new T());
            }
        }
    }
}
