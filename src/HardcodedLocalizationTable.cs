using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    // A table of localization entries.
    public abstract class HardcodedLocalizationTable : LocalizationTable
    {
        /************************************* Serialized fields ***********************************/

        [SerializeField]
        private List<LocalizationTableEntry> _table = null;

        /*************************************** Inner methods *************************************/

        protected abstract IEnumerable<GameObject> GetLocalizationTargets();

        // Localizes the targets of the table entries.
        protected override void DoLocalize()
        {
            // Entries whose target was destroyed or never assigned are skipped instead of failing
            // the whole pass.
            foreach (LocalizationTableEntry entry in _table)
            {
                if (!entry.target)
                {
                    continue;
                }

                ILocalizer localizer = GetLocalizerFor(entry.target);
                if (localizer == null)
                {
                    continue;
                }

                localizer.Localize(entry.target, entry.key);
            }
        }

        // Obtains entries from the table for exporting.
        protected override IEnumerable<LocalizationTableEntry> GetExportedEntries()
        {
            return _table;
        }

        /******************************************* Logic *****************************************/

        // Obtains all the localizable components on the localization targets and creates a table with them.
        [ContextMenu("Initialize Table")]
        public void InitializeTable()
        {
            // Localizers must exist before the walk, because GetLocalizerFor iterates them.
            InitializeLocalizers();

            // Initialize the collection if it hasn't been initialized.
            if (_table == null)
            {
                _table = new List<LocalizationTableEntry>();
            }

            // Save a copy of the old entries.
            List<LocalizationTableEntry> oldTable = new List<LocalizationTableEntry>(_table);

            // Clear the old table.
            _table.Clear();

            // The key set is shared across all targets so keys are unique over the whole table,
            // not per object.
            HashSet<string> uniqueKeySet = HashSetPool<string>.Get();
            foreach (GameObject target in GetLocalizationTargets())
            {
                InitializeTable(target, uniqueKeySet);
            }
            HashSetPool<string>.Return(uniqueKeySet);

            // Forced keys are applied after uniqueness was enforced, so a LocalizationKey override
            // can reintroduce a duplicate key.
            ForceHardcodedKeys();

            // Keys from the previous table win over both generated and forced keys when the same
            // target reappears, so existing translations keep their keys.
            foreach (var newEntry in _table)
            {
                // Lets try to find the same entry in the old data.
                LocalizationTableEntry oldEntry = oldTable.FirstOrDefault(x => x.target == newEntry.target);
                if (oldEntry != null)
                {
                    newEntry.key = oldEntry.key;
                }
            }
        }

        /// <summary>
        /// A LocalizationKey component sitting on the same GameObject as a target pins that
        /// target's key.
        /// </summary>
        private void ForceHardcodedKeys()
        {
            // We need to find targets that are hardcoded to use a certain key and force it.
            foreach (LocalizationTableEntry entry in _table)
            {
                // The non-monobehaviour objects cannot have a LocalizationKey attached to them.
                Component component = entry.target as Component;
                if (!component)
                {
                    continue;
                }

                List<LocalizationKey> tableKeys = ListPool<LocalizationKey>.Get();
                component.GetComponents(tableKeys);

                foreach (LocalizationKey tableKey in tableKeys)
                {
                    // Several LocalizationKey components can share a GameObject; only the one
                    // pointing at this exact target applies, and the last match wins.
                    if (tableKey.target == entry.target)
                    {
                        entry.key = tableKey.key;
                    }
                }

                ListPool<LocalizationKey>.Return(tableKeys);
            }
        }

        // Returns whether the game object should be localized.
        protected virtual bool ShouldLocalizeGameObject(GameObject go)
        {
            // A NonLocalized component stops the walk here, skipping this object and its whole
            // subtree.
            return !go.GetComponent<NonLocalized>();
        }

        // Recursively initializes the table.
        private void InitializeTable(GameObject target, HashSet<string> uniqueKeySet)
        {
            if (!ShouldLocalizeGameObject(target))
            {
                return;
            }

            // Go through all our loc scripts and add a loc key for each localized result.
            foreach (MonoBehaviour custom in target.GetComponents<MonoBehaviour>())
            {
                // A missing script shows up as a null component; it is logged and skipped.
                if (!custom)
                {
                    Debug.LogErrorFormat("Null script on {0}.", target.name);
                    continue;
                }

                ILocalizer localizer = GetLocalizerFor(custom);
                if (localizer == null)
                {
                    continue;
                }

                List<LocalizationTableEntry> entryList = ListPool<LocalizationTableEntry>.Get();
                localizer.InitializeTable(custom, entryList);
                foreach (var entry in entryList)
                {
                    // Make sure the generated key is unique.
                    entry.key = LocalizationUtility.MakeKeyUnique(entry.key, uniqueKeySet);
                    _table.Add(entry);
                    uniqueKeySet.Add(entry.key);
                }
                ListPool<LocalizationTableEntry>.Return(entryList);
            }

            // Recursively initialize our children.
            foreach (Transform t in target.transform)
            {
                InitializeTable(t.gameObject, uniqueKeySet);
            }
        }

        /// <summary>
        /// Rebuilds the table before exporting so the sheet reflects the current hierarchy.
        /// </summary>
        [ContextMenu("Initialize Table and Export")]
        private void InitializeTableAndExport()
        {
            InitializeTable();
            Export();
        }
    }
}
