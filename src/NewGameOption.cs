/*
 * Base asset for new-game options, holding display text, value names, the modes it appears in,
 * ordering and visibility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class NewGameOption : ScriptableObject
    {
        public int     uiOrdering;
        [Header("Config")]
        public bool    hidden;
        public string  displayName;
        [TextArea]
        public string  description;
        public string[] valueNames;
        [GameDataObjectProperty(typeof(GameMode))]
        public GameMode[] includedModes;
        /// <summary>
        /// Only saved options are reported by GetOptionSelections.
        /// </summary>
        public bool saved = true;

        /// <summary>
        /// The asset name is the id and part of the PlayerPrefs key, so renaming an asset drops its
        /// stored value.
        /// </summary>
        public string id
        {
            get { return name; }
        }
        
        public IEnumerable<string> GetValueNames()
        {
            return valueNames;
        }
    }
}
