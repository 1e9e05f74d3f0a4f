/*
 * Construction bar entry that starts the overpass build mode for one network tier, optionally as
 * one-way. When a oneWay config is passed, the name, description and images come from it instead
 * of the base entry, and both the active check and the started build mode carry the one-way flag.
 */
namespace ProjectAutomata
{
    using UnityEngine;

    public class OverpassesConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
    {
        /// <summary>
        /// Null means the normal two-way entry, and every override below branches on it.
        /// </summary>
        private ConnectivityNetworkUiConfig.OneWayConfig _oneWay;
        
        public OverpassesConstructionBarMenuEntryViewModel(
            ConnectivityNetworkUiConfig network,
            ConnectivityNetworkUiConfig.TierConfig tier,
            ConnectivityNetworkUiConfig.OneWayConfig oneWay = null)
            : base(network, tier)
        {
            _oneWay = oneWay;
        }
        
        public override Sprite image =>
            _oneWay != null
                ? _oneWay.image
                : base.image;

        public override Sprite lockedImage => 
            _oneWay != null
                ? (!_oneWay.imageLocked ? image : _oneWay.imageLocked)
                : base.lockedImage;

        public override bool desaturateLockedImage => 
            _oneWay != null
                ? !_oneWay.imageLocked
                : base.desaturateLockedImage;

        public override string name =>
            _oneWay != null
                ? _oneWay.displayName
                : base.name;

        public override string description =>
            _oneWay != null
                ? _oneWay.description
                : base.description;

        /// <summary>
        /// Comparing oneWay with whether _oneWay is set stops the two-way and one-way entries for
        /// the same tier from both showing as active.
        /// </summary>
        public override bool isActive =>
            BuildModeOverPasses.instance.enabled
            && BuildModeOverPasses.instance.network == network.network
            && BuildModeOverPasses.instance.tier == tier.tier
            && BuildModeOverPasses.instance.oneWay == (_oneWay != null);

        public override bool isLocked =>
            Player.localPlayer
            && !Player.localPlayer.techTreeLogistics.tunnelsAndBridgesUnlocked;

        protected override int GetCost()
        {
            var tunnelBridgeModule = network.network.realityLayer.GetComponent<TunnelBridgeModule>();
            // A reality layer without a TunnelBridgeModule shows a cost of 0.
            if (!tunnelBridgeModule)
                return 0;
            
            double multiplier = Player.localPlayer.techTreeLogistics.GetWormholeCostMultiplier();
            // Cost is bridgeTileCost times the wormhole multiplier, rounded; for example, 150 ×
            // 0.8 gives 120. The tier's own cost is not used here.
            return Mathf.RoundToInt((float) (tunnelBridgeModule.bridgeTileCost * multiplier));
        }

        protected override void StartBuildMode()
        {
            BuildModeOverPasses.instance
                .PrepareAndStartMode(network.network, tier.tier, _oneWay != null);
        }
    }
}
