/*
 * Drives the bankruptcy panel for the local player. After the world is ready, a BankruptEvent
 * whose actor is the local player opens the "Bankruptcy" fullscreen panel. The panel can offer the
 * configured bankruptcy loan through TakeLoan, or the player can give up through GiveUp. gameOver
 * turns true once such a loan can no longer be taken or after a give-up. Analytics are reported
 * only when an AnalyticsManager instance exists.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BankruptcyUI : MonoBehaviour, IWorldReadyListener
    {
        private ILoansAgent agent { get { return Player.localPlayer.loans; } }
        [GameDataObjectProperty(typeof(LoanInfo))]
        public LoanInfo loan;
        private bool _gaveUp;

        public int loanAmount
        {
            get
            {
                // The amount is scaled down by a million and rounded, so 2,400,000 gives 2.
                return Mathf.RoundToInt (this.loan.amount*1e-6f);
            }
        }

		public string loanApr 
        {
			get 
            {
				// An apr of 0.075 becomes 7.5, which the "N0" format rounds to "8" with no
				// decimals.
				return (this.loan.apr * 100f).ToString("N0");
			}
		}

		public int loadDuration 
        {
			get 
            {
				// This is integer division, so a duration of 30 gives 2.
				return this.loan.duration / 12;
			}
		}

        public bool canTakeLoan
        {
            get
            {
                return this.agent.CanTakeNewLoan(LoanType.BANKRUPTCY);
            }
        }

        public bool gameOver
        {
            get
            {
                return !this.canTakeLoan || this._gaveUp;
            }
        }

        public void Activate()
        {
            ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel ("Bankruptcy");

            if(ManagerBehaviour<AnalyticsManager>.instance)
            {
                ManagerBehaviour<AnalyticsManager> .instance.PlayerBankrupt();
            }
        }

		public void ReturnToMainMenu()
		{
			ManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately ();
		}

        public void TakeLoan()
        {
            if (!this.canTakeLoan) return;

            // The loan is added with its own configured amount, apr and duration.
            this.agent.AddLoan(State.instance, this.loan, this.loan.amount, this.loan.apr, this.loan.duration);

            if(ManagerBehaviour<AnalyticsManager>.instance)
            {
                ManagerBehaviour<AnalyticsManager>.instance.BankruptcyLoanTakenOut();
            }
            
            // The panel closes only after a successful loan. GiveUp leaves the panel open.
            ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
        }

        public void GiveUp()
        {
            this._gaveUp = true;

            if(ManagerBehaviour<AnalyticsManager>.instance)
            {
                ManagerBehaviour<AnalyticsManager>.instance.PlayerGivesUp();
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<BankruptEvent>(this, e =>
            {
                // Casting both sides to object makes this a plain reference comparison that
                // bypasses any overloaded ==.
                if ((object)e.actor == (object)Player.localPlayer)
                {
                    Activate();
                }
            });
        }
    }
}
