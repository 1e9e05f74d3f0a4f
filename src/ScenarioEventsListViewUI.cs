/*
 * Holds a list of scenario event entries and opens a selection tooltip where, for one entry,
 * objects can be picked for each effect of its world event at the current event difficulty. Each
 * tooltip tab stands for one effect. GetCategories and GetObjects rebuild a filter cache for that
 * event and list only the buildings, products or recipes whose effect filter amount is Random.
 * Each pick toggles the object in the entry's settings for that difficulty and tab, and
 * GetObjEnabled reads those same settings back to mark chosen objects, while GetObjName and
 * GetIcon supply the display text and icons.
 */
using SVGImporter;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Utils = ProjectAutomata.Utils;

namespace ProjectAutomata
{
    public class ScenarioEventsListViewUI : MonoBehaviour
    {
        /// <summary>
        /// Pairs an effect type with the category shown as that effect's tab label;
        /// OpenProductSelection uses First on this list, so every effect type an event uses needs
        /// an entry here or opening throws.
        /// </summary>
        [Serializable]
        public struct WorldEventEffectCat
        {
            public WorldEventEffectType type;
            [GameDataObjectProperty(typeof(DataCategory), "worldEventEffectCategory")]
            public DataCategory category;
        }

        public List<WorldEventEffectCat> effectTypeCategories;
        public DifficultyOptionsUI difficultyOptionsUi;

        [GameDataObjectProperty(typeof(DataCategory))]
        public DataCategory recipeCategory;

        public GenericSelectionTooltip selectionTooltip;
        public List<ScenarioEventEntry> events  = new List<ScenarioEventEntry>();
        public ScenarioEventEntry activeEntry;

        private WorldEventFilterCache filterCache = new WorldEventFilterCache();

        public bool hasActiveEntry => activeEntry != null;
        public bool hasAdditionalSelections { get; set; }

        public class ScenarioEventEntry
        {
            public UIContent content { get; set; }
            /// <summary>
            /// Chosen objects, indexed first by event difficulty value and then by effect tab; the
            /// outer array must exist with a slot for the current difficulty before the tooltip
            /// toggles or reads it, while each inner array may start null.
            /// </summary>
            public WorldEventEffectBuildSettings[][] settings;
            public bool selected { get; set; }
            public bool hasSettings { get; set; }
            public string name => content.text;
            public SVGAsset icon => content.icon;
            public string tooltip => content.tooltip;
            public StaticWorldEventData worldEventData { get; set; }

            public void ToggleSelected() => selected = !selected;
        }

        public void Initialize(List<ScenarioEventEntry> events) => this.events = events;

        public void OpenProductSelection(ScenarioEventEntry entry, object anchor)
        {
            var worldEvent = entry.worldEventData;
            // The difficulty is read once here, so picks made while this tooltip is open go to the
            // slot that was current when it opened.
            var difficulty = difficultyOptionsUi.eventDifficulty.effect;

            selectionTooltip.Open(
                (p, tab) =>
                {
                    // Sized from tab + 1 before the slot at index tab is used below, e.g. a pick
                    // on tab 2 asks for three slots for this difficulty.
                    Utils.InitializeOrResize(ref entry.settings[difficulty], tab + 1);

                    if (p is ProductDefinition def)
                    {
                        entry.settings[difficulty][tab].products ??= new List<ProductDefinition>();

                        // Remove returns false when the product is absent, so this toggles it: the
                        // first pick adds it, and a second pick of the same product removes it.
                        if (!entry.settings[difficulty][tab].products.Remove(def))
                            entry.settings[difficulty][tab].products.Add(def);
                    }
                    else if (p is Building building)
                    {
                        entry.settings[difficulty][tab].buildings ??= new List<Building>();

                        if (!entry.settings[difficulty][tab].buildings.Remove(building))
                            entry.settings[difficulty][tab].buildings.Add(building);
                    }
                    else if (p is Recipe recipe)
                    {
                        entry.settings[difficulty][tab].recipes ??= new List<Recipe>();

                        if (!entry.settings[difficulty][tab].recipes.Remove(recipe))
                            entry.settings[difficulty][tab].recipes.Add(recipe);
                    }
                },
                (RectTransform) anchor,
                worldEvent.GetDifficulty(difficulty).effects
                    .Select(e => effectTypeCategories.First(c => c.type == e.type).category).ToList(),
                (c, tab) => GetObjects(worldEvent, tab, c),
                t => GetCategories(worldEvent, t),
                GetObjName,
                (obj, tab) => GetObjEnabled(entry, tab, obj),
                GetIcon);
        }

