/*
 * Shows the local player's buildings in the analysis screen, grouped by prefab and filtered by the
 * allowed categories. On Start it builds the collections, then subscribes to the building manager
 * so later registrations and destructions keep them current. Each offered building also gets an
 * owner-change handler, so that ownership transfers add it or remove it. While the component is
 * enabled it refreshes the selected collections at the end of each day, and OnDestroy detaches all
 * manager and building handlers.
 */
using System;

namespace ProjectAutomata
{
    public class BuildingInfoUIView : AnalysisCollectionUIView<BuildingAnalysisViewCollection, BuildingAnalysisView>
    {
        public override void Initialize()
        {
            base.Initialize();
            if (BuildingManager.instance)
            {
                // Subscribed only after base.Initialize has processed the existing buildings, so
                // those buildings are offered once through the loop and not again through the
                // event.
                BuildingManager.instance.OnBuildingRegistered += TryAddBuilding;
                BuildingManager.instance.OnBuildingDestroyed += TryRemoveBuilding;

            }

            //default category
            ProductionUICategory productionUICategory = Array.Find(allowedCategories, ac => ac.selected);
            // The first allowed category flagged as selected becomes the initial filter; with none
            // flagged, selectedCollections stays empty.
            if (productionUICategory != null)
            {
                SelectCategory(productionUICategory.dataCategory);
            }
        }

        private void OnOwnerChanged(IActorOwned owned, IActor oldOwner, IActor newOwner)
        {
            if (owned is Building building && building)
            {
                bool wasCollected = FilterOwner(oldOwner);
                bool collected = FilterOwner(newOwner);

                // The handler stays on the building, so it is added each time it is gained and
                // removed each time it is lost.
                if (collected && !wasCollected)
                {
                    // Calls the base version directly so that a second owner-change handler is not
                    // attached to a building that already has one.
                    base.TryAddBuilding(building);
                }
                else if (wasCollected && !collected)
                {
                    TryRemoveBuilding(building);
                }
            }
        }

        protected override void TryAddBuilding(Building building)
        {
            // Every building is watched, so that it is added if it becomes the local player's and
            // removed if it stops being so.
            building.onOwnerChanged += OnOwnerChanged;

            base.TryAddBuilding(building);
        }

        protected override bool FilterCategory(Building building, out ProductionUICategory category)
        {
            // Picks the first allowed category that contains the building's category; a building
            // with no category never matches.
            category = Array.Find(allowedCategories, c => building.category != null && building.category.IsInCategory(c.dataCategory));
            return category != null;
        }

        protected override bool FilterOwner(Building building)
        {
            return FilterOwner(building.GetOwner());
        }

        private bool FilterOwner(IActor actor)
        {
            // Only buildings owned by the local player are collected.
            return actor == Player.localPlayer;
        }

        /// <summary>
        /// Adds a view to the first collection with the same prefab. If none exists, a new
        /// collection is started that is seeded with the view, and its category comes from this
        /// building.
        /// </summary>
        protected override void ProcessBuilding(Building building)
        {
            bool added = false;
            foreach (var col in collections)
            {
                if (col.Belongs(building))
                {
                    col.views.Add(new BuildingAnalysisView(building, analysisItems));
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                BuildingAnalysisView bav = new BuildingAnalysisView(building, analysisItems);
                BuildingAnalysisViewCollection coll = new BuildingAnalysisViewCollection(bav);
                collections.Add(coll);
            }
        }
        protected override void UpdateValues(GameDate gd)
        {
            foreach (var col in selectedCollections)
            {
                col.Update(gd);
            }
        }

        private void TryRemoveBuilding(Building building)
        {
            // Uses the category filter only, not the owner, so removal also works after ownership
            // has already moved away.
            if (FilterCategory(building, out ProductionUICategory cat))
            {
                foreach (var col in collections)
                {
                    if (col.Belongs(building))
                    {
                        col.RemoveView(building);
                    }
                }

                // Emptied collections are dropped from both lists; selectedCollections holds the
                // same collection objects, so their emptiness shows in both.
                collections.RemoveAll(bc => bc.empty);
                if (selectedCollections != null)
                {
                    selectedCollections.RemoveAll(bc => bc.empty);
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Reapplies the selected category and refreshes at once, because day-end updates are not
        /// received while the component is disabled.
        /// </summary>
        void OnEnable()
        {
            //default category
            ProductionUICategory productionUICategory = categories.Find(bc => bc.selected);
            if (productionUICategory != null)
            {
                SelectCategory(productionUICategory.dataCategory);
            }
            UpdateValues(TimeManager.instance.today);
            // Paired with the removal in OnDisable, so that the handler is attached at most once.
            TimeManager.instance.onDayEnd += UpdateValues;
        }

        void OnDisable()
        {
            TimeManager.instance.onDayEnd -= UpdateValues;
        }

        private void OnDestroy()
        {
            if (BuildingManager.instance)
            {
                BuildingManager.instance.OnBuildingRegistered -= TryAddBuilding;
                BuildingManager.instance.OnBuildingDestroyed -= TryRemoveBuilding;

                // Unsubscribes every building, as each one is watched.
                foreach (var building in BuildingManager.instance.buildingsList)
                {
                    // Each building in the list is watched, so every one is unsubscribed here.
                    building.onOwnerChanged -= OnOwnerChanged;
                }
            }
        }
    }
}
