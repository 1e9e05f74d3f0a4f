/*
 * Holds at most one delivery contract per settlement and shows an icon over the settlement's
 * contract target while an offer is open. Initialize runs when the SettlementManager reports that
 * the initial build is done. On a new game it waits for the first month end before starting daily
 * checks. On load it starts them at once and restores the icon for a saved offer not yet accepted.
 * Each day end drops a completed contract and plays a success or failure sound. New offers come
 * from OfferNewContract through the contract generator; rejecting pulls the contract's end date
 * back and clears it.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class SettlementContractManager : SettlementBehaviour, ISettlementContractsManager
    {
        public event Action<Contract> OnContractOffered;

        public AudioEvent contractOfferedEvent;
        public AudioEvent contractAcceptedEvent;
        public AudioEvent contractRejectedEvent;
        public AudioEvent contractCompletedEvent;
        public AudioEvent contractFailedEvent;
        public RangedInt regularContractDelayMonths;
        public RangedInt homeContractDelayMonths;

        public ContractGenerator contractGenerator;
        public SettlementActionIcon iconPrefab;

        [SavegameSerialized]
        private DeliveryContract _currentContract;
        /// <summary>
        /// The icon is not saved; Initialize creates it again.
        /// </summary>
        private SettlementActionIcon contractIcon;

        public DeliveryContract currentContract
        {
            get { return this._currentContract; }
            set { this._currentContract = value; }
        }

        /// <summary>
        /// True only when the local player's HQ is built and belongs to this settlement.
        /// </summary>
        private bool isHomeTown =>
            Player.localPlayer.hqBuilt && Player.localPlayer.hq.settlement == this.settlement;

        public bool hasContract
        {
            get
            {
                return this.currentContract != null;
            }
        }

        void Start()
        {
            ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += this.Initialize;
        }

        public void Initialize(bool loadFromSavegame)
        {
            var contractsTarget = this.settlement.buildings.contractTarget;
            // A contract survives only when loading a savegame and a contract target exists; a new
            // game, or a settlement without a target, starts with none.
            if (!loadFromSavegame || !contractsTarget)
            {
                this.currentContract = null;
            }

            // Without a contract target, no icon is created and no day-end check is subscribed.
            if (contractsTarget)
            {
                contractIcon = UnityEngine.Object.Instantiate(iconPrefab);
                contractIcon.Initialize(contractsTarget.gameObject);
                contractIcon.isVisible = false;
                contractIcon.contextBuilding = this.settlement.region.regionalBuilding;

                // An offer that is not yet active gets its icon back; active contracts keep the
                // icon hidden.
                if (loadFromSavegame && this.hasContract && !this.currentContract.active)
                {
                    contractIcon.ShowIcon(this.currentContract.product);
                }

                if (!loadFromSavegame)
                {
                    // On a new game, the first month end must pass before daily checks begin.
                    ManagerBehaviour<TimeManager>.instance.onMonthEnd += this.InitializeContracts;
                }
                else
                {
                    ManagerBehaviour<TimeManager>.instance.onDayEnd += this.EndOfDay;
                }
            }
        }

        void InitializeContracts(GameDate gd)
        {
            ManagerBehaviour<TimeManager>.instance.onDayEnd += this.EndOfDay;
            // Removing itself makes this a one-shot handler.
            ManagerBehaviour<TimeManager>.instance.onMonthEnd -= this.InitializeContracts;
        }

        public DeliveryContract AcceptContract()
        {
            SoundManager.Instance.PlayOneShot(contractAcceptedEvent, null, GameOptions.soundEffectsValue);
            contractIcon.isVisible = false;
            // The same contract is returned and stays as currentContract, so EndOfDay keeps
            // checking it until it completes.
            return this.currentContract;
        }

        void EndOfDay(GameDate gd)
        {
            bool shouldComplete = this.hasContract && this.currentContract.completed;
            if (shouldComplete)
            {
                // fulfilled selects the completed sound; any other completion means failure.
                SoundManager.Instance.PlayOneShot(this.currentContract.fulfilled ? contractCompletedEvent : contractFailedEvent, null, GameOptions.soundEffectsValue);
                this.CompleteContract();
            }
        }

        public void CompleteContract()
        {
            // This only nulls the field and hides the icon, so repeated calls, including those
            // from DeliveryContract.ClearContract, have the same effect.
            this.currentContract = null;
            contractIcon.isVisible = false;
        }

        public void RejectContract()
        {
            SoundManager.Instance.PlayOneShot(contractRejectedEvent, null, GameOptions.soundEffectsValue);
            this.ResetContractOffer();
        }

        void ResetContractOffer()
        {
            this.EndCurrentContractOffer();
        }
        
        void EndCurrentContractOffer()
        {
            if (this.currentContract != null)
            {
                // Reject runs before the reference is dropped. Anyone still holding the contract
                // then sees it as failed if deliveries fell short.
                this.currentContract.Reject();
                this.currentContract = null;
            }
            contractIcon.isVisible = false;
        }

        public void OfferNewContract(ProductDefinition product = null)
        {
            // A dead settlement offers nothing and keeps its current contract.
            if (this.settlement.isDead) return;

            if (this.currentContract != null)
            {
                // Any existing contract, accepted or not, is ended before a new offer is made. If
                // no new one is generated, the settlement is left with none.
                this.EndCurrentContractOffer();
            }

            // No offer is made while the settlement is advancing. An explicit product skips the
            // CanGenerateContract check but not the advancing check.
            bool shouldGenerateContract =
                !this.settlement.advancement.isAdvancing && (product != null || this.contractGenerator.CanGenerateContract());

            if (shouldGenerateContract)
            {
                this.currentContract = this.contractGenerator.GenerateNewContract(this.settlement, product);
                
                // The generator may return null; then no icon is shown, no sound plays and no
                // event is raised.
                if (this.currentContract != null)
                {
                    contractIcon.ShowIcon(this.currentContract.product);
                    SoundManager.Instance.PlayOneShot(contractOfferedEvent, null, GameOptions.soundEffectsValue);

                    if (OnContractOffered != null) OnContractOffered(this.currentContract);
                }
            }
        }

        void OnDestroy()
        {
            // Unity object truthiness skips the unsubscribe if the manager is already destroyed.
            if (ManagerBehaviour<SettlementManager>.instance)
                ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= this.Initialize;

            OnContractOffered = null;
        }
    }
}
