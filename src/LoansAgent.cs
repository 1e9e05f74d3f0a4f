/*
 * Keeps an actor's active loans and moves the money for them. AddLoan checks the loan cap and game
 * settings, records the loan and pays out the principal. At each month start, after
 * OnWorldBecameReady has subscribed, every loan takes its payment and finished loans are dropped;
 * RepayLoan settles one early. A new game adds a starter loan from State, while a loaded game has
 * each loan restore its references instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class LoansAgent : ActorComponent, ILoansAgent
    {
#pragma warning disable 649 // Field 'field' is never assigned to, and will always have its default value 'value'
        [GameDataObjectProperty(typeof(LoanInfo))] 
        public LoanInfo starterLoan;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory starterLoanBillCategory;

        [FormerlySerializedAs("_loansTakenRepayedBillCategory")]
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory loansTakenRepayedBillCategory;

        [FormerlySerializedAs("_loanPaymentsBillCategory")]
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory loanPaymentsBillCategory;
#pragma warning restore 649

        public Stat loanStat;

        /// <summary>
        /// Cap used by CanTakeNewLoan, counting starter and settlement loans alike.
        /// </summary>
        [SerializeField]
        private int _maxLoans = 3;

        [SavegameSerialized]
        private List<Loan> _loans = new List<Loan>();
        
        public int maxLoans
        {
            get
            {
                return _maxLoans;
            }
        }

        public List<Loan> loans
        {
            get
            {
                return _loans;
            }
        }

        public event Action<Loan> loanRepaid;

        /// <summary>
        /// A refused loan only logs. The payout is skipped for templates with actorReceivesMoney
        /// off, and the starter template uses its own bill category when one is set. Stat and
        /// analytics see only non-starter loans of the local player.
        /// </summary>
        public void AddLoan(IActor grantingActor, LoanInfo info, float amount, float interest, int duration, StaticWorldEventData e = null)
        {
            if (!CanTakeNewLoan(info.type))
            {
                Debug.LogError("Can't take new loan.");
                return;
            }
            _loans.Add(new Loan(grantingActor, info, amount, interest, duration, e));
            if (info.actorReceivesMoney)
            {
                MoneyBillCategory billCat = starterLoanBillCategory != null && info == starterLoan ? starterLoanBillCategory : loansTakenRepayedBillCategory;
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(grantingActor.Get<IMoneyAgent>(), actor.Get<IMoneyAgent>(), amount, billCat, Vector3.zero);
            }
            if (info.type != LoanType.STARTER && actor == Player.localPlayer)
            {
                loanStat.SetValue(amount);
                ManagerBehaviour<AnalyticsManager>.instance?.LoanTakenOut(amount);
            }
        }

        public bool CanRepay(Loan loan)
        {
            return loan.CanRepay(actor.Get<IMoneyAgent>());
        }

        /// <summary>
        /// The loan must be in the list and affordable. loanRepaid fires before removal, so
        /// handlers still find the loan in loans.
        /// </summary>
        public void RepayLoan(Loan loan)
        {
            if (!_loans.Contains(loan))
            {
                Debug.LogError("Attempting to repay unknown loan.");
                return;
            }
            if (!CanRepay(loan))
            {
                Debug.LogError("Cannot afford repaying loan.");
                return;
            }
            loan.Repay(actor.Get<IMoneyAgent>(), loansTakenRepayedBillCategory);
            loanRepaid?.Invoke(loan);
            _loans.Remove(loan);
        }

        /// <summary>
        /// A missing ScenarioManager or missing scenario parameters count as loans allowed. Starter
        /// loans ignore that setting but still obey the cap and the infinite-money rule.
        /// </summary>
        public bool CanTakeNewLoan(LoanType loanType)
        {
            return loans.Count < maxLoans 
                && !ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteMoney 
                && (loanType == LoanType.STARTER || (ManagerBehaviour<ScenarioManager>.instance?.scenarioParameters?.loans ?? true));
        }

        /// <summary>
        /// One loan per settlement at a time: any existing loan from it blocks another.
        /// </summary>
        public bool CanTakeLoanFromSettlement(SettlementBase settlement)
        {
            foreach (Loan loan in loans)
            {
                if (loan.grantingActor == settlement)
                {
                    return false;
                }
            }
            return true;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            // Pairs with the unsubscribe in OnDestroy.
            ManagerBehaviour<TimeManager>.instance.onMonthStart += OnMonthStart;
            if (isLoadedFromSavegame)
            {
                foreach (Loan loan in loans)
                {
                    loan.AfterSavegameLoad();
                }
            }
            else
            {
                float amount = ManagerBehaviour<GameParametersManager>.instance.difficulty.loan;
                if (amount <= 0f || !CanTakeNewLoan(LoanType.STARTER))
                {
                    return;
                }
                // The difficulty value is in millions, so 2 gives 2,000,000, at the template's APR
                // and duration.
                AddLoan(State.instance, starterLoan, amount * 1000000f, starterLoan.apr, starterLoan.duration);
            }
        }

        /// <summary>
        /// A bankrupt rival is killed once its assets are sold; its loans are not paid on after it.
        /// </summary>
        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthStart -= OnMonthStart;
            }
        }

        private void OnMonthStart(GameDate gd)
        {
            PayForMonth();
        }

        private void PayForMonth()
        {
            // The index only advances when nothing was removed, so the loan that shifts into slot
            // i is not skipped.
            for (int i = 0; i < loans.Count;)
            {
                Loan loan = loans[i];
                if (loan.PayForMonth(actor.Get<IMoneyAgent>(), loanPaymentsBillCategory))
                {
                    loans.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
