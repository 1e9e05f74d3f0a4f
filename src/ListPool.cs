/*
 * Pools of reusable collections so callers can borrow a List, Queue, HashSet, Dictionary or plain
 * object instead of allocating one. Each static class holds one ObjectPool per closed generic type
 * and passes it a factory plus, for the collections, a Clear callback that ObjectPool runs when an
 * object is returned. Get hands back a pooled instance or builds a new one, Return puts it back,
 * and GetIfNull fills an empty reference. Callers must not keep using a collection after returning
 * it, since it is cleared and may be handed out again.
 */
using System.Collections.Generic;

namespace ProjectAutomata { 
public static class ListPool<T>
{
    /// <summary>
    /// Static per T, so List&lt;int&gt; and List&lt;string&gt; draw from separate pools; locking is
    /// done inside ObjectPool.
    /// </summary>
    private static ObjectPool<List<T>> pool = new ObjectPool<List<T>>(
        () => new List<T>(), lst => lst.Clear());

    /// <summary>
    /// Borrows a list and copies the array into it in order; a null array throws on Length.
    /// </summary>
    public static List<T> Get(T[] content)
    {
        var lst = Get();
        for (int i = 0; i < content.Length; i++)
        {
            lst.Add(content[i]);
        }

        return lst;
    }
    
    public static List<T> Get(List<T> content)
    {
        var lst = Get();
        for (int i = 0; i < content.Count; i++)
        {
            lst.Add(content[i]);
        }

        return lst;
    }
    /// <summary>
    /// Same copy, driven by the count field and indexer of ReadOnlyList.
    /// </summary>
    public static List<T> Get(ReadOnlyList<T> content)
    {
        var lst = Get();
        for (int i = 0; i < content.count; i++)
        {
            lst.Add(content[i]);
        }

        return lst;
    }
    
    public static List<T> Get()
    {
        return pool.Get();
    }
    
    public static void Return(List<T> obj)
    {
        pool.Return(obj);
    }

    /// <summary>
    /// Only assigns when the reference is null, so lazily created fields get a pooled list on first
    /// use and keep an existing one afterwards.
    /// </summary>
    public static void GetIfNull(ref List<T> lst)
    {
        if (object.ReferenceEquals(lst, null))
        {
            lst = Get();
        }
    }

    /// <summary>
    /// Walks the sequence once, so a lazy or one-shot enumerable is read exactly one time.
    /// </summary>
    public static List<T> ToPooledList(IEnumerable<T> enumerable)
    {
        var lst = Get();
        foreach (var e in enumerable)
        {
            lst.Add(e);
        }

        return lst;
    }
}

public static class QueuePool<T>
{
    private static ObjectPool<Queue<T>> pool = new ObjectPool<Queue<T>>(
        () => new Queue<T>(), lst => lst.Clear());

    public static Queue<T> Get()
    {
        return pool.Get();
    }
    
    public static void Return(Queue<T> obj)
    {
        pool.Return(obj);
    }

    public static void GetIfNull(ref Queue<T> queue)
    {
        if (object.ReferenceEquals(queue, null))
        {
            queue = Get();
        }
    }
}

public static class HashSetPool<T>
{
    private static ObjectPool<HashSet<T>> pool = new ObjectPool<HashSet<T>>(
        () => new HashSet<T>(), lst => lst.Clear());

    public static HashSet<T> Get()
    {
        return pool.Get();
    }
    
    public static void Return(HashSet<T> obj)
    {
        pool.Return(obj);
    }

    public static void GetIfNull(ref HashSet<T> set)
    {
        if (object.ReferenceEquals(set, null))
        {
            set = Get();
        }
    }
}
public static class DictionaryPool<TKey, TValue>
{
    private static ObjectPool<Dictionary<TKey, TValue>> pool = new ObjectPool<Dictionary<TKey, TValue>>(
        () => new Dictionary<TKey, TValue>(), dict => dict.Clear());

    public static Dictionary<TKey, TValue> Get()
    {
        return pool.Get();
    }
    
    public static void Return(Dictionary<TKey, TValue> obj)
    {
        pool.Return(obj);
    }

    public static void GetIfNull(ref Dictionary<TKey, TValue> dict)
    {
        if (object.ReferenceEquals(dict, null))
        {
            dict = Get();
        }
    }
}

public static class SimpleObjectPool<T> where T : new()
{
    /// <summary>
    /// No return callback here, so returned objects keep whatever state they had when handed back.
    /// </summary>
    private static ObjectPool<T> pool = new ObjectPool<T>(() => new T());

    public static T Get()
    {
        return pool.Get();
    }
    
    public static void Return(T obj)
    {
        pool.Return(obj);
    }
}
}
