/*
 * Builds the data for the money overview panel. Awake sorts category view models loaded from game
 * data into one-time and recurring lists. Update, once the world is ready and at most every
 * uiUpdateInterval seconds of unscaled time, refreshes for the local player: balance, this and
 * last month's profit, estimated sales and per-category net amounts. Totals and colors are rebuilt
 * from scratch on each refresh, so the public fields hold the latest snapshot for the UI to bind
 * to. OnWorldBecameReady opens the gate that Update checks first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class MoneyOverviewUI : MonoBehaviour, IWorldReadyListener
    {
        public string themeZeroColorKey;

        /// <summary>
        /// Unscaled time of the last refresh. With the interval check in Update, it limits
        /// refreshes to one per uiUpdateInterval even when game time is paused or sped up.
        /// </summary>
        float _lastUpdateTime;

        /// <summary>
        /// NonSerialized keeps the open state out of the component's serialized data;
        /// ToggleOverviewPanel flips it.
        /// </summary>
        [System.NonSerialized]
        public bool panelOpen;

        public Color positiveColor;
        public Color zeroColor;
        public Color negativeColor;

        [Header("RUNTIME")]
        public double balance;

        public double monthlyFlow;
        public double estimatedSales;


        public Color monthlyFlowColor;

        public bool estimatedSalesPositive
        {
            get { return estimatedSales > 0; }
        }
        public bool monthlyFlowPositive
        {
            get { return monthlyFlow > 0; }
        }
        public bool monthlyFlowNegative
        {
            get { return monthlyFlow < 0; }
        }
        public bool monthlyFlowZero
        {
            get { return monthlyFlow == 0; }
        }

        public double lastMonthMonthlyFlow;
        public Color lastMonthMonthlyFlowColor;

        public List<MoneyOverviewCategoryViewModel> oneTimeCategories = new List<MoneyOverviewCategoryViewModel>();
        public MoneyOverviewCategoryViewModel oneTimeTotal = new MoneyOverviewCategoryViewModel();

        public List<MoneyOverviewCategoryViewModel> reoccurringCategories = new List<MoneyOverviewCategoryViewModel>();
        public MoneyOverviewCategoryViewModel reoccurringTotal = new MoneyOverviewCategoryViewModel();

        public bool reoccuringLastMonthPositive
        {
            get { return reoccurringTotal.lastMonth > 0; }
        }
        public bool reoccuringLastMonthNegative
        {
            get { return reoccurringTotal.lastMonth < 0; }
        }
        public bool reoccuringLastMonthZero
        {
            get { return reoccurringTotal.lastMonthIsZero; }
        }
        public string reoccuringLastMonthString
        {
            get { return Currency.ToString(reoccurringTotal.lastMonth, CurrencyFormat.AUTO); }
        }

        public string balanceString
        {
            get { return Currency.ToString(balance, CurrencyFormat.AUTO); }
        }
        public string monthlyFlowString
        {
            get { return Currency.ToString(monthlyFlow, CurrencyFormat.AUTO); }
        }
        public string estimatedSalesString
        {
            get { return Currency.ToString(estimatedSales, CurrencyFormat.AUTO); }
        }
        public string lastMonthMonthlyFlowString
        {
            get { return Currency.ToString(lastMonthMonthlyFlow, CurrencyFormat.AUTO); }
        }

        public float uiUpdateInterval = 0.1f;

        public void ToggleOverviewPanel()
        {
            panelOpen = !panelOpen;
        }

        /// <summary>
        /// Only amounts that are zero, or so tiny that they collapse to zero as a float, get
        /// zeroColor. For example, 5 gets positiveColor and -0.01 gets negativeColor.
        /// </summary>
        public Color GetColor(double amount)
        {
            if (Mathf.Approximately((float)amount, 0)) return zeroColor;
            return (amount > 0) ? positiveColor : negativeColor;
        }

        /// <summary>
        /// Theme color provider looked up by themeZeroColorKey. When Awake finds it, the normal
        /// color of its first variation replaces the inspector-set zeroColor.
        /// </summary>
        UIColorVariationProvider zeroColorProvider;

        bool _worldReady;

        private void Awake()
        {
            zeroColorProvider = GameOptions.theme.GetUIColorProvider(themeZeroColorKey);
            if (zeroColorProvider != null)
            {
                zeroColor = zeroColorProvider.GetVariation(0).normal;
            }

            var dataObjects = GameData.instance.GetAssetsRO(typeof(MoneyOverviewCategory));
            // Each MoneyOverviewCategory asset gets one view model. ONE_TIME categories go to
            // oneTimeCategories; every other type goes to reoccurringCategories.
            foreach (MoneyOverviewCategory category in dataObjects)
            {
                var list = (category.type == MoneyOverviewCategory.Type.ONE_TIME) ? oneTimeCategories : reoccurringCategories;
                list.Add(new MoneyOverviewCategoryViewModel { model = category });
            }
            SortViewModels(oneTimeCategories);
            SortViewModels(reoccurringCategories);
        }

        /// <summary>
        /// Sorts ascending by uiOrder, then stores each view model's position in index, so index
        /// matches the sorted display order. For example, uiOrder 5, 2, 9 sorts to 2, 5, 9 with
        /// indices 0, 1, 2.
        /// </summary>
        private void SortViewModels(List<MoneyOverviewCategoryViewModel> categories)
        {
            categories.Sort(delegate (MoneyOverviewCategoryViewModel x, MoneyOverviewCategoryViewModel y)
            {
                return x.uiOrder - y.uiOrder;
            });
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].index = i;
            }
        }

        private void Update()
        {
            if (!_worldReady)
            {
                return;
            }

            float time = Time.unscaledTime;

            // With the default interval of 0.1, after a refresh at time 3.00, frames are skipped
            // until unscaled time reaches 3.10.
            if (time - _lastUpdateTime < uiUpdateInterval)
            {
                return;
            }
            _lastUpdateTime = Time.unscaledTime;

            // Until the money manager knows the local player's agent, nothing is refreshed and the
            // previous values stay in place.
            if (!ManagerBehaviour<MoneyManager>.instance.HasAgent(Player.localPlayer.Get<IMoneyAgent>()))
            {
                return;
            }

            int year = ManagerBehaviour<TimeManager>.instance.today.Year;
            int month = ManagerBehaviour<TimeManager>.instance.today.Month;
            // The current month is queried as days 1 through 30 of today's year and month,
            // whatever the month's actual length.
            GameDate thisMonthFrom = new GameDate(year, month, 1);
            GameDate thisMonthTo = new GameDate(year, month, 30);

            balance = ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.localPlayer.Get<IMoneyAgent>());
            monthlyFlow = Player.localPlayer.Get<IMoneyAgent>().GetProfit(thisMonthFrom, thisMonthTo);
            monthlyFlowColor = GetColor(monthlyFlow);

            estimatedSales = ComputeEstimatedSales();

            // When CountDays on the month's first day exceeds 30, the last-month range runs from
            // the previous month's first day to the day before this month starts. Otherwise both
            // bounds are the current month's range, so last-month values come from the same dates
            // as current ones.
            bool is30DayMonth = (thisMonthFrom.CountDays() > 30);
            GameDate lastMonthFrom = (is30DayMonth) ? thisMonthFrom.AddMonths(-1) : thisMonthFrom;
            GameDate lastMonthTo = (is30DayMonth) ? thisMonthFrom.AddDays(-1) : thisMonthTo;

            lastMonthMonthlyFlow = Player.localPlayer.Get<IMoneyAgent>().GetProfit(lastMonthFrom, lastMonthTo);
            lastMonthMonthlyFlowColor = GetColor(lastMonthMonthlyFlow);

            // Both groups use the same ranges. UpdateCategories resets and rebuilds each total,
            // and only after that are the total colors below taken from it.
            UpdateCategories(oneTimeCategories, oneTimeTotal, thisMonthFrom, thisMonthTo, lastMonthFrom, lastMonthTo);
            UpdateCategories(reoccurringCategories, reoccurringTotal, thisMonthFrom, thisMonthTo, lastMonthFrom, lastMonthTo);

           
            oneTimeTotal.currentMonthColor = GetColor(oneTimeTotal.currentMonth);
            oneTimeTotal.lastMonthColor = GetColor(oneTimeTotal.lastMonth);
            reoccurringTotal.currentMonthColor = GetColor(reoccurringTotal.currentMonth);
            reoccurringTotal.lastMonthColor = GetColor(reoccurringTotal.lastMonth);
        }

        /// <summary>
        /// Zeroes the total first so repeated refreshes don't accumulate, then adds each category
        /// after UpdateCategory recomputes it. For example, categories netting 300 and -120 give a
        /// total of 180.
        /// </summary>
        private void UpdateCategories(List<MoneyOverviewCategoryViewModel> categories, MoneyOverviewCategoryViewModel total, GameDate currentMonthFrom, GameDate currentMonthTo, GameDate lastMonthFrom, GameDate lastMonthTo)
        {
            total.currentMonth = 0;
            total.lastMonth = 0;
            foreach (var category in categories)
            {
                UpdateCategory(category, currentMonthFrom, currentMonthTo, lastMonthFrom, lastMonthTo);
                total.currentMonth += category.currentMonth;
                total.lastMonth += category.lastMonth;
            }
        }

        /// <summary>
        /// A category's net is the sum, over its bill categories, of income minus expenses in each
        /// range. For example, one bill category with income 500 and expenses 200 plus another with
        /// income 0 and expenses 50 gives 250.
        /// </summary>
        private void UpdateCategory(MoneyOverviewCategoryViewModel category, GameDate currentMonthFrom, GameDate currentMonthTo, GameDate lastMonthFrom, GameDate lastMonthTo)
        {
            category.currentMonth = 0;
            category.lastMonth = 0;

            IMoneyAgent agent = Player.localPlayer.Get<IMoneyAgent>();
            foreach (var billCategory in category.billCategories)
            {

                double currMonthIncome = agent.GetIncome(currentMonthFrom, currentMonthTo, billCategory);
                double currMonthExpenses = agent.GetExpenses(currentMonthFrom, currentMonthTo, billCategory);
                category.currentMonth += currMonthIncome - currMonthExpenses;

                double lastMonthIncome = agent.GetIncome(lastMonthFrom, lastMonthTo, billCategory);
                double lastMonthExpenses = agent.GetExpenses(lastMonthFrom, lastMonthTo, billCategory);
                category.lastMonth += lastMonthIncome - lastMonthExpenses;
            }

            category.currentMonthColor = GetColor(category.currentMonth);
            category.lastMonthColor = GetColor(category.lastMonth);
        }

        /// <summary>
        /// Sums over every shop in every settlement and each product it sells: the local player's
        /// price times the smaller of demand and what the player delivered. For example, price 12,
        /// demand 3 and supply 5 adds 36, since deliveries beyond demand are not counted.
        /// </summary>
        private double ComputeEstimatedSales()
        {
            double result = 0;
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                foreach (var shop in settlement.buildings.shops)
                {
                    foreach (var product in shop.sold)
                    {
                        int demand = shop.GetDemand(product, Player.localPlayer);
                        int supply = shop.GetDeliveredByActorCount(product, Player.localPlayer);
                        result += shop.GetPrice(product, Player.localPlayer) * Mathf.Min(supply, demand);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the flag that Update waits for; the argument is not used.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            _worldReady = true;
        }
    }

}
