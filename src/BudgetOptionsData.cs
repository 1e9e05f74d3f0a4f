/*
 * ScriptableObject assets that configure the budget panel. They hold entry names, colours, icons,
 * sort order, and which data each entry reads. A TotalBudgetEntry points to its parent
 * TotalBudgetCategoryInfo, which carries a runtime-only list of entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalSalesEntryInfo")]
    public class TotalSalesEntryInfo : ScriptableObject
    {
        public string entryName;
        public Color color;
        public SVGImporter.SVGAsset icon;
        /// <summary>
        /// This is the value BudgetEntryFactory switches on. A type it does not handle throws when
        /// the entry is created.
        /// </summary>
        public BudgetEntryType entryType;
    }

    [CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalBudgetCategoryInfo")]
    public class TotalBudgetCategoryInfo : ScriptableObject
    {
        public int orderIndex;
        public string categoryName;

        /// <summary>
        /// Not saved with the asset, so the list has to be filled at runtime.
        /// </summary>
        [NonSerialized]
        public List<TotalBudgetEntry> budgetEntries = new List<TotalBudgetEntry>();
    }

    [CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalBudgetEntry")]
    public class TotalBudgetEntry : ScriptableObject
    {
        public string entryName;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory category;

        public Color color;
        public SVGImporter.SVGAsset icon;
        public bool isExpense;
        public int orderIndex;
        /// <summary>
        /// Parent category asset this entry is grouped under.
        /// </summary>
        public TotalBudgetCategoryInfo parent;
    }

    [CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/BudgetBuildingCategory")]
    public class BudgetBuildingCategory : ScriptableObject
    {
        [GameDataObjectProperty(typeof(DataCategory), groupName = "buildingCategories")]
        public DataCategory category;
        public SVGImporter.SVGAsset icon;
        /// <summary>
        /// Ordering key used to sort categories in the panel.
        /// </summary>
        public int orderIndex;
    }

    [CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/BuildingBudgetEntry")]
    public class BuildingBudgetEntry : ScriptableObject
    {
        public string entryName;
        public SVGImporter.SVGAsset icon;
        public Color color;
        public BudgetViewModelEntry.EntryType entryType;

        /// <summary>
        /// Definitions whose values a building entry sums.
        /// </summary>
        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public List<AnalysisItemDefinition> analysisItems;
    }
}
