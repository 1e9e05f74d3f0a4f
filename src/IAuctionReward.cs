/*
 * Auction reward contract: claim it for an actor, reset it, serialize and deserialize it, and give
 * its context building.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public interface IAuctionReward
    {
        void ClaimReward(IActor actor);
        void ResetReward();
        void Deserialize();
        void Serialize();
        Building GetContext();
    }
}