        private List<DataCategory> GetCategories(StaticWorldEventData e, int tab)
        {
            // Tabs past the easy difficulty's effect count get no categories; the bound comes from
            // easy while the data below comes from the current difficulty.
            if (tab >= e.easy.effects.Count)
                return new List<DataCategory>();

            // The cache is cleared and rebuilt on every call for just this event, with no dynamic
            // events, so results follow the current difficulty.
            filterCache.Clear();
            filterCache.Initialize(new[]{e}, Array.Empty<DynamicWorldEventData>(), difficultyOptionsUi.eventDifficulty.effect);
            
            var data = e.GetDifficulty(difficultyOptionsUi.eventDifficulty.effect);
            
            // Checks run buildings, then products, then recipes, and the first effect kind that
            // applies with a Random filter amount decides the list; an effect whose filter is not
            // Random offers nothing to pick.
            if (WorldEventFilterCache.NeedsBuildings(data.effects[tab].type) && data.effects[tab].buildingFilter.amount == WorldEventEffectFilterAmount.Random)
                return filterCache[data.effects[tab].buildingFilter].Cast<Building>().Select(b => b.category.TopLevelCategory()).Distinct().ToList();

            if (WorldEventFilterCache.NeedsProducts(data.effects[tab].type) && data.effects[tab].productFilter.amount == WorldEventEffectFilterAmount.Random)
                return filterCache[data.effects[tab].productFilter].Cast<ProductDefinition>().Select(b => b.category.TopLevelCategory()).Distinct().ToList();
            
            if (WorldEventFilterCache.NeedsRecipes(data.effects[tab].type) && data.effects[tab].recipeFilter.amount == WorldEventEffectFilterAmount.Random)
                return new List<DataCategory> { recipeCategory };

            return new List<DataCategory>();
        }

        private List<object> GetObjects(StaticWorldEventData e, int tab, DataCategory dataCategory)
        {
            // Rebuilds the cache the same way as GetCategories and checks in the same buildings,
            // products, recipes order, so the objects match the categories offered for this tab.
            filterCache.Clear();
            filterCache.Initialize(new[]{e}, Array.Empty<DynamicWorldEventData>(), difficultyOptionsUi.eventDifficulty.effect);
            
            var data = e.GetDifficulty(difficultyOptionsUi.eventDifficulty.effect);
            
            if (WorldEventFilterCache.NeedsBuildings(data.effects[tab].type) && data.effects[tab].buildingFilter.amount == WorldEventEffectFilterAmount.Random)
                return filterCache[data.effects[tab].buildingFilter].Where(b => ((Building)b).category.IsInCategory(dataCategory)).ToList();

            if (WorldEventFilterCache.NeedsProducts(data.effects[tab].type) && data.effects[tab].productFilter.amount == WorldEventEffectFilterAmount.Random)
                return filterCache[data.effects[tab].productFilter].Where(p => ((ProductDefinition)p).category.IsInCategory(dataCategory)).ToList();
            
            if (WorldEventFilterCache.NeedsRecipes(data.effects[tab].type) && data.effects[tab].recipeFilter.amount == WorldEventEffectFilterAmount.Random)
                return filterCache[data.effects[tab].recipeFilter];

            return new List<object>();
        }

        private string GetObjName(object obj)
        {
            if (obj is ProductDefinition def)
                return def.productName;

            if (obj is Building building)
                return building.buildingName;

            if (obj is Recipe recipe)
                return recipe.requiredModules.Length > 0
                    ? $"{recipe.Title} ({string.Join(",", recipe.requiredModules.Select(m => m.buildingName))})"
                    : recipe.Title;

            // Objects of any other type fall back to ToString.
            return obj.ToString();
        }

        private SVGAsset GetIcon(object obj)
        {
            if (obj is ProductDefinition def)
                return def.svgIcon;

            if (obj is Building building)
                return building.svgIcon;

            if (obj is Recipe recipe)
                return recipe.SvgIcon;

            return null;
        }

        private bool GetObjEnabled(ScenarioEventEntry entry, int tab, object obj)
        {
            // The difficulty is read at call time, unlike the toggle callback, which keeps the one
            // from when the tooltip opened.
            var difficulty = difficultyOptionsUi.eventDifficulty.effect;
            // A tab beyond the stored settings length means nothing was picked there yet; when the
            // inner array is still null, the null-conditional reads below give false instead.
            if (entry.settings[difficulty] != null && tab >= entry.settings[difficulty].Length)
                return false;
            
            if (obj is ProductDefinition def)
                return entry.settings[difficulty]?[tab].products?.Contains(def) ?? false;
            
            if (obj is Building building)
                return entry.settings[difficulty]?[tab].buildings?.Contains(building) ?? false;
            
            if (obj is Recipe recipe)
                return entry.settings[difficulty]?[tab].recipes?.Contains(recipe) ?? false;

            return false;
        }
    }
}
