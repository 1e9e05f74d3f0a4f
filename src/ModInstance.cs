using System;
using System.Collections.Generic;

namespace ProjectAutomata {
    [Serializable]
    public class ModInstance {
        /// <summary>
        /// Path to the mod folder.
        /// </summary>
        public string modPath;

        /// <summary>
        /// Is the mod is enabled or not. Used for instances that were loaded.
        /// </summary>
        public bool isEnabled;

        /// <summary>
        /// Desciription of the mod.
        /// </summary>
        public ModDesc description;

        /// <summary>
        /// Dependencies of the mod.
        /// </summary>
        public List<ModInstance> dependencies = new List<ModInstance>();

        /// <summary>
        /// The mod objects deployed from the mod.
        /// </summary>
        public List<Mod> mods = new List<Mod>();
    }
}
