/*
 * Converts per-tier UI settings for a connectivity network into its config asset. The plain,
 * bridge and tunnel tier lists each map through TierConfig.Get, which also resolves the tile image
 * sprite by name.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ConnectivityNetworkUiConfig))]
    public class CCConnectivityNetworkUiConfigModel : CCSingleSOModel<ConnectivityNetworkUiConfig>
    {
        /// <summary>
        /// JSON-side tier entry; Get builds a fresh runtime TierConfig on each call.
        /// </summary>
        [Serializable]
        public class TierConfig
        {
            public int tier;
            public string uiTileImage;
            public double cost;
            public string displayName;

            public ConnectivityNetworkUiConfig.TierConfig Get()
            {
                var cc = new ConnectivityNetworkUiConfig.TierConfig();
                cc.cost = cost;
                cc.displayName = displayName;
                cc.tier = tier;
                cc.uiTileImage = ContentCreationUtil.ResolveAsset<Sprite>(uiTileImage);
                return cc;
            }
        }

        public TierConfig[] tiers;
        public TierConfig[] bridgeTiers;
        public TierConfig[] tunnelTiers;

        public int uiOrder;

        public string networkName;

        
        public override void LoadData()
        {
            obj.networkName = networkName;
            obj.uiOrder = uiOrder;
            // A tier list missing from JSON leaves the asset's existing array unchanged instead of
            // clearing it.
            if(tiers != null)
                obj.tiers = tiers.Select(t => t.Get()).ToArray();
            if(bridgeTiers != null)
                obj.bridgeTiers = bridgeTiers.Select(t => t.Get()).ToArray();
            if(tunnelTiers != null)
                obj.tunnelTiers = tunnelTiers.Select(t => t.Get()).ToArray();
        }
    }
}
