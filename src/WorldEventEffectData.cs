/*
 * Describes one event effect: its type, when it applies, a modifier, a money amount, and one
 * filter each for where, products, buildings, recipes and network.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public class WorldEventEffectData
    {
        public WorldEventEffectType type;
        public WorldEventEffectApplyOption whenToApply;
        
        public int modifier;
        /// <summary>
        /// DummyWorldEventAgent returns this value unmodified as the fine or grant.
        /// </summary>
        public int moneyAmount;

        public WorldEventEffectWhereFilter whereFilter;

        public WorldEventProductFilter productFilter;
        public WorldEventBuildingFilter buildingFilter;
        public WorldEventRecipeFilter recipeFilter;

        public WorldEventNetworkFilter networkFilter;
    }
}
