/*
 * Presents a contract to the UI. SetContract copies most values into properties once, filling
 * reward, penalty, dates and prices only for delivery contracts. delivered, active, timeProgress,
 * canPayOut and payoutSum are read live from the contract. SetContract also resolves the
 * settlement's regional building, which together with the player's headquarters decides where
 * contextBuilding points and which panel a click opens.
 */
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata {
    public class ContractUIView {
        private Building _settlementCenter;

        public ContractUIView(Contract contract = null) {
            if (contract != null)
                SetContract(contract);
        }

        public Contract baseContract { get; private set; }
        public DeliveryContract contract { get { return baseContract as DeliveryContract; } }
        public string endDateString { get; private set; }
        public string descriptionString { get; private set; }
        public string amountString { get; private set; }
        public int remainingDays { get; private set; }
        public string destination { get; private set; }
        public int delivered { get { return baseContract.delivered; } }
        public int amount { get; private set; }
        public bool active {
            get {
                // Anything other than a delivery contract, including none, counts as active.
                return contract?.active ?? true;
            }
        }
        public SVGAsset icon {
            get; private set;
        }
        public string productName {
            get; private set;
        }
        public ProductDefinition product {
            get; private set;
        }
        public string productPriceString {
            get; private set;
        }
        public int priceChange {
            get; private set;
        }
        public string cumulativeRewardString {
            get; private set;
        }
        public bool canPayOut {
            get {
                AdvancementContract advCon = baseContract as AdvancementContract;
                return advCon?.CanPayOut(Player.localPlayer) ?? false;
            }
        }
        public string payoutSum {
            get {
                AdvancementContract advC = baseContract as AdvancementContract;
                return Currency.ToString(advC?.payOutSum ?? 0.0f, CurrencyFormat.AUTO);
            }
        }
        /// <summary>
        /// Fraction of the contract's duration used up, e.g. duration 30 with 12 days remaining
        /// gives 1 - 12/30 = 0.6. Inactive or non-delivery contracts report 1.
        /// </summary>
        public float timeProgress {
            get {
                return contract != null && contract.active
                    ? 1 - (float)contract.remainingDays / (float)contract.duration
                    : 1;
            }
        }
        /// <summary>
        /// An active delivery contract points at the player's headquarters; any other case points
        /// at the issuing settlement's regional building.
        /// </summary>
        public Building contextBuilding {
            get {
                return contract?.active ?? false
                    ? Player.localPlayer.hq
                    : _settlementCenter;
            }
        }
        public bool expired {
            get { return baseContract != null && baseContract.completed; }
        }

        public ContractResultUIView reward {
            get; private set;
        }
        public ContractResultUIView penalty {
            get; private set;
        }

        public SettlementBase settlement {
            get { return baseContract.issuer as SettlementBase; }
        }

        public void SetContract(Contract contract) {
            baseContract = contract;
            destination = contract.issuer.actorName;
            amount = contract.amount;
            icon = contract.product.svgIcon;
            descriptionString = contract.ToString();
            amountString = string.Format("{0} {1}", contract.amount, contract.product.productName);
            productName = contract.product.productName;
            product = contract.product;
            if (baseContract as DeliveryContract != null) {
                reward = new ContractResultUIView(this.contract.reward);
                penalty = new ContractResultUIView(this.contract.penalty);
                // The end date is today plus the remaining days, fixed at the time SetContract
                // runs.
                endDateString = ManagerBehaviour<TimeManager>.instance.today.AddDays(this.contract.remainingDays).ToUiString();
                remainingDays = this.contract.remainingDays;
                productPriceString = Currency.ToString(this.contract.price, CurrencyFormat.AUTO);
                // Price change as a whole percentage rounded down, e.g. 0.057 gives 5.
                priceChange = Mathf.FloorToInt(this.contract.priceChange * 100f);
                // Total value as price times amount, floored and formatted with thousands
                // separators, e.g. 12.5 × 300 = 3750 gives 3,750 (the separator depends on
                // culture).
                cumulativeRewardString = string.Format("{0:N0}", Mathf.FloorToInt(this.contract.price * contract.amount));            
            }
            // Null when the issuer is not a settlement.
            _settlementCenter = settlement?.region.regionalBuilding;
        }

        /// <summary>
        /// Only an inactive delivery contract can be rejected; the issuing settlement is also
        /// notified when the issuer is one.
        /// </summary>
        public void RejectContract() {
            if (contract != null && !contract.active) {
                contract.Reject();
                settlement?.contracts.RejectContract();
            }
            else {
                Debug.LogError("Cannot reject a missing or active contract");
            }
        }

        /// <summary>
        /// For delivery contracts, opens the contracts tab on the headquarters when active, or on
        /// the settlement's town center otherwise. For advancement contracts, opens the advancement
        /// tab. Does nothing without a context building or a contract.
        /// </summary>
        public void OpenBuildingPanelOnClick() {
            if (!contextBuilding || baseContract == null)
                return;
            if (baseContract as DeliveryContract != null) {
                if (contract.active) {
                    Headquarters hqComponent = contextBuilding.GetComponent<Headquarters>();
                    hqComponent.OpenBuildingPanelContractsTab();
                }
                else {
                    TownCenter tcComponent = contextBuilding.GetComponent<TownCenter>();
                    tcComponent.OpenBuildingPanelContractsTab();
                }
            }
            else if (baseContract as AdvancementContract != null) {
                TownCenter tcComponent = _settlementCenter.GetComponent<TownCenter>();
                if (tcComponent == null)
                    return;
                tcComponent.OpenBuildingPanelAdvancementTab();
            }
        }

        /// <summary>
        /// Pays the local player only when the contract is an advancement contract whose CanPayOut
        /// allows it.
        /// </summary>
        public void PayOutContract() {
            if (canPayOut)
                (baseContract as AdvancementContract).PayOut(Player.localPlayer);
        }
    }
}
