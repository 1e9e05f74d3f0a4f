/*
 * Converts between authored scenario data and the runtime ScenarioDefinition asset in both
 * directions. LoadData turns the nested mirror structs into runtime types through their Get
 * methods, which resolve asset names via ContentCreationUtil. The static FromRuntimeType methods
 * walk the same structure backwards and replace each asset with its name. PermanentEventMigrator
 * lets permanentEvents entries be written either as bare names or as full objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ScenarioDefinition))]
    public class CCScenarioDefinitionModel : CCSingleSOModel<ScenarioDefinition>
    {
        /// <summary>
        /// Serializable mirror of the runtime ScenarioParameters that holds asset names wherever
        /// the runtime type holds assets.
        /// </summary>
        [System.Serializable]
        public struct ScenarioParameters
        {
            public ObjectiveConstraintPair[] objectives;
            public string[] globalConstraints;
            public string scenarioName;

            public string scenarioDescription;

            public bool demolishing;
            public bool bankruptcy;
            public bool loans;
            /// <summary>
            /// Every array element passes through PermanentEventMigrator, so string and object
            /// entries can be mixed.
            /// </summary>
            [JsonProperty(ItemConverterType = typeof(PermanentEventMigrator))]
            public ScenarioWorldEvent[] permanentEvents;
            public string[] restrictedBuildings;
            public string[] restrictedTags;
            public bool winOneMode;

            /// <summary>
            /// Passes objectives and permanentEvents to Select directly, so both must be non-null
            /// here. By contrast, the settings arrays of WorldEventBuildSettings are null-checked.
            /// </summary>
            public ProjectAutomata.ScenarioParameters Get()
            {
                var share = new ProjectAutomata.ScenarioParameters();
                share.objectives = objectives.Select(x => x.Get()).ToArray();
                // globalConstraints maps onto the runtime field named constraints, and
                // FromRuntimeType maps it back.
                share.constraints = ContentCreationUtil.ResolveGameDataAssets<ScenarioConstraint>(globalConstraints).ToArray();
                share.loans = loans;
                share.bankruptcy = bankruptcy;
                share.demolishing = demolishing;
                share.scenarioName = scenarioName;
                share.scenarioDescription = scenarioDescription;
                share.permanentEvents = permanentEvents.Select(e => e.Get()).ToArray();
                share.restrictedBuildings = ContentCreationUtil.ResolveGameDataAssets<Building>(restrictedBuildings).ToArray();
                share.restrictedTags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(restrictedTags).ToArray();
                share.winOneMode = winOneMode;
                return share;
            }

            /// <summary>
            /// Inverse of Get: each referenced asset becomes its name, so Get can resolve the
            /// result again later.
            /// </summary>
            public static ScenarioParameters FromRuntimeType(ProjectAutomata.ScenarioParameters scenarioParameters)
            {
                var cc = new ScenarioParameters();
                cc.objectives = scenarioParameters.objectives.Select(ObjectiveConstraintPair.FromRuntimeType).ToArray();
                cc.globalConstraints = scenarioParameters.constraints.Select(x => x.name).ToArray();
                cc.scenarioName = scenarioParameters.scenarioName;
                cc.scenarioDescription = scenarioParameters.scenarioDescription;
                cc.demolishing = scenarioParameters.demolishing;
                cc.bankruptcy = scenarioParameters.bankruptcy;
                cc.loans = scenarioParameters.loans;
                cc.permanentEvents = scenarioParameters.permanentEvents.Select(ScenarioWorldEvent.FromRuntimeType).ToArray();
                cc.restrictedBuildings = scenarioParameters.restrictedBuildings.Select(x => x.name).ToArray();
                cc.restrictedTags = scenarioParameters.restrictedTags.Select(x => x.name).ToArray();
                cc.winOneMode = scenarioParameters.winOneMode;
                return cc;
            }

            /// <summary>
            /// Reads both the bare-string form of a permanent event and the object form that has
            /// data and settings.
            /// </summary>
            public class PermanentEventMigrator : JsonConverter<ScenarioWorldEvent>
            {
                /// <summary>
                /// Always writes the object form, so data authored as bare strings comes out as
                /// objects once written. Because the converter is attached per item on the property
                /// rather than on the type, this call serializes normally without re-entering the
                /// converter.
                /// </summary>
                public override void WriteJson(JsonWriter writer, ScenarioWorldEvent value, JsonSerializer serializer)
                {
                    serializer.Serialize(writer, value);
                }

                public override ScenarioWorldEvent ReadJson(JsonReader reader, System.Type objectType, ScenarioWorldEvent existingValue,
                    bool hasExistingValue, JsonSerializer serializer)
                {
                    // Example: the string token "X" yields an event with data "X" and settings
                    // null. Get then resolves "X" as a StaticWorldEventData name with no build
                    // settings.
                    if (reader.TokenType == JsonToken.String)
                        return new ScenarioWorldEvent { data = (string)reader.Value };
                    return serializer.Deserialize<ScenarioWorldEvent>(reader);
                }
            }
        }

        /// <summary>
        /// Mirror of a runtime permanent event: data names a StaticWorldEventData asset, and
        /// settings may be absent.
        /// </summary>
        public struct ScenarioWorldEvent
        {
            public string data;
            public WorldEventBuildSettings[] settings;

            public ProjectAutomata.ScenarioWorldEvent Get()
            {
                var share = new ProjectAutomata.ScenarioWorldEvent();
                share.data = ContentCreationUtil.ResolveGameDataAsset<StaticWorldEventData>(data);
                // The null-conditional keeps a missing settings array null instead of throwing.
                share.settings = settings?.Select(s => s.Get()).ToArray();
                return share;
            }

            public static ScenarioWorldEvent FromRuntimeType(ProjectAutomata.ScenarioWorldEvent e)
            {
                var cc = new ScenarioWorldEvent();

                cc.settings = e.settings?.Select(WorldEventBuildSettings.FromRuntimeType).ToArray();
                // data is read without a null check, so the runtime event must have its data asset
                // set.
                cc.data = e.data.name;

                return cc;
            }
        }

        /// <summary>
        /// Name-based mirror of WorldEventEffectBuildSettings, in which each of the three lists may
        /// be null.
        /// </summary>
        public struct WorldEventBuildSettings
        {
            public string[] recipes;
            public string[] buildings;
            public string[] products;

            /// <summary>
            /// A null list stays null rather than becoming an empty array, which keeps an omitted
            /// list distinct from an empty one in both directions.
            /// </summary>
            public WorldEventEffectBuildSettings Get()
            {
                return new WorldEventEffectBuildSettings
                {
                    recipes = recipes == null ? null : ContentCreationUtil.ResolveGameDataAssets<Recipe>(recipes).ToArray(),
                    buildings = buildings == null ? null : ContentCreationUtil.ResolveGameDataAssets<Building>(buildings).ToArray(),
                    products = products == null ? null : ContentCreationUtil.ResolveGameDataAssets<ProductDefinition>(products).ToArray(),
                };
            }

            public static WorldEventBuildSettings FromRuntimeType(WorldEventEffectBuildSettings settings)
            {
                var cc = new WorldEventBuildSettings();

                cc.recipes = settings.recipes?.Select(r => r.name).ToArray();
                cc.buildings = settings.buildings?.Select(b => b.name).ToArray();
                cc.products = settings.products?.Select(p => p.name).ToArray();
                return cc;
            }
        }

        /// <summary>
        /// Pairs an objective asset name with a constraint asset name. Get resolves both, and
        /// FromRuntimeType reads their names back.
        /// </summary>
        [System.Serializable]
        public struct ObjectiveConstraintPair
        {
            public string objective;
            public string constraint;

            public ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair Get()
            {
                return new ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair
                {
                    constraint = ContentCreationUtil.ResolveGameDataAsset<ScenarioConstraint>(constraint),
                    objective = ContentCreationUtil.ResolveGameDataAsset<ScenarioObjective>(objective)
                };
            }

            public static ObjectiveConstraintPair FromRuntimeType(ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair pair)
            {
                return new ObjectiveConstraintPair
                {
                    objective = pair.objective.name,
                    constraint = pair.constraint.name,
                };
            }
        }

        public string id;

        public ScenarioParameters scenarioParameters;
        public ScenarioData scenarioData;
        public DifficultyParameters difficultyParameters;
        public WorldParameters worldParameters;
        public List<KeyValuePair<string, int>> optionSelections;
        public string worldData;
        /// <summary>
        /// Stored on the runtime object as heightmapName, with no asset resolution.
        /// </summary>
        public string heightmap;
        public string composition;

        /// <summary>
        /// Needs Construct to have created obj first. scenarioParameters is converted via Get,
        /// while scenarioData, difficultyParameters, worldParameters and optionSelections are
        /// assigned without conversion.
        /// </summary>
        public override void LoadData()
        {
            obj.id = id;
            obj.scenarioParameters = scenarioParameters.Get();
            obj.scenarioData = scenarioData;
            obj.difficultyParameters = difficultyParameters;
            obj.worldParameters = worldParameters;
            obj.worldData = ContentCreationUtil.ResolveAsset<WorldData>(worldData);
            obj.optionSelections = optionSelections;
            obj.heightmapName = heightmap;
            obj.composition = ContentCreationUtil.ResolveAsset<WGComposition>(composition);
        }

        /// <summary>
        /// Names the asset after id instead of the base name field, which FromRuntimeType never
        /// fills.
        /// </summary>
        protected override string GetScriptableObjectName()
        {
            return id;
        }

        /// <summary>
        /// Builds a model from an existing runtime scenario. When worldData or composition is
        /// missing, the stored name is null instead of an exception being thrown.
        /// </summary>
        public static CCScenarioDefinitionModel FromRuntimeType(ScenarioDefinition scenario)
        {
            var cc = new CCScenarioDefinitionModel();
            cc.id = scenario.id;
            cc.scenarioParameters = ScenarioParameters.FromRuntimeType(scenario.scenarioParameters);
            cc.scenarioData = scenario.scenarioData;
            cc.difficultyParameters = scenario.difficultyParameters;
            cc.worldParameters = scenario.worldParameters;
            cc.worldData = scenario.worldData?.name;
            cc.optionSelections = scenario.optionSelections;
            cc.heightmap = scenario.heightmapName;
            cc.composition = scenario.composition?.name;
            return cc;
        }
    }
}
