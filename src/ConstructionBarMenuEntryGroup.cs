/*
 * Holds a named, ordered list of menu entries and raises entryAdded after each entry appended
 * through AddEntry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ConstructionBarMenuEntryGroup {
        readonly List<IConstructionBarMenuEntry> _entries = new List<IConstructionBarMenuEntry>();


        public ConstructionBarMenuEntryGroup(string name = null) {
            this.name = name;
        }

        public string name { get; set; }

        /// <summary>
        /// Returns the live list; entries added to it directly raise no entryAdded event.
        /// </summary>
        public List<IConstructionBarMenuEntry> entries => _entries;

        public event System.Action<ConstructionBarMenuEntryGroup, IConstructionBarMenuEntry> entryAdded;

        public void AddEntry(IConstructionBarMenuEntry entry) {
            entries.Add(entry);
            entryAdded?.Invoke(this, entry);
        }
    }
}
