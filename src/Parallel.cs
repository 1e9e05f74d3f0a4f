/*
 * Runs work items on the thread pool and blocks the calling thread until every item has finished.
 * Exceptions from an item are logged and still counted as finished, so the wait always ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata {
public static class Parallel
{
    public static void For(int iterations, Action<int> function)
    {
        if (iterations <= 0)
            return;

        // Shared by all workers and updated only through Interlocked, so exactly one worker sees
        // the final count.
        var iterationsPassed = 0;
        var resetEvent = new ManualResetEvent(false);

        // Launch as many dependent jobs as we can in parallel.
        for (int i = 0; i < iterations; i++)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                int iterationOfWork = (int)state;

                // Do the work
                try
                {
                    function(iterationOfWork);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // When there are no jobs remaining, we're finished.
                if (Interlocked.Increment(ref iterationsPassed) == iterations)
                    resetEvent.Set();
                
            }, i);
        }

        resetEvent.WaitOne();
    }

    public static void ForEach<T>(IEnumerable<T> collection, Action<T> function)
    {
        var resetEvent = new ManualResetEvent(false);
        var iterationsPassed = 0;
        // Starts at 1 as a guard so no worker can reach the total before the caller has queued
        // every item; the caller's own increment below pays this extra count back.
        var iterations = 1;
        
        foreach (var itr in collection)
        {
            Interlocked.Increment(ref iterations);

            ThreadPool.QueueUserWorkItem(state =>
            {
                T iterationOfWork = (T)state;

                // Do the work
                try
                {
                    function(iterationOfWork);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // When there are no jobs remaining, we're finished.
                if (Interlocked.Increment(ref iterationsPassed) == iterations)
                    resetEvent.Set();

            }, itr);
        }

        // Counts the guard; if all workers are already done, this increment is the one that
        // reaches the total, and for an empty collection it releases the wait at once.
        if (Interlocked.Increment(ref iterationsPassed) == iterations)
            resetEvent.Set();

        resetEvent.WaitOne();
    }
}
}
