/*
 * Keeps additive float offsets per key object of type T, either actor-wide or tied to a region.
 * AddModifier and RemoveModifier accumulate into one of two dictionaries, chosen by whether a
 * region is given. The indexer sums the global offset and the matching regional offset.
 * GetLogEntries enumerates both tables. Entries are never deleted, so removing an offset leaves a
 * zero, or a float residue, in place.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class ActorModifier<T>
    {
        /// <summary>
        /// Initial capacity of both dictionaries, so they start sized for 1024 entries before they
        /// need to grow.
        /// </summary>
        private const int INTERNAL_CAPACITY = 1024;
        
        internal struct RegionModifierKey<T1>
        {
            public readonly T1 obj;
            public readonly Region region;

            public RegionModifierKey(T1 obj, Region region)
            {
                this.obj = obj;
                this.region = region;
            }
        }
        
        private class RegionModifierKeyEqualityComparer : IEqualityComparer<RegionModifierKey<T>>
        {
            public bool Equals(RegionModifierKey<T> x, RegionModifierKey<T> y)
            {
                return GetHashCode(x) == GetHashCode(y);
            }

            /// <summary>
            /// Combines the hash of the region's id with the object's hash by XOR. It dereferences
            /// both the region and the object, so a regional key needs non-null values for both.
            /// </summary>
            public int GetHashCode(RegionModifierKey<T> obj)
            {
                return obj.region.id.GetHashCode() ^ obj.obj.GetHashCode();
            }
        }
        
        public struct LogEntry
        {
            public T obj;
            public float modifier;
            public Region region;
        }
        
        private readonly IDictionary<T, float> _globalModifiers = new Dictionary<T, float>(INTERNAL_CAPACITY);
        private readonly IDictionary<RegionModifierKey<T>, float> _regionModifiers = new Dictionary<RegionModifierKey<T>, float>(INTERNAL_CAPACITY, new RegionModifierKeyEqualityComparer());
        
        /// <summary>
        /// Example: after AddModifier(0.2f, x) and AddModifier(-0.1f, x, r), this[x] is 0.2 and
        /// this[x, r] is 0.1. An object with no entries yields 0, because TryGetValue leaves the
        /// default value.
        /// </summary>
        public float this[T obj, Region region = null]
        {
            get
            {
                _globalModifiers.TryGetValue(obj, out var globalModifier);
                
                var regionModifier = 0.0f;
                if (region != null)
                {
                    _regionModifiers.TryGetValue(new RegionModifierKey<T>(obj, region), out regionModifier);
                }
                
                return globalModifier + regionModifier;
            }
        }
        
        /// <summary>
        /// A null region targets the global table. A missing key starts at 0 before the value is
        /// added.
        /// </summary>
        public void AddModifier(float value, T obj, Region region = null)
        {
            float currentValue;
            if (region == null)
            {
                _globalModifiers.TryGetValue(obj, out currentValue);
                _globalModifiers[obj] = currentValue + value;
            }
            else
            {
                var key = new RegionModifierKey<T>(obj, region);
                _regionModifiers.TryGetValue(key, out currentValue);
                _regionModifiers[key] = currentValue + value;
            }
        }
        
        public void RemoveModifier(float value, T obj, Region region = null)
        {
            // Subtracts by adding the negated value, so equal add and remove calls cancel out.
            AddModifier(-1 * value, obj, region);
        }

        /// <summary>
        /// Global entries come first with their region left null, then regional entries carrying
        /// their region.
        /// </summary>
        public IEnumerable<LogEntry> GetLogEntries()
        {
            foreach (var kv in _globalModifiers)
            {
                yield return new LogEntry
                {
                    obj = kv.Key,
                    modifier = kv.Value,
                };
            }

            foreach (var kv in _regionModifiers)
            {
                yield return new LogEntry
                {
                    obj = kv.Key.obj,
                    modifier = kv.Value,
                    region = kv.Key.region,
                };
            }
        }
    }
}
