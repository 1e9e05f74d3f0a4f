/*
 * Orders items so that each comes after its dependencies, using a depth-first walk that adds an
 * item only after visiting everything dependencies returns for it. If A depends on B, the result
 * is B, A. The result is built eagerly as a list. An item that appears more than once, in source
 * or as a shared dependency, is output once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
    public static class TopologicalSort
    {
        public static IEnumerable<T> TSort<T>(
            this IEnumerable<T> source,
            Func<T, IEnumerable<T>> dependencies,
            bool throwOnCycle = false)
        {
            var sorted = new List<T>();
            var visited = new HashSet<T>();

            foreach (var item in source)
                Visit(item, visited, sorted, dependencies, throwOnCycle);

            return sorted;
        }

        private static void Visit<T>(T item, HashSet<T> visited, List<T> sorted, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle)
        {
            if (!visited.Contains(item))
            {
                visited.Add(item);

                foreach (var dep in dependencies(item))
                    Visit(dep, visited, sorted, dependencies, throwOnCycle);

                sorted.Add(item);
            }
            else
            {
                // An item that has been visited but is not yet in sorted is still on the current
                // path, which means a cycle. Without throwOnCycle the cycle is cut there, so A→B→A
                // yields B, A.
                if (throwOnCycle && !sorted.Contains(item))
                    throw new Exception("Cyclic dependency found");
            }
        }
    }
}
