/*
 * Builds and refreshes the product analysis panel. On enable it rebuilds the per-category
 * collections of ProductAnalysisView and refreshes the selected ones, then refreshes them again at
 * each day's end. Unless ShowAllProducts is set, only products that the local player's buildings
 * currently output appear. The time filter buttons call SetTimeFilter, which pushes a date range
 * into ProductionStatsTracker; the views read that tracker on every access, so the chosen range
 * governs all numbers shown. Awake sets the default this-month range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ProductInfoUIView : AnalysisCollectionUIView<ProductAnalysisViewCollection, ProductAnalysisView>
    {
        /// <summary>
        /// Serializable so the three sign colors can be set in the Unity inspector; Initialize
        /// gives every view it builds this same palette object.
        /// </summary>
        [System.Serializable]
        public class EntryColorPalette
        {
            public Color zeroEntryColor = Color.white;
            public Color positiveEntryColor = Color.white;
            public Color negativeEntryColor = Color.white;
        }

        public enum TimeFilteringOptions
        {
            LIFETIME,
            THIS_MONTH,
            LAST_MONTH,
            LAST_TWELVE_MONTHS
        }

        public bool anyCollectionVisible
        {
            get
            {
                return selectedCollections.Count > 0;
            }
        }

        /// <summary>
        /// Only SetTimeFilter changes this, and it updates the tracker's range at the same time.
        /// </summary>
        public TimeFilteringOptions timeFilter { get; private set; }

        public bool isLifetimeFilterSelected
        {
            get
            {
                return timeFilter == TimeFilteringOptions.LIFETIME;
            }
        }

        public bool isThisMonthFilterSelected
        {
            get
            {
                return timeFilter == TimeFilteringOptions.THIS_MONTH;
            }
        }

        public bool isLastMonthFilterSelected
        {
            get
            {
                return timeFilter == TimeFilteringOptions.LAST_MONTH;
            }
        }

        public bool isLastTwelveMonthsFilterSelected
        {
            get
            {
                return timeFilter == TimeFilteringOptions.LAST_TWELVE_MONTHS;
            }
        }

        public EntryColorPalette entryColorPalette;
        public bool ShowAllProducts;

        private void Awake()
        {
            SetTimeFilter(TimeFilteringOptions.THIS_MONTH);
        }

        /// <summary>
        /// Clearing collections first means Initialize starts from nothing each time the panel is
        /// enabled. The immediate UpdateValues call refreshes the selected collections before the
        /// first day end arrives.
        /// </summary>
        private void OnEnable()
        {
            collections.Clear();
            Initialize();
            UpdateValues(ManagerBehaviour<TimeManager>.instance.today);
            ManagerBehaviour<TimeManager>.instance.onDayEnd += UpdateValues;
        }

        private void OnDisable()
        {
            // Removes the handler that OnEnable added, but only while the TimeManager instance
            // still exists.
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= UpdateValues;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Stays null when every definition should be shown; otherwise the set holds only
            // definitions output by the local player's current recipes.
            HashSet<ProductDefinition> producedDefinitions = null;
            if (!ShowAllProducts)
            {
                producedDefinitions = new HashSet<ProductDefinition>();
                foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
                {
                    if (building.buildingOwner != Player.localPlayer)
                    {
                        continue;
                    }

                    var recipeUser = building.GetComponent<RecipeUser>();
                    // A building with no RecipeUser or no current recipe adds nothing. Every
                    // result product of the recipe counts, and the set drops duplicates.
                    if (recipeUser && recipeUser.currentRecipe)
                    {
                        foreach (Product resultProduct in recipeUser.currentRecipe.result)
                        {
                            producedDefinitions.Add(resultProduct.definition);
                        }
                    }
                }
            }

            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                if (producedDefinitions != null && !producedDefinitions.Contains(product))
                {
                    continue;
                }

                var view = new ProductAnalysisView(product, entryColorPalette);
                // The first collection whose top-level category holds the product receives it; if
                // none does, the view starts a new collection. A view joins an existing collection
                // only when no view there has the same definition, so a repeat Initialize keeps
                // earlier views and adds no duplicates.
                var collection = collections.Find(c => c.Belongs(product));
                if (collection == null)
                {
                    collections.Add(new ProductAnalysisViewCollection(view));
                }
                else if (collection.views.Find(pav => pav.definition == product) == null)
                {
                    collection.views.Add(view);
                }
            }

            // Reapplies the category already marked selected in allowedCategories, so the rebuilt
            // collections are shown for it.
            var selectedCategory = Array.Find(allowedCategories, ac => ac.selected);
            if (selectedCategory != null)
            {
                SelectCategory(selectedCategory.dataCategory);
            }
        }

        /// <summary>
        /// Runs Initialize again without clearing collections, so views for newly included
        /// definitions are added to those already present.
        /// </summary>
        public void ToggleShowAll()
        {
            ShowAllProducts = !ShowAllProducts;
            Initialize();
        }

        /// <summary>
        /// Only the currently selected collections are refreshed; the others are left as they are.
        /// </summary>
        protected override void UpdateValues(GameDate gd)
        {
            foreach (var collection in selectedCollections)
            {
                collection.Update(gd);
            }
        }

        protected override bool FilterOwner(Building building)
        {
            return building.GetOwner() == Player.localPlayer;
        }

        /// <summary>
        /// category stays null when the building has no RecipeUser or no allowed category contains
        /// its current output's category. Otherwise it becomes the first allowed category that
        /// does, and the method returns true.
        /// </summary>
        protected override bool FilterCategory(Building building, out ProductionUICategory category)
        {
            category = null;
            var user = building.GetComponent<RecipeUser>();
            if (user)
            {
                category = Array.Find(allowedCategories, cat => user.currentOutput.category.IsInCategory(cat.dataCategory));
            }
            return category != null;
        }

        protected override void ProcessBuilding(Building building)
        {
        }

        public void TimeFilterLifetime()
        {
            SetTimeFilter(TimeFilteringOptions.LIFETIME);
        }

        public void TimeFilterThisMonth()
        {
            SetTimeFilter(TimeFilteringOptions.THIS_MONTH);
        }

        public void TimeFilterLastMonth()
        {
            SetTimeFilter(TimeFilteringOptions.LAST_MONTH);
        }

        public void TimeFilterLastTwelveMonths()
        {
            SetTimeFilter(TimeFilteringOptions.LAST_TWELVE_MONTHS);
        }

        private void SetTimeFilter(TimeFilteringOptions timeFilter)
        {
            this.timeFilter = timeFilter;

            // Every range is built from the first of the current month and day 30 of that month.
            GameDate from, to;
            GameDate today = ManagerBehaviour<TimeManager>.instance.today;
            GameDate monthStart = new GameDate(today.Year, today.Month, 1);
            GameDate monthEnd = new GameDate(today.Year, today.Month, 30);

            // If today falls in month 5, THIS_MONTH spans month 5 from its first to its day 30,
            // and LAST_MONTH moves both ends one GamePeriod.month earlier. LAST_TWELVE_MONTHS runs
            // from one GamePeriod.year before this month's start through this month's end, so it
            // includes the current month.
            switch (timeFilter)
            {
                case TimeFilteringOptions.LIFETIME:
                    from = GameDate.MIN_DATE;
                    to = new GameDate(65535, 1, 1);
                    break;
                case TimeFilteringOptions.THIS_MONTH:
                    from = monthStart;
                    to = monthEnd;
                    break;
                case TimeFilteringOptions.LAST_MONTH:
                    from = monthStart - GamePeriod.month;
                    to = monthEnd - GamePeriod.month;
                    break;
                case TimeFilteringOptions.LAST_TWELVE_MONTHS:
                    from = monthStart - GamePeriod.year;
                    to = monthEnd;
                    break;
                // An unknown value leaves the tracker's range unchanged, though timeFilter has
                // already been assigned above.
                default:
                    return;
            }

            // Every ProductAnalysisView property reads the tracker live, so the new range applies
            // on the next read without rebuilding any views.
            ManagerBehaviour<ProductionStatsTracker>.instance.SetStatsTimeRange(from, to);
        }
    }
}
