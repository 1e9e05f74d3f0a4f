/*
 * Pool of reusable priority queues, cleared when returned, with GetIfNull filling only a null
 * reference.
 */
namespace ProjectAutomata { 
public static class PriorityQueuePool<TValue, TPriority> where TValue : IPriorityQueueValue<TPriority>
{
    /// <summary>
    /// One pool exists for each pair of value and priority types.
    /// </summary>
    private static ObjectPool<PriorityQueue<TValue, TPriority>> pool = new ObjectPool<PriorityQueue<TValue, TPriority>>(
        () => new PriorityQueue<TValue, TPriority>(), pq => pq.Clear());

    public static PriorityQueue<TValue, TPriority> Get()
    {
        return pool.Get();
    }

    public static void Return(PriorityQueue<TValue, TPriority> obj)
    {
        pool.Return(obj);
    }

    public static void GetIfNull(ref PriorityQueue<TValue, TPriority> queue)
    {
        if (object.ReferenceEquals(queue, null))
        {
            queue = Get();
        }
    }
}
}
