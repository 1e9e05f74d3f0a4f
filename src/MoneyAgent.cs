/*
 * Gives an actor a money account. Balances live in MoneyManager, while this component checks
 * affordability and moves money for the bills it handles. When keepsHistoricalData is set, it also
 * files those bills in time trees grouped by category and both parties, so expenses, income and
 * profit can be totalled over date ranges. Bills are filed under the first day of their month,
 * dropped at each year end once older than historicalDataRange, flattened into a list when saved
 * and refiled after load. The agent named as a bill's recipient is the one paying; any other bill
 * counts as income.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class MoneyAgent : ActorComponent, IMoneyAgent, ILateWorldReadyListener{
        [SavegameSerialized, SerializeField]
        [FormerlySerializedAs("infiniteMoney")]
        private bool _infiniteMoney;
        public int historicalDataRange = 3;
        public bool canGoNegative = false;
        [SerializeField]
        [FormerlySerializedAs("startingBalance")]
        private double _startingBalance = 0;
        [SerializeField]
        [FormerlySerializedAs("keepsHistoricalData")]
        private bool _keepsHistoricalData = false;
        private int _instanceID = 0;
        /// <summary>
        /// Maps the key from GetMoneyBillTileTreeKey to a tree of bills; it is not saved itself, as
        /// _savegameBills carries its contents.
        /// </summary>
        private Dictionary<int, MoneyBillTimeTree> _bills = new Dictionary<int, MoneyBillTimeTree>();
        [SavegameSerialized] protected List<MoneyBill> _savegameBills;

        public bool infiniteMoney {
            get { return _infiniteMoney; }
            set { _infiniteMoney = value; }
        }
        public double startingBalance {
            get { return _startingBalance; }
            set { _startingBalance = value; }
        }
        public bool keepsHistoricalData {
            get { return _keepsHistoricalData; }
        }

        /// <summary>
        /// Pays bill.amount from this agent to the bill's originator through MoneyManager; when
        /// this agent is the recipient and cannot pay, the error is only logged and the transfer
        /// still happens.
        /// </summary>
        public void HandleBill(MoneyBill bill) {
            if (_keepsHistoricalData) {
                RegisterBill(bill);
            }

            if (bill.recipient == this && !CanPay(bill.amount)) {
                Debug.LogError("Cannot pay bill sent for handling: " + bill + " on " + this);
            }
            ManagerBehaviour<MoneyManager>.instance.Transfer(this, bill.originator, bill.amount);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void RegisterBill(MoneyBill bill) {
            int key = GetMoneyBillTileTreeKey(bill);
            // Dropping the day puts every bill of a month under the same date key, so a bill from
            // day 17 is stored at day 1.
            GameDate datekey = new GameDate(bill.date.Year, bill.date.Month, 1);
            _bills.GetSafe(key, null).Add(datekey, bill);
        }

        public bool CanPay(double amount) {
            // With canGoNegative set, any amount is payable; otherwise the agent needs infinite
            // money or a balance at least equal to the amount.
            return canGoNegative || CanPayWithoutGoingNegative(amount);
        }

        public bool CanPayWithoutGoingNegative(double amount) {
            return infiniteMoney ||
                   ManagerBehaviour<MoneyManager>.instance.GetBalance(this) >= amount;
        }

        public List<MoneyBill> GetBills(GameDate fromDate, GameDate toDate,
            MoneyAgentGetBillsOptions options = MoneyAgentGetBillsOptions.SORTED,
            List<MoneyBill> preAlloc = null) {


            // Takes a list from the pool when none is given; bills are appended without clearing,
            // and the caller owns the list, as the totals below return it to ListPool.
            ListPool<MoneyBill>.GetIfNull(ref preAlloc);
            foreach (var billsLists in _bills.Values) {
                billsLists.GetInRange(fromDate, toDate, preAlloc);
            }

            if ((options & MoneyAgentGetBillsOptions.SORTED) != 0) {
                preAlloc.Sort((x, y) => x.date.CompareTo(y.date));
            }

            return preAlloc;
        }

        public double GetExpenses(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null) {
            double expenses = 0;
            bool all = category == null;

            List<MoneyBill> bills = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);
            foreach (MoneyBill bill in bills) {
                if (bill.recipient == this && (all || bill.category == category)) {
                    expenses += bill.amount;
                }
            }
            ListPool<MoneyBill>.Return(bills);

            return expenses;
        }

        public double GetIncome(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null) {
            double income = 0;
            bool all = category == null;

            List<MoneyBill> bills = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);
            foreach (MoneyBill bill in bills) {
                if (bill.recipient != this && (all || bill.category == category)) {
                    income += bill.amount;
                }
            }
            ListPool<MoneyBill>.Return(bills);

            return income;
        }

        public double GetProfit(GameDate fromDate, GameDate toDate) {
            List<MoneyBill> bills = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);
            double profit = 0;
            foreach (MoneyBill bill in bills) {
                // Bills this agent pays subtract and all others add, so paying 100 and receiving
                // 250 gives a profit of 150.
                if (bill.recipient == this) profit -= bill.amount;
                else profit += bill.amount;
            }
            ListPool<MoneyBill>.Return(bills);
            return profit;
        }

        public int GetAgentInstanceID() {
            // Zero marks the cached id as not yet read.
            if (_instanceID == 0) _instanceID = GetInstanceID();
            return _instanceID;
        }

        public void ClearOldData() {
            GameDate startRemoveDate = GameDate.MIN_DATE;
            // Everything from the earliest date up to today minus historicalDataRange is removed
            // from every tree.
            GameDate endRemoveDate = ManagerBehaviour<TimeManager>.instance.today - new GamePeriod(historicalDataRange, 0, 0);

            foreach (var billTree in _bills.Values) {
                billTree.RemoveRange(startRemoveDate, endRemoveDate);
            }
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
            if (!isLoadedFromSavegame) {
                // Only on a new game: the difficulty setting can turn infinite money on but never
                // off, and a finite balance below startingBalance is raised to it, so a balance of
                // 0 with a start of 5000 becomes 5000 while 8000 stays.
                _infiniteMoney |= ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteMoney;
                if (!_infiniteMoney) {
                    double balance = ManagerBehaviour<MoneyManager>.instance.GetBalance(this);
                    balance = Math.Max(balance, startingBalance);
                    ManagerBehaviour<MoneyManager>.instance.SetBalance(this, balance);
                }
            }
            // Subscribed on both new and loaded games; OnDestroy removes it while the TimeManager
            // still exists.
            ManagerBehaviour<TimeManager>.instance.onYearEnd += OnYearEnd;
        }

        public override void OnActorAwake(IActor actor) {
            base.OnActorAwake(actor);
            ManagerBehaviour<MoneyManager>.instance.RegisterAgent(this);
        }

        private void OnDestroy() {
            if (ManagerBehaviour<TimeManager>.instance) {
                ManagerBehaviour<TimeManager>.instance.onYearEnd -= OnYearEnd;
            }
        }

        private void OnYearEnd(GameDate gd) {
            ClearOldData();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private int GetMoneyBillTileTreeKey(MoneyBill bill) {
            // Bills sharing category, recipient actor id and originator actor id always get the
            // same key, so they share one tree.
            int hash = 17;
            hash = hash * 13 + bill.category.GetInstanceID();
            hash = hash * 13 + bill.recipient.actor.id;
            hash = hash * 13 + bill.originator.actor.id;
            return hash;
        }

        /// <summary>
        /// We unfold the data in a simple list for processing. Manually because we need to
        /// preserve the GUIDs and associated pairings.
        /// </summary>
        public void OnSavegameSerialize() {
            _savegameBills = new List<MoneyBill>();
            foreach (var billTree in _bills.Values) {
                foreach (var billKvp in billTree) {
                    _savegameBills.Add(billKvp.Value);
                }
            }
        }

        public void AfterSavegameLoad() {
            // So let's register everything!
            foreach (var bill in _savegameBills) {
                // RegisterBill rebuilds both the tree key and the month key, and the list is then
                // released.
                RegisterBill(bill);
            }
            _savegameBills = null;
        }
    }
}
