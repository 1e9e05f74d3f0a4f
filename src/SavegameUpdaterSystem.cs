/*
 * Steps a savegame from its stored version up to the game's current savegame version by running
 * the located updater groups in version order. UpdateSavegame asks the locator for groups keyed by
 * version and invokes the group for each intermediate version. It records each updater that
 * completes without throwing. OnWorldReady then calls OnWorldReady on those updaters and forgets
 * them, so it is meant to follow UpdateSavegame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SavegameUpdaterAttribute : Attribute
    {
        public int version { get; set; }
        public int order { get; set; }
    }

    /// <summary>
    /// Finds and manages savegame updaters corresponding to different versions and invokes them when updating a savegame.
    /// </summary>
    public class SavegameUpdaterSystem
    {
        private ISavegameUpdaterLocator _locator;

        /// <summary>
        /// Holds updaters that finished without an exception until OnWorldReady; entries from
        /// several UpdateSavegame calls accumulate until then.
        /// </summary>
        private List<ISavegameUpdater> _invokedUpdaters = new List<ISavegameUpdater>();

        public SavegameUpdaterSystem(ISavegameUpdaterLocator locator)
        {
            if (locator == null)
                throw new ArgumentNullException(nameof(locator));

            _locator = locator;
        }

        public bool UpdateSavegame(Savegame savegame)
        {
            int savegameVersion = savegame.savegameVersion;
            int targetVersion = GameVersion.Get().savegameVersion;

            if (savegameVersion == targetVersion)
                return true;

            if (savegameVersion > targetVersion)
            {
                Debug.LogErrorFormat("Cannot update version {0} greater than target version {1}.", savegameVersion, targetVersion);
                return false;
            }

            Debug.LogFormat("Updating savegame from version {0}. Target version {1}.", savegameVersion, targetVersion);

            var updaterGroups = new Dictionary<int, List<ISavegameUpdater>>();
            _locator.GetUpdaters(updaterGroups);

            // Runs the group keyed by each version from the saved one up to one below the target:
            // saved 123 with target 126 runs groups 123, 124 and 125, skipping versions with no
            // group.
            for (; savegameVersion < targetVersion; ++savegameVersion) // Gradually step towards the target version
            {
                if (updaterGroups.TryGetValue(savegameVersion, out List<ISavegameUpdater> updaters))
                {
                    Debug.LogFormat("Updating from version {0}.", savegameVersion);

                    InvokeUpdaters(savegame, updaters);
                }
            }

            Debug.LogFormat("Updating to version {0} completed successfully.", targetVersion);
            return true;
        }

        private void InvokeUpdaters(Savegame savegame, List<ISavegameUpdater> updaters)
        {
            var stopwatch = new Stopwatch();

            // A throwing updater is logged and left out of _invokedUpdaters, while the remaining
            // updaters and versions still run, so UpdateSavegame still returns true.
            foreach (ISavegameUpdater updater in updaters)
            {
                string updaterName = updater.GetType().FullName;

                Debug.LogFormat("Invoking {0}.", updaterName);

                try
                {
                    stopwatch.Start();

                    updater.UpdateSavegame(savegame);
                    _invokedUpdaters.Add(updater);
                }
                catch (Exception exception)
                {
                    Debug.LogErrorFormat("Exception thrown by {0}.", updaterName);
                    Debug.LogException(exception);
                }
                finally
                {
                    stopwatch.Stop();
                }

                // ElapsedMilliseconds is scaled to seconds, so 1500 ms is reported as 1.5; Reset
                // then starts the next updater's timing from zero.
                Debug.LogFormat("{0} completed in {1} seconds.", updaterName, stopwatch.ElapsedMilliseconds * 0.001f);
                stopwatch.Reset();
            }
        }

        public void OnWorldReady()
        {
            foreach (ISavegameUpdater updater in _invokedUpdaters)
                updater.OnWorldReady();

            _invokedUpdaters.Clear();
        }
    }
}
