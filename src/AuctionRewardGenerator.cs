/*
 * Base asset for anything that can produce a new auction reward on demand.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AuctionRewardGenerator : ScriptableObject
    {
        public abstract IAuctionReward GenerateReward();
    }
}
