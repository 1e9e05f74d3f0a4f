/*
 * Groups the views of buildings that share a prefab, and sorts them by name, efficiency or
 * expenses. Each sort key keeps its own direction flag, so calling the same sort again reverses
 * it. Every sort writes each view's new position into its index.
 */
using System.Linq;

namespace ProjectAutomata
{
    public class BuildingAnalysisViewCollection : AnalysisViewCollection<BuildingAnalysisView>
    {
        private Building prefab;

        //cache orders
        private bool ascendingByName, ascendingByLastYearExpenses, ascendingByLastMonthExpenses, ascendingByLastYearEfficiency, ascendingByLastMonthEfficiency;
        /// <summary>
        /// A collection is always created around its first view: that view's prefab becomes the
        /// grouping key, and its building's top-level category becomes the collection's category.
        /// </summary>
        public BuildingAnalysisViewCollection(BuildingAnalysisView analysisView)
        {
            prefab = analysisView.building.prefab;
            topLevelCategory = analysisView.building.category.TopLevelCategory();
            views.Add(analysisView);
        }
        public override string name => prefab.buildingName;
        public override bool Belongs(BuildingAnalysisView view)
        {
            return Belongs(view.building);
        }
        public bool Belongs(Building building)
        {
            // Membership is by prefab identity, so every instance built from one prefab falls into
            // one collection.
            return (prefab == building.prefab);
        }
        public void RemoveView(Building building)
        {
            // Removes every view of that building, not only the first.
            views.RemoveAll(bav => bav.building == building);

        }
        public override void RemoveView(BuildingAnalysisView view)
        {
            RemoveView(view.building);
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
            Order(v => v.name, ref ascendingByName);
        }
        public void OrderByLastYearEfficiency()
        {
            Order(v => v.lastYearEfficiency, ref ascendingByLastYearEfficiency);
        }
        public void OrderByLastMonthEfficiency()
        {
            Order(v => v.lastMonthEfficiency, ref ascendingByLastMonthEfficiency);
        }
        public void OrderByLastMonthExpenses()
        {
            Order(v => v.lastMonthExpenses, ref ascendingByLastMonthExpenses);
        }
        public void OrderByLastYearExpenses()
        {
            Order(v => v.lastYearExpenses, ref ascendingByLastYearExpenses);
        }

        /// <summary>
        /// The flags start false, so the first call for a key sorts descending and the next one
        /// ascending. The flag flips after each sort. LINQ's OrderBy is stable, so views with equal
        /// keys keep their previous relative order.
        /// </summary>
        private void Order<T>(System.Func<BuildingAnalysisView, T> selector, ref bool ascending)
        {
            views = (!ascending ? views.OrderByDescending(selector) : views.OrderBy(selector)).ToList();

            ascending = !ascending;
            UpdateIndices();
        }
        private void UpdateIndices()
        {
            for (var i = 0; i < views.Count; i++)
            {
                views[i].index = i;
            }
        }
    }
}
