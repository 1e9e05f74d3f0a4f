/*
 * Builds the building budget screen. The local player's buildings are grouped in a three-level
 * side panel: data category, then building type (buildings sharing a prefab), then single
 * building. Picking any level rebuilds the budget collection from only the buildings under it.
 * Awake caches the buildings and the two kinds of budget assets, and LoadData fills the side panel
 * and shows totals for all buildings. The nested lists expose their children only while their
 * selected flag is set, so ChangeSelection must run before those children are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class BuildingInfoViewModel : BaseBudgetPanelScreen
    {
        [Serializable]
        public class CategoryInfo
        {
            public string name;
            public SVGImporter.SVGAsset icon;
            public Color color;
            public BudgetViewModelEntry.EntryType entryType;

            [GameDataObjectProperty(typeof(AnalysisItemDefinition), null)]
            public List<AnalysisItemDefinition> analysisItems;
        }

        [Serializable]
        public class SidePanelCategory
        {
            [GameDataObjectProperty(typeof(DataCategory), null, groupName = "buildingCategories")]
            public DataCategory category;
            public SVGImporter.SVGAsset icon;
        }

        public class BuildingTypeVMCollection : ISelectableEntry
        {
            private DataCategory _category;
            private bool _selected;
            private SVGImporter.SVGAsset _icon;

            private List<BuildingVMCollection> _buildingCollections = new List<BuildingVMCollection>();

            /// <summary>
            /// Creates one BuildingVMCollection per distinct prefab, in first-seen order, and each
            /// one filters the full list itself. For example, buildings with prefabs A, A, B give
            /// two collections holding two buildings and one building.
            /// </summary>
            public BuildingTypeVMCollection(List<Building> list, SVGImporter.SVGAsset svgIcon, DataCategory category)
            {
                this._icon = svgIcon;
                this._category = category;
                foreach (var item in list.Select(b => b.prefab).Distinct())
                {
                    this._buildingCollections.Add(new BuildingVMCollection(list, item));
                }
            }

            public string name { get { return this._category.categoryName; } }

            /// <summary>
            /// This list is shared by every instance and returned whenever a category is
            /// unselected, so callers must treat it as read-only; anything added to it would show
            /// under every unselected category.
            /// </summary>
            static List<BuildingVMCollection> _emptyList = new List<BuildingVMCollection>();
            public List<BuildingVMCollection> buildingCollections { get { return this.selected ? this._buildingCollections : _emptyList; } }

            public SVGImporter.SVGAsset icon { get { return this._icon; } }

            public bool selected { get; set; }
        }

        public class BuildingVMCollection : ISelectableEntry
        {
            private Building _prefab;

            private List<BudgetBuildingVM> _buildings = new List<BudgetBuildingVM>();

            /// <summary>
            /// Keeps only the buildings whose prefab equals the given prefab, wrapping each one in
            /// a BudgetBuildingVM.
            /// </summary>
            public BuildingVMCollection(List<Building> buildings, Building prefab)
            {
                this._prefab = prefab;
                foreach (var item in buildings)
                {
                    if (item.prefab == this._prefab)
                    {
                        this._buildings.Add(new BudgetBuildingVM(item));
                    }
                }
            }

            public bool selected { get; set; }

            public string name
            {
                get
                {
                    return this._prefab?.buildingName;
                }
            }

            public SVGImporter.SVGAsset icon
            {
                get
                {
                    // Unlike name, this reads the prefab without a null check, so a null prefab
                    // throws here.
                    return this._prefab.svgIcon;
                }
            }

            static List<BudgetBuildingVM> _emptyList = new List<BudgetBuildingVM>();
            public List<BudgetBuildingVM> buildings { get { return this.selected ? this._buildings : _emptyList; } }

            /// <summary>
            /// Returns the full building list whatever the selection. SelectBuildingCategory uses
            /// it, so a selected category sees every building under its types even when those types
            /// are unselected.
            /// </summary>
            public List<BudgetBuildingVM> data
            {
                get { return this._buildings; }
            }
        }

        public class BudgetBuildingVM : ISelectableEntry
        {
            private Building _building;
            public BudgetBuildingVM(Building bldg)
            {
                this._building = bldg;
            }

            public string name
            {
                get
                {
                    return this._building.buildingName;
                }
            }

            public bool selected { get; set; }

            public Building model
            {
                get
                {
                    return this._building;
                }
            }

            public SVGImporter.SVGAsset icon
            {
                get
                {
                    return this._building.svgIcon;
                }
            }
        }

        public string categoryNameFormat;

        public string mainCategoryName;
             
        public List<BuildingTypeVMCollection> sidePanelList = new List<BuildingTypeVMCollection>();

        private List<BudgetBuildingCategory> _sidePanelCategories = new List<BudgetBuildingCategory>();

        /// <summary>
        /// Holds the current selection at each of the three levels. Each is replaced on its own,
        /// and only ChangeSelection touches the selected flags.
        /// </summary>
        BuildingTypeVMCollection _selectedCategory;
        BuildingVMCollection _selectedType;
        BudgetBuildingVM _selectedBuiding;

        List<BuildingBudgetEntry> _categories = new List<BuildingBudgetEntry>();
        List<Building> _playerBuildings;

        void Awake()
        {
            if (_playerBuildings == null)
            {
                _playerBuildings = ManagerBehaviour<BuildingManager>.instance.buildingsList.Where(b => b.GetOwner() == Player.localPlayer).ToList();
            }

            _sidePanelCategories = GameData.instance.GetAssets<BudgetBuildingCategory>();
            _categories = GameData.instance.GetAssets<BuildingBudgetEntry>();
        }

        public override void LoadData()
        {
            sidePanelList.Clear();
            foreach (var cat in _sidePanelCategories)
            {
                // A building is listed under a side-panel category only when it has a category and
                // IsInCategory accepts the panel's category. Buildings without a category appear
                // in no group but still count in the overall totals shown by LoadData.
                var filterList = _playerBuildings.Where(b => b.category != null && b.category.IsInCategory(cat.category)).ToList();
                sidePanelList.Add(new BuildingTypeVMCollection(filterList, cat.icon, cat.category));
            }
            ShowBuildingsData(_playerBuildings, mainCategoryName);
        }

        public override bool NeedsReload()
        {
            // Forces a reload when nothing has been shown yet or when the building list was never
            // loaded.
            if (_collections.Count == 0 || _playerBuildings == null) return true;

            var buildingCount = _playerBuildings.Count;

            // Re-queries the player's buildings as a side effect, so the next LoadData uses the
            // fresh list; the result only reflects whether the count changed.
            _playerBuildings = ManagerBehaviour<BuildingManager>.instance.buildingsList.Where(b => b.GetOwner() == Player.localPlayer).ToList();

            return buildingCount != _playerBuildings.Count;
        }

        /// <summary>
        /// Replaces the base class's _collections with a single collection. It holds one entry per
        /// BuildingBudgetEntry asset, and each entry is fed the non-null analysis objects of the
        /// given buildings.
        /// </summary>
        private void ShowBuildingsData(List<Building> buildings, string categoryName)
        {            
            this._collections.Clear();
            // categoryNameFormat is a string.Format pattern whose {0} receives the name; for
            // example, a pattern of "{0} budget" with "Farms" yields "Farms budget".
            var vmCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), string.Format(categoryNameFormat, categoryName));
            var analysisData = buildings.Select(b => b.analysis).ToList();
            //remove null analysis
            analysisData.RemoveAll(a => a == null);

            foreach (var category in this._categories)
            {               
                vmCollection.AddEntry(new BudgetBuildingEntry(category.entryName, category.color, category.icon, analysisData, category.analysisItems, category.entryType));
            }
            this._collections.Add(vmCollection);
        }

        /// <summary>
        /// Marks the new category selected before reading buildingCollections, which would
        /// otherwise return the empty list. It then shows the combined buildings of all its types
        /// and pushes the rebuilt collections to UpdateEntries and to the OnModelSelected
        /// listeners. A null argument only clears the old selection and leaves the shown data as it
        /// was.
        /// </summary>
        public void SelectBuildingCategory(BuildingTypeVMCollection category)
        {
            this.ChangeSelection(this._selectedCategory, category);
            this._selectedCategory = category;
            if (this._selectedCategory != null)
            {
                this._collections.Clear();
                var buildings = this._selectedCategory.buildingCollections.SelectMany(bc => bc.data).Select(b => b.model).ToList();
                this.ShowBuildingsData(buildings, this._selectedCategory.name);

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Follows the same flow for one prefab group; reading buildings depends on the selected
        /// flag that ChangeSelection sets just above.
        /// </summary>
        public void SelectBuildingType(BuildingVMCollection type)
        {
            this.ChangeSelection(this._selectedType, type);
            this._selectedType = type;
            if (this._selectedType != null)
            {
                this._collections.Clear();
                var buildings = this._selectedType.buildings.Select(b => b.model).ToList();
                this.ShowBuildingsData(buildings, type.name);

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Shows the budget for one building by wrapping it in a one-item list, titled with that
        /// building's name.
        /// </summary>
        public void SelectBuilding(BudgetBuildingVM building)
        {
            this.ChangeSelection(this._selectedBuiding, building);
            this._selectedBuiding = building;
            if (this._selectedBuiding != null)
            {
                this._collections.Clear();
                List<Building> buildings = new List<Building>() { this._selectedBuiding.model };
                this.ShowBuildingsData(buildings, building.name);

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Clears the old flag before setting the new one, so passing the same entry as both
        /// arguments leaves it selected. Either argument may be null.
        /// </summary>
        void ChangeSelection(ISelectableEntry oldSelection, ISelectableEntry newSelection)
        {
            if (oldSelection != null)
            {
                oldSelection.selected = false;
            }
            if (newSelection != null)
            {
                newSelection.selected = true;
            }
        }
    }
}
