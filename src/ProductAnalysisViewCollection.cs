/*
 * Groups product views under the top-level category of the view the collection is built with, and
 * lets the UI sort them by one column at a time. Each OrderBy method hands a selector and a
 * direction flag to Order. Order re-sorts the list, flips the flag so the next sort on that column
 * reverses, and renumbers every view's index to match its new position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    public class ProductAnalysisViewCollection : AnalysisViewCollection<ProductAnalysisView>
    {
        /// <summary>
        /// Sort direction flags. Each starts false, so a column's first sort is descending. Which
        /// flag a column uses is set in its OrderBy method below, not by the flag's name.
        /// </summary>
        private bool ascendingByName;
        private bool ascendingByLastMonthProduction;
        private bool ascendingByLastYearProduction;
        private bool ascendingByLastMonthSales;
        private bool ascendingByLastYearSales;
        private bool ascendingByLastMonthConsumption;
        private bool ascendingByLastYearConsumption;
        private bool ascendingByMarketValue;

        /// <summary>
        /// A new collection is never empty: it starts with the given view and takes that view's
        /// top-level category as its identity for Belongs and name.
        /// </summary>
        public ProductAnalysisViewCollection(ProductAnalysisView view)
        {
            views.Add(view);
            topLevelCategory = view.definition.category.TopLevelCategory();
        }
        public override string name
        {
            get
            {
                return topLevelCategory.categoryName;
            }
        }

        /// <summary>
        /// ProductInfoUIView.Initialize uses this overload to place a definition; it returns true
        /// when the definition's category lies within this collection's top-level category.
        /// </summary>
        public bool Belongs(ProductDefinition def)
        {
            return def.category.IsInCategory(topLevelCategory);
        }

        public override bool Belongs(ProductAnalysisView analysisView)
        {
            return analysisView.definition.category.IsInCategory(topLevelCategory);
        }

        public override void RemoveView(ProductAnalysisView view)
        {
            views.Remove(view);
        }

        public override void Update(GameDate gd)
        {
            foreach (var view in views)
            {
                view.Update(gd);
            }
        }

        public void OrderByName()
        {
            Order(v => v.productName, ref ascendingByName);
        }

        public void OrderByProductValue()
        {
            Order(v => v.productValue, ref ascendingByLastMonthProduction);
        }

        public void OrderByIngredientsValue()
        {
            Order(v => v.ingredientsValue, ref ascendingByLastYearProduction);
        }

        public void OrderByProductionCost()
        {
            Order(v => v.productionCost, ref ascendingByLastMonthSales);
        }

        public void OrderByDistributionCost()
        {
            Order(v => v.distributionCost, ref ascendingByLastYearSales);
        }

        public void OrderByTotalCost()
        {
            Order(v => v.totalCost, ref ascendingByLastMonthConsumption);
        }

        public void OrderByProfit()
        {
            Order(v => v.profit, ref ascendingByLastYearConsumption);
        }

        public void OrderByPriceSold()
        {
            Order(v => v.priceSold, ref ascendingByMarketValue);
        }

        /// <summary>
        /// Shares ascendingByMarketValue with OrderByPriceSold, so a sort by either column flips
        /// the direction the other uses next.
        /// </summary>
        public void OrderByMarkup()
        {
            Order(v => v.markup, ref ascendingByMarketValue);
        }

        /// <summary>
        /// OrderBy and OrderByDescending are stable, so views with equal keys keep their previous
        /// relative order, and the sorted result replaces views as a new list. With ascending false
        /// and profits 5, -2, 9, the list becomes 9, 5, -2 and the flag turns true, so the next
        /// call gives -2, 5, 9.
        /// </summary>
        private void Order<T>(Func<ProductAnalysisView, T> selector, ref bool ascending)
        {
            views = ascending ?
                        views.OrderBy(selector).ToList() :
                        views.OrderByDescending(selector).ToList();

            ascending = !ascending;
            UpdateIndices();
        }

        /// <summary>
        /// Keeps each view's index equal to its list position; after the sort above, the view with
        /// profit 9 gets index 0.
        /// </summary>
        private void UpdateIndices()
        {
            for (int i = 0; i < views.Count; i++)
            {
                views[i].index = i;
            }
        }
    }
}
