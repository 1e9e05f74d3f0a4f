/*
 * Actions a construction bar command can trigger, mostly opening a menu or starting a tool mode.
 */
namespace ProjectAutomata
{
    public enum ConstructionBarCommandBehaviour
    {
        CUSTOM_BEHAVIOUR,
        OPEN_ADMINISTRATIVE_BUILDINGS_MENU,
        /// <summary>
        /// Explicit values skip 2 here and skip 10 before START_DEMOLISH_MODE, so later members
        /// keep fixed numbers.
        /// </summary>
        OPEN_FACTORIES_MENU = 3,
        OPEN_FARMS_MENU,
        OPEN_GATHERERS_MENU,
        OPEN_LOGISTICS_MENU,
        OPEN_NETWORKS_MENU,
        OPEN_PROTOTYPE_FACILITIES_MENU,
        OPEN_TERRAFORMING_MENU,
        START_DEMOLISH_MODE = 11,
        START_EYEDROPPER_MODE,
        UNDO,
        OPEN_POLLUTION_MENU,
        OPEN_OVERPASSES_AND_TUNNELS_MENU,
        START_QUERY_TOOL,
    }
}
