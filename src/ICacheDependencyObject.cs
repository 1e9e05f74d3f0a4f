/*
 * Exposes one call that caches an object's dependencies.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface ICacheDependencyObject
    {
        void CacheDependencies();
    }
}
