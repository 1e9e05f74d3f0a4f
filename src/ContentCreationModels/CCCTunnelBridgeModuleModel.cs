/*
 * Configures a TunnelBridgeModule from content data. It copies the base and per-tile costs for
 * bridges and tunnels, the pathfinder cost multipliers and the underground block reason, then
 * resolves the ramp, segment and tunnel-entrance names into GameObject arrays.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{

    [ContentCreationComponentModel(componentType = typeof(TunnelBridgeModule))]
    public class CCCTunnelBridgeModuleModel : ContentCreationComponentModel<TunnelBridgeModule>
    {
        public double bridgeBaseCost;
        public double tunnelBaseCost;
        public double bridgeTileCost;
        public double tunnelTileCost;
        /// <summary>
        /// A multiplier of 1 is the default, so bridge and tunnel pathfinder costs are unchanged
        /// unless the data sets them.
        /// </summary>
        public float  bridgePathfinderCostMultiplier = 1;
        public float  tunnelPathfinderCostMultiplier = 1;

        /// <summary>
        /// Unlike the enums in the other models, this one has no StringEnumConverter attribute.
        /// </summary>
        public BlockReason undergroundBlock;
        public string[]  ramps;
        public string[]  segments;
        public string[]  tunnelEntrances;

        protected override void _LoadData(TunnelBridgeModule component)
        {
            component.bridgeBaseCost                 = bridgeBaseCost;
            component.tunnelBaseCost                 = tunnelBaseCost;
            component.bridgeTileCost                 = bridgeTileCost;
            component.tunnelTileCost                 = tunnelTileCost;
            component.bridgePathfinderCostMultiplier = bridgePathfinderCostMultiplier;
            component.tunnelPathfinderCostMultiplier = tunnelPathfinderCostMultiplier;
            component.undergroundBlock               = undergroundBlock;
            // Each name list is resolved into GameObject assets and stored as an array. The three
            // lists are resolved independently.
            component.ramps                          = ContentCreationUtil.ResolveAssets<GameObject>(ramps).ToArray();
            component.segments                       = ContentCreationUtil.ResolveAssets<GameObject>(segments).ToArray();
            component.tunnelEntrances                = ContentCreationUtil.ResolveAssets<GameObject>(tunnelEntrances).ToArray();
        }
    }
}
