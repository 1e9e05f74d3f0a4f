/*
 * Info view for auctions whose reward is a contract; Initialize keeps the reward, and the
 * properties format its product, amount, price, payout, issuer and due date.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class ContractsAuctionInfoUI : AuctionInfoUI
    {
        private Auction _auction;
        private ContractAuctionReward _reward;

        private Contract contract => _reward.contract;
        private DeliveryContract deliveryContract => _reward.contract as DeliveryContract;

        // ReSharper disable once InconsistentNaming
        public string descriptionString { get; private set; }

        public string productAmountString => $"{contract.amount} {contract.product.productName}";

        /// <summary>
        /// Price change is shown as a percent, so 0.15 gives "15%"; contracts that aren't delivery
        /// contracts show 0.
        /// </summary>
        public string productPrice => $" {(deliveryContract?.priceChange ?? 0) * 100f}% ({Currency.ToString(deliveryContract?.price ?? 0, CurrencyFormat.AUTO)})";

        /// <summary>
        /// Payout is unit price times amount, rounded down and shown with group separators: 12.5 ×
        /// 100 gives "1,250".
        /// </summary>
        public string reward => $"{Mathf.FloorToInt((deliveryContract?.price ?? 0) * contract.amount):N0}";

        public SVGAsset icon => contract.product.svgIcon;

        public string location => contract.issuer.actorName;

        public string completionDate => ManagerBehaviour<TimeManager>.instance.today
            .AddDays(deliveryContract?.remainingDays ?? 0).ToUiString();

        public override void Initialize(Auction auction)
        {
            _auction = auction;
            _reward = auction.reward as ContractAuctionReward;
            descriptionString = _reward.contract.ToString();
        }
    }
}
