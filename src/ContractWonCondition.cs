/*
 * Matches won auctions whose reward is a contract, optionally only when a human player won. On a
 * match it records the contract target's building name under "target" in the arguments.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Contract Won")]
    public class ContractWonCondition : HelpCondition<AuctionWonEvent>
    {
        public bool playerWinOnly;

        protected override bool Handle(AuctionWonEvent e, IDictionary<string, object> arguments)
        {
            if(this.playerWinOnly && !(e.actor is HumanPlayer))
            {
                return false;
            }

            // A reward that is not a contract makes this cast yield null, and the event fails.
            var reward = e.auction.reward as ContractAuctionReward;
            if(reward == null)
            {
                return false;
            }

            arguments.Add("target", reward.contract.target.buildingName);
            return true;
        }
    }
}
