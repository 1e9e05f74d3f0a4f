/*
 * Turns the scenario editor's three option screens into a new scenario and starts a game that
 * edits it. StartGeneration pushes the scenario, world and difficulty screens' UI values into
 * their logic, validates the id, the objectives and the name, then assembles a ScenarioDefinition
 * from objective, constraint, world and difficulty parts. It then picks a world-generation
 * composition, heightmap or standard, and builds per-behaviour overrides from the scenario
 * options. Finally it stages a generate-world source with the editor enabled and asks MainMenu to
 * start the game. When validation fails, a warning dialog opens instead and nothing is staged.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Linq;
using System;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ScenarioEditorGenerationOptions : MonoBehaviour
    {
        [System.Serializable]
        [LocalizedType]
        public class Localizations 
        {
            [TextArea]
            public string noObjectiveSelectedWarning;

            [TextArea]
            public string emptyName;

            [TextArea]
            public string emptyId;

            [TextArea]
            public string duplicateId;

            [TextArea]
            public string duplicateIdFile;

            [TextArea]
            public string noMandatoryObjectives;
        }

        /// <summary>
        /// Used only to check whether scenario files with the typed id already exist.
        /// </summary>
        public ScenarioExporter scenarioExporter;

        /// <summary>
        /// Objective and constraint assets placed into ScenarioParameters. Each selected entry maps
        /// to one objective prefab, paired with timeConstraintPrefab.
        /// </summary>
        [GameDataObjectProperty(typeof(ScenarioProductObjective))] 
        public ScenarioProductObjective productObjectivePrefab;
        
        [GameDataObjectProperty(typeof(ScenarioTimeConstraint))] 
        public ScenarioTimeConstraint timeConstraintPrefab;

        [GameDataObjectProperty(typeof(ScenarioProfitObjective))]
        public ScenarioProfitObjective moneyObjectivePrefab;

        public EasyDialog easyDialog;

        public ScenarioEditorGenerationOptions.Localizations localizations; 

        public GeneralLocalizations generalLocalizations;
        
        public DifficultyOptionsUI difficultyOptionsUi;

        public WorldOptionsUI worldOptionsUi;

        /// <summary>
        /// Used when worldOptionsUi.heightmap is non-empty; standardComposition is used otherwise.
        /// </summary>
        public GameObject heightmapComposition;

        public GameObject standardComposition;

        [NonLocalizedField]
        public ScenarioOptionsUI scenarioOptionsUi;

        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported. The id is compared
        /// trimmed here, matching how it is stored later.
        /// </summary>
        private bool ValidateStartGeneration(ref string message)
        {
            // A loaded scenario asset with the same trimmed id blocks generation before the file
            // check runs.
            if (GameData.instance.GetAssets<ScenarioDefinition>(null).Any((s) => s.id == this.scenarioOptionsUi.id.Trim()))
            {
                message = this.localizations.duplicateId;
                return false;
            }

            if (this.scenarioExporter.CheckDuplicateScenarioFiles(this.scenarioOptionsUi.id.Trim()))
            {
                message = this.localizations.duplicateIdFile;
                return false;
            }

            // Flattens every category's selected entries into one list.
            var selectedObjectives = this.scenarioOptionsUi.objectivesList.categories.SelectMany(c => c.objectiveEntries.Where(e => e.selected)).ToList();

            // This count check has to come before the optional check, because All returns true on
            // an empty list, so an empty selection would otherwise be reported as
            // noMandatoryObjectives.
            if (selectedObjectives.Count <= 0)
            {
                message = this.localizations.noObjectiveSelectedWarning;
                return false;
            }

            // Example: two selected entries that are both optional fail here, while one mandatory
            // entry among them passes.
            if (selectedObjectives.All(o => o.optional))
            {
                message = this.localizations.noMandatoryObjectives;
                return false;
            }

            // A name made only of whitespace trims to empty and fails as well.
            if (string.IsNullOrEmpty(this.scenarioOptionsUi.name.Trim()))
            {
                message = this.localizations.emptyName;
                return false;
            }

            if (string.IsNullOrEmpty(this.scenarioOptionsUi.id.Trim()))
            {
                message = this.localizations.emptyId;
                return false;
            }

            return true;
        }

        public void StartGeneration()
        {
            // All three screens are synced first, because validation and the builders read their
            // logic fields.
            this.scenarioOptionsUi.SyncUIToLogic();
            this.worldOptionsUi.SyncUIToLogic();
            this.difficultyOptionsUi.SyncUIToLogic();

            string message = null;

            if (!this.ValidateStartGeneration(ref message))
            {
                // The dialog opens with no follow-up action, and the method returns without
                // building or staging anything.
                this.easyDialog.Open(this.generalLocalizations.ui.warning, message, this.generalLocalizations.ui.ok, this.generalLocalizations.ui.cancel, null);
                return;
            }

            var scenario = this.BuildNewScenarioDefinition();

            // The editing session's difficulty is a Copy() of the scenario's difficulty with
            // infiniteMoney and grantAllPermits set.
            var gameDifficulty = scenario.difficultyParameters.Copy();
            gameDifficulty.infiniteMoney = true;
            gameDifficulty.grantAllPermits = true;

            // The chosen composition decides which overrides BuildWGUserSpecification adds. The
            // option selections are built again, so this source gets its own list.
            var worldSource = new WorldStartupParameters.WorldSourceGenerate(scenario.worldParameters, gameDifficulty, this.BuildWGUserSpecification(this.GetWorldComposition()), this.BuildOptionSelections())
            {
                scenarioEditorEnabled = true,
                scenario = scenario
            };

            WorldStartupParameters.Stage(worldSource);
            ManagerBehaviour<MainMenu>.instance.StartGame();
        }

        private GameObject GetWorldComposition()
        {
            // A null or empty heightmap name selects the standard composition.
            if (!String.IsNullOrEmpty(this.worldOptionsUi.heightmap))
            {
                return this.heightmapComposition;
            }

            return this.standardComposition;
        }

        private WGUserSpecification BuildWGUserSpecification(GameObject composition)
        {
            // Overrides are keyed by behaviour type and field name, and only behaviours found in
            // the composition get entries.
            var behMap = new Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object>();

            var wgBaseLand = WGBehaviour.GetBehaviour<WGBaseLand>(composition);
            if (wgBaseLand)
            {
                // The key uses the runtime type, so a subclass returned by GetBehaviour is keyed
                // under its own type, unlike the typeof keys used further down.
                var baseLandType = wgBaseLand.GetType();
                // hillStart is divided by hillAmount and clamped to 0..1. For example, hillStart
                // 0.4 with hillAmount 0.8 gives 0.5, while hillAmount 0.2 gives 2, which is
                // clamped to 1.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(baseLandType, "hillStart", null), Mathf.Clamp01(wgBaseLand.hillStart / Mathf.Max(this.scenarioOptionsUi.hillAmount, float.MinValue)));
                // The remaining hill fields scale the behaviour's own values; for example,
                // HillHeight 10 with hillHeight 1.5 gives 15.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(baseLandType, "HillHeight", null), wgBaseLand.HillHeight * this.scenarioOptionsUi.hillHeight);
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(baseLandType, "HillLacunarity", null), wgBaseLand.HillLacunarity * this.scenarioOptionsUi.hillGap);
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(baseLandType, "HillPersistence", null), wgBaseLand.HillPersistence * this.scenarioOptionsUi.hillConsistency);
            }

            var wGCoastLine = WGBehaviour.GetBehaviour<WGCoastline>(composition);
            if (wGCoastLine)
            {
                // The option's integer is used directly as the CoastAmount value.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(typeof(WGCoastline), "coasts", null), (WGCoastline.CoastAmount)this.scenarioOptionsUi.costAmount);
            }

            var wgRiver = WGBehaviour.GetBehaviour<WGRiver>(composition);
            if (wgRiver)
            {
                // The riverFrequency index selects a multiplier from the values table.
                var factor = this.scenarioOptionsUi.values.riverFrequency[this.scenarioOptionsUi.riverFrequency];

                var wgRiverType = wgRiver.GetType();
                // Both bounds are scaled and then rounded with Mathf.RoundToInt. For example, min
                // 2 and max 5 with factor 1.5 give 3 and 8, because 7.5 rounds to the even 8.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(wgRiverType, "minRiverFrequency", null), Mathf.RoundToInt(wgRiver.minRiverFrequency * factor));
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(wgRiverType, "maxRiverFrequency", null), Mathf.RoundToInt(wgRiver.maxRiverFrequency * factor));
            }

            var wgResources = WGBehaviour.GetBehaviour<WGResources>(composition);
            if (wgResources)
            {
                // The chosen resourceAmounts index looks up the spawn multiplier handed to
                // WGResources.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(typeof(WGResources), "overallSpawnedAmountMultiplier", null), this.scenarioOptionsUi.values.resourceAmount[this.scenarioOptionsUi.resourceAmounts]);
            }

            var importBeh = WGBehaviour.GetBehaviour<WGImportHeightMap>(composition);
            if (importBeh)
            {
                // Heightmap import takes the texture name and the water level straight from the
                // world options.
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(typeof(WGImportHeightMap), "heightTextureName", null), this.worldOptionsUi.heightmap);
                behMap.Add(new WGUserSpecification.BehaviourFieldIdentifier(typeof(WGImportHeightMap), "waterLevel", null), this.worldOptionsUi.waterLevel);
            }

            var wgUserSpecification = new WGUserSpecification(composition, behMap);
            return wgUserSpecification;
        }

        private ScenarioDefinition BuildNewScenarioDefinition()
        {
            // These are the same selected entries, in the same order, that ValidateStartGeneration
            // checked. That order ties together, by index, the objectives, the constraints and the
            // objective pairs built below.
            var selectedObjectives = this.scenarioOptionsUi.objectivesList.categories
                .SelectMany((p) => p.objectiveEntries).Where(e => e.selected).ToArray();

            var scenarioParameters = this.BuildScenarioParameters(selectedObjectives);

            var scenarioData = this.BuildScenarioData(selectedObjectives);

            var worldParameters = this.BuildWorldParameters();

            var difficultyParameters = this.BuildDifficultyParameters();

            var scenarioDefinition = ScriptableObject.CreateInstance<ScenarioDefinition>();

            scenarioDefinition.worldParameters = worldParameters;
            scenarioDefinition.difficultyParameters = difficultyParameters;
            scenarioDefinition.scenarioParameters = scenarioParameters;
            // The id is trimmed as in validation, so the stored id matches the duplicate checks.
            // name mirrors the id, while the typed display name goes into
            // scenarioParameters.scenarioName.
            scenarioDefinition.id = this.scenarioOptionsUi.id.Trim();
            scenarioDefinition.name = scenarioDefinition.id;
            scenarioDefinition.scenarioData = scenarioData;

            scenarioDefinition.optionSelections = this.BuildOptionSelections();

            return scenarioDefinition;
        }

        private ScenarioData BuildScenarioData(ScenarioObjectivesListViewUI.ObjectiveEntry[] selectedProductObjectives)
        {
            //Objectives data
            var scenarioData = new ScenarioData();
            // Each entry becomes one objective data. A ProductDefinition in userData makes a
            // product objective with that amount; anything else makes a profit objective with the
            // amount as a double. Optional entries get the Optional logic type.
            scenarioData.objectivesData = selectedProductObjectives.Select<ScenarioObjectivesListViewUI.ObjectiveEntry, IScenarioObjectiveData>(e =>
            {
                var constraintLogicType = e.optional ? ScenarioObjectiveBoolLogicType.Optional : ScenarioObjectiveBoolLogicType.Normal;
                //Objective in a form objective editor could understand
                if (e.userData is ProductDefinition)
                {
                    return new ScenarioProductObjective.Data((ProductDefinition) e.userData, e.amount)
                    {
                        boolLogicType = constraintLogicType
                    };
                }

                //Objective in a form objective editor could understand
                return new ScenarioProfitObjective.Data((double) e.amount)
                {
                    boolLogicType = constraintLogicType
                };
            }).ToArray();

            //Constraints data
            scenarioData.constraintsData = selectedProductObjectives.Select(e =>
            {
                // Each entry gets a time constraint of e.time years added to a new GamePeriod, and
                // index i here matches objective i.
                var period = new GamePeriod();

                return new ScenarioTimeConstraint.Data(period.AddYears(e.time));
            }).Cast<IScenarioConstraintData>().ToArray();
            return scenarioData;
        }

        private ScenarioParameters BuildScenarioParameters(ScenarioObjectivesListViewUI.ObjectiveEntry[] selectedProductObjectives)
        {
            // Syncs the scenario screen again before its logic fields are read below.
            this.scenarioOptionsUi.SyncUIToLogic();

            var scenarioParameters = new ScenarioParameters
            {
                bankruptcy = this.scenarioOptionsUi.bankruptcy,
                demolishing = this.scenarioOptionsUi.demolishing,
                loans = this.scenarioOptionsUi.loans,
                scenarioName = this.scenarioOptionsUi.name.Trim(),
                scenarioDescription = this.scenarioOptionsUi.description.Trim(),
                objectives = selectedProductObjectives.Select(o =>
                {
                    //Assign a objective type in a form the game could understand
                    ScenarioObjective objective;
                    // This uses the same userData test as BuildScenarioData, so the prefab kind
                    // matches the data kind at each index. Every objective is paired with the
                    // shared timeConstraintPrefab.
                    if (o.userData is ProductDefinition)
                    {
                        objective = this.productObjectivePrefab;
                    }
                    else
                    {
                        objective = this.moneyObjectivePrefab;
                    }

                    return new ScenarioParameters.ObjectiveConstraintPair(objective, this.timeConstraintPrefab);
                }).ToArray(),

                permanentEvents = this.scenarioOptionsUi.permanentEvents.events.Where(e => e.selected).Select(e =>
                {
                    var optionEvent = new ScenarioWorldEvent
                    {
                        data = e.worldEventData
                    };

                    // Event settings are indexed by the selected event difficulty. A null entry
                    // leaves settings unset, and an empty array is stored as null.
                    var settings = e.settings[this.difficultyOptionsUi.eventDifficulty.effect];
                    if (settings != null)
                    {
                        optionEvent.settings = e.settings[this.difficultyOptionsUi.eventDifficulty.effect].Length > 0
                            ? e.settings[this.difficultyOptionsUi.eventDifficulty.effect]
                            : null;
                    }

                    return optionEvent;
                }).ToArray(),

                constraints = new ScenarioConstraint[0],

                restrictedBuildings = this.scenarioOptionsUi.restrictedBuildings.categories
                    .SelectMany(c => c.elements)
                    .Where(e => e.selected)
                    .Select(e => (Building) e.userData).ToArray(),

                restrictedTags = new BuildingTag[0],

                winOneMode = this.scenarioOptionsUi.objectivesList.winOneMode
            };

            return scenarioParameters;
        }

        private DifficultyParameters BuildDifficultyParameters()
        {
            // Syncs the difficulty screen before the reads below.
            this.difficultyOptionsUi.SyncUIToLogic();

            // pollutionIntensity multiplies the difficulty setting by the map-size factor, for
            // example 1.2 × 0.5 = 0.6. Help buttons are set on and spawn help off.
            var difficultyParameters = new DifficultyParameters
            {
                dispatch = this.difficultyOptionsUi.dispatch,
                eventChanceModifier = this.difficultyOptionsUi.eventDifficulty.chanceModifier,
                eventDifficulty = this.difficultyOptionsUi.eventDifficulty.effect,
                infiniteResources = this.difficultyOptionsUi.infiniteResources,
                loan = this.difficultyOptionsUi.startingLoan,
                pollutionFalloff = this.difficultyOptionsUi.pollutionIntensity.falloff,
                pollutionIntensity = this.difficultyOptionsUi.pollutionIntensity.intensity * this.worldOptionsUi.mapSizePollutionIntensity,
                prices = this.difficultyOptionsUi.prices,
                resourceDifficultyIndex = this.difficultyOptionsUi.resourceFrequency,
                scoreModifier = this.difficultyOptionsUi.ComputeScoreModifier(),
                showHelpButtons = true,
                spawnHelp = false,
                terraforming = this.difficultyOptionsUi.terraforming,
                traffic = this.difficultyOptionsUi.traffic,
                upkeep = this.difficultyOptionsUi.upkeep,
                easyChains = this.difficultyOptionsUi.easyChains
            };

            return difficultyParameters;
        }

        private WorldParameters BuildWorldParameters()
        {
            // Syncs the world screen. seed and techTree come from the scenario screen, and regions
            // is set on.
            this.worldOptionsUi.SyncUIToLogic();

            var worldParameters = new WorldParameters
            {
                composition = this.worldOptionsUi.composition,
                enableStaticBatching = this.worldOptionsUi.staticBatching,
                lane = this.worldOptionsUi.roadOrientation,
                seed = this.scenarioOptionsUi.seed,
                aiCount = this.worldOptionsUi.aiNumber,
                size = this.worldOptionsUi.mapSize,
                regionSize = this.worldOptionsUi.regionSize,
                settlementNames = this.worldOptionsUi.settlementNames,
                techTree = this.scenarioOptionsUi.techTree,
                regions = true
            };

            return worldParameters;
        }

        /// <summary>
        /// World selections come first, then difficulty ones, and each call builds a new list.
        /// </summary>
        private List<KeyValuePair<string, int>> BuildOptionSelections()
        {
            var selections = new List<KeyValuePair<string, int>>();

            selections.AddRange(this.worldOptionsUi.GetOptionSelections());
            selections.AddRange(this.difficultyOptionsUi.GetOptionSelections());

            return selections;
        }
    }
}
