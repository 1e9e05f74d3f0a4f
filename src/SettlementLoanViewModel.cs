/*
 * Describes a loan offer from one settlement to the local player together with the choice being
 * edited. The settlement supplies the largest amount, the longest duration and an APR that depends
 * on the chosen duration. The selected amount starts at the largest and steps between the minimum
 * and that value, while the selected duration steps between its minimum and the longest. Monthly
 * payment is priced through Loan's static formula.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class SettlementLoanViewModel 
    {
        public SettlementLoanViewModel(SettlementBase settlement, LoanInfo info, int selectedDuration, float minimumAmount, int minimumDuration)
        {
            this.settlement = settlement;
            this.info = info;
            _minimumAmount = minimumAmount;
            this.selectedDuration = selectedDuration;
            _minimumDuration = minimumDuration;
            // Starts at the settlement's current largest offer.
            selectedAmount = amount;
        }
        /// <summary>
        /// Copies the settlement, template, limits and selected duration; selectedAmount is not
        /// copied and starts again at the largest amount.
        /// </summary>
        public SettlementLoanViewModel(SettlementLoanViewModel loan) : this(loan.settlement, loan.info, loan.selectedDuration, loan._minimumAmount, loan._minimumDuration) { }

        private float _minimumAmount;
        private int _minimumDuration;

        public SettlementBase settlement { get; }

        public LoanInfo info { get; }

        public string settlementName 
        {
            get
            {
                return settlement.settlementName;
            }
        }

        public SVGAsset icon
        {
            get
            {
                return info.icon;
            }
        }

        public float amount
        {
            get
            {
                return settlement.GetLoanAmount(Player.localPlayer);
            }
        }

        public string amountString 
        {
            get 
            {
                return Currency.ToString(amount, CurrencyFormat.AUTO);
            }
        }

        public float selectedAmount { get; set; }

        public string selectedAmountString
        {
            get
            {
                return Currency.ToString(selectedAmount, CurrencyFormat.AUTO);
            }
        }

        public float apr
        {
            get
            {
                // Read live, so changing selectedDuration can change both the rate and the monthly
                // payment.
                return settlement.GetLoanApr(Player.localPlayer, selectedDuration);
            }
        }

        public string aprString 
        {
            get 
            {
                // Keeps at most one decimal: 0.075 shows as "7.5", and 0.08 shows as "8".
                return (apr * 100f).ToString("0.#");
            }
        }

        public int duration
        {
            get
            {
                return settlement.GetLoanDuration(Player.localPlayer);
            }
        }

        public int selectedDuration { get; set; }

        public float monthlyPayement
        {
            get
            {
                return Loan.GetMonthlyPaymentAmount(settlement, Player.localPlayer, selectedAmount, apr, selectedDuration);
            }
        }

        public string monthlyPayementString
        {
            get
            {
                return Currency.ToString(monthlyPayement, CurrencyFormat.AUTO);
            }
        }

        public bool canIncrementAmount 
        {
            get
            {
                return selectedAmount < amount;
            }
        }
        public bool canDecrementAmount 
        {
            get
            {
                return selectedAmount > _minimumAmount;
            }
        }

        public bool canIncrementDuration
        {
            get
            {
                return selectedDuration < duration;
            }
        }
        public bool canDecrementDuration
        {
            get
            {
                return selectedDuration > _minimumDuration;
            }
        }

        /// <summary>
        /// The integer step from the UI is widened to float, and the clamp in AddToAmount keeps the
        /// result within limits.
        /// </summary>
        public void ChangeAmount(int amount) 
        {
            AddToAmount(amount);
        }

        public void ChangeDuration(int amount) 
        {
            AddToDuration(amount);
        }

        private void AddToAmount(float amount)
        {
            // For example, 900,000 plus 200,000 with a largest amount of 1,000,000 clamps to
            // 1,000,000.
            selectedAmount = Mathf.Clamp(selectedAmount + amount, _minimumAmount, this.amount);
        }

        public void AddToDuration(int amount)
        {
            // The same clamping applies to months: 36 plus 12 with a longest of 40 gives 40.
            selectedDuration = Mathf.Clamp(selectedDuration + amount, _minimumDuration, duration);
        }
    }
}
