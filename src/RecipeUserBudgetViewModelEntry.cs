/*
 * Builds one chart entry that sums, per day, the amounts all tracked recipe users report for a set
 * of products. Subclasses pick the produced or consumed query through GetInfo. The constructor
 * fixes the product list. SetDataRange rebuilds the total, the per-day series and the formatted
 * total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class RecipeUserBudgetViewModelEntry : BudgetViewModelEntry
	{
		readonly List<Vector2> _historicalData = new List<Vector2>();
		public List<ProductDefinition> products { get; }

        public override List<Vector2> historicalData => _historicalData;

        protected abstract List<ProductInfoCollection.SaleInfo> GetInfo(RecipeUser recipeUser, ProductDefinition product,
            GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null);

        public RecipeUserBudgetViewModelEntry(string name, Color color, SVGImporter.SVGAsset icon, List<ProductDefinition> products, List<Shop> shops)
        {
            _name = name;
            _color = color;
            _icon = icon;
            this.products = new List<ProductDefinition>();
            // An explicit product list wins; only when it is null are products taken from what the
            // shops sell. A product sold by several shops is listed once.
            if (products != null)
            {
                foreach (var pr in products)
                {
                    this.products.Add(pr);
                }
            }
            else if (shops != null)
            {
                foreach (var sh in shops)
                {
                    foreach (var pr in sh.sold)
                    {
						if (!this.products.Contains(pr))
							this.products.Add(pr);
                    }
                }
            }
        }

        /// <summary>
        /// Loops over products and recipe users and reuses one pooled list for each query. If two
        /// users each report 5 on day 10, the result is the point (10, 10) and a total of 10.
        /// </summary>
        public override void SetDataRange(GameDate fromDate, GameDate toDate)
		{
			_aggregatedData = 0;
			_aggregatedDataString = string.Empty;
            _historicalData.Clear();

			// Per-day sums keyed by day number; copied into historicalData in day order.
			var dat = DictionaryPool<int, int>.Get();
            // GetInfo's return value is ignored and this list is read instead, so an override must
            // fill preAlloc.
            var saleInfoPreAlloc = ListPool<ProductInfoCollection.SaleInfo>.Get();
			foreach (var pr in products)
			{
				foreach (var recab in ManagerBehaviour<ProductionStatsTracker>.instance.recipeUsers)
				{
                    saleInfoPreAlloc.Clear();
					GetInfo(recab, pr, fromDate, toDate, saleInfoPreAlloc);
					foreach (var i in saleInfoPreAlloc)
					{
						var date = i.date.CountDays();
						int curr;
						// When the day has no sum yet, curr stays 0, so the first amount starts
						// the sum.
						dat.TryGetValue(date, out curr);
						dat[date] = curr + i.amount;
						_aggregatedData += i.amount;
					}
				}
			}

            foreach (var kv in dat)
            {
                _historicalData.Add(new Vector2(kv.Key, kv.Value));
            }
            // Dictionary enumeration order is not guaranteed, so the points are sorted by day
            // here.
            _historicalData.Sort((a, b) => a.x.CompareTo(b.x));
            // Both pooled objects go back after the copy and must not be touched afterwards.
            ListPool<ProductInfoCollection.SaleInfo>.Return(saleInfoPreAlloc);
            DictionaryPool<int, int>.Return(dat);
            _aggregatedDataString = FormatData((float)_aggregatedData);
        }

        public override string FormatData(float data)
        {
            // The cast truncates toward zero: 12.9 becomes "12" and -3.7 becomes "-3".
            return ((int)data).ToString();
        }
    }
}
