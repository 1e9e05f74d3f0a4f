/*
 * Tuning asset for one AI player: free tech unlocks, its auction evaluator, and thresholds for
 * demand, advancement payouts and contract timing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/Personality")]
	[SavegameGameDataObject(gameDataType = "personalities")]
    public class AiPlayerPersonality : ScriptableObject
    {
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> freeUnlocks;
        
        public AiAuctionsEvaluator auctions;

        [Range(0f, 1f)]
        public float demandFulfilledThreshold = 0.9f;
        [Range(0f, 1f)]
        public float payOutAdvancementChance = 0.1f;
        /// <summary>
        /// AiContractProductGoal uses this as the day count for advancement contracts when it
        /// spreads their outstanding amount into a daily need.
        /// </summary>
        public int advancementContractsVirtualRemainingDays = 60;
    }
}
