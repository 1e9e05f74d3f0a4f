namespace ProjectAutomata {
    /// <summary>
    /// Descriptor of a mod's identity and dependencies; version is an integer while versionString
    /// is free text.
    /// </summary>
    public class ModDesc {
        /// <summary>
        /// Author of the mod.
        /// </summary>
        public string author;

        /// <summary>
        /// Name of the mod.
        /// </summary>
        public string name;

        /// <summary>
        /// Description of the mod.
        /// </summary>
        public string description;

        /// <summary>
        /// Version number of the mod.
        /// </summary>
        public int version;

        /// <summary>
        /// Version string of the mod.
        /// </summary>
        public string versionString;

        /// <summary>
        /// Array of relative mod paths that this mod relies on for the game to play.
        /// </summary>
        public string[] dependencies;
    }
}
