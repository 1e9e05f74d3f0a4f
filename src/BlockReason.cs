/*
 * Per-tile bit flags for why something cannot be placed or changed. Single-bit reasons come first,
 * then aliases and combined masks, so a caller can test many reasons with one bitwise AND.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum BlockReason : uint
    {
        None = 0,

        Water                               = (1u << 0),
        DiagonalSlope                       = (1u << 1),

        ResorceSite                         = (1u << 2),
        ResourceNode                        = (1u << 3),
        Building                            = (1u << 4),

        GroundLayer                         = (1u << 5),
        UpperLayer                          = (1u << 6),
        GroundLayer2                        = (1u << 7),
        
        SlopeStoN                           = (1u << 8),
        SlopeEtoW                           = (1u << 9),
        SlopeNtoS                           = (1u << 10),
        SlopeWtoE                           = (1u << 11),
        Underground                         = (1u << 12),
        /// <summary>
        /// Set by WorldBlock on every tile that is not water.
        /// </summary>
        Land                                = (1u << 13),

        /// <summary>
        /// Aliases share an existing bit, so Road and GroundLayer cannot be told apart when read
        /// back.
        /// </summary>
        Road                                = GroundLayer,
        Bridge                              = UpperLayer,
        DepositSite                         = ResorceSite,

        Slope                               = SlopeStoN | SlopeEtoW | SlopeNtoS | SlopeWtoE,
        NonFlat                             = DiagonalSlope | Slope,

        CantTerraform                       = ResourceNode | Building | GroundLayer | UpperLayer | GroundLayer2 | Underground,
        
        /// <summary>
        /// The network land mask is the on-water mask plus Water; Underground is in neither.
        /// </summary>
        CantBuildNetworkOnWater             = DiagonalSlope | ResourceNode | Building,
        CantBuildNetwork                    = CantBuildNetworkOnWater | Water,

        /// <summary>
        /// Example: a flat road tile has GroundLayer (32) set, so flags &amp; CantBuild is nonzero.
        /// UpperLayer and Underground are not in this mask, so Bridge alone does not trip it.
        /// </summary>
        CantBuild                           = Water | ResourceNode | Building | GroundLayer | GroundLayer2 | NonFlat,
        
        CantBuildResourceOnWater            = ResourceNode | Building | GroundLayer | GroundLayer2,
        /// <summary>
        /// CantBuildOnWater and CantBuildResourceOnWater hold the same four bits, and
        /// CantBuildResourceOnLand equals CantBuild.
        /// </summary>
        CantBuildOnWater                    = ResourceNode | Building | GroundLayer | GroundLayer2,
        CantBuildResourceOnLand             = CantBuild,

        /// <summary>
        /// The terrain reasons, which WorldBlock computes from heights instead of loading them.
        /// </summary>
        Save                                = Water | Land | NonFlat,
    }
}
