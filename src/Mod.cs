using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Base for mod entry types; CodeLoader returns every type assignable to this class.
    /// </summary>
    public abstract class Mod : MonoBehaviour {
        public ModLoader modLoader => _modLoader.Get(this);

        private LazyComponentRef<ModLoader> _modLoader = new LazyComponentRef<ModLoader>();

        /// <summary>
        /// Invoked when the mod was loaded, immediately after Start().
        /// </summary>
        public virtual void OnModWasLoaded() { }

        /// <summary>
        /// Invoked when all mods are loaded.
        /// </summary>
        public virtual void OnAllModsLoaded() { }
    }
}
