/*
 * Construction bar entry for tunnel or bridge segments of a network tier, with an optional one-way
 * variant. The wormhole type fixed at construction picks both the tile cost and the build mode
 * setting, and a passed oneWay config supplies the name, description and images instead of the
 * base entry.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TunnelConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
    {
        /// <summary>
        /// Set once per entry; isActive, GetCost and StartBuildMode all read it.
        /// </summary>
        private WormholeType _wormholeType;
        private ConnectivityNetworkUiConfig.OneWayConfig _oneWay;
        
        public TunnelConstructionBarMenuEntryViewModel(
            ConnectivityNetworkUiConfig network,
            ConnectivityNetworkUiConfig.TierConfig tier,
            WormholeType wormholeType,
            ConnectivityNetworkUiConfig.OneWayConfig oneWay = null)
            : base(network, tier)
        {
            _wormholeType = wormholeType;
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
        /// All five conditions must match, so tunnel entries, bridge entries and their one-way
        /// twins show as active separately for the same tier.
        /// </summary>
        public override bool isActive =>
            BuildModeConnectivityWormholes.instance.enabled
            && BuildModeConnectivityWormholes.instance.network == network.network
            && BuildModeConnectivityWormholes.instance.tier == tier.tier
            && BuildModeConnectivityWormholes.instance.wormholeType == _wormholeType
            && BuildModeConnectivityWormholes.instance.oneWay == (_oneWay != null);

        /// <summary>
        /// One tech tree flag locks every tunnel and bridge entry, and nothing is locked without a
        /// local player.
        /// </summary>
        public override bool isLocked =>
            Player.localPlayer
            && !Player.localPlayer.techTreeLogistics.tunnelsAndBridgesUnlocked;
        
        protected override int GetCost()
        {
            var tunnelBridgeModule = network.network.realityLayer.GetComponent<TunnelBridgeModule>();
            // No TunnelBridgeModule on the reality layer means a cost of 0.
            if (!tunnelBridgeModule)
                return 0;
            
            // Any type other than TUNNEL is charged at bridgeTileCost.
            double baseCost = _wormholeType == WormholeType.TUNNEL
                ? tunnelBridgeModule.tunnelTileCost
                : tunnelBridgeModule.bridgeTileCost;
            baseCost *= Player.localPlayer.techTreeLogistics.GetWormholeCostMultiplier();
            // For example, a tunnelTileCost of 200 with a multiplier of 1.5 gives 300; the tier's
            // own cost is not used.
            return Mathf.RoundToInt((float) baseCost);
        }

        protected override void StartBuildMode()
        {
            BuildModeConnectivityWormholes.instance
                .PrepareAndStartMode(network.network, _wormholeType, tier.tier, _oneWay != null);
        }
    }
}
