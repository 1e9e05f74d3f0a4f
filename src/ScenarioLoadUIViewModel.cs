/*
 * Backs the scenario loading screen. When enabled, it groups every scenario asset by category,
 * putting uncategorised ones under the user category, validates each scenario's objectives and
 * clears any selection. Selecting a valid entry fills the objective, event and property lists for
 * display from that scenario's definition. Loading builds world generation parameters from the
 * definition, stages them and starts the game. Awake must create the properties factory before
 * OnEnable runs, because clearing the selection uses it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioLoadUIViewModel : MonoBehaviour
    {
        public TMP_Text scenarioTitle;
        public TMP_Text scenarioInfo;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory optionalObjectiveCategory;
        public ScenarioExporter scenarioExporter;
        public GameObject scenarioDefaultComposition;
        public GameObject worldDataComposition;
        public GameObject heightmapComposition;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory userScenarioCategory;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory eventsCategory;
        [SerializeField] ScenarioLocalizations scenarioLocalizations;
        [SerializeField] GeneralLocalizations generalLocalizations;

        public List<ScenarioCategoryUIEntry> categories;
        /// <summary>
        /// Display entry for one scenario; description holds the scenario text plus any validation
        /// warnings, and isValid gates both loading and the detail lists.
        /// </summary>
        public class ScenarionUIEntry
        {
            public ScenarioDefinition scenarioDefinition;
            public string name => scenarioDefinition.scenarioParameters.scenarioName;
            public string description { get; set; }
            public bool winOneMode => scenarioDefinition.scenarioParameters.winOneMode;
            /// <summary>
            /// SetSelectedScenario clears this flag on every entry before setting it on one, so
            /// that path leaves at most one entry selected.
            /// </summary>
            public bool isSelected;
            public bool isValid;
        }

        public class ScenarioCategoryUIEntry
        {
            public ScenarioCategory category;
            public string name => category.categoryName;
            public List<ScenarionUIEntry> scenarios;
        }

        public ScenarionUIEntry selectedScenario { get; set; }
        public bool hasSelectedScenario => selectedScenario != null;
        /// <summary>
        /// Starts on the objectives tab; the two tab methods at the end switch it.
        /// </summary>
        public bool objectivesTabSelected {get; set; } = true;
        public List<ScenarioCategoryUIView> selectedObjectiveCategories = new List<ScenarioCategoryUIView>();
        public List<ScenarioCategoryUIView> selectedEventCategories = new List<ScenarioCategoryUIView>();
        public List<ScenarioPropertyUIView> selectedScenarioProperties => scenarioPropertiesViewFactory.properties;
        /// <summary>
        /// An invalid scenario can still be selected, but this stays false for it.
        /// </summary>
        public bool canLoadSelectedScenario => selectedScenario != null && selectedScenario.isValid;

        private ScenarioPropertiesViewFactory scenarioPropertiesViewFactory;
        /// <summary>
        /// Shared across scenarios and cleared at the start of each BuildScenarioEntry, so each
        /// entry only shows its own warnings.
        /// </summary>
        private List<string> warnings = new List<string>();

        void Awake()
        {
            scenarioPropertiesViewFactory = new ScenarioPropertiesViewFactory(scenarioLocalizations, generalLocalizations);
        }

        void OnEnable()
        {
            var cats = new Dictionary<ScenarioCategory, List<ScenarionUIEntry>>();

            GameData.instance.GetAssets<ScenarioDefinition>().ForEach(s =>
            {
                // Scenarios without a category go into the user scenario category.
                var cat = s.category ?? userScenarioCategory;

                if (!cats.TryGetValue(cat, out var list))
                {
                    list = new List<ScenarionUIEntry>();
                    cats.Add(cat, list);
                }
                list.Add(BuildScenarioEntry(s));
            });

            // One entry per distinct category, in the dictionary's enumeration order.
            categories = cats.Select(p => new ScenarioCategoryUIEntry { category = p.Key, scenarios = p.Value}).ToList();
            // Any previous selection and its detail lists are reset each time the screen is
            // enabled.
            ClearSelectedScenario();
        }

        private ScenarionUIEntry BuildScenarioEntry(ScenarioDefinition scenario)
        {
            warnings.Clear();
            var valid = true;
            // Every objective is validated without stopping at the first failure, so all warnings
            // are gathered; the scenario is valid only if each Validate call returns true.
            for (var i = 0; i < scenario.scenarioParameters.objectives.Length; i++)
            {
                // Objective data is matched by index and is null when the scenario has no stored
                // data or no objectives data array.
                var objectiveData = scenario.scenarioData?.objectivesData?[i];
                if (!scenario.scenarioParameters.objectives[i].objective.Validate(objectiveData, scenarioLocalizations, warnings))
                    valid = false;
            }

            // Each warning is wrapped in a red rich-text tag and joined after the description,
            // e.g. description D with warnings A and B gives D, a red A line and a red B line;
            // with no warnings, D is still followed by a newline.
            var warnTxt = string.Join("\n", warnings.Select(w => $"<color=\"red\">{w}</color>"));
            return new ScenarionUIEntry
            {
                scenarioDefinition = scenario,
                isValid = valid,
                description = string.Join("\n", scenario.scenarioParameters.scenarioDescription, warnTxt)
            };
        }

        void RegisterObjectives(ScenarioDefinition scenarioDefinition)
        {
            selectedObjectiveCategories.Clear();
            for(var i = 0; i < scenarioDefinition.scenarioParameters.objectives.Length; i++)
            {
                var scenarioObjective = scenarioDefinition.scenarioParameters.objectives[i];
                // Stored data at index i is used when present; otherwise the objective creates
                // fresh data, so descriptions and icons still work for scenarios without saved
                // data.
                var objectiveData = scenarioDefinition.scenarioData?.objectivesData?[i] ?? scenarioObjective.objective.CreateData();

                // Optional objectives are grouped under the single optional category instead of
                // their own, and objectives left with no category are skipped.
                var isOptional = scenarioObjective.objective.GetBoolLogic(objectiveData) == ScenarioObjectiveBoolLogicType.Optional;
                var category = isOptional ? optionalObjectiveCategory : scenarioObjective.objective.category;

                if (category == null)
                    continue;

                // Categories are created on first use and then reused, so they appear in the order
                // of their first objective.
                var cUIView = selectedObjectiveCategories.Find(e => e.category == category);
                if (cUIView == null)
                {
                    cUIView = new ScenarioCategoryUIView { name = category.categoryName, category = category };
                    selectedObjectiveCategories.Add(cUIView);
                }

                var objDescription = scenarioObjective.objective.GetDescription(objectiveData);
                // Constraint data comes from stored data at index i when present, otherwise from
                // the constraint if one is set; without a constraint, the status text is empty.
                var constData = scenarioDefinition.scenarioData?.constraintsData?[i] ?? (scenarioObjective.constraint ? scenarioObjective.constraint.CreateData() : null);
                var constraintDescription = scenarioObjective.constraint ? scenarioObjective.constraint.GetDescription(constData) : string.Empty;
                cUIView.elements.Add(new ScenarioComponentEntryUIView
                {
                    progress = 1.0f,
                    constraintProgress = 0.0f,
                    icon =  scenarioObjective.objective.GetIcon(objectiveData),
                    completed = false,
                    index = i,
                    description = objDescription,
                    status = objDescription,
                    constraintStatus = constraintDescription,
                    optional = isOptional
                });
            }
        }

        void RegisterEvents(ScenarioDefinition scenarioDefinition)
        {
            selectedEventCategories.Clear();
            // The events category is added only when there is at least one permanent event, and
            // each event shows its name as its status.
            if (scenarioDefinition.scenarioParameters.permanentEvents.Length > 0)
            {
                var cUIView = new ScenarioCategoryUIView { name = eventsCategory.categoryName, category = eventsCategory };
                selectedEventCategories.Add(cUIView);

                for (var i = 0; i < scenarioDefinition.scenarioParameters.permanentEvents.Length; i++)
                {
                    var scenarioEvent = scenarioDefinition.scenarioParameters.permanentEvents[i];
                    cUIView.elements.Add(new ScenarioComponentEntryUIView
                    {
                        index = i,
                        icon = scenarioEvent.data.icon,
                        description = scenarioEvent.data.description,
                        status = scenarioEvent.data.eventName
                    });
                }
            }
        }

        public void OpenScenariosFolder()
        {
            Application.OpenURL(scenarioExporter.GetExportedScenariosModPath());
        }

        ScenarionUIEntry GetSelected()
        {
            return categories.SelectMany(c => c.scenarios).FirstOrDefault(s => s.isSelected);
        }

        public void LoadSelectedScenario()
        {
            // Does nothing when no entry is selected.
            var selected = categories.SelectMany(c => c.scenarios).FirstOrDefault(s => s.isSelected);
            if (selected != null)
                LoadScenario(selected);
        }

        public void LoadScenario(ScenarionUIEntry entry)
        {
            var scenario = entry.scenarioDefinition;

            // World parameters, difficulty parameters, option selections and the composition
            // chosen by GetWorldComposition are combined into a generated-world source that also
            // carries the scenario itself.
            WorldStartupParameters.WorldSourceGenerate worldSource = new WorldStartupParameters.WorldSourceGenerate(scenario.worldParameters, scenario.difficultyParameters, new WGUserSpecification(GetWorldComposition(scenario)), scenario.optionSelections)
            {
                scenario = scenario
            };

            // The source is staged before StartGame is called on the main menu instance.
            WorldStartupParameters.Stage(worldSource);

            ManagerBehaviour<MainMenu>.instance.StartGame();
        }

        GameObject GetWorldComposition(ScenarioDefinition definition)
        {
            // Order of precedence: a heightmap name wins, then attached world data, then the
            // scenario's own composition, and finally the default composition.
            if (!string.IsNullOrEmpty(definition.heightmapName))
                return heightmapComposition;            

            if (definition.worldData)
                return worldDataComposition;

            return definition.composition?.gameObject ?? scenarioDefaultComposition;
        }

        public void SetSelectedScenario(ScenarionUIEntry entry)
        {
            // Every entry's flag is cleared first, so only the new entry stays selected.
            categories.ForEach(c => c.scenarios.ForEach(s => s.isSelected = false));
            entry.isSelected = true;

            selectedScenario = entry;

            // Only valid entries rebuild the objective, event and property lists.
            if(entry.isValid)
                RegisterObjectives(entry.scenarioDefinition);
            
            if(entry.isValid)
                RegisterEvents(entry.scenarioDefinition);

            if(entry.isValid)
                scenarioPropertiesViewFactory.RegisterProperties(entry.scenarioDefinition);
        }

        void ClearSelectedScenario()
        {
            // Relies on the factory created in Awake; leaves the screen with no selection and
            // empty details.
            scenarioPropertiesViewFactory.Clear();
            selectedEventCategories.Clear();
            selectedObjectiveCategories.Clear();
            categories.ForEach(c => c.scenarios.ForEach(s => s.isSelected = false));
            scenarioTitle.text = string.Empty;
            scenarioInfo.text = string.Empty;
            selectedScenario = null;
        }

        public void SelectObjectivesTab() => objectivesTabSelected = true;

        public void SelectPropertiesTab() => objectivesTabSelected = false;

    }
}
