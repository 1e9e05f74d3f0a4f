/*
 * Drives the loans panel for the local player. It shows current loans through three reusable row
 * view models and lists settlement offers the player may still take. It also runs a select,
 * confirm or cancel flow that ends in AddLoan. Both lists are refilled on every read, and each is
 * sorted by APR, lowest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LoansPanelUIViewModel : MonoBehaviour 
    {
        [SerializeField]
        [GameDataObjectProperty(typeof(LoanInfo))]
        private LoanInfo _settlementLoanTemplate;

        [SerializeField]
        private float _minimumAmount;

        [SerializeField]
        private int _defaultDuration = 36;
        [SerializeField]
        private int _minimumDuration;

        /// <summary>
        /// A fixed pool filled with three rows in Awake, so any agent loan past the third has no
        /// row.
        /// </summary>
        private readonly List<LoanUIVIewModel> _loans = new List<LoanUIVIewModel>();
        private readonly List<LoanUIVIewModel> _visibleLoans = new List<LoanUIVIewModel>();

        private readonly List<SettlementLoanViewModel> _settlementLoans = new List<SettlementLoanViewModel>();
        private readonly List<SettlementLoanViewModel> _availableSettlementLoans = new List<SettlementLoanViewModel>();
        
        private ILoansAgent agent
        {
            get
            {
                return Player.localPlayer.loans;
            }
        }

        public List<LoanUIVIewModel> loans
        {
            get
            {
                // Rebinds rows by index on each read, then keeps the non-empty ones. With two
                // agent loans, the third row gets null and is dropped.
                for (int i = 0; i < _loans.Count; i++)
                {
                    LoanUIVIewModel viewModel = _loans[i];
                    if (i < agent.loans.Count)
                    {
                        viewModel.loan = agent.loans[i];
                    }
                    else
                    {
                        viewModel.loan = null;
                    }
                }
                _visibleLoans.Clear();
                foreach (LoanUIVIewModel loan in _loans)
                {
                    if (loan.loan == null)
                    {
                        continue;
                    }
                    _visibleLoans.Add(loan);
                }
                _visibleLoans.Sort(LoanCompare);
                return _visibleLoans;
            }
        }

        private int LoanCompare(LoanUIVIewModel lhs, LoanUIVIewModel rhs)
        {
            return lhs.apr.CompareTo(rhs.apr);
        }

        public List<SettlementLoanViewModel> availableSettlementLoans
        {
            get
            {
                // Offers are created once, the first time this is read while the cache is empty.
                // Later reads only re-filter them, so their APR order is the one from that first
                // build.
                if (_settlementLoans == null || _settlementLoans.Count == 0)
                {
                    foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
                    {
                        SettlementLoanViewModel viewModel = new SettlementLoanViewModel(settlement, _settlementLoanTemplate, _defaultDuration, _minimumAmount, _minimumDuration);
                        _settlementLoans.Add(viewModel);
                    }
                    _settlementLoans.Sort(LoanCompare);
                }
                _availableSettlementLoans.Clear();
                foreach (SettlementLoanViewModel settlementLoan in _settlementLoans)
                {
                    // Settlements that already have a loan out to the player are hidden.
                    if (!agent.CanTakeLoanFromSettlement(settlementLoan.settlement))
                    {
                        continue;
                    }
                    _availableSettlementLoans.Add(settlementLoan);
                }
                return _availableSettlementLoans;
            }
        }

        private int LoanCompare(SettlementLoanViewModel lhs, SettlementLoanViewModel rhs)
        {
            return lhs.apr.CompareTo(rhs.apr);
        }

        public bool canTakeNewLoan 
        {
            get 
            {
                return agent.CanTakeNewLoan(LoanType.SETTLEMENT);
            }
        }

        public bool settlementLoansPanelVisible { get; private set; }

        public bool confirmLoanPopupVisible { get; private set; }

        public SettlementLoanViewModel selectedLoan 
        {
            get
            {
                return _selectedLoan;
            }
        }

        public void ToggleSettlementLoansPanel() 
        {
            settlementLoansPanelVisible = !settlementLoansPanelVisible;
        }

        /// <summary>
        /// Works on a copy so popup edits leave the listed offer alone. The copy keeps the selected
        /// duration but starts again at the settlement's full amount.
        /// </summary>
        public void BeginTakeLoan(SettlementLoanViewModel loan) 
        {
            _selectedLoan = new SettlementLoanViewModel(loan);
            confirmLoanPopupVisible = true;
        }

        public void CancelTakeLoan() 
        {
            _selectedLoan = null;
            confirmLoanPopupVisible = false;
        }

        /// <summary>
        /// Needs a prior BeginTakeLoan. AddLoan may still refuse and log, and the popup closes and
        /// the panel toggle flips either way.
        /// </summary>
        public void ConfirmTakeLoan() 
        {
            agent.AddLoan(_selectedLoan.settlement, _selectedLoan.info, _selectedLoan.selectedAmount, _selectedLoan.apr, _selectedLoan.selectedDuration);
            CancelTakeLoan();
            ToggleSettlementLoansPanel();
        }

        /// <summary>
        /// Three rows, the same as the default of _maxLoans in LoansAgent.
        /// </summary>
        private void Awake() 
        {
            _loans.Add(new LoanUIVIewModel());
            _loans.Add(new LoanUIVIewModel());
            _loans.Add(new LoanUIVIewModel());
        }
        
        private SettlementLoanViewModel _selectedLoan;
    }
}
