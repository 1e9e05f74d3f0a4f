/*
 * Presents one loan slot to the UI, and every property tolerates a null loan by returning an empty
 * or zero value. Amounts go through Currency formatting, and repay requests go to the local
 * player's loans agent.
 */
using SVGImporter;
using System;

namespace ProjectAutomata
{
    public class LoanUIVIewModel
    {
        public Loan loan { get; set; }

        public string title
        {
            get
            {
                try
                {
                    // The title may hold a format placeholder filled with the lender's name; a
                    // title that is not a valid format string is shown as is.
                    return loan == null ? string.Empty : string.Format(loan.title, loan.grantingActor.actorName);
                }
                catch (FormatException)
                {
                    return loan.title;
                }
            }
        }

        public SVGAsset icon
        {
            get
            {
                return loan?.icon;
            }
        }

        public string amount
        {
            get
            {
                return Currency.ToString((float?)loan?.amountToPay ?? 0f, CurrencyFormat.AUTO);
            }
        }

        public int duration
        {
            get
            {
                return (int?)loan?.remainingPayments ?? 0;
            }
        }

        public float apr
        {
            get
            {
                return (float?)loan?.apr ?? 0f;
            }
        }

        public string aprString
        {
            get
            {
                // N0 rounds to whole percent: 0.075 becomes 7.5 and shows as "8".
                return (apr * 100f).ToString("N0");
            }
        }

        public bool canAffordRepaying
        {
            get
            {
                return loan != null && Player.localPlayer.loans.CanRepay(loan);
            }
        }

        public string monthlyPayment
        {
            get
            {
                // Uses the local player as payer, so a settlement lender's payment modifier
                // applies.
                return Currency.ToString((float?)loan?.GetMonthlyPaymentAmount(Player.localPlayer) ?? 0f, CurrencyFormat.AUTO);
            }
        }

        public void Repay()
        {
            Player.localPlayer.loans.RepayLoan(loan);
        }
    }
}
