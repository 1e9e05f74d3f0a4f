/*
 * Builds the total budget screen from game data. Awake groups every TotalBudgetEntry asset under
 * its parent category and sorts both categories and entries by orderIndex. LoadData then turns
 * each category into one collection of entries in that order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    public class TotalBudgetViewModel : BaseBudgetPanelScreen
    {
        List<TotalBudgetCategoryInfo> _budgetCategories;

        void Awake()
        {
            _budgetCategories = GameData.instance.GetAssets<TotalBudgetCategoryInfo>();
            _budgetCategories.Sort((c1, c2) => c1.orderIndex.CompareTo(c2.orderIndex));

            var entries = GameData.instance.GetAssets<TotalBudgetEntry>();
            // Category lists are cleared first so that repeating this grouping does not add
            // entries twice.
            foreach (var category in _budgetCategories)
            {
                category.budgetEntries.Clear();
            }
            foreach (var budgetEntry in entries)
            {
                // Every entry must have a parent category, since it is added through parent
                // without a null check.
                budgetEntry.parent.budgetEntries.Add(budgetEntry);
            }
            foreach (var category in _budgetCategories)
            {
                category.budgetEntries.Sort((e1, e2) => e1.orderIndex.CompareTo(e2.orderIndex));
            }            
        }

        public override void LoadData()
        {
            foreach (var category in _budgetCategories)
            {
                var vmCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), category.categoryName);
                foreach (var budgetEntry in category.budgetEntries)
                {
                    var vmEntry = new BudgetCatVMEntry(budgetEntry.category, budgetEntry.color, budgetEntry.icon, budgetEntry.isExpense, budgetEntry.entryName);
                    vmCollection.AddEntry(vmEntry);
                }
                this._collections.Add(vmCollection);
            }
        }
    }
}
