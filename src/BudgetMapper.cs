/*
 * Builds the view-model entries that the budget graphs plot. Building entries sum analysis values,
 * shop entries sum per-shop product figures, and category entries sum money bills. Each
 * SetDataRange rebuilds historicalData as (day count, value) points sorted by day. It also stores
 * a total, formatted into _aggregatedDataString. When the range starts at or before day zero, a
 * (0,0) point is added first so the line starts at the origin. A factory picks the entry class
 * from a BudgetEntryType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Analysis = ProjectAutomata.BuildingAnalysis;

namespace ProjectAutomata
{
    public static class BudgetEntryFactory
    {
        /// <summary>
        /// The PRODUCED and CONSUMED constructors take products before shops. Any type not listed
        /// throws NotImplementedException.
        /// </summary>
        public static BudgetViewModelEntry CreateBudgetEntry(BudgetEntryType type, string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products = null)
        {
            switch (type)
            {
                case BudgetEntryType.DEMAND:
                    return new BudgetDemandEntry(name, color, icon, shops, products);
                case BudgetEntryType.SUPPLY:
                    return new BudgetSupplyEntry(name, color, icon, shops, products);
                case BudgetEntryType.STORAGE:
                    return new BudgetStorageEntry(name, color, icon, shops, products);
                case BudgetEntryType.SALES:
                    return new BudgetSalesEntry(name, color, icon, shops, products);
                case BudgetEntryType.PRODUCED:
                    return new ProducedAmountBudgetViewModelEntry(name, color, icon, products, shops);
                case BudgetEntryType.CONSUMED:
                    return new ConsumedAmountBudgetViewModelEntry(name, color, icon, products, shops);
                default:
                    throw new NotImplementedException();
            }
        }
    }    

    /// <summary>
    /// Plots values from building analyses for a list of analysis item definitions. The entry type,
    /// and so the formatting, comes from the caller.
    /// </summary>
    public class BudgetBuildingEntry : BudgetViewModelEntry
    {
        protected List<Analysis> _analyses;
        protected List<AnalysisItemDefinition> _analysisItems;
        protected List<Vector2> _historicalData = new List<Vector2>();

        public override List<Vector2> historicalData => _historicalData;

        public BudgetBuildingEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Analysis> analyses, List<AnalysisItemDefinition> analysisDefs, BudgetViewModelEntry.EntryType entryType)
        {
            _aggregatedData = 0;
            _name = name;
            _icon = icon;
            _color = color;
            _analyses = analyses;
            _entryType = entryType;
            _analysisItems = analysisDefs;
            _entryType = entryType;
        }

        /// <summary>
        /// Every value of every definition across every analysis is added into one total and into
        /// per-day sums. Example: two analyses each reporting 40 on day 100 under an averaged
        /// definition give the point (100, 40) rather than (100, 80).
        /// </summary>
        public override void SetDataRange(GameDate fromDate, GameDate toDate)
        {
            _aggregatedData = 0;

            Dictionary<int, float> results = new Dictionary<int, float>();
            _historicalData.Clear();

            int validCount = 0;

            if (fromDate.CountDays() <= 0)
            {
                _historicalData.Add(new Vector2(0, 0));
            }

            foreach (var item in _analyses)
            {
                foreach (var def in _analysisItems)
                {
                    var values = item.GetValues(def, fromDate, toDate);
                    if (values != null)
                    {
                        foreach (var value in values)
                        {                            
                            var time = value.date.CountDays();
                            _aggregatedData = _aggregatedData + value.value;
                            ++validCount;
                            float v = 0;
                            // Values for the same day from different analyses or definitions are
                            // added together.
                            if (results.TryGetValue(time, out v))
                            {
                                results[time] = v + (float)value.value;
                            }
                            else
                            {
                                results.Add(time, (float)value.value);
                            }
                        }
                    }
                }
            }

            // Only the first definition's processing type decides averaging, so _analysisItems
            // must not be empty. Requiring at least one value and one analysis keeps both
            // divisions below away from zero.
            bool isAveraged = _analysisItems[0].processingType == AnalysisItemOverallProcessingType.AVERAGED && validCount > 0 && _analyses.Count > 0;

            foreach (var kv in results)
            {
                // Daily points divide by the number of analyses, while the total divides by the
                // number of values. For example, values 10, 20 and 30 give a total of 60 / 3 = 20.
                _historicalData.Add(new Vector2(kv.Key, isAveraged ? kv.Value / _analyses.Count : kv.Value));
            }

            // Dictionary enumeration order is not by day, so the points are sorted by x before
            // drawing.
            _historicalData.Sort((v1, v2) => { return v1.x.CompareTo(v2.x); });

            if (isAveraged)
            {
                _aggregatedData = _aggregatedData / validCount;
            }

            _aggregatedDataString = FormatData((float)_aggregatedData);
        }

        public override string FormatData(float data)
        {
            // Currency values use currency formatting. Others are rounded up and shown as a
            // percentage, e.g. 12.1 gives "13%".
            return _entryType == BudgetViewModelEntry.EntryType.Currency ? Currency.ToString((float)data, CurrencyFormat.AUTO) : Mathf.CeilToInt(data).ToString() + "%";
        }
    }

    /// <summary>
    /// Base for entries that plot a per-shop, per-product figure. Subclasses choose the figure
    /// through GetRangedData and set the entry type in their constructors.
    /// </summary>
    public abstract class BudgetShopEntry : BudgetViewModelEntry
    {
        protected List<Shop> _shops;
        protected List<Vector2> _historicalData = new List<Vector2>();
        protected List<ProductDefinition> _products;

        public override List<Vector2> historicalData => _historicalData;

        protected BudgetShopEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
        {            
            _name = name;
            _color = color;
            _icon = icon;
            _shops = shops;
            _products = products;
        }

        /// <summary>
        /// SetDataRange ignores the return value and reads the list it passed in, so an override
        /// has to write its results into preAlloc.
        /// </summary>
        public abstract List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null);

        public override void SetDataRange(GameDate fromDate, GameDate toDate)
        {
            _aggregatedData = 0;

            _historicalData.Clear();            
            if (fromDate.CountDays() <= 0)
            {
                _historicalData.Add(new Vector2(0, 0));
            }

            var timeResults = DictionaryPool<int, int>.Get();
            var productData = ListPool<ProductInfoCollection.SaleInfo>.Get();

            foreach (var shop in _shops)
            {
                foreach (var def in GetProducts(shop))
                {
                    // The shared list is cleared before each call so figures from the previous
                    // product are not counted again.
                    productData.Clear();
                    GetRangedData(shop, def, fromDate, toDate, productData);

                    foreach (var item in productData)
                    {
                        var time = item.date.CountDays();

                        _aggregatedData += item.amount;

                        int v = 0;
                        // For a new day TryGetValue leaves v at 0, so the indexer either creates
                        // the day or adds to it.
                        timeResults.TryGetValue(time, out v);
                        timeResults[time] = v + item.amount;
                    }
                }
            }


            foreach (var kv in timeResults)
            {
                _historicalData.Add(new Vector2(kv.Key, kv.Value));
            }

            _historicalData.Sort((v1, v2) => { return v1.x.CompareTo(v2.x); });

            _aggregatedDataString = FormatData((float)_aggregatedData);

            // The pooled containers are handed back only after their contents have been copied
            // into _historicalData.
            DictionaryPool<int, int>.Return(timeResults);
            ListPool<ProductInfoCollection.SaleInfo>.Return(productData);
        }

        public virtual IEnumerable<ProductDefinition> GetProducts(Shop shop)
        {
            // A non-empty explicit product list wins; otherwise every product the shop sells is
            // used.
            return _products != null && _products.Count != 0 ? _products : shop.sold;
        }

        public override string FormatData(float aggregatedData)
        {
            // The cast truncates toward zero, e.g. 12.9 gives "12".
            return ((int)aggregatedData).ToString() ;
        }
    }

    /// <summary>
    /// Plots per-shop demand as an amount.
    /// </summary>
    public class BudgetDemandEntry : BudgetShopEntry
    {
        public BudgetDemandEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
            : base(name, color, icon, shops, products)
        {
            _entryType = EntryType.Amount;
        }

        public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return shop.GetDemandRanged(def, fromDate, toDate, preAlloc);
        }
    }

    /// <summary>
    /// Plots the local player's sold counts as an amount.
    /// </summary>
    public class BudgetSupplyEntry : BudgetShopEntry
    {
        public BudgetSupplyEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
            : base(name, color, icon, shops, products)
        {
            _entryType = EntryType.Amount;
        }

        public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return shop.GetSoldCountRanged(Player.localPlayer, def, fromDate, toDate, preAlloc);
        }
    }

    /// <summary>
    /// Plots the local player's stored stock as an amount.
    /// </summary>
    public class BudgetStorageEntry : BudgetShopEntry
    {
        public BudgetStorageEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
            : base(name, color, icon, shops, products)
        {
            _entryType = EntryType.Amount;
        }

        public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return shop.GetStorageRanged(Player.localPlayer, def, fromDate, toDate, preAlloc);
        }
    }

    /// <summary>
    /// Plots the local player's sales figures as currency.
    /// </summary>
    public class BudgetSalesEntry : BudgetShopEntry
    {
        public BudgetSalesEntry(string name, Color color, SVGImporter.SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
            : base(name, color, icon, shops, products)
        {
            _entryType = EntryType.Currency;
        }

        /// <summary>
        /// Replaces the base integer formatting with currency formatting.
        /// </summary>
        public override string FormatData(float data)
        {
            return Currency.ToString((float)data, CurrencyFormat.AUTO);
        }

        public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return shop.GetSalesFiguresRanged(Player.localPlayer, def, fromDate, toDate, preAlloc);
        }
    }

    /// <summary>
    /// Plots money bills for one category, or for every category when _category is null. _isExpence
    /// selects which side of the ledger is summed.
    /// </summary>
    [Serializable]
    public class BudgetCatVMEntry : BudgetViewModelEntry
    {
        protected bool _isExpence;
        protected MoneyBillCategory _category;

        protected List<Vector2> _historicalData = new List<Vector2>();

        public BudgetCatVMEntry(MoneyBillCategory category, Color color, SVGImporter.SVGAsset icon, bool isExpense, string name)
        {
            _icon = icon;
            _category = category;
            _color = color;
            _isExpence = isExpense;
            _name = name;
            _entryType = EntryType.Currency;
        }

        public override List<Vector2> historicalData => _historicalData;

        public override void SetPeriod(GamePeriod period)
        {
            // If any part of the start date comes out negative, it is clamped to the first day of
            // year 0.
            GameDate fromDate = ManagerBehaviour<TimeManager>.instance.today - period;

            if (fromDate.Year < 0 || fromDate.Month < 0 || fromDate.Day < 0)
            {
                fromDate = new GameDate(0, 1, 1);
            }

            SetDataRange(fromDate, ManagerBehaviour<TimeManager>.instance.today);
        }

        public override void SetDataRange(GameDate fromDate, GameDate toDate)
        {
            // The total comes straight from the money agent's GetExpenses or GetIncome. It is a
            // separate query from the bills plotted below.
            _aggregatedData = _isExpence ? Player.localPlayer.Get<IMoneyAgent>().GetExpenses(fromDate, toDate, _category) : Player.localPlayer.Get<IMoneyAgent>().GetIncome(fromDate, toDate, _category);

            _aggregatedDataString = FormatData((float)_aggregatedData);

            // The bills are requested sorted, which the merge below relies on: bills from the same
            // day are adjacent, so only the last point needs checking.
            var bills = Player.localPlayer.Get<IMoneyAgent>().GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.SORTED);
            
            _historicalData.Clear();

            if(fromDate.CountDays() <= 0)
            {
                _historicalData.Add(new Vector2(0, 0));
            }

            foreach(var bill in bills)
            {
                if(IsRelevant(bill))
                {
                    var humanDate = bill.date.CountDays();
                    // Same-day bills fold into one point of absolute amounts, e.g. -50 and -30 on
                    // day 120 give (120, 80).
                    if (_historicalData.Count > 0 && Mathf.Approximately(_historicalData[_historicalData.Count - 1].x, humanDate))
                    {
                        _historicalData[_historicalData.Count - 1] += new Vector2(0, Mathf.Abs((float)bill.amount));
                    }
                    else
                    {
                        _historicalData.Add(new Vector2(bill.date.CountDays(), Mathf.Abs((float)bill.amount)));
                    }
                }
            }

            // The bill list from GetBills goes back to ListPool once it has been walked.
            ListPool<MoneyBill>.Return(bills);
        }

        bool IsRelevant(MoneyBill bill)
        {
            //If category is null then it is global and there is no category filter
            return (_category == null || bill.category == _category) 
                && bill.recipient == Player.localPlayer.Get<IMoneyAgent>() == _isExpence;
        }

        public override string FormatData(float data)
        {
            return Currency.ToString((float)data, CurrencyFormat.AUTO);
        }
    }
}
