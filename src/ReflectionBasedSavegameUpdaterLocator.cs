/*
 * Scans the executing assembly once for ISavegameUpdater implementations, creates each through its
 * SavegameUpdaterAttribute, and groups the instances by the attribute's version value. GetUpdaters
 * builds that cache lazily on its first call and then copies every group into the caller's
 * dictionary. Inside a group, updaters are sorted ascending by the attribute's order value. Types
 * marked IgnoreSavegameUpdater are skipped. Types lacking SavegameUpdaterAttribute are also left
 * out, with logged errors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A savegame updater that should not be automatically found and initialized by the updater system.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreSavegameUpdaterAttribute : Attribute
    {
    }

    /// <summary>
    /// An <see cref="ISavegameUpdaterLocator"/> that finds savegame updaters in the current assembly, initializes and groups them.
    /// </summary>
    public class ReflectionBasedSavegameUpdaterLocator : ISavegameUpdaterLocator
    {
        /// <summary>
        /// Cache from version to updaters; it stays null until the first GetUpdaters call, and
        /// after that the same instances are handed out on every call.
        /// </summary>
        private Dictionary<int, List<ISavegameUpdater>> _updaterCache;

        public void GetUpdaters(Dictionary<int, List<ISavegameUpdater>> updaters)
        {
            if (_updaterCache == null)
                InitializeCache();

            // Caller entries with the same version key are overwritten, and the caller receives
            // references to the cached List objects themselves.
            foreach (KeyValuePair<int, List<ISavegameUpdater>> kv in _updaterCache)
                updaters[kv.Key] = kv.Value;
        }

        private void InitializeCache()
        {
            _updaterCache = new Dictionary<int, List<ISavegameUpdater>>();

            var orderIndexMap = new Dictionary<ISavegameUpdater, int>();

            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type == typeof(ISavegameUpdater) || !typeof(ISavegameUpdater).IsAssignableFrom(type))
                    continue;

                if (ReflectionHelper.GetAttribute(type, typeof(IgnoreSavegameUpdaterAttribute), false) != null)
                    continue;

                // A null result means the attribute was missing; InitializeUpdater has already
                // logged that, and this adds a second error naming the type.
                ISavegameUpdater updater = InitializeUpdater(type, out int version, out int order);
                if (updater == null)
                {
                    Debug.LogErrorFormat("Updater {0} could not be initialized and will be ignored.", type);
                    continue;
                }

                List<ISavegameUpdater> group = _updaterCache.GetSafe(version);
                group.Add(updater);

                // Order values are kept beside the instances so the sort below can look them up
                // per updater.
                orderIndexMap[updater] = order;
            }

            // Sort updaters in each group according to their order property.
            foreach (List<ISavegameUpdater> group in _updaterCache.Values)
            {
                // Sorts ascending by order, so orders 2, -1, 0 become -1, 0, 2; List.Sort is not
                // stable, so updaters with equal orders have no fixed relative position.
                group.Sort((x, y) => orderIndexMap[x] - orderIndexMap[y]);
            }
        }

        private ISavegameUpdater InitializeUpdater(Type type, out int version, out int order)
        {
            version = 0;
            order = 0;

            var updaterAttribute = ReflectionHelper.GetAttribute(type, typeof(SavegameUpdaterAttribute), false) as SavegameUpdaterAttribute;
            if (updaterAttribute == null)
            {
                Debug.LogErrorFormat("Updater {0} had no {1} attribute on it.", type.FullName, typeof(SavegameUpdaterAttribute).FullName);
                return null;
            }

            version = updaterAttribute.version;
            order = updaterAttribute.order;

            return (ISavegameUpdater) Activator.CreateInstance(type);
        }
    }
}
