using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata { 
/// <summary>
/// Stack based, so the most recently returned object is handed out first. All stack access is
/// serialised on lockObject.
/// </summary>
public class ObjectPool<T>
{
    private readonly Stack<T> pool;
    private Constructor constructor;
    private OnReturn onReturn;
    private OnGet onGet;
    public delegate T Constructor();
    public delegate void OnGet(T obj, bool newObject);
    public delegate void OnReturn(T obj);

    private object lockObject = new object();
    /// <summary>
    /// Creates a new pool for type T, with a constructor, OnReturn and OnGet function which allow you
    /// to build cleaning and creation functionality for the pools objects.
    /// </summary>
    /// <param name="constructor"></param>
    /// <param name="onReturn"></param>
    /// <param name="onGet"></param>
    public ObjectPool(Constructor constructor, OnReturn onReturn = null, OnGet onGet = null)
    {
        this.constructor = constructor;
        this.onReturn = onReturn;
        this.onGet = onGet;
        pool = new Stack<T>();
    }

    /// <summary>
    /// Get an object from the pool, if there is no object left in the pool, a new one will be created.
    /// </summary>
    /// <returns></returns>
    public T Get()
    {
        T obj;
        lock (lockObject)
        {
            // An empty stack falls back to the constructor, so Get never waits for a Return.
            var newObject = pool.Count <= 0;
            if (newObject)
            {
                obj = constructor();
            }
            else
            {
                obj = pool.Pop();
            }

            // onGet runs inside the lock. A callback that uses the same pool on this thread still
            // works, because lock is reentrant.
            onGet?.Invoke(obj, newObject);
        }

        return obj;
    }

    /// <summary>
    /// Returns all objects of a list back to the pool. 
    /// </summary>
    /// <param name="lst"></param>
    public void Return(List<T> lst)
    {
        for (int i = 0; i < lst.Count; i++)
        {
            Return(lst[i]);
        }
    }
    
    /// <summary>
    /// Returns an object to the pool.
    /// </summary>
    /// <param name="obj"></param>
    public void Return(T obj)
    {
        // Null is dropped here so the stack never holds null for Get to hand out.
        if (obj == null)
        {
            Debug.LogError("Tried to return null object into an object pool!");
            return;
        }
        lock (lockObject)
        {
            // Nothing checks for duplicates. Returning an object twice lets two later Gets share
            // it.
            pool.Push(obj);
            // onReturn runs under the lock, so no Get can take the object before it has been
            // reset.
            onReturn?.Invoke(obj);
        }
    }

    /// <summary>
    /// Pushes a specified amount of objects into the stack.
    /// Prevents recreating objects during gameplay.
    /// </summary>
    /// <param name="amount"></param>
    public void Prewarm(int amount = 100)
    {
        lock (lockObject)
        {
            for (int i = 0; i < amount; i++)
            {
                // Prewarmed objects skip onReturn, and onGet later reports them with newObject
                // false.
                pool.Push(constructor());
            }
        }
    }


    }
}
