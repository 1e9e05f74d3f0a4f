/*
 * Builds the scenario setup panel on top of OptionsUI. Awake picks a random seed and copies the
 * default map-generation values from the inspector before the base Awake runs. Bootstrap first
 * fills the restricted-buildings, permanent-events and objectives list views from GameData, then
 * adds one option row per setting. Each Add helper creates a control through Create, binds it to a
 * property with boxed getter and setter lambdas, registers a DifficultyOptionDescriptionModel and
 * appends the control to options. Action rows also show or hide their description on the
 * ScenarioOptionDescription controller when toggled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ScenarioOptionsUI : OptionsUI
    {
        /// <summary>
        /// Set through the action rows that Bootstrap adds with AddAction.
        /// </summary>
        public bool productObjectivesOpen { get; set; }

        public bool restrictedBuildingsOpen { get; set; }

        public bool permanentEventsOpen { get; set; }

        /// <summary>
        /// Used twice: as the character limit of the seed field and as the number of digits of the
        /// random seed chosen in Awake.
        /// </summary>
        public int maxSeedLength = 6;

        public int maxDescriptionLength = 128;

        /// <summary>
        /// Starting amounts and years given to the objective entries that InitializeObjectives
        /// builds.
        /// </summary>
        public int defaultMoneyObjectiveAmount = 10000000;

        public int defaultProductAmount = 100;

        public int defaultObjectiveYears = 20;

        public Localizations localizations;

        public Values values;

        /// <summary>
        /// Buildings in any of these categories are left out of the restricted-buildings list.
        /// </summary>
        [GameDataObjectProperty(typeof(DataCategory))]
        public DataCategory[] blacklistedBuildingCategories;

        /// <summary>
        /// Shared by every action row, so the rows are grouped in one Unity ToggleGroup.
        /// </summary>
        public ToggleGroup activeActionsToggleGroup;

        [NonLocalizedField]
        public ScenarioObjectivesListViewUI objectivesList;

        public ValueMaskListViewUI restrictedBuildings;

        public ScenarioEventsListViewUI permanentEvents;

        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory moneyObjectiveCategory;

        /// <summary>
        /// Supplies the objective measure shown on every product entry.
        /// </summary>
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory productCateogry;

        [NonLocalizedField]
        private string _name = "New Scenario";

        /// <summary>
        /// A new GUID string for each instance unless the id option overwrites it.
        /// </summary>
        [NonLocalizedField]
        private string _id = Guid.NewGuid().ToString();

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string description { get; set; }

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int seed { get; set; }

        public int costAmount { get; set; }

        public int riverFrequency { get; set; }

        public int resourceAmounts { get; set; }

        public int resourceRichness { get; set; }

        public bool bankruptcy { get; set; } = true;

        public bool demolishing { get; set; } = true;
        
        public bool loans { get; set; } = true;

        private bool terraforming { get; set; } = true;

        /// <summary>
        /// The hill values start at 1 and are edited by percentage sliders bounded by 0.01 and 2.
        /// </summary>
        public float hillAmount { get; set; } = 1f;

        public float hillHeight { get; set; } = 1f;

        public float hillGap { get; set; } = 1f;

        public float hillConsistency { get; set; } = 1f;

        public bool techTree { get; set; } = true;

        public override void Awake()
        {
            // Random.Range excludes its int upper bound. With maxSeedLength 6 the bound is 10^6 -
            // 1 = 999999, so the seed falls in 0..999998 and fits in six characters. With
            // maxSeedLength 0 the Max keeps the bound at 1, so the seed is 0.
            seed = UnityEngine.Random.Range(0, Mathf.Max(1, Mathf.RoundToInt(Mathf.Pow(10, maxSeedLength)) - 1));

            // These are assigned before base.Awake runs, so anything the base reads during Awake
            // sees the defaults.
            costAmount = values.defaultCostAmount;
            riverFrequency = values.defaultRiverFrequency;
            resourceAmounts = values.defaultResourceAmount;
            resourceRichness = values.defaultResourceRichness;

            base.Awake();
        }

        public override void Bootstrap()
        {
            // The list views are filled before any rows are added.
            InitializeBuildings();
            InitializeEvents();
            InitializeObjectives();

            Localizations _localizations = localizations;

            AddStringOption(_localizations.name.name, _localizations.name.description, () => name, v => name = v);
            AddStringAreaOption(_localizations.description.name, _localizations.description.description,
                () => description, v => description = v, maxDescriptionLength);
            AddStringOption(_localizations.id.name, _localizations.id.description, () => id, v => id = v);
            AddIntOption(_localizations.seed.name, _localizations.seed.description, () => seed, v => seed = v,
                maxSeedLength);

            // Each action row opens its list view through the matching *Open flag.
            AddAction(_localizations.objectives.name, _localizations.objectives.description,
                _localizations.selectObjectives, () => productObjectivesOpen, v => productObjectivesOpen = v);
            AddAction(_localizations.buildings.name, _localizations.buildings.description,
                _localizations.selectBuildings, () => restrictedBuildingsOpen, v => restrictedBuildingsOpen = v);

            AddAction(_localizations.events.name, _localizations.events.description,
                _localizations.selectEvents, () => permanentEventsOpen, v => permanentEventsOpen = v);

            AddToggleOption(_localizations.bankruptcy.name, _localizations.bankruptcy.description,
                () => bankruptcy, v => bankruptcy = v);
            AddToggleOption(_localizations.demolishing.name, _localizations.demolishing.description,
                () => demolishing, v => demolishing = v);
            AddToggleOption(_localizations.loans.name, _localizations.loans.description,
                () => loans, v => loans = v);
            AddToggleOption(_localizations.techTree.name, _localizations.techTree.description,
                () => techTree, v => techTree = v);

            AddPercentageOption(_localizations.hillAmount.name, _localizations.hillAmount.description,
                () => hillAmount, v => hillAmount = v);
            AddPercentageOption(_localizations.hillHeight.name, _localizations.hillHeight.description,
                () => hillHeight, v => hillHeight = v);
            AddPercentageOption(_localizations.hillGap.name, _localizations.hillGap.description,
                () => hillGap, v => hillGap = v);
            AddPercentageOption(_localizations.hillConsistency.name, _localizations.hillConsistency.description,
                () => hillConsistency, v => hillConsistency = v);

            // Each enum row stores the selected index of its localized values array as an int.
            AddEnumOption(localizations.coastAmount, () => costAmount, v => costAmount = v);
            AddEnumOption(localizations.riverFrequency, () => riverFrequency, v => riverFrequency = v);
            AddEnumOption(localizations.resourceAmount, () => resourceAmounts, v => resourceAmounts = v);
            AddEnumOption(localizations.resourceRichness, () => resourceRichness, v => resourceRichness = v);
        }

        private void InitializeBuildings()
        {
            // Buildings that pass ShowBuildingInList are grouped by category. Each category
            // becomes one CategoryDescription named after it, holding one mask element per
            // building with the Building itself as the element value.
            restrictedBuildings.Initialize(GameData.instance.GetAssets<Building>().Where(ShowBuildingInList).ToMultiValueDictionary(v => v.category)
                .Select(p => new ValueMaskListViewUI.CategoryDescription(p.Key.categoryName,
                    p.Value.Select(v => new ValueMaskListViewUI.MaskElementDescription(new UIContent(v.buildingName, v.svgIcon, v.description), v)).ToList())).ToList());
        }

        private bool ShowBuildingInList(Building building)
        {
            // The category check uses Unity's object bool, so buildings without a category are
            // excluded, as are modules and any building whose category is blacklisted.
            return building.category && !building.isModule &&
                   Array.IndexOf(blacklistedBuildingCategories, building.category) < 0;
        }

        private void InitializeEvents()
        {
            permanentEvents.Initialize(GameData.instance.GetAssets<StaticWorldEventData>().Select(e =>
            {
                var entry = new ScenarioEventsListViewUI.ScenarioEventEntry();
                entry.content = new UIContent(e.eventName, e.icon, e.description);
                entry.worldEventData = e;
                // Outer array of three slots whose inner arrays start null.
                entry.settings = new WorldEventEffectBuildSettings[3][];
                // Marks events whose effects include a random filter for buildings, products or
                // recipes.
                entry.hasSettings = EventNeedBuildingSelection(e) || EventNeedProductSelection(e) ||
                                    EventNeedRecipeSelection(e);
                return entry;
            }).ToList());
        }

        private void InitializeObjectives()
        {
            List<ScenarioObjectivesListViewUI.ObjectiveCat> cats = new List<ScenarioObjectivesListViewUI.ObjectiveCat>();
            // Priority -1 sorts the money category ahead of any product category with a higher
            // uiOrder. Because Initialize expands the first category after sorting, that category
            // then starts expanded.
            ScenarioObjectivesListViewUI.ObjectiveCat cat = new ScenarioObjectivesListViewUI.ObjectiveCat()
            {
                name = moneyObjectiveCategory.categoryName, objectiveEntries = new List<ScenarioObjectivesListViewUI.ObjectiveEntry>
                {
                    new ScenarioObjectivesListViewUI.ObjectiveEntry()
                    { amount = defaultMoneyObjectiveAmount, icon = moneyObjectiveCategory.svgIcon, name = moneyObjectiveCategory.categoryName, time = defaultObjectiveYears, measure = moneyObjectiveCategory.objectiveMeasure },
                }, priority = -1
            };
            cats.Add(cat);
            foreach (var product in GameData.instance.GetAssets<ProductDefinition>())
            {
                // Products without a category get no objective entry.
                if (!product.category)
                    continue;

                // Categories are matched by the top-level category name. The first product found
                // under a name creates its category, with priority taken from that product's own
                // category uiOrder. A top-level name equal to the money category's name puts
                // products into the money category.
                string catName = product.category.TopLevelCategory().categoryName;
                cat = cats.FirstOrDefault(c => c.name == catName);
                if (cat == null)
                {
                    cat = new ScenarioObjectivesListViewUI.ObjectiveCat
                    {
                        name = catName,
                        objectiveEntries = new List<ScenarioObjectivesListViewUI.ObjectiveEntry>(),
                        priority = product.category.uiOrder
                    };

                    cats.Add(cat);
                }

                // userData carries the ProductDefinition. The money entry leaves it null.
                cat.objectiveEntries.Add(new ScenarioObjectivesListViewUI.ObjectiveEntry
                    { userData = product, name = product.productName, amount = defaultProductAmount, time = defaultObjectiveYears, icon = product.svgIcon, measure = productCateogry.objectiveMeasure });
            }
            objectivesList.Initialize(cats);
        }

        private void AddEnumOption(Localizations.EnumOption optionLoc, Func<int> getter, Action<int> setter)
        {
            var option = Create<EnumOptionUI>(OptionType.Enum);
            // The control passes values as object, so they are cast back to int before reaching
            // the setter.
            option.Initialize(() => getter(), v => setter((int)v), optionLoc.name);
            option.SetEnumValues(optionLoc.values);
            RegisterDescription(option, new DifficultyOptionDescriptionModel(optionLoc.name, optionLoc.description));
            options.Add(option);
        }

        private void AddPercentageOption(string title, string description, Func<float> getter, Action<float> setter)
        {
            DynamicPercentageOptionUI option =
                Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            option.SetSliderProps(0.01f, 2f, 0.05f, false);
            // The slider value arrives as object and is cast to float for the setter.
            option.Initialize(() => getter(), v => setter((float)v), title);
            RegisterDescription(option, new DifficultyOptionDescriptionModel(title, description));
            options.Add(option);
        }

        private void AddAction(string title, string description, string buttonText, Func<bool> getter, Action<bool> setter)
        {
            var option = Create<ActionOptionUI>(OptionType.Action);

            var descriptionModel = new DifficultyOptionDescriptionModel(title, description);
            // The toggle callback casts descriptionController to ScenarioOptionDescription, which
            // throws if the controller is of another type. Turning the row on adds the row's
            // description model to the controller's defaults, and turning it off removes the same
            // instance. The model is created once per row and also registered below, so adding and
            // removing always refer to the same object.
            option.Initialize(() => getter(), v =>
            {
                var scenarioDescription = (ScenarioOptionDescription)descriptionController;
                setter((bool) v);
                if ((bool)v)
                {
                    scenarioDescription.AddDescriptionDefault(descriptionModel);
                }
                else
                {
                    scenarioDescription.RemoveDescriptionDefault(descriptionModel);
                }
            }, title);
            option.SetButtonText(buttonText);
            option.SetToggleGroup(activeActionsToggleGroup);
            RegisterDescription(option, descriptionModel);
            options.Add(option);
        }

        private void AddIntOption(string title, string description, Func<int> getter, Action<int> setter, int maxCharacters)
        {
            IntOptionUI option = Create<IntOptionUI>(OptionType.Int);
            // The character limit is set on the input field before Initialize binds the value.
            option.inputField.characterLimit = maxCharacters;
            option.Initialize(() => getter(), v => setter((int)v), title);
            RegisterDescription(option, new DifficultyOptionDescriptionModel(title, description));
            options.Add(option);
        }

        private void AddStringOption(string title, string description, Func<string> getter, Action<string> setter)
        {
            StringOptionUI option = Create<StringOptionUI>(OptionType.String);
            option.Initialize(() => getter(), v => setter((string) v), title);
            RegisterDescription(option, new DifficultyOptionDescriptionModel(title, description));
            options.Add(option);
        }

        private void AddStringAreaOption(string title, string description, Func<string> getter, Action<string> setter, int maxLength)
        {
            StringOptionUI option =
                Create<StringOptionUI>(OptionType.StringArea);
            option.Initialize(() => getter(), v => setter((string) v), title);
            // The limit is applied after Initialize, directly on the field of the string area.
            option.field.characterLimit = maxLength;
            RegisterDescription(option, new DifficultyOptionDescriptionModel(title, description));
            options.Add(option);
        }

        private void AddToggleOption(string title, string description, Func<bool> getter, Action<bool> setter)
        {
            EnumOptionUI option = Create<EnumOptionUI>(OptionType.Enum);
            // A toggle is shown as a two-value enum: index 0 means false and index 1 means true,
            // matching the disabled/enabled order on the next line.
            option.Initialize(() => getter() ? 1 : 0, v => setter((int) v == 1), title);
            option.SetEnumValues(new [] {localizations.disabled, localizations.enabled});
            RegisterDescription(option, new DifficultyOptionDescriptionModel(title, description));
            options.Add(option);
        }

        public static bool EventNeedProductSelection(StaticWorldEventData worldEvent)
        {
            // True when some difficulty has an effect type that needs products together with an
            // effect whose product filter amount is Random. The two effects may be different
            // entries of the same difficulty.
            return worldEvent.GetDifficulties().Any(d => d.effects.Any(e => WorldEventFilterCache.NeedsProducts(e.type)) && d.effects.Any(e => e.productFilter.amount == WorldEventEffectFilterAmount.Random));
        }

        public static bool EventNeedBuildingSelection(StaticWorldEventData worldEvent)
        {
            // Same test as the product check, using the building effect types and the building
            // filter.
            return worldEvent.GetDifficulties().Any(d => d.effects.Any(e => WorldEventFilterCache.NeedsBuildings(e.type)) && d.effects.Any(e => e.buildingFilter.amount == WorldEventEffectFilterAmount.Random));
        }

        public static bool EventNeedRecipeSelection(StaticWorldEventData worldEvent)
        {
            // Same test as the product check, using the recipe effect types and the recipe filter.
            return worldEvent.GetDifficulties().Any(d => d.effects.Any(e => WorldEventFilterCache.NeedsRecipes(e.type)) && d.effects.Any(e => e.recipeFilter.amount == WorldEventEffectFilterAmount.Random));
        }

        [Serializable]
        public class Values
        {
            public int defaultCostAmount;
            public int defaultRiverFrequency;
            public int defaultResourceAmount;
            public int defaultResourceRichness;

            public float[] riverFrequency;
            public float[] resourceAmount;
            public float[] resourceRichness;
        }

        [Serializable]
        [LocalizedType]
        public class Localizations
        {
            [Header("Generic")]
            public string enabled;
            public string disabled;

            public string eventsCategoryName;

            [Header("Options")]
            public Option bankruptcy = new Option("Bankruptcy");

            public Option demolishing = new Option("Demolishing");
            public Option loans = new Option("Loans");

            public Option seed = new Option("Seed");

            public Option name = new Option("Name");

            public Option description = new Option("Description");

            public Option id = new Option("Unique ID");

            public Option buildings = new Option("Allowed Buildings");

            public string selectBuildings = "Select Buildings";

            public Option events = new Option("Permanent Events");

            public string selectEvents = "Select Events";

            public Option objectives = new Option("Objectives");

            public string selectObjectives = "Select Objectives";

            public Option hillAmount = new Option("Hill Amount");

            public Option hillHeight = new Option("Hill Average Height");

            public Option hillGap = new Option("Hill Gap");

            public Option hillConsistency = new Option("Hill Consistency");

            public EnumOption coastAmount = new EnumOption("Coast Amount");

            public EnumOption riverFrequency = new EnumOption("River Frequency");

            public EnumOption resourceAmount = new EnumOption("Resource Amount");

            public EnumOption resourceRichness = new EnumOption("Resource Richness");

            public Option techTree = new Option("Tech Tree");

            [Serializable]
            [LocalizedType]
            public class Option
            {
                public string name;
                [TextArea]
                public string description;

                public Option(string name)
                {
                    this.name = name;
                }
            }

            [Serializable]
            [LocalizedType]
            public class EnumOption : Option
            {
                /// <summary>
                /// Choices shown by AddEnumOption. The index of the chosen string is the int passed
                /// to the setter.
                /// </summary>
                public string[] values;

                public EnumOption(string name) : base(name)
                {
                }
            }
        }
    }
}
