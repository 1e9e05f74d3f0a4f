/*
 * Maps localization keys to maximum text lengths through ordered wildcard patterns, where '*'
 * matches any run of characters and the first usable matching entry wins. Export and I18n's length
 * debugging both read these lengths. Entries with an empty pattern or a non-positive length are
 * ignored, and 0 means no limit was found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LocalizationLengthPatternTable : MonoBehaviour
    {
        [SerializeField]
        private List<LocalizationLengthPatternTableEntry> _entries = null;

        public List<LocalizationLengthPatternTableEntry> entries => _entries;

        public bool TryGetLength(string key, out int length)
        {
            length = GetLength(key);
            return length > 0;
        }

        public int GetLength(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }

            foreach (var entry in _entries)
            {
                if (string.IsNullOrEmpty(entry.pattern) || entry.length <= 0)
                {
                    continue;
                }

                // Convert the pattern to a regex.
                string regex = $"^{System.Text.RegularExpressions.Regex.Escape(entry.pattern.Trim()).Replace("\\*", ".*")}$";
                // The escaped pattern must match the whole key: "ui.*.title" becomes
                // ^ui\..*\.title$, which matches ui.shop.title but not ui.shop.title2. The pattern
                // is trimmed but the key is not.
                if (System.Text.RegularExpressions.Regex.IsMatch(key, regex))
                {
                    return entry.length;
                }
            }

            return 0;
        }

        [ContextMenu("Merge All Tables On This GameObject")]
        private void MergeAllTablesOnThisGameObject()
        {
            // Tables are gathered before the new one is added, so it never merges into itself;
            // entries are moved by reference in order, and the originals are destroyed.
            var tables = gameObject.GetComponents<LocalizationLengthPatternTable>();

            var table = gameObject.AddComponent<LocalizationLengthPatternTable>();
            table._entries = new List<LocalizationLengthPatternTableEntry>();

            foreach (var other in tables)
            {
                foreach (var entry in other.entries)
                {
                    table.entries.Add(entry);
                }

                DestroyImmediate(other);
            }
        }
    }

    [System.Serializable]
    public class LocalizationLengthPatternTableEntry
    {
        [SerializeField]
        private string _pattern = null;
        [SerializeField]
        private int _length = 0;

        public LocalizationLengthPatternTableEntry(string pattern, int length)
        {
            _pattern = pattern;
            _length = length;
        }

        /// <summary>
        /// Defaults to a catch-all '*' pattern limited to 100 characters.
        /// </summary>
        public LocalizationLengthPatternTableEntry() : this("*", 100) { }

        public LocalizationLengthPatternTableEntry(LocalizationLengthPatternTableEntry entry) : this(entry._pattern, entry._length) { }

        public string pattern
        {
            get => _pattern;
            set => _pattern = value;
        }

        public int length
        {
            get => _length;
            set => _length = value;
        }
    }
}
