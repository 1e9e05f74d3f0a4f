/*
 * Construction bar entry for one tier of a network in its normal two-way form, priced from the
 * tier's cost scaled by the player's tech tree.
 */
namespace ProjectAutomata
{
    using UnityEngine;

    public class StandardNetworkConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
    {
        public StandardNetworkConstructionBarMenuEntryViewModel(
            ConnectivityNetworkUiConfig network,
            ConnectivityNetworkUiConfig.TierConfig tier)
            : base(network, tier)
        { }
        
        /// <summary>
        /// The !oneWay check keeps this entry inactive while the same tier is being built one-way.
        /// </summary>
        public override bool isActive =>
            BuildModeConnectivityNetwork.instance.enabled
            && BuildModeConnectivityNetwork.instance.network == network.network
            && BuildModeConnectivityNetwork.instance.tier == tier.tier
            && !BuildModeConnectivityNetwork.instance.oneWay;

        /// <summary>
        /// Locked only when there is a local player whose tech tree lacks this network tier.
        /// </summary>
        public override bool isLocked =>
            Player.localPlayer &&
            !Player.localPlayer.techTreeLogistics.IsNetworkTierUnlocked(network.network, tier.tier);

        protected override int GetCost()
        {
            double baseCost = tier.cost;
            // For example, a tier.cost of 100 with a multiplier of 1.25 gives 125 after rounding.
            baseCost *= Player.localPlayer.techTreeLogistics.GetNetworkCostMultiplier(network.network, tier.tier);
            return Mathf.RoundToInt((float) baseCost);
        }

        protected override void StartBuildMode()
        {
            BuildModeConnectivityNetwork.instance.PrepareAndStartMode(network.network, tier.tier, false);
        }
    }
}
