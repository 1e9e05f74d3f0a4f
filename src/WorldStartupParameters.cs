/*
 * Stage stores one pending instance in a static field, replacing any earlier one, and IsStaged
 * reports whether one is waiting. Retrieve returns it and clears the field, so a second Retrieve
 * yields null until Stage runs again. The source is either a savegame file name (WorldSourceLoad)
 * or the parameters for generating a new world (WorldSourceGenerate).
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProjectAutomata {
    /// <summary>
    /// Used to convey what world to load after completing loading screen logic.
    /// </summary>
    public partial class WorldStartupParameters {
        static WorldStartupParameters instance;

        public WorldSource worldSource { get; private set; }

        /// <summary>
        /// The constructor is private, so Stage is the only way to create an instance.
        /// </summary>
        WorldStartupParameters(WorldSource worldSource) {
            this.worldSource = worldSource;
        }

        public static bool IsStaged() {
            return  !(instance == null);
        }

        /// <summary>
        /// Staging twice before Retrieve discards the first source.
        /// </summary>
        public static void Stage(WorldSource worldSource) {
            instance = new WorldStartupParameters(worldSource);
        }

        public static WorldStartupParameters Retrieve() {
            var result = instance;
            instance = null;
            return result;
        }

        public class WorldSourceLoad : WorldSource {
            public readonly string fileName;
            public WorldSourceLoad(string fileName) {
                this.fileName = fileName;
            }
        }

        public class WorldSourceGenerate : WorldSource {
            public readonly WorldParameters worldParameters;
            public readonly DifficultyParameters difficultyParameters;
            public readonly List<KeyValuePair<string, int>> optionSelections;
            public readonly WGUserSpecification userSpecification;
            /// <summary>
            /// Unlike the readonly fields, these two are not constructor arguments and can be set
            /// after construction.
            /// </summary>
            public bool scenarioEditorEnabled;
            public ScenarioDefinition scenario;

            public WorldSourceGenerate(WorldParameters worldParameters,
                                       DifficultyParameters difficultyParameters,
                                       WGUserSpecification userSpecification,
                                       List<KeyValuePair<string, int>> optionSelections) {
                this.worldParameters = worldParameters;
                this.difficultyParameters = difficultyParameters;
                this.userSpecification = userSpecification;
                this.optionSelections = optionSelections;
            }
        }
    }
}
