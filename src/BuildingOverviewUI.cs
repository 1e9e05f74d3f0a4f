/*
 * Builds the building lists shown in a building overview, split into category groups. SetModels
 * wraps each BuildingSelectionCategoryGroup asset in a group view model, sorts the groups by
 * uiOrder, fills them and selects the first. Update then refreshes every group on a real-time
 * interval. UpdateGroup scans all buildings from the BuildingManager and keeps those that pass the
 * ownership, category/tag and general filters. It adds contract or event targets when the group
 * asks for them, then hands the list to the group, which sorts by distance to contextBuilding and
 * reuses pooled BuildingViewModel objects. contextBuilding, productOutputFilter and customFilters
 * are shared state that every refresh reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata {
    public class BuildingOverviewUI : MonoBehaviour {
        /// <summary>
        /// Exposes one category group asset to the UI together with its current building list.
        /// Every model-backed property returns null or false while model is unset, except uiOrder,
        /// which reads model directly.
        /// </summary>
        public class BuildingSelectionCategoryGroupViewModel {

            /// <summary>
            /// Holds BuildingViewModel instances dropped when the list shrinks, so later growth
            /// reuses them instead of allocating new ones.
            /// </summary>
            private ObjectPool<BuildingViewModel> _buildingPool;
            /// <summary>
            /// Cached delegate for Sort. It reads its reference building from _comparisonContext,
            /// which is static and shared by every group instance, so UpdateBuildings must set it
            /// immediately before sorting.
            /// </summary>
            private static System.Comparison<Building> _distanceToContextComparison = CompareDistanceToContext;
            private static Building _comparisonContext;

            public BuildingSelectionCategoryGroupViewModel() {
                this._buildingPool = new ObjectPool<BuildingViewModel>(() => new BuildingViewModel(), null, null);
                this.buildings = new List<BuildingViewModel>();
            }

            public BuildingSelectionCategoryGroup model { get; set; }

            public string name
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    if (buildingSelectionCategoryGroup == null)
                    {
                        return null;
                    }
                    return buildingSelectionCategoryGroup.groupName;
                }
            }

            public int uiOrder => this.model.uiOrder;

            public DataCategory[] categories
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    if (buildingSelectionCategoryGroup == null)
                    {
                        return null;
                    }
                    return buildingSelectionCategoryGroup.categories;
                }
            }

            public BuildingTag[] tags
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    if (buildingSelectionCategoryGroup == null)
                    {
                        return null;
                    }
                    return buildingSelectionCategoryGroup.tags;
                }
            }

            public bool ownedByPlayerOnly
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    // A null model yields false rather than throwing; the two flags below follow
                    // the same pattern.
                    bool? flag = buildingSelectionCategoryGroup != null ? new bool?(buildingSelectionCategoryGroup.ownedByPlayerOnly) : null;
                    return flag != null && flag.Value;
                }
            }

            public bool includeContractDestinations
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    bool? flag = buildingSelectionCategoryGroup != null ? new bool?(buildingSelectionCategoryGroup.includeContractDestinations) : null;
                    return flag != null && flag.Value;
                }
            }

            public bool includeEventDestinations
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    bool? flag = buildingSelectionCategoryGroup != null ? new bool?(buildingSelectionCategoryGroup.includeEventDestinations) : null;
                    return flag != null && flag.Value;
                }
            }

            /// <summary>
            /// The list instance is created once in the constructor and only edited in place by
            /// UpdateBuildings, so anything holding a reference to it sees each refresh.
            /// </summary>
            public List<BuildingOverviewUI.BuildingViewModel> buildings { get; }

            public int buildingCount => this.buildings.Count;

            public bool isSelected { get; set; }

            public SVGAsset icon
            {
                get
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = this.model;
                    if (buildingSelectionCategoryGroup == null)
                    {
                        return null;
                    }
                    return buildingSelectionCategoryGroup.icon;
                }
            }

            /// <summary>
            /// Orders buildings by ascending distance to the context, since a negative result puts
            /// x first. E.g. distances 3 and 7 give -4, so the nearer building sorts ahead.
            /// </summary>
            private static int CompareDistanceToContext(Building x, Building y)
            {
                return BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(x, BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel._comparisonContext) - BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(y, BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel._comparisonContext);
            }

            /// <summary>
            /// Returns a distance in tile units and lets either building override the metric. The
            /// first building's IBuildingDistanceEvaluator is asked for the distance to the other's
            /// tile; failing that, the other's evaluator is asked in reverse; failing that, the
            /// straight tile distance is rounded to the nearest int. Because the first building's
            /// evaluator wins, swapping the arguments can change the result.
            /// </summary>
            public static int GetDistance(Building building, Building otherBuilding)
            {
                int tile = Tile.GetIndex(building.transform.position);
                int otherTile = Tile.GetIndex(otherBuilding.transform.position);
                IBuildingDistanceEvaluator evaluator = building.GetComponent<IBuildingDistanceEvaluator>();
                if (evaluator != null)
                {
                    return evaluator.GetDistanceTo(otherTile);
                }
                IBuildingDistanceEvaluator otherEvaluator = otherBuilding.GetComponent<IBuildingDistanceEvaluator>();
                if (otherEvaluator != null)
                {
                    return otherEvaluator.GetDistanceTo(tile);
                }
                return Mathf.RoundToInt(Tile.Distance(tile, otherTile));
            }

            /// <summary>
            /// Makes buildings mirror filteredBuildings, first sorting the input list in place by
            /// distance when a context is given. Surplus view models beyond the new count go back
            /// to the pool from the end. Each remaining index then reuses its existing view model
            /// or takes one from the pool. E.g. with 5 current entries and 3 filtered buildings,
            /// indices 4 and 3 are returned and 0 to 2 are rebound.
            /// </summary>
            public void UpdateBuildings(List<Building> filteredBuildings, Building context)
            {
                // Unity's object bool check: a null or destroyed context skips sorting and
                // distance calculation.
                if (context)
                {
                    BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel._comparisonContext = context;
                    filteredBuildings.Sort(BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel._distanceToContextComparison);
                }
                for (int i = this.buildings.Count - 1; i >= filteredBuildings.Count; i--)
                {
                    this._buildingPool.Return(this.buildings[i]);
                    this.buildings.RemoveAt(i);
                }
                for (int j = 0; j < filteredBuildings.Count; j++)
                {
                    Building building = filteredBuildings[j];
                    BuildingViewModel buildingViewModel;
                    if (j < this.buildings.Count)
                    {
                        buildingViewModel = this.buildings[j];
                    }
                    else
                    {
                        buildingViewModel = this._buildingPool.Get();
                        this.buildings.Add(buildingViewModel);
                    }
                    buildingViewModel.building = building;
                    if (context)
                    {
                        buildingViewModel.distanceToContext = BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(building, context);
                    }
                }
            }
        }

        /// <summary>
        /// Seconds of real time between automatic refreshes; 0.1 allows at most about ten per
        /// second.
        /// </summary>
        public float updateFrequency = 0.1f;
        /// <summary>
        /// Earliest unscaled time at which Update runs the next refresh.
        /// </summary>
        private float _nextUpdateTime;


        /// <summary>
        /// Wraps one Building for display. Name, icon and settlement name fall back to null when
        /// the building or its settlement is missing.
        /// </summary>
        public class BuildingViewModel {
            public Building building { get; set; }

            public string buildingName
            {
                get
                {
                    Building building = this.building;
                    if (building == null)
                    {
                        return null;
                    }
                    return building.buildingName;
                }
            }

            public SVGAsset buildingIcon
            {
                get
                {
                    Building building = this.building;
                    if (building == null)
                    {
                        return null;
                    }
                    return building.svgIcon;
                }
            }

            public string settlementName
            {
                get
                {
                    Building building = this.building;
                    if (building == null)
                    {
                        return null;
                    }
                    SettlementBase settlement = building.settlement;
                    if (settlement == null)
                    {
                        return null;
                    }
                    return settlement.settlementName;
                }
            }

            public int distanceToContext { get; set; }

            /// <summary>
            /// A distance of zero or below counts as not available.
            /// </summary>
            public bool distanceToContextValid => this.distanceToContext > 0;
        }

        public List<BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel> groups { get; } = new List<BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel>();

        public BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel selectedGroup { get; private set; }

        /// <summary>
        /// Buildings of the selected group, or null when no group is selected; hasBuildings turns
        /// that null into false.
        /// </summary>
        public List<BuildingOverviewUI.BuildingViewModel> buildings
        {
            get
            {
                BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel buildingSelectionCategoryGroupViewModel = this.selectedGroup;
                if (buildingSelectionCategoryGroupViewModel == null)
                {
                    return null;
                }
                return buildingSelectionCategoryGroupViewModel.buildings;
            }
        }

        public bool hasBuildings
        {
            get
            {
                int? count = this.buildings?.Count;
                return count != null && count.GetValueOrDefault() > 0;
            }
        }

        /// <summary>
        /// Extra predicates that a building must all pass in FilterBuilding; an empty list adds no
        /// restriction.
        /// </summary>
        public List<System.Func<Building, bool>> customFilters { get; } = new List<System.Func<Building, bool>>();

        /// <summary>
        /// Reference building: FilterBuilding excludes it from the results, and UpdateBuildings
        /// uses it as the origin for distance sorting.
        /// </summary>
        public Building contextBuilding { get; set; }
        /// <summary>
        /// When set, only buildings whose logistics accept this product for the local player are
        /// listed. It also selects which contract and event targets are added.
        /// </summary>
        public ProductDefinition productOutputFilter { get; set; }



        private void OnEnable()
        {
            // Forces the first Update after enabling to refresh immediately instead of waiting out
            // an old interval.
            this._nextUpdateTime = 0f;
        }

        /// <summary>
        /// Replaces all groups with new view models for the given assets. They are sorted by
        /// uiOrder (List.Sort is not stable, so equal values may come in either order) and filled
        /// once so the first frame has data. The first group is then selected; an empty list
        /// selects nothing new.
        /// </summary>
        public void SetModels(List<BuildingSelectionCategoryGroup> models)
        {
            this.groups.Clear();
            using (List<BuildingSelectionCategoryGroup>.Enumerator enumerator = models.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BuildingSelectionCategoryGroup buildingSelectionCategoryGroup = enumerator.Current;
                    this.CreateGroupForModel(buildingSelectionCategoryGroup);
                }
            }
            this.groups.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
            this.UpdateAllGroups();
            if (this.groups.Count > 0)
            {
                this.SelectGroup(this.groups[0]);
            }
        }

        private void CreateGroupForModel(BuildingSelectionCategoryGroup model)
        {
            BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel buildingSelectionCategoryGroupViewModel = new BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel();
            buildingSelectionCategoryGroupViewModel.model = model;
            this.groups.Add(buildingSelectionCategoryGroupViewModel);
        }

        public void LookAtBuilding(Building building)
        {
            // Moves the camera to the building at once rather than animating.
            ManagerBehaviour<CameraManager>.instance.LookAt(building, LookAtMovementType.IMMEDIATE, 1f);
        }

        /// <summary>
        /// Marks exactly one group selected, by reference equality. A group not in groups, or null,
        /// clears every isSelected flag but still becomes selectedGroup.
        /// </summary>
        public void SelectGroup(BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel groupToSelect)
        {
            foreach (BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel buildingSelectionCategoryGroupViewModel in this.groups)
            {
                buildingSelectionCategoryGroupViewModel.isSelected = (buildingSelectionCategoryGroupViewModel == groupToSelect);
            }
            this.selectedGroup = groupToSelect;
        }

        private void Update()
        {
            // Uses unscaled time, so refreshes keep going while the game's time scale is paused or
            // changed.
            if (Time.unscaledTime > this._nextUpdateTime)
            {
                this._nextUpdateTime = Time.unscaledTime + this.updateFrequency;
                this.UpdateAllGroups();
            }
        }

        public void UpdateAllGroups()
        {
            foreach (BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel group in this.groups)
            {
                this.UpdateGroup(group);
            }
        }

        public void UpdateGroup(BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel group)
        {
            // Temporary list from ListPool. It is returned only after UpdateBuildings has copied
            // each building into a view model, so the pooled list is not kept.
            List<Building> list = ListPool<Building>.Get();
            foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
            {
                if (this.FilterBuilding(group, building))
                {
                    list.Add(building);
                }
            }
            // Contract and event targets are appended without FilterBuilding, so the ownership,
            // category, tag and custom filters don't apply to them. They follow the filtered
            // buildings unless a context sort reorders them.
            if (group.includeContractDestinations)
            {
                ReadOnlyList<Contract> activeContracts = Player.localPlayer.Get<IContractsAgent>().activeContracts;
                foreach (Contract contract in activeContracts)
                {
                    // Only contracts for the filtered product count as destinations.
                    if (contract.product == this.productOutputFilter)
                    {
                        list.Add(contract.target.building);
                    }
                }
            }
            if (group.includeEventDestinations)
            {
                foreach (DynamicWorldEvent dynamicWorldEvent in Player.localPlayer.worldEvents.GetActiveDynamicEvents())
                {
                    Building targetBuilding = dynamicWorldEvent.targetBuilding;
                    // An event counts only when it still needs a positive amount of the filtered
                    // product and its target building exists.
                    if (dynamicWorldEvent.NeededProductAmount(this.productOutputFilter) > 0 && targetBuilding)
                    {
                        list.Add(targetBuilding);
                    }
                }
            }
            group.UpdateBuildings(list, this.contextBuilding);
            ListPool<Building>.Return(list);
        }

        /// <summary>
        /// Combines the group-specific tests with the general ones. Because &amp;&amp;
        /// short-circuits, the ownership test runs first and the general filter runs only for
        /// buildings that belong to the group.
        /// </summary>
        private bool FilterBuilding(BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel group, Building building)
        {
            return (!group.ownedByPlayerOnly || building.buildingOwner.Equals(Player.localPlayer)) && this.BuildingBelongsToGroup(building, group) && this.FilterBuilding(building);
        }

        /// <summary>
        /// Runs the general visibility test shared by every group. A building is rejected if it is
        /// the context building, has no logistics, or cannot be accessed by the local player. It is
        /// also rejected if it does not accept productOutputFilter when one is set, or fails any
        /// custom filter. The first failure returns false.
        /// </summary>
        public bool FilterBuilding(Building building)
        {
            if (building == this.contextBuilding)
            {
                return false;
            }
            BuildingLogistics logistics = building.logistics;
            if (!logistics)
            {
                return false;
            }
            if (!logistics.CanAccess(Player.localPlayer))
            {
                return false;
            }
            if (this.productOutputFilter && !logistics.Accepts(Player.localPlayer, this.productOutputFilter))
            {
                return false;
            }
            using (List<Func<Building, bool>>.Enumerator enumerator = this.customFilters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Func<Building, bool> func = enumerator.Current;
                    if (!func(building))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A building belongs when its category lies in at least one of the group's categories and,
        /// if the group lists tags, it has at least one of them. A group with no categories matches
        /// nothing, while a group with no tags places no tag restriction. E.g. categories {A} and
        /// no tags accept any building in A; tags {X, Y} would further require X or Y.
        /// </summary>
        private bool BuildingBelongsToGroup(Building building, BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel group)
        {
            if (!building.category)
            {
                return false;
            }
            bool matchesCategory = false;
            if (group.categories != null)
            {
                foreach (DataCategory c in group.categories)
                {
                    if (building.category.IsInCategory(c))
                    {
                        matchesCategory = true;
                        break;
                    }
                }
            }
            // Starts true when there are no tags, so the loop below can only turn a false into
            // true.
            bool matchesTag = group.tags == null || group.tags.Length == 0;
            if (group.tags != null)
            {
                foreach (BuildingTag tag in group.tags)
                {
                    if (building.HasTag(tag))
                    {
                        matchesTag = true;
                        break;
                    }
                }
            }
            return matchesCategory && matchesTag;
        }
    }
}
